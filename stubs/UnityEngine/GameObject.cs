// Stand-in for UnityEngine.GameObject: components, active flags, Find, SendMessage, and the
// lifecycle calls (Awake/OnEnable/OnDisable) that follow from adding components and activating.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _inScene;
		internal bool _dontDestroyOnLoad;
		internal Transform _transform;

		/// <summary>
		/// This stub accepts any int; Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			_inScene = inScene;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			if (inScene)
				Player.AddRoot(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return _transform; } }

		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!_inScene || !_activeSelf || _destroyed)
					return false;
				Transform p = _transform._parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
				return;
			if (!value)
			{
				bool wasActive = activeInHierarchy;
				_activeSelf = false;
				if (wasActive)
					Lifecycle.Deactivated(this);
			}
			else
			{
				_activeSelf = true;
				if (activeInHierarchy)
					Lifecycle.Activated(this);
			}
		}

		#region Components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != type && GetComponent(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			if (typeof(Transform).IsAssignableFrom(type))
				return ReplaceTransform(type);
			Component c = (Component)Activator.CreateInstance(type, true);
			c._gameObject = this;
			_components.Add(c);
			if (activeInHierarchy)
				Lifecycle.Added(c);
			return c;
		}

		// Unity swaps a Transform for a RectTransform in place when a UI component needs one.
		Transform ReplaceTransform(Type type)
		{
			if (type.IsInstanceOfType(_transform))
				return _transform;
			Transform old = _transform;
			var rt = (Transform)Activator.CreateInstance(type, true);
			rt._gameObject = this;
			rt.CopyFrom(old);
			_components[_components.IndexOf(old)] = rt;
			_transform = rt;
			return rt;
		}

		internal IEnumerable<Component> LiveComponents() { return _components.Where(c => !c._destroyed); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type) { return LiveComponents().FirstOrDefault(c => type.IsInstanceOfType(c)); }

		public T[] GetComponents<T>() { return LiveComponents().OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.LiveComponents()).FirstOrDefault(type.IsInstanceOfType);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.LiveComponents()).OfType<T>().ToArray();
		}

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (_destroyed || (!includeInactive && _inScene && !activeInHierarchy))
				yield break;
			yield return this;
			foreach (Transform child in _transform._children.ToArray())
				foreach (GameObject g in child.gameObject.SelfAndDescendants(includeInactive))
					yield return g;
		}
		#endregion

		#region Messages
		public void SendMessage(string methodName) { SendMessage(methodName, null); }

		/// <summary>Calls the method on every component that has it; none logs an error, as Unity's default options do.</summary>
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in LiveComponents().ToArray())
				received |= Messages.Send(c, methodName, value);
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		#endregion

		#region Find
		/// <summary>Finds an active object by name, or by path ("a/b", "/root/child").</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				string first = path.Split('/')[0];
				string rest = path.Substring(first.Length).TrimStart('/');
				foreach (GameObject root in Player.Roots())
				{
					if (root.name != first || !root.activeInHierarchy)
						continue;
					Transform t = rest.Length == 0 ? root.transform : root.transform.Find(rest);
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				if (name.StartsWith("/"))
					return null;
			}
			return Player.AllSceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		#endregion
	}
}
