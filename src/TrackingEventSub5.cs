/// <summary>
/// Values of a tracking event's fifth detail (sent as text).
/// </summary>
public enum TrackingEventSub5
{
	admin,
	background_update,
	close,
	email,
	end_tournament,
	facebook,
	free_gift_manager,
	none,
	progressive,
	rate,
	sms,
	tournament,
	tournament_load_time,
}
