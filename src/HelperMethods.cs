using System;
using System.Text;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Small helpers shared by the whole game: the device id, text and byte conversions, JSON parsing,
/// delayed calls, layers, time stamps and the separators the tuning texts are split with.
/// </summary>
public static class HelperMethods
{
	#region separators
	public static readonly string[] SPLIT_NEWLINES = { "\r\n", "\n", "\r" };
	public static readonly char[] SPLIT_TAB = { '\t' };
	public static readonly char[] SPLIT_COMMA = { ',' };
	/// <summary>Splits on commas and on spaces, so "1, 2 3" gives three parts.</summary>
	public static readonly char[] SPLIT_COMMA_SPACE = { ',', ' ' };
	public static readonly char[] SPLIT_STAR = { '*' };
	public static readonly char[] SPLIT_COLON = { ':' };
	#endregion

	private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private static string _deviceId;

	#region device
	/// <summary>
	/// The id the server knows this device by: "i-" and the device's identifier on iOS, "a-" and
	/// the identifier elsewhere (Android).
	/// </summary>
	public static string DeviceId
	{
		get
		{
			if (_deviceId == null)
			{
				string prefix = Application.platform == RuntimePlatform.IPhonePlayer ? "i-" : "a-";
				_deviceId = prefix + SystemInfo.deviceUniqueIdentifier;
			}
			return _deviceId;
		}
	}

	/// <summary>The operating system as the device reports it (name and version).</summary>
	public static string OperatingSystem
	{
		get { return SystemInfo.operatingSystem; }
	}

	/// <summary>The platform name the asset bundles are built and named for.</summary>
	public static string Platform
	{
		get { return Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android"; }
	}

	public static bool IsApplicationPlaying()
	{
		return Application.isPlaying;
	}
	#endregion

	#region bytes and text
	/// <summary>The string's UTF-16 code units as bytes (two a character, low byte first).</summary>
	public static byte[] GetBytes(string str)
	{
		return Encoding.Unicode.GetBytes(str);
	}

	/// <summary>The reverse of GetBytes.</summary>
	public static string GetString(byte[] bytes)
	{
		return Encoding.Unicode.GetString(bytes);
	}

	public static byte[] GetBytesUtf8(string str)
	{
		return Encoding.UTF8.GetBytes(str);
	}

	public static string GetStringUtf8(byte[] bytes)
	{
		return Encoding.UTF8.GetString(bytes);
	}

	public static string ToBase64(byte[] bytes)
	{
		return Convert.ToBase64String(bytes);
	}

	/// <summary>The UTF-8 bytes of the string, in Base64.</summary>
	public static string Base64Encode(string str)
	{
		return ToBase64(GetBytesUtf8(str));
	}

	/// <summary>The decoded bytes, or null when the text is not valid Base64.</summary>
	public static byte[] Base64DecodeIntoBytes(string base64)
	{
		try
		{
			return Convert.FromBase64String(base64);
		}
		catch (FormatException e)
		{
			FC.Debug.LogWarning("Base64DecodeIntoBytes: " + e.Message);
			return null;
		}
	}

	/// <summary>The parsed object, or the type's default (null) when the text does not parse.</summary>
	public static T ParseJson<T>(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return default(T);
		}
		try
		{
			return JsonReader.Deserialize<T>(json);
		}
		catch (Exception e)
		{
			FC.Debug.LogWarning("ParseJson<" + typeof(T).Name + "> failed: " + e.Message);
			return default(T);
		}
	}
	#endregion

	#region time
	/// <summary>A date is set when it is not the default (minimum) date.</summary>
	public static bool IsSet(DateTime date)
	{
		return date.IsSet();
	}

	/// <summary>Seconds since 1970-01-01 UTC.</summary>
	public static double ConvertToUnixTimestamp(DateTime date)
	{
		return (date.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
	}

	/// <summary>Runs the action after delay seconds of game time, on Brain's coroutine.</summary>
	public static void CallAfterDelay(Action action, float delay)
	{
		Brain.instance.StartCoroutine(Brain.instance.CallWithDelay(action, delay));
	}
	#endregion

	#region objects
	/// <summary>Puts the object and, when recursive, all its children on the layer.</summary>
	public static void ChangeLayer(GameObject go, int layer, bool recursive = true)
	{
		go.layer = layer;
		if (!recursive)
		{
			return;
		}
		foreach (Transform child in go.transform)
		{
			ChangeLayer(child.gameObject, layer, true);
		}
	}

	public static void ChangeLayer(GameObject go, string layerName)
	{
		ChangeLayer(go, LayerMask.NameToLayer(layerName), true);
	}

	/// <summary>Shuffles the array in place (Fisher-Yates) with Brain's generator.</summary>
	public static void Shuffle<T>(T[] array)
	{
		array.Shuffle(Brain.instance._rnd);
	}
	#endregion

	#region game
	/// <summary>
	/// Called once the player's guid is known for this launch (loaded, or just given by the
	/// server): support requests are filed under it and the user tracking data is uploaded.
	/// </summary>
	public static void LaunchedGameAndGuidHasBeenSet(string guid)
	{
		FC.Debug.Log("LaunchedGameAndGuidHasBeenSet: " + guid);
		Helpshift.HelpshiftSdk.getInstance().setUserIdentifier(guid);
		RemoteSaves.instance.UploadUserTrackingData();
	}

	/// <summary>The id of the machine being played, or "Lobby" outside a machine.</summary>
	public static string CurrentSlotMachineName
	{
		get
		{
			if (UiManager.instance != null && UiManager.instance.InSlotMachine && SlotMachine.instance != null)
			{
				return SlotMachine.instance._id;
			}
			return "Lobby";
		}
	}

	/// <summary>
	/// The machine the player played last, if it is still in the lobby; otherwise the last theme
	/// of the lobby's list that the player may play (unlocked, by a promo or by VIP), or the
	/// first theme when none is.
	/// </summary>
	public static string GetLastMachineOrHighestPlayable()
	{
		SlotMachineLobbyConfig[] themes = GameSettings.instance._themes;
		string last = DataPersister.instance._log.lastSlotMachine;
		if (last.IsNotEmpty())
		{
			foreach (SlotMachineLobbyConfig theme in themes)
			{
				if (theme._id == last)
				{
					return last;
				}
			}
		}

		PersistedData pd = DataPersister.instance._data;
		for (int i = themes.Length - 1; i >= 0; i--)
		{
			string id = themes[i]._id;
			if (themes[i]._TagType == ThemeSelectorTags.TagType.ComingSoon)
			{
				continue;
			}
			if ((pd.unlockedMachines != null && pd.unlockedMachines.Contains(id))
				|| PromoManager.instance.IsThemeUnlocked(id)
				|| Brain.instance._vipManagerModel._allThemesUnlocked)
			{
				return id;
			}
		}
		return themes.Length > 0 ? themes[0]._id : null;
	}
	#endregion
}
