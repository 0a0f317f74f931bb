// Part of the Unity stand-in: the MonoBehaviour lifecycle (Awake, OnEnable, Start, OnDisable,
// OnDestroy) and message calls by name, as Unity's player makes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<(Type, string), MethodInfo[]> s_cache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Candidates(Type type, string name)
		{
			lock (s_cache)
			{
				if (!s_cache.TryGetValue((type, name), out MethodInfo[] found))
				{
					var list = new List<MethodInfo>();
					for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
						foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
							if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
								&& !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
								list.Add(m);
					found = list.ToArray();
					s_cache[(type, name)] = found;
				}
				return found;
			}
		}

		/// <summary>The method a message or StartCoroutine(string) reaches: one that takes the value, else one with no parameter.</summary>
		public static MethodInfo Find(Type type, string name, object value)
		{
			MethodInfo[] c = Candidates(type, name);
			MethodInfo one = c.FirstOrDefault(m => m.GetParameters().Length == 1
				&& (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
			return one ?? c.FirstOrDefault(m => m.GetParameters().Length == 0) ?? c.FirstOrDefault(m => m.GetParameters().Length == 1);
		}

		/// <summary>Calls the named method on the component, as SendMessage does; an exception is logged, as Unity does.</summary>
		public static bool Send(Component c, string name, object value)
		{
			MethodInfo m = Find(c.GetType(), name, value);
			if (m == null)
				return false;
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type pt = m.GetParameters()[0].ParameterType;
				args = new[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			object result = Call(c, m, args);
			if (result is IEnumerator routine && c is MonoBehaviour mb && !c._destroyed)
				mb.StartCoroutine(routine);
			return true;
		}

		public static object Call(Component c, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
	}

	internal static class Lifecycle
	{
		/// <summary>A component added to an active object: Awake, then OnEnable.</summary>
		public static void Added(Component c)
		{
			if (c is Behaviour b)
			{
				Awake(b);
				if (b._enabled && b.gameObject.activeInHierarchy && !b._destroyed)
					Enable(b);
			}
		}

		static void Awake(Behaviour b)
		{
			if (b._awoken)
				return;
			b._awoken = true;
			Messages.Send(b, "Awake", null);
		}

		public static void Enable(Behaviour b)
		{
			if (b._onEnableCalled || b._destroyed)
				return;
			b._onEnableCalled = true;
			Player.Register(b);
			Messages.Send(b, "OnEnable", null);
		}

		public static void Disable(Behaviour b)
		{
			if (!b._onEnableCalled)
				return;
			b._onEnableCalled = false;
			Player.Unregister(b);
			Messages.Send(b, "OnDisable", null);
		}

		/// <summary>An object (and its subtree) became active in the hierarchy.</summary>
		public static void Activated(GameObject go)
		{
			foreach (GameObject g in go.SelfAndDescendants(false).ToList())
				foreach (Component c in g.LiveComponents().ToArray())
					if (g.activeInHierarchy)
						Added(c);
		}

		/// <summary>An object (and its subtree) stopped being active: OnDisable, and its coroutines stop.</summary>
		public static void Deactivated(GameObject go)
		{
			foreach (GameObject g in go.SelfAndDescendants(true))
				foreach (Component c in g.LiveComponents().ToArray())
				{
					if (c is Behaviour b)
						Disable(b);
					if (c is MonoBehaviour mb)
						Scheduler.StopAll(mb);
				}
		}

		/// <summary>Moves a prefab template's object into the scene or out of it (by parenting).</summary>
		public static void SetInScene(GameObject go, bool inScene)
		{
			foreach (GameObject g in go.SelfAndDescendants(true))
				g._inScene = inScene;
		}

		/// <summary>Destroys at once: OnDisable and OnDestroy (for awoken scripts), then detaches it.</summary>
		public static void Destroy(Object obj)
		{
			if (obj._destroyed)
				return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go._transform._children.ToArray())
					Destroy(child.gameObject);
				foreach (Component c in go._components.ToArray())
					DestroyComponent(c);
				if (go._transform._parent != null)
					go._transform._parent._children.Remove(go._transform);
				else
					Player.RemoveRoot(go);
				go._destroyed = true;
			}
			else if (obj is Component comp)
			{
				if (comp is Transform)
					Destroy(comp.gameObject);
				else
				{
					DestroyComponent(comp);
					comp.gameObject?._components.Remove(comp);
				}
			}
			else
				obj._destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c._destroyed)
				return;
			if (c is Behaviour b)
			{
				Disable(b);
				if (c is MonoBehaviour mb)
					Scheduler.StopAll(mb);
				if (b._awoken)
					Messages.Send(b, "OnDestroy", null);
			}
			c._destroyed = true;
		}
	}
}
