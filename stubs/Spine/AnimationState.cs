// Stand-in for the Spine runtime's animation state (namespace Spine): tracks that each play one named
// animation for a fixed time on the simulated clock and then fire Complete (a looping one plays on).
using System.Collections.Generic;

namespace Spine
{
	/// <summary>One animation playing on a track.</summary>
	public class TrackEntry
	{
		internal readonly bool _loop;
		internal readonly float _duration;

		internal TrackEntry(bool loop, float duration)
		{
			_loop = loop;
			_duration = duration;
		}

		/// <summary>Seconds the animation has played; setting it moves the animation there.</summary>
		public float Time { get; set; }
	}

	public class AnimationState
	{
		/// <summary>How long an animation plays; the stand-in has no animation data to take it from.</summary>
		internal const float DefaultDuration = 1f;

		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		/// <summary>Fired when a track's animation reaches its end.</summary>
		public event CompleteDelegate Complete;

		readonly List<TrackEntry> _tracks = new List<TrackEntry>();

		/// <summary>The entry playing on the track, or null.</summary>
		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < _tracks.Count ? _tracks[trackIndex] : null;
		}

		/// <summary>Starts the named animation from its beginning on the track (the stand-in has no animation
		/// data, so the name only says that something plays).</summary>
		internal TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			while (_tracks.Count <= trackIndex)
				_tracks.Add(null);
			var entry = new TrackEntry(loop, DefaultDuration);
			_tracks[trackIndex] = entry;
			return entry;
		}

		/// <summary>Moves every track on by the time; a one-shot animation that reaches its end fires Complete
		/// and leaves its track.</summary>
		internal void Update(float delta)
		{
			for (int i = 0; i < _tracks.Count; i++)
			{
				TrackEntry entry = _tracks[i];
				if (entry == null)
					continue;
				entry.Time += delta;
				if (entry._loop || entry.Time < entry._duration)
					continue;
				_tracks[i] = null;
				Complete?.Invoke(this, i, 1);
			}
		}
	}
}
