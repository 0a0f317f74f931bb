// Stand-in for UnityEngine.Object: names, Instantiate (clones a hierarchy), Destroy at the end of the
// frame, and Unity's "a destroyed object compares equal to null".
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int s_nextId = 1;
		readonly int _instanceId = s_nextId++;
		internal bool _destroyed;
		string _name;

		public virtual string name { get { return _name ?? ""; } set { _name = value; } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return _instanceId; }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public override bool Equals(object other) { Object o = other as Object; return (other == null || !ReferenceEquals(o, null)) && this == o; }
		public override int GetHashCode() { return _instanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

		/// <summary>The object itself, or the object a component is on; null for anything else.</summary>
		internal static GameObject GameObjectOf(Object o) { return o as GameObject ?? (o as Component)?.gameObject; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		#region Instantiate
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, null); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, position, rotation); }
		#endregion

		#region Destroy
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			Player.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		/// <summary>
		/// In this stub, allowDestroyingAssets is ignored and anything is destroyed; Unity refuses
		/// to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj))
				return;
			Lifecycle.Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = GameObjectOf(target);
			if (go != null)
				go.transform.root.gameObject._dontDestroyOnLoad = true;
		}
		#endregion

		#region Find
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Player.AllSceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsAssignableFrom(typeof(GameObject)))
					found.Add(go);
				foreach (Component c in go._components)
					if (type.IsInstanceOfType(c) && !(c is Behaviour b && !b.enabled))
						found.Add(c);
			}
			return found.ToArray();
		}
		#endregion
	}
}
