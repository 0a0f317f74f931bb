// Part of the Unity stand-in: the one place that wires what a scene or prefab file would have wired.
// When the stand-in builds a scene object or a prefab, each serialized field still unset gets:
// - a [Serializable] plain class: a new instance (its own fields wired the same way; one the file gave,
//   alone or in an array or list, gets its unset fields wired too);
// - an array or list: an empty one; an AnimationCurve: a straight line from (0,0) to (1,1);
// - an asset (Sprite, Texture, Material, AudioClip, Font, Shader, ...): a blank placeholder;
// - a GameObject, Transform or component: a child object named after the field carrying that
//   component (a field named "...Prefab" gets a template instead: a prefab, out of the scene).
// A field the file sets to null stays null (a reference the game sets at run time). It stops at cycles
// (a component type already being wired further up), at a depth of 6, and never makes a second copy of a
// singleton (a type with a static "instance" of its own type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
	internal static class SceneWiring
	{
		const int MaxDepth = 6;

		public static void Fill(GameObject root) { Fill(root, new Stack<Type>()); }

		/// <summary>An asset (a ScriptableObject) is wired the same way, without child objects.</summary>
		public static void FillAsset(Object asset) { FillObject(asset, null, new Stack<Type>()); }

		static void Fill(GameObject root, Stack<Type> wiring)
		{
			foreach (GameObject go in root.SelfAndDescendants(true).ToArray())
				foreach (Component c in go._components.ToArray())
					if (!(c is Transform))
						FillObject(c, go, wiring);
		}

		static void FillObject(object target, GameObject owner, Stack<Type> wiring)
		{
			if (wiring.Count > MaxDepth)
				return;
			wiring.Push(target.GetType());
			foreach (FieldInfo f in SerializedFields.Of(target.GetType()))
			{
				object current = f.GetValue(target);
				if (IsUnset(current) && !PrefabLoader.IsExplicitNull(target, f))
				{
					object value = Make(f.FieldType, f.Name, owner, wiring);
					if (value != null)
						f.SetValue(target, value);
				}
				else
					FillNested(current, owner, wiring);
			}
			wiring.Pop();
		}

		/// <summary>Plain objects the file gave (alone or in an array or list) get their own unset fields wired too.</summary>
		static void FillNested(object value, GameObject owner, Stack<Type> wiring)
		{
			if (value is IList items && !(value is Object))
			{
				foreach (object item in items)
					FillNested(item, owner, wiring);
			}
			else if (value != null && !(value is Object) && !value.GetType().IsValueType && SerializedFields.IsPlainSerializable(value.GetType())
				&& !wiring.Contains(value.GetType()))
				FillObject(value, owner, wiring);
		}

		static bool IsUnset(object value) { return value == null || (value is Object o && o == null); }

		static object Make(Type type, string fieldName, GameObject owner, Stack<Type> wiring)
		{
			if (type.IsArray)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(type);
			if (type == typeof(AnimationCurve))
				return AnimationCurve.Linear(0f, 0f, 1f, 1f);
			if (SerializedFields.IsPlainSerializable(type) && !type.IsValueType)
			{
				if (wiring.Contains(type))
					return null;
				object value = Activator.CreateInstance(type, true);
				FillObject(value, owner, wiring);
				return value;
			}
			if (owner != null && (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform)
				|| (typeof(Component).IsAssignableFrom(type) && CanMake(type, wiring))))
			{
				GameObject child = MakeChild(type, fieldName, owner, wiring);
				if (type == typeof(GameObject))
					return child;
				return typeof(Transform).IsAssignableFrom(type) ? child.transform : child.GetComponent(type);
			}
			if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
				return Placeholders.Create(type, fieldName);
			return null;
		}

		static bool CanMake(Type type, Stack<Type> wiring)
		{
			if (type.IsAbstract || type.ContainsGenericParameters || wiring.Contains(type) || wiring.Count >= MaxDepth)
				return false;
			return !type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Any(f => f.FieldType == type && f.Name.TrimStart('_', 's').Equals("instance", StringComparison.OrdinalIgnoreCase))
				&& !type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Any(p => p.PropertyType == type && p.Name.TrimStart('_').Equals("instance", StringComparison.OrdinalIgnoreCase));
		}

		static GameObject MakeChild(Type type, string fieldName, GameObject owner, Stack<Type> wiring)
		{
			bool template = fieldName.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase);
			var child = new GameObject(fieldName, false);
			// A template stays out of the scene (as a prefab asset does), so nothing in it wakes until it is instantiated.
			if (!template)
				owner.transform.AttachChild(child.transform);
			if (typeof(Component).IsAssignableFrom(type) && child.GetComponent(type) == null)
				child.AddComponent(type);
			wiring.Push(type);
			Fill(child, wiring);
			wiring.Pop();
			return child;
		}
	}

	/// <summary>Blank stand-ins for art and other assets the files name but that aren't there.</summary>
	internal static class Placeholders
	{
		public static Object Create(Type type, string name)
		{
			if (type.IsAbstract || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(TextAsset)
				|| type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				return null;
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}
	}
}
