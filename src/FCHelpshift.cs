using System;
using System.Collections.Generic;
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
		Dictionary<string, object> meta = new Dictionary<string, object>();
		meta["deviceId"] = HelperMethods.DeviceId;
		meta["version"] = AppVersion.fullVersion;
		meta["os"] = HelperMethods.OperatingSystem;
		if (DataPersister.instance != null && DataPersister.instance._data != null)
		{
			PersistedData pd = DataPersister.instance._data;
			meta["guid"] = pd.guid;
			meta["fbUserId"] = pd.fbUserId;
			meta["level"] = pd.xpLevel;
			meta["coins"] = pd.numCoins;
		}
		if (info1 != null)
		{
			meta["info1"] = info1;
		}
		if (info2 != null)
		{
			meta["info2"] = info2;
		}
		StringBuilder text = new StringBuilder();
		foreach (KeyValuePair<string, object> kv in meta)
		{
			text.AppendFormat("{0}={1} ", kv.Key, kv.Value);
		}
		return text.ToString().TrimEnd();
	}
}
