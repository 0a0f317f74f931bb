// Part of the HOTween stand-in: the ease curves, each mapping the elapsed fraction of a tween (0..1) to the
// fraction of the way from the start value to the end value.
using System;

namespace Holoville.HOTween.Core
{
	internal static class Easing
	{
		/// <summary>How far a "Back" ease goes past the end unless the parameters say otherwise.</summary>
		public const float DefaultOvershoot = 1.70158f;

		public static float Evaluate(EaseType ease, float t, float overshoot)
		{
			switch (ease)
			{
				case EaseType.Linear:
					return t;
				case EaseType.EaseOutQuad:
					return -t * (t - 2f);
				case EaseType.EaseInOutQuad:
					return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
				case EaseType.EaseInCubic:
					return t * t * t;
				case EaseType.EaseOutCubic:
					t -= 1f;
					return t * t * t + 1f;
				case EaseType.EaseInOutCubic:
					if (t < 0.5f)
						return 4f * t * t * t;
					t = 2f * t - 2f;
					return 0.5f * t * t * t + 1f;
				case EaseType.EaseInQuint:
					return t * t * t * t * t;
				case EaseType.EaseOutQuint:
					t -= 1f;
					return t * t * t * t * t + 1f;
				case EaseType.EaseOutCirc:
					t -= 1f;
					return (float)Math.Sqrt(1f - t * t);
				case EaseType.EaseOutBack:
					t -= 1f;
					return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
				default:
					throw new ArgumentOutOfRangeException("ease", ease, null);
			}
		}
	}
}
