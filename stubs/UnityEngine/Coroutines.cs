// Stand-in for Unity's coroutine types (Coroutine, WaitForSeconds, WaitForEndOfFrame, ...) and the
// scheduler that runs them: the first step at once, the rest after Update on the simulated clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _routine;
		internal string _methodName;
		internal object _waitingOn;
		internal double _resumeAt;
		internal int _resumeFrame;
		internal bool _done;
		internal Coroutine _child;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
}

namespace UnityEngine.StandIn
{
	internal static class Scheduler
	{
		static readonly List<Coroutine> s_running = new List<Coroutine>();

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
			if (owner._destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				c._done = true;
				return c;
			}
			s_running.Add(c);
			Step(c);
			return c;
		}

		/// <summary>Runs the coroutine to its next yield and records what it waits on.</summary>
		static void Step(Coroutine c)
		{
			if (c._done)
				return;
			bool more;
			try
			{
				more = c._routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (c._done)
				return;
			if (!more)
			{
				Finish(c);
				return;
			}
			object y = c._routine.Current;
			c._waitingOn = y;
			c._child = null;
			c._resumeFrame = Time.frameCount + 1;
			switch (y)
			{
				case WaitForSeconds w:
					c._resumeAt = Time.time + w._seconds;
					break;
				case Coroutine child:
					if (child._done)
						c._waitingOn = null;
					else
						c._child = child;
					break;
				case IEnumerator nested when !(y is CustomYieldInstruction):
					Coroutine sub = Start(c._owner, nested, null);
					c._child = sub;
					c._waitingOn = sub;
					if (sub._done)
					{
						c._waitingOn = null;
						c._resumeFrame = Time.frameCount;
						Step(c);
					}
					break;
			}
		}

		static void Finish(Coroutine c)
		{
			c._done = true;
			s_running.Remove(c);
			// A parent waiting on this coroutine goes on at once, as in Unity.
			foreach (Coroutine parent in s_running.Where(p => p._child == c && !p._done).ToArray())
			{
				parent._child = null;
				parent._waitingOn = null;
				Step(parent);
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object y = c._waitingOn;
			if (endOfFrame)
				return y is WaitForEndOfFrame;
			switch (y)
			{
				case WaitForEndOfFrame _:
					return false;
				case WaitForSeconds _:
					return Time.time >= c._resumeAt;
				case Coroutine _:
					return false;
				case CustomYieldInstruction cy:
					return !cy.keepWaiting;
				case AsyncOperation op:
					return op.isDone;
				default:
					return Time.frameCount >= c._resumeFrame;
			}
		}

		/// <summary>Resumes every coroutine whose wait is over (after Update, or at the end of the frame).</summary>
		public static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in s_running.ToArray())
			{
				if (c._done || c._child != null || !Ready(c, endOfFrame))
					continue;
				Step(c);
			}
		}

		public static void Stop(Coroutine c)
		{
			if (c == null || c._done)
				return;
			c._done = true;
			s_running.Remove(c);
			if (c._child != null)
				Stop(c._child);
		}

		public static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in s_running.Where(c => c._owner == (object)owner && c._routine == routine).ToArray())
				Stop(c);
		}

		public static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in s_running.Where(c => c._owner == (object)owner && c._methodName == methodName).ToArray())
				Stop(c);
		}

		public static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_running.Where(c => ReferenceEquals(c._owner, owner)).ToArray())
				Stop(c);
		}

		public static void Clear() { s_running.Clear(); }
	}
}
