/// <summary>
/// Push notifications on this device: registration, and the token the push service gives back
/// (null until it does), which UserTrackingData reports to the server.
/// </summary>
public static class DeviceNotifs
{
	public static string _pushToken;
	private static bool _registered;

	/// <summary>Asks the device for push notifications (once).</summary>
	public static void RegisterForPushNotifications()
	{
		if (_registered)
		{
			return;
		}
		_registered = true;
		FC.Debug.Log("DeviceNotifs: registered for push notifications; token: " + (_pushToken ?? "none yet"));
	}
}
