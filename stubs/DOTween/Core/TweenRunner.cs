// Part of the DOTween stand-in: the playing tweens, moved every frame by the simulated clock.
using UnityEngine.StandIn;

namespace DG.Tweening.Core
{
	internal static class TweenRunner
	{
		static readonly FrameList<Tween> s_playing = new FrameList<Tween>((tween, deltaTime) => tween.Advance(deltaTime));

		internal static void Add(Tween tween) { s_playing.Add(tween); }

		internal static void Remove(Tween tween) { s_playing.Remove(tween); }
	}
}
