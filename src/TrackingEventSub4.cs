/// <summary>
/// Values of a tracking event's fourth detail (sent as text).
/// </summary>
public enum TrackingEventSub4
{
	client,
}
