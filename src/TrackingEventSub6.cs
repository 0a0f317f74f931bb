/// <summary>
/// Values of a tracking event's sixth detail (sent as text).
/// </summary>
public enum TrackingEventSub6
{
	DAU,
	alternate_download,
	claim,
	click,
	close,
	coin,
	fail,
	feedback_click,
	later,
	no,
	off,
	on,
	review,
	send,
	show_begin,
	success,
	yes,
}
