// Stand-in for the device plug-in (EtceteraAndroid, global as the game names it): the device's
// review prompt, alerts and e-mail/SMS composers. It logs what it was asked and lets the game go on;
// nobody answers the prompts, so no button events follow. Opening the store's review page sends the
// game to the background, as the store app comes up, and the player comes straight back.
using UnityEngine;

public static class EtceteraAndroid
{
	public static void showAlert(string title, string message, string positiveButton)
	{
		Debug.Log(string.Format("EtceteraAndroid.showAlert: title({0}) message({1}) button({2})", title, message, positiveButton));
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
	{
		Debug.Log(string.Format("EtceteraAndroid.showEmailComposer: to({0}) subject({1}) html({2}) text({3})", toAddress, subject, isHTML, text));
	}

	/// <summary>The stand-in device has an SMS composer (it logs the message).</summary>
	public static bool isSMSComposerAvailable()
	{
		return true;
	}

	public static void showSMSComposer(string body)
	{
		Debug.Log(string.Format("EtceteraAndroid.showSMSComposer: body({0})", body));
	}

	public static void askForReviewNow(string title, string message, bool isPortrait)
	{
		Debug.Log(string.Format("EtceteraAndroid.askForReviewNow: title({0}) message({1}) flag({2})", title, message, isPortrait));
	}

	public static void openReviewPageInPlayStore(bool flag)
	{
		Debug.Log(string.Format("EtceteraAndroid.openReviewPageInPlayStore: flag({0})", flag));
		UnityEngine.StandIn.Player.RunNextFrame(() =>
		{
			UnityEngine.StandIn.Player.Pause(true);
			UnityEngine.StandIn.Player.Pause(false);
		});
	}
}
