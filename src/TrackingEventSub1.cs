/// <summary>
/// First detail of a tracking event. Sent by name.
/// </summary>
public enum TrackingEventSub1
{
	changed_guid,
	cloud_sync,
	dialog,
	download_time,
	download_update,
	email,
	error,
	error_dialog,
	fb_connect,
	force_odds,
	memory_warning,
	memory_warning_startup,
	migration,
	rate,
	sms,
	startup_time,
	vip_points,
}
