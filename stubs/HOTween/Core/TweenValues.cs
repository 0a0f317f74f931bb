// Part of the HOTween stand-in: reads and writes a target's field or property by name (reflection), and
// blends and converts the value types the game tweens (float, Vector3, Quaternion, Color); relative values
// are Vector3 only.
using System;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	/// <summary>A field or property of a target, found by name.</summary>
	internal sealed class MemberAccess
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		readonly PropertyInfo _property;
		readonly FieldInfo _field;

		MemberAccess(PropertyInfo property, FieldInfo field)
		{
			_property = property;
			_field = field;
		}

		public Type ValueType { get { return _property != null ? _property.PropertyType : _field.FieldType; } }

		/// <summary>The readable and writable property or the field with that name, or null.</summary>
		public static MemberAccess Find(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				PropertyInfo p = t.GetProperty(name, Flags | BindingFlags.DeclaredOnly);
				if (p != null && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
					return new MemberAccess(p, null);
				FieldInfo f = t.GetField(name, Flags | BindingFlags.DeclaredOnly);
				if (f != null)
					return new MemberAccess(null, f);
			}
			return null;
		}

		public object Get(object target) { return _property != null ? _property.GetValue(target) : _field.GetValue(target); }

		public void Set(object target, object value)
		{
			if (_property != null)
				_property.SetValue(target, value);
			else
				_field.SetValue(target, value);
		}
	}

	internal static class TweenValues
	{
		/// <summary>Whether values of the type can be tweened.</summary>
		public static bool CanTween(Type type)
		{
			return type == typeof(float) || type == typeof(Vector3) || type == typeof(Quaternion) || type == typeof(Color);
		}

		/// <summary>The value as the member's type (a number as float), or null when it can't be one.</summary>
		public static object Convert(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
				return value;
			if (type == typeof(float) && value is IConvertible)
				return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
			return null;
		}

		/// <summary>start + offset, for relative values (Vector3 only).</summary>
		public static object Add(object start, object offset)
		{
			if (start is Vector3 v3)
				return v3 + (Vector3)offset;
			throw new ArgumentException("HOTween: can't tween a " + start.GetType().Name + " by a relative value");
		}

		/// <summary>The value a fraction t of the way from a to b; t may leave 0..1 (eases that overshoot).</summary>
		public static object Blend(object a, object b, float t)
		{
			switch (a)
			{
				case float f: return f + ((float)b - f) * t;
				case Vector3 v3: return v3 + ((Vector3)b - v3) * t;
				case Color c:
					Color e = (Color)b;
					return new Color(c.r + (e.r - c.r) * t, c.g + (e.g - c.g) * t, c.b + (e.b - c.b) * t, c.a + (e.a - c.a) * t);
				case Quaternion q: return Slerp(q, (Quaternion)b, t);
				default: throw new ArgumentException("HOTween: can't tween a " + a.GetType().Name);
			}
		}

		/// <summary>Spherical blend along the shorter way, also for t outside 0..1.</summary>
		static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			double cos = Quaternion.Dot(a, b);
			if (cos < 0.0)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				cos = -cos;
			}
			double wa, wb;
			if (cos > 0.9995)
			{
				wa = 1.0 - t;
				wb = t;
			}
			else
			{
				double angle = Math.Acos(cos);
				double sin = Math.Sin(angle);
				wa = Math.Sin((1.0 - t) * angle) / sin;
				wb = Math.Sin(t * angle) / sin;
			}
			var r = new Quaternion((float)(a.x * wa + b.x * wb), (float)(a.y * wa + b.y * wb), (float)(a.z * wa + b.z * wb), (float)(a.w * wa + b.w * wb));
			float n = (float)Math.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
			return new Quaternion(r.x / n, r.y / n, r.z / n, r.w / n);
		}
	}
}
