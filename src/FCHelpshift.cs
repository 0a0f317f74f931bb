using System;
using System.Text;

/// <summary>
/// The game's side of customer support: the FAQ and the conversation with support, tagged with
/// where the player came from and the player's ids, and the count of unread support replies (for
/// the badges). The support SDK here keeps only the player's id, so the FAQ and conversation
/// requests are written to the log with what they would send.
/// </summary>
public class FCHelpshift
{
	public static FCHelpshift instance;

	/// <summary>The support SDK.</summary>
	public Helpshift.HelpshiftSdk _support;

	/// <summary>Gets the unread count each time the SDK reports a fresh one.</summary>
	public Action<int> _onGetNotificationCount;

	public FCHelpshift()
	{
		instance = this;
		_support = Helpshift.HelpshiftSdk.getInstance();
	}

	/// <summary>Opens the FAQ; context1/context2 say where from (screen, button).</summary>
	public void onShowFAQsClick(string context1, string context2)
	{
		FC.Debug.Log(string.Format("FCHelpshift: FAQ from {0}/{1}: {2}", context1, context2, MetadataText(context1, context2)));
	}

	/// <summary>Opens a conversation with support; errorText/extraText go along with it.</summary>
	public void ShowConversation(string errorText, string extraText)
	{
		FC.Debug.Log("FCHelpshift: conversation: " + MetadataText(errorText, extraText));
	}

	/// <summary>The player's ids and state, filed with each support request.</summary>
	private string MetadataText(string info1, string info2)
	{
		StringBuilder text = new StringBuilder();
		text.AppendFormat("deviceId={0} ", HelperMethods.DeviceId);
		text.AppendFormat("version={0} ", AppVersion.fullVersion);
		text.AppendFormat("os={0} ", HelperMethods.OperatingSystem);
		if (DataPersister.instance != null && DataPersister.instance._data != null)
		{
			PersistedData pd = DataPersister.instance._data;
			text.AppendFormat("guid={0} ", pd.guid);
			text.AppendFormat("fbUserId={0} ", pd.fbUserId);
			text.AppendFormat("level={0} ", pd.xpLevel);
			text.AppendFormat("coins={0} ", pd.numCoins);
		}
		if (info1 != null)
		{
			text.AppendFormat("info1={0} ", info1);
		}
		if (info2 != null)
		{
			text.AppendFormat("info2={0} ", info2);
		}
		return text.ToString().TrimEnd();
	}
}
