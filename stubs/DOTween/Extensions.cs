// Stand-in for DOTween's extension methods: the shortcuts that tween a Transform (DOMove, DOScale) and the
// chained settings of a tween (SetEase, SetDelay, From, OnComplete).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		/// <summary>Moves the world position to endValue.</summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return new TweenerCore<Vector3>(target, () => target.position, x => target.position = x, start => endValue, Blend, duration);
		}

		/// <summary>Scales (local scale) to endValue.</summary>
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return new TweenerCore<Vector3>(target, () => target.localScale, x => target.localScale = x, start => endValue, Blend, duration);
		}

		static Vector3 Blend(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t._ease = ease;
			return t;
		}

		/// <summary>Seconds to wait before the tween starts.</summary>
		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t._delay = delay;
			return t;
		}

		/// <summary>The value jumps to the given end value now and tweens back to the value it has.</summary>
		public static T From<T>(this T t) where T : Tweener
		{
			t.SetFrom();
			return t;
		}

		/// <summary>Called when the tween reaches its end.</summary>
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t._onComplete = action;
			return t;
		}
	}
}
