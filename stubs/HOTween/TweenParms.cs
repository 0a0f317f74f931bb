// Stand-in for HOTween's TweenParms: the settings of one tween (properties and their end values, ease,
// delay, loops, callbacks), set in a chain and read when HOTween.To/From makes the tween.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public class TweenParms
	{
		/// <summary>One property to tween: its name, the value given (an end value, an offset, or a path plug-in).</summary>
		internal struct PropSetting
		{
			public string name;
			public object value;
			public bool relative;
		}

		internal readonly List<PropSetting> _props = new List<PropSetting>();
		internal EaseType _easeType = HOTween.defEaseType;
		internal float _overshoot = Easing.DefaultOvershoot;
		internal AnimationCurve _easeCurve;
		internal float _delay;
		internal int _loops = 1;
		internal LoopType _loopType = LoopType.Restart;
		internal TweenCallbackSlot _onStart;
		internal TweenCallbackSlot _onComplete;

		/// <summary>Tweens the field or property with that name to the value (or along a path plug-in).</summary>
		public TweenParms Prop(string p_propName, object p_endVal)
		{
			return Prop(p_propName, p_endVal, false);
		}

		/// <summary>As Prop; a relative value is added to the value the property has when the tween starts.</summary>
		public TweenParms Prop(string p_propName, object p_endVal, bool p_isRelative)
		{
			_props.Add(new PropSetting { name = p_propName, value = p_endVal, relative = p_isRelative });
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			_easeType = p_easeType;
			_easeCurve = null;
			return this;
		}

		/// <summary>An ease with its overshoot (how far a "Back" ease goes past the end).</summary>
		public TweenParms Ease(EaseType p_easeType, float p_overshoot)
		{
			Ease(p_easeType);
			_overshoot = p_overshoot;
			return this;
		}

		/// <summary>Eases by a curve: the curve's value at the tween's elapsed fraction (0..1).</summary>
		public TweenParms Ease(AnimationCurve p_animationCurve)
		{
			_easeCurve = p_animationCurve;
			return this;
		}

		/// <summary>Seconds to wait before the tween starts.</summary>
		public TweenParms Delay(float p_delay)
		{
			_delay = p_delay;
			return this;
		}

		public TweenParms Loops(int p_loops, LoopType p_loopType)
		{
			_loops = p_loops;
			_loopType = p_loopType;
			return this;
		}

		// A parameterless "delegate { }" fits both callback types; as with the game's original compiler, it
		// goes to the plain callback.

		/// <summary>Called once, when the tween starts after its delay.</summary>
		[OverloadResolutionPriority(1)]
		public TweenParms OnStart(TweenDelegate.TweenCallback p_function)
		{
			_onStart = TweenCallbackSlot.Of(p_function);
			return this;
		}

		public TweenParms OnStart(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
		{
			_onStart = TweenCallbackSlot.Of(p_function, p_funcParms);
			return this;
		}

		/// <summary>Called when the tween has played all its loops.</summary>
		[OverloadResolutionPriority(1)]
		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			_onComplete = TweenCallbackSlot.Of(p_function);
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
		{
			_onComplete = TweenCallbackSlot.Of(p_function, p_funcParms);
			return this;
		}
	}
}
