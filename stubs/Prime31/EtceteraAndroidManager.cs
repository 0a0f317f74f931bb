// Stand-in for the device plug-in's events (EtceteraAndroidManager, global as the game names
// it): what the device reports back from the review prompt and alerts. On the stand-in device nobody
// answers them, so they are never raised.
using System;

public static class EtceteraAndroidManager
{
#pragma warning disable 0067
	public static event Action askForReviewWillOpenMarketEvent;
	public static event Action<string> alertButtonClickedEvent;
	public static event Action alertCancelledEvent;
#pragma warning restore 0067
}
