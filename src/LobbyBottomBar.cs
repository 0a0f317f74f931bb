using System;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The lobby's bottom bar. It slides down out of the screen when a machine is entered and back up
/// in the lobby, and tells its listeners when either slide ends. Its buttons join UiManager's lobby
/// buttons, and its slots are places the custom layout puts HUD parts in.
/// </summary>
public class LobbyBottomBar : MonoBehaviour
{
	public static LobbyBottomBar instance;

	public tk2dFcButtonWrapper[] _buttons;
	public Transform[] _uiSlots;

	public event Action _onHideComplete;
	public event Action _onShowComplete;

	private const float SLIDE_TIME = 0.5f;

	private Vector3 _shownPosition;
	private Tweener _slideTween;

	void Awake()
	{
		instance = this;
		_shownPosition = transform.localPosition;
	}

	public void Show()
	{
		Slide(_shownPosition, EaseType.EaseOutCubic, () =>
		{
			if (_onShowComplete != null)
			{
				_onShowComplete();
			}
		});
	}

	public void Hide()
	{
		Slide(_shownPosition - new Vector3(0f, Screen.height, 0f), EaseType.EaseInCubic, () =>
		{
			if (_onHideComplete != null)
			{
				_onHideComplete();
			}
		});
	}

	/// <summary>
	/// Signs the player in with Facebook; refer names the button that asked.
	/// </summary>
	public void ConnectToFB(string refer)
	{
		FC.Debug.Log("LobbyBottomBar.ConnectToFB: from " + refer);
		SocialNetworkFacebook.FacebookLogin(null, null, false);
	}

	private void Slide(Vector3 target, EaseType ease, Action done)
	{
		if (_slideTween != null)
		{
			_slideTween.Kill();
		}

		_slideTween = HOTween.To(transform, SLIDE_TIME, new TweenParms()
			.Prop("localPosition", target)
			.Ease(ease)
			.OnComplete(() =>
			{
				_slideTween = null;
				done();
			}));
	}
}
