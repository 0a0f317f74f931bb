using System.Collections.Generic;

/// <summary>
/// Sends analytics events to the game's server through RemoteSaves, which adds the player's data
/// and uploads each one. Events raised before RemoteSaves exists wait and go out with the next.
/// </summary>
public static class TrackingEngine
{
	private static readonly List<TrackingEvent> _waiting = new List<TrackingEvent>();

	/// <summary>
	/// Hands the event on for upload. now marks events the sender wants out at once; every event
	/// is handed on as soon as RemoteSaves is there, so both go the same way.
	/// </summary>
	public static void UploadEvent(TrackingEvent evt, bool now = false)
	{
		if (RemoteSaves.instance == null)
		{
			_waiting.Add(evt);
			return;
		}

		if (_waiting.Count > 0)
		{
			TrackingEvent[] waiting = _waiting.ToArray();
			_waiting.Clear();
			foreach (TrackingEvent w in waiting)
			{
				RemoteSaves.instance.UploadUserEvent(w);
			}
		}

		RemoteSaves.instance.UploadUserEvent(evt);
	}
}
