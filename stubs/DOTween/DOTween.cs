// Stand-in for DOTween (namespace DG.Tweening): DOTween.To/ToAlpha over a getter and a setter, the ease
// names and the callback type. The tweens run on the stand-in's simulated clock (see Core/TweenRunner.cs).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>The ease curves the game names (Core/Easing.cs computes them).</summary>
	public enum Ease
	{
		Linear,
		OutQuad,
		InCubic,
		OutCubic,
		OutSine
	}

	/// <summary>A callback with no arguments.</summary>
	public delegate void TweenCallback();

	public static class DOTween
	{
		/// <summary>Tweens a float from the getter's value when the tween starts to endValue, through the setter.</summary>
		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new TweenerCore<float>(null, getter, setter, start => endValue, (a, b, t) => a + (b - a) * t, duration);
		}

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return new TweenerCore<Vector2>(null, getter, setter, start => endValue, (a, b, t) => a + (b - a) * t, duration);
		}

		/// <summary>Tweens only the alpha of a colour to endValue.</summary>
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return new TweenerCore<Color>(null, getter, setter, start => new Color(start.r, start.g, start.b, endValue),
				(a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t), duration);
		}
	}
}
