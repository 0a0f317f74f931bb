using UnityEngine;

/// <summary>
/// Shown when the server says this player's game is in use on another device. The server calls are
/// locked meanwhile; the player's one way on is to take the game back to this device, which
/// registers the guid here again (RemoteSaves.RegisterGuid unlocks the calls) and then closes the
/// dialog.
/// </summary>
public class DeviceGuidConflictDialog : FullScreenWindow
{
	public static DeviceGuidConflictDialog instance;

	public TextBoxProxy _messageText;
	public GameObject _playHereButton;

	private bool _registering;
	private bool _registered;

	public override void Awake()
	{
		instance = this;
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		_messageText.text = "Your game is being played on another device. Play it on this device instead?";
		DoneLoading();
	}

	public void PlayHereButtonClicked()
	{
		if (_registering)
		{
			return;
		}
		_registering = true;
		_playHereButton.SetActive(false);
		_messageText.text = "Moving your game to this device...";

		RemoteSaves.instance.RegisterGuid(OnGuidRegistered);
	}

	private void OnGuidRegistered()
	{
		_registered = true;
		Hide(true);
	}

	/// <summary>
	/// Until the guid is registered here the dialog cannot be closed (back key, the dim).
	/// </summary>
	protected override bool Advance()
	{
		return _inStateTransition || !_registered;
	}
}
