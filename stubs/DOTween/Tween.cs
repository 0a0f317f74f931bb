// Stand-in for DOTween's Tween and Tweener: one value moved from its start to its end over a duration on the
// simulated clock, after a delay, eased; From() swaps start and end; OnComplete fires when it ends.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal readonly object _target;   // the object moved, when a shortcut made the tween
		internal float _duration;
		internal float _delay;
		internal float _elapsed;
		internal Ease _ease = Ease.OutQuad;
		internal bool _started;
		internal bool _complete;
		internal bool _killed;
		internal TweenCallback _onComplete;

		internal Tween(object target, float duration)
		{
			_target = target;
			_duration = duration;
			TweenRunner.Add(this);
		}

		/// <summary>Stops the tween for good, where it is, without OnComplete.</summary>
		public void Kill()
		{
			if (_killed)
				return;
			_killed = true;
			TweenRunner.Remove(this);
		}

		internal void Advance(float deltaTime)
		{
			if (_killed || _complete)
				return;
			if (_target is UnityEngine.Object o && o == null)
			{
				// The object it moved was destroyed: the tween goes with it, without callbacks.
				Kill();
				return;
			}
			GoTo(_elapsed + deltaTime);
		}

		void GoTo(float elapsed)
		{
			_elapsed = elapsed;
			float t = elapsed - _delay;
			if (t < 0f)
				return;
			if (!_started)
			{
				_started = true;
				Startup();
			}
			bool done = t >= _duration;
			float f = done || _duration <= 0f ? 1f : t / _duration;
			Apply(Easing.Evaluate(_ease, f));
			if (done)
			{
				_complete = true;
				_killed = true;
				TweenRunner.Remove(this);
				if (_onComplete != null)
					_onComplete();
			}
		}

		/// <summary>Reads the start value, when the delay has passed.</summary>
		internal abstract void Startup();

		/// <summary>Sets the value a fraction of the way from start to end.</summary>
		internal abstract void Apply(float eased);
	}

	public abstract class Tweener : Tween
	{
		internal Tweener(object target, float duration) : base(target, duration) { }

		/// <summary>Jumps to the end value now and tweens back to the value it had.</summary>
		internal abstract void SetFrom();
	}

	/// <summary>A tweener of one value of type T, read and written through a getter and a setter.</summary>
	internal sealed class TweenerCore<T> : Tweener
	{
		readonly DOGetter<T> _getter;
		readonly DOSetter<T> _setter;
		readonly Func<T, T> _endOf;             // the end value, given the start value
		readonly Func<T, T, float, T> _blend;
		bool _isFrom;
		T _start;
		T _end;

		internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, Func<T, T> endOf, Func<T, T, float, T> blend, float duration)
			: base(target, duration)
		{
			_getter = getter;
			_setter = setter;
			_endOf = endOf;
			_blend = blend;
		}

		internal override void Startup()
		{
			if (_isFrom)
				return;
			_start = _getter();
			_end = _endOf(_start);
		}

		internal override void Apply(float eased)
		{
			_setter(_blend(_start, _end, eased));
		}

		internal override void SetFrom()
		{
			if (_started)
				return;
			_isFrom = true;
			_end = _getter();
			_start = _endOf(_end);
			_setter(_start);
		}
	}
}
