// Stand-in for HOTween's Tweener: tweens fields or properties of a target, found by name, from their values
// at the start (or from given values, for From) to the end values, eased, over the simulated clock.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using UnityEngine;

namespace Holoville.HOTween
{
	public class Tweener : ABSTweenComponent
	{
		/// <summary>One tweened member: where it starts and ends, or the path it follows.</summary>
		sealed class PropTween
		{
			public string name;
			public MemberAccess member;
			public object value;        // the given value as the member's type (an end value or an offset)
			public bool relative;
			public PlugVector3Path path;
			public object start;
			public object end;
		}

		readonly object _target;
		readonly bool _isFrom;
		readonly EaseType _easeType;
		readonly float _overshoot;
		readonly AnimationCurve _easeCurve;
		readonly List<PropTween> _props = new List<PropTween>();

		internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
		{
			_target = target;
			_isFrom = isFrom;
			_duration = duration;
			_delay = parms._delay;
			_loops = parms._loops;
			_loopType = parms._loopType;
			_easeType = parms._easeType;
			_overshoot = parms._overshoot;
			_easeCurve = parms._easeCurve;
			_onStart = parms._onStart;
			_onComplete = parms._onComplete;

			foreach (TweenParms.PropSetting setting in parms._props)
			{
				MemberAccess member = target == null ? null : MemberAccess.Find(target.GetType(), setting.name);
				if (member == null)
				{
					Debug.LogWarning("HOTween: " + (target == null ? "no target" : target.GetType().Name) + " has no property or field '" + setting.name + "' to tween");
					continue;
				}
				var prop = new PropTween { name = setting.name, member = member, relative = setting.relative, path = setting.value as PlugVector3Path };
				prop.value = prop.path != null ? null : TweenValues.Convert(setting.value, member.ValueType);
				bool fits = prop.path != null ? member.ValueType == typeof(Vector3) : prop.value != null && TweenValues.CanTween(member.ValueType);
				if (!fits)
				{
					Debug.LogWarning("HOTween: can't tween " + target.GetType().Name + "." + setting.name + " to " + (setting.value == null ? "null" : setting.value.GetType().Name));
					continue;
				}
				_props.Add(prop);
				if (_isFrom && prop.path == null)
				{
					// The values jump to the given ones now and go back to the current ones.
					prop.end = member.Get(target);
					prop.start = prop.relative ? TweenValues.Add(prop.end, prop.value) : prop.value;
					member.Set(target, prop.start);
				}
			}
			TweenRunner.Add(this);
		}

		internal override void Startup()
		{
			foreach (PropTween prop in _props)
			{
				if (prop.path != null || _isFrom)
					continue;
				prop.start = prop.member.Get(_target);
				prop.end = prop.relative ? TweenValues.Add(prop.start, prop.value) : prop.value;
			}
			if (HOTween.s_overwriteManager && _owner == null && _target != null)
				foreach (ABSTweenComponent other in TweenRunner.Playing.ToArray())
					if (other is Tweener tw && tw != this && tw._started && !tw._complete && ReferenceEquals(tw._target, _target))
						tw.GiveUp(_props);
		}

		/// <summary>Stops tweening the members a newer tween on the same target took over; a tween left with none is killed.</summary>
		void GiveUp(List<PropTween> taken)
		{
			int before = _props.Count;
			_props.RemoveAll(p => taken.Exists(t => t.name == p.name));
			if (before > 0 && _props.Count == 0)
				Kill();
		}

		internal override void Apply(float loopTime)
		{
			float f = _duration > 0f ? loopTime / _duration : 1f;
			float eased = _easeCurve != null ? _easeCurve.Evaluate(f) : Easing.Evaluate(_easeType, f, _overshoot);
			foreach (PropTween prop in _props)
			{
				object value = prop.path != null ? prop.path.GetPoint(eased) : TweenValues.Blend(prop.start, prop.end, eased);
				prop.member.Set(_target, value);
			}
		}

		internal override void RewindValues()
		{
			if (_started)
				Apply(0f);
		}

		internal override bool TargetGone()
		{
			return _target is Object o && o == null;
		}
	}
}
