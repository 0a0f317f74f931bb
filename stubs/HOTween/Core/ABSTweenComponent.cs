// Part of the HOTween stand-in: what tweens and sequences share - their clock (delay, duration, loops),
// play/pause/kill/restart/complete, and the start, step and complete callbacks.
using System;
using System.Collections;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public abstract class ABSTweenComponent
	{
		internal float _duration;           // one loop, in seconds
		internal float _delay;
		internal int _loops = 1;            // -1: for ever
		internal LoopType _loopType = LoopType.Restart;
		internal float _elapsed;            // since the (re)start, delay included
		internal bool _started;
		internal bool _paused;
		internal bool _complete;
		internal bool _killed;
		internal int _endedLoops;
		internal Sequence _owner;           // the sequence that plays this one, if any
		internal TweenCallbackSlot _onStart;
		internal TweenCallbackSlot _onStepComplete;
		internal TweenCallbackSlot _onComplete;

		/// <summary>How fast this tween's clock runs against game time.</summary>
		public float timeScale = 1f;

		/// <summary>True once every loop has played.</summary>
		public bool isComplete { get { return _complete; } }

		/// <summary>True once the tween was killed or finished (a finished tween is thrown away).</summary>
		public bool destroyed { get { return _killed; } }

		/// <summary>Delay plus all loops (one loop when it loops for ever).</summary>
		internal float FullDuration { get { return _delay + _duration * (_loops < 0 ? 1 : _loops); } }

		public void Play()
		{
			_paused = false;
		}

		/// <summary>Plays; with skipDelay true a tween still waiting on its delay starts at once.</summary>
		public void Play(bool skipDelay)
		{
			if (skipDelay && _elapsed < _delay)
				_elapsed = _delay;
			Play();
		}

		public void Pause()
		{
			_paused = true;
		}

		/// <summary>Stops the tween where it is, for good; no more callbacks.</summary>
		public void Kill()
		{
			if (_killed)
				return;
			_killed = true;
			KillChildren();
			TweenRunner.Remove(this);
		}

		/// <summary>Back to the start values and playing from the beginning.</summary>
		public void Restart()
		{
			if (_killed)
				return;
			Rewind();
			_paused = false;
		}

		/// <summary>Jumps to the end at once, firing the callbacks the rest of the way would fire.</summary>
		public void Complete()
		{
			if (_killed || _complete || _loops < 0)
				return;
			GoTo(FullDuration);
		}

		/// <summary>For a coroutine: waits until the tween is complete or killed.</summary>
		public IEnumerator WaitForCompletion()
		{
			while (!_complete && !_killed)
				yield return null;
		}

		/// <summary>Moves the clock by a frame's time (scaled by timeScale).</summary>
		internal void Advance(float deltaTime)
		{
			if (_paused || _killed || _complete)
				return;
			if (TargetGone())
			{
				Kill();
				return;
			}
			GoTo(_elapsed + deltaTime * timeScale);
		}

		/// <summary>Puts the tween at that time since its start: values, loop ends and callbacks.</summary>
		internal void GoTo(float elapsed)
		{
			_elapsed = elapsed;
			float t = elapsed - _delay;
			if (t < 0f || _complete)
				return;
			if (!_started)
			{
				_started = true;
				Startup();
				Fire(_onStart);
				if (_killed)
					return;
			}

			int loops = _loops < 0 ? -1 : Math.Max(1, _loops);
			bool done = loops > 0 && t >= _duration * loops;
			int loop;
			float local;
			if (done)
			{
				loop = loops - 1;
				local = _duration;
			}
			else if (_duration <= 0f)
			{
				loop = 0;
				local = 0f;
			}
			else
			{
				loop = (int)(t / _duration);
				local = t - loop * _duration;
			}

			while (_endedLoops < loop)
			{
				EndLoop(_endedLoops);
				_endedLoops++;
				Fire(_onStepComplete);
				if (_killed)
					return;
				BeginLoop();
			}
			Apply(IsBackwards(loop) ? _duration - local : local);
			if (done)
			{
				EndLoop(loop);
				_endedLoops++;
				_complete = true;
				Fire(_onStepComplete);
				Fire(_onComplete);
				if (_owner == null)
				{
					_killed = true;
					TweenRunner.Remove(this);
				}
			}
		}

		bool IsBackwards(int loop) { return _loopType == LoopType.Yoyo && loop % 2 == 1; }

		/// <summary>Puts the values where the loop ends.</summary>
		void EndLoop(int loop) { Apply(IsBackwards(loop) ? 0f : _duration); }

		/// <summary>Back to the start values, not complete, clock at zero (start values read at the first start are kept).</summary>
		internal void Rewind()
		{
			RewindValues();
			_elapsed = 0f;
			_endedLoops = 0;
			_complete = false;
		}

		void Fire(TweenCallbackSlot slot)
		{
			try
			{
				slot.Invoke();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>Called once, when the clock first passes the delay: reads the start values.</summary>
		internal virtual void Startup() { }

		/// <summary>Sets the values for a time inside one loop (0..duration).</summary>
		internal abstract void Apply(float loopTime);

		/// <summary>Called when the next loop begins.</summary>
		internal virtual void BeginLoop() { }

		/// <summary>Puts the values back where the tween started.</summary>
		internal abstract void RewindValues();

		internal virtual void KillChildren() { }

		/// <summary>True when the object being tweened was destroyed.</summary>
		internal virtual bool TargetGone() { return false; }
	}
}
