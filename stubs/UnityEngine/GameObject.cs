// Stand-in for UnityEngine.GameObject: components, active flags, Find, SendMessage, and the
// lifecycle calls (Awake/OnEnable/OnDisable) that follow from adding components and activating.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _inScene;
		internal bool _dontDestroyOnLoad;
		internal Transform _transform;

		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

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

		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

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

		public bool CompareTag(string t) { return tag == t; }

		#region Components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && t != type && GetComponent(t) == null)
						AddComponent(t);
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

		public Component GetComponent(string type) { return LiveComponents().FirstOrDefault(c => c.GetType().Name == type); }

		public T[] GetComponents<T>() { return LiveComponents().OfType<T>().ToArray(); }

		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		public Component[] GetComponents(Type type) { return LiveComponents().Where(type.IsInstanceOfType).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.LiveComponents()).FirstOrDefault(type.IsInstanceOfType);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.LiveComponents()).OfType<T>().ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.LiveComponents()).Where(type.IsInstanceOfType).ToArray();
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = _transform; t != null; t = t._parent)
			{
				if (!t.gameObject.activeInHierarchy && _inScene)
					continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (Transform t = _transform; t != null; t = t._parent)
				if (includeInactive || t.gameObject.activeInHierarchy || !_inScene)
					list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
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
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in LiveComponents().ToArray())
				received |= Messages.Send(c, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (GameObject g in SelfAndDescendants(false).ToArray())
				g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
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

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return Player.AllSceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Player.AllSceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
		#endregion
	}
}
