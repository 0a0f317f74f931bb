/// <summary>
/// The top level of a tracking event: the part of the game it comes from. Sent by name.
/// </summary>
public enum TrackingEventCategory
{
	attribution,
	channel,
	collect,
	debug,
	dialog,
	dynamic_tuning,
	play,
	purchase,
	settings,
	tournament,
	vip,
}
