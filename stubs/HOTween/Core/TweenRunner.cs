// Part of the HOTween stand-in: the tweens that play on their own (not inside a sequence), moved every frame
// by the simulated clock.
using UnityEngine.StandIn;

namespace Holoville.HOTween.Core
{
	internal static class TweenRunner
	{
		static readonly FrameList<ABSTweenComponent> s_playing = new FrameList<ABSTweenComponent>((tween, deltaTime) => tween.Advance(deltaTime));

		internal static System.Collections.Generic.List<ABSTweenComponent> Playing { get { return s_playing.Items; } }

		internal static void Add(ABSTweenComponent tween) { s_playing.Add(tween); }

		internal static void Remove(ABSTweenComponent tween) { s_playing.Remove(tween); }
	}
}
