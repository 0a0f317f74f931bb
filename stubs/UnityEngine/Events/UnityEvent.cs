// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent. Invoke calls the persistent calls
// (wired in a scene or prefab: target object, method name, argument) and then the listeners added at run
// time, in the order they were added. Run-time listeners are not serialized (a copy starts with none), as in Unity.
//
// A persistent call in a prefab's JSON: {"m_Target": "#path/to/object", "m_MethodName": "Name", and one of
// "m_ObjectArgument" / "m_StringArgument" / "m_IntArgument" / "m_BoolArgument" when the
// method takes one}. The method is looked for on the target, or (for an object) on the scripts it carries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;
		public Object m_ObjectArgument;
		public string m_StringArgument;
		public int m_IntArgument;
		public bool m_BoolArgument;

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Calls the method: with the event's own arguments when it takes them, else with the stored argument.</summary>
		internal void Invoke(object[] eventArgs)
		{
			if (m_Target == null || string.IsNullOrEmpty(m_MethodName))
				return;
			GameObject go = Object.GameObjectOf(m_Target);
			IEnumerable<object> targets = new object[] { m_Target };
			if (go != null)
				targets = targets.Concat(go.GetComponents<Component>());
			foreach (object target in targets)
				foreach (MethodInfo m in target.GetType().GetMethods(Flags).Where(m => m.Name == m_MethodName))
				{
					ParameterInfo[] ps = m.GetParameters();
					object[] args;
					if (ps.Length == eventArgs.Length && ps.Select((p, i) => eventArgs[i] == null || p.ParameterType.IsInstanceOfType(eventArgs[i])).All(ok => ok))
						args = eventArgs;
					else if (ps.Length == 1 && Argument(ps[0].ParameterType, out object arg))
						args = new[] { arg };
					else if (ps.Length == 0)
						args = new object[0];
					else
						continue;
					m.Invoke(target, args);
					return;
				}
			Debug.LogWarning("UnityEvent: no method " + m_MethodName + " on " + m_Target.name);
		}

		bool Argument(Type type, out object arg)
		{
			arg = null;
			if (type == typeof(string))
				arg = m_StringArgument;
			else if (type == typeof(int))
				arg = m_IntArgument;
			else if (type == typeof(bool))
				arg = m_BoolArgument;
			else if (typeof(Object).IsAssignableFrom(type))
			{
				Object o = m_ObjectArgument;
				GameObject go = Object.GameObjectOf(o);
				if (o != null && !type.IsInstanceOfType(o) && go != null)
					o = type == typeof(GameObject) ? go : (Object)go.GetComponent(type);
				arg = o;
			}
			else
				return false;
			return true;
		}
	}

	/// <summary>The calls shared by the event types.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] readonly List<Delegate> _listeners = new List<Delegate>();

		internal void Add(Delegate d) { _listeners.Add(d); }

		/// <summary>Calls every persistent call, then every listener; one that throws is logged and the others still run, as in Unity.</summary>
		internal void Call<TAction>(object[] eventArgs, Action<TAction> call) where TAction : Delegate
		{
			foreach (PersistentCall pc in (m_PersistentCalls ?? new List<PersistentCall>()).ToArray())
			{
				try
				{
					pc.Invoke(eventArgs);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
			}
			foreach (Delegate d in _listeners.ToArray())
			{
				try
				{
					call((TAction)d);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void Invoke() { Call<UnityAction>(new object[0], a => a()); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void Invoke(T0 arg0) { Call<UnityAction<T0>>(new object[] { arg0 }, a => a(arg0)); }
	}
}
