using System;
using System.Collections.Generic;

/// <summary>
/// The game's side of customer support: the FAQ and the conversation with support, handed to the
/// support SDK tagged with where the player came from and the player's ids, and the count of
/// unread support replies (for the badges).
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
		_support.showFAQs(Metadata(context1, context2));
	}

	/// <summary>Opens a conversation with support; errorText/extraText go along with it.</summary>
	public void ShowConversation(string errorText, string extraText)
	{
		_support.showConversation(Metadata(errorText, extraText));
	}

	/// <summary>The player's ids and state, filed with each support request.</summary>
	private Dictionary<string, object> Metadata(string info1, string info2)
	{
		Dictionary<string, object> metadata = new Dictionary<string, object>();
		metadata["deviceId"] = HelperMethods.DeviceId;
		metadata["version"] = AppVersion.fullVersion;
		metadata["os"] = HelperMethods.OperatingSystem;
		if (DataPersister.instance != null && DataPersister.instance._data != null)
		{
			PersistedData pd = DataPersister.instance._data;
			metadata["guid"] = pd.guid;
			metadata["fbUserId"] = pd.fbUserId;
			metadata["level"] = pd.xpLevel;
			metadata["coins"] = pd.numCoins;
		}
		if (info1 != null)
		{
			metadata["info1"] = info1;
		}
		if (info2 != null)
		{
			metadata["info2"] = info2;
		}
		return metadata;
	}
}
