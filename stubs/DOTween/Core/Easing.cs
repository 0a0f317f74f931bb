// Part of the DOTween stand-in: the ease curves, each mapping the elapsed fraction of a tween (0..1) to the
// fraction of the way from the start value to the end value. The curves both tween stand-ins share are
// HOTween's.
using System;
using Holoville.HOTween;

namespace DG.Tweening.Core
{
	internal static class Easing
	{
		public static float Evaluate(Ease ease, float t)
		{
			if (ease == Ease.OutSine)
				return (float)Math.Sin(t * Math.PI / 2.0);
			EaseType same = ease == Ease.Linear ? EaseType.Linear
				: ease == Ease.OutQuad ? EaseType.EaseOutQuad
				: ease == Ease.InCubic ? EaseType.EaseInCubic
				: ease == Ease.OutCubic ? EaseType.EaseOutCubic
				: throw new ArgumentOutOfRangeException("ease", ease, null);
			return Holoville.HOTween.Core.Easing.Evaluate(same, t, 0f);
		}
	}
}
