using System;

/// <summary>
/// Asks a player in a tournament without a Facebook login to connect, so the leaderboard shows
/// their name and picture. Showing it restarts the tournament's wait before it is offered again.
/// </summary>
public class TournamentIdentityScreen : FullScreenWindow
{
	public override void Awake()
	{
		base.Awake();
		TournamentDataManager.instance._lastTimeShownFacebookConnectDialog = DateTime.Now;
	}

	public override void Start()
	{
		base.Start();
		DoneLoading();
	}

	public void ConnectButtonClicked()
	{
		LobbyBottomBar.instance.ConnectToFB("tournament");
		Hide(true);
	}

	public void LaterButtonClicked()
	{
		Hide();
	}
}
