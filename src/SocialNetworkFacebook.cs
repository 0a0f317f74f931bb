using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The player's link to the social network: starts the SDK once the save is loaded, signs the
/// player in on request and, once signed in, gives DataPersister the player's social id (which
/// registers it with the game's server).
/// </summary>
public static class SocialNetworkFacebook
{
	/// <summary>What the game's server knows about another player of the social network.</summary>
	public class SocialUserData
	{
	}

	private static readonly List<string> READ_PERMISSIONS = new List<string> { "public_profile", "user_friends" };

	public static bool _loggedIn;
	private static bool _initStarted;
	private static bool _loggingIn;

	/// <summary>The signed-in player's social id, or null.</summary>
	public static string UserId
	{
		get
		{
			AccessToken token = AccessToken.CurrentAccessToken;
			return token != null ? token.UserId : null;
		}
	}

	/// <summary>Starts the SDK (once); a session still open from before is picked up.</summary>
	public static void FacebookInit()
	{
		if (_initStarted)
		{
			return;
		}
		_initStarted = true;
		FB.Init(OnInitComplete);
	}

	private static void OnInitComplete()
	{
		FC.Debug.Log("SocialNetworkFacebook: initialized, logged in: " + FB.IsLoggedIn);
		if (FB.IsLoggedIn)
		{
			OnLoggedIn();
		}
	}

	/// <summary>
	/// Signs the player in. onSuccess runs once signed in; onFail gets the reason when the login
	/// is cancelled or fails. silent logs a failure only; otherwise the player is told.
	/// </summary>
	public static void FacebookLogin(Action onSuccess, Action<string> onFail, bool silent)
	{
		if (_loggedIn)
		{
			if (onSuccess != null)
			{
				onSuccess();
			}
			return;
		}
		if (_loggingIn)
		{
			return;
		}

		if (!FB.IsInitialized)
		{
			// The SDK comes up first; the login follows.
			_initStarted = true;
			FB.Init(() => FacebookLogin(onSuccess, onFail, silent));
			return;
		}

		_loggingIn = true;
		FB.LogInWithReadPermissions(READ_PERMISSIONS, (ILoginResult result) =>
		{
			_loggingIn = false;
			if (FB.IsLoggedIn && !result.Cancelled && string.IsNullOrEmpty(result.Error))
			{
				OnLoggedIn();
				if (onSuccess != null)
				{
					onSuccess();
				}
				return;
			}

			string reason = result.Cancelled ? "cancelled" : result.Error;
			FC.Debug.Log("SocialNetworkFacebook: login failed: " + reason);
			if (!silent && !result.Cancelled)
			{
				Brain.instance.ShowGenericInfoMessage("Could not connect to the social network. Please try again later.");
			}
			if (onFail != null)
			{
				onFail(reason);
			}
		});
	}

	private static void OnLoggedIn()
	{
		_loggedIn = true;
		string userId = UserId;
		FC.Debug.Log("SocialNetworkFacebook: logged in as " + userId);
		if (DataPersister.instance._FacebookUserId != userId)
		{
			// A newly linked id may already hold a game on the server; that game is then offered
			// beside this one in the cloud-sync compare dialog.
			UiManager._facebookConnectedCloudSync = 2;
			DataPersister.instance._FacebookUserId = userId;
		}
		FB.API("/me?fields=first_name", HttpMethod.GET, OnGotProfile);
	}

	private static void OnGotProfile(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null)
		{
			FC.Debug.Log("SocialNetworkFacebook: no profile: " + result.Error);
			return;
		}
		object firstName;
		if (result.ResultDictionary.TryGetValue("first_name", out firstName) && firstName is string)
		{
			DataPersister.instance._log.firstName = (string)firstName;
		}
	}

	/// <summary>
	/// Lets the screen turn to portrait (for the system's composer windows, which are laid out for
	/// it) until the game comes back to the front.
	/// </summary>
	public static void SetPortraitEnabled()
	{
		Screen.autorotateToPortrait = true;
		BrainForPausing.instance.AddBackFromPauseCallback(DisablePortrait);
	}

	private static void DisablePortrait()
	{
		BrainForPausing.instance.RemoveBackFromPauseCallback(DisablePortrait);
		Screen.autorotateToPortrait = false;
	}
}
