using UnityEngine;

/// <summary>
/// Both getters reach Android APIs through JNI and return null on any exception instead of
/// throwing.
/// </summary>
public static class AdjustExtension
{
	public static string AdvertisingId
	{
		get {
			try
			{
				var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				var advertisingClient = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
				// getAdvertisingIdInfo needs a Context, so the current activity is passed.
				var adInfo = advertisingClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
				return adInfo.Call<string>("getId").ToString();
			}
			catch
			{
				return null;
			}
		}
	}

	public static string AndroidId
	{
		get {
			try
			{
				var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				var contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
				var secure = new AndroidJavaObject("android.provider.Settings$Secure");
				// getString is static, so the Settings$Secure instance only serves as the handle
				// for CallStatic.
				return secure.CallStatic<string>("getString", contentResolver, "android_id");
			}
			catch
			{
				return null;
			}
		}
	}

}
