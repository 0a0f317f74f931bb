using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Base of the windows that cover the screen (dialogs, coin store, paytable, VIP, ...). A window is
/// created from its prefab, fills itself in, and calls DoneLoading when it is ready: it then
/// registers as UiManager's current window (state FullScreenWindow), dims the screen and plays its
/// transition in. Hide asks Advance first (a window may use the request to move on instead of
/// closing), then plays the transition out, hands the screen back to the state it opened over,
/// runs the close callbacks and destroys the window.
/// </summary>
public class FullScreenWindow : MonoBehaviour, iWindow
{
	/// <summary>
	/// scale grows the window from _expandFromPosition (or in place), flip turns it about its
	/// vertical axis, slide moves it up from below the screen, none shows it at once.
	/// </summary>
	public enum TransitionType
	{
		scale,
		flip,
		slide,
		none
	}

	private const float TRANSITION_TIME = 0.3f;
	private const float BLACK_ALPHA = 0.8f;

	#region Open windows
	/// <summary>
	/// A window starts showing over the screen (UiManager enters the FullScreenWindow state).
	/// </summary>
	public static event Action<iWindow> _onOtherWindowOpening;

	/// <summary>
	/// The last open window is gone (UiManager goes back to the state the windows opened over).
	/// </summary>
	public static event Action _onOtherWindowClosed;

	/// <summary>
	/// Clicks cached while windows are open; they run once the last window has gone.
	/// </summary>
	public static Action _lastWindowHidingCallback;

	/// <summary>
	/// Where the next window to wake grows from; the window takes it over and clears it.
	/// </summary>
	public static Transform _sExpandFromPosition;

	// Windows shown, the topmost last, and windows playing their way out.
	private static List<iWindow> _sShownWindows = new List<iWindow>();
	private static List<iWindow> _sHidingWindows = new List<iWindow>();

	public static void AddLastWindowHidingCallback(Action cb)
	{
		_lastWindowHidingCallback += cb;
	}

	/// <summary>
	/// Registers a window that starts showing: it becomes UiManager's current window. With
	/// checkWindowLogic the lobby bars are disabled and the top bar goes under or stays above the
	/// dim as the window asks.
	/// </summary>
	public static void WindowIsShowing(iWindow window, bool checkWindowLogic = true)
	{
		PruneGoneWindows();
		_sHidingWindows.Remove(window);
		_sShownWindows.Remove(window);
		_sShownWindows.Add(window);

		UiManager.instance._currentFullScreenWindow = window;
		if (checkWindowLogic)
		{
			UiManager.instance.UpdateUIButtonStatusToWindow(window);
			UiManager.instance.SetTopBarCanGreyOut(!window.StillShowTopBar());
		}

		if (_onOtherWindowOpening != null)
		{
			_onOtherWindowOpening(window);
		}
	}

	/// <summary>
	/// A window starts its way out. The next shown window, if any, becomes the current one; the
	/// last one stays current until it is hidden, so the back key still reaches it.
	/// </summary>
	public static void WindowIsHiding(iWindow window)
	{
		PruneGoneWindows();
		if (!_sShownWindows.Remove(window))
		{
			return;
		}
		_sHidingWindows.Add(window);

		if (_sShownWindows.Count > 0)
		{
			iWindow top = _sShownWindows[_sShownWindows.Count - 1];
			UiManager.instance._currentFullScreenWindow = top;
			UiManager.instance.SetTopBarCanGreyOut(!top.StillShowTopBar());
		}
		else
		{
			UiManager.instance.SetTopBarCanGreyOut(true);
		}
	}

	/// <summary>
	/// A window has gone. When it was the last one, UiManager gets its screen back and the clicks
	/// cached meanwhile run (cleared first, so one that caches itself again waits for the next
	/// window).
	/// </summary>
	public static void WindowIsHidden(iWindow window)
	{
		_sShownWindows.Remove(window);
		_sHidingWindows.Remove(window);
		PruneGoneWindows();

		if (_sShownWindows.Count > 0)
		{
			UiManager.instance._currentFullScreenWindow = _sShownWindows[_sShownWindows.Count - 1];
			return;
		}

		if (_sHidingWindows.Count > 0)
		{
			UiManager.instance._currentFullScreenWindow = _sHidingWindows[_sHidingWindows.Count - 1];
			return;
		}

		UiManager.instance._currentFullScreenWindow = null;

		if (_onOtherWindowClosed != null)
		{
			_onOtherWindowClosed();
		}

		if (_lastWindowHidingCallback != null)
		{
			Action callbacks = _lastWindowHidingCallback;
			_lastWindowHidingCallback = null;
			callbacks();
		}
	}

	/// <summary>
	/// Closes every shown window without asking it (Advance) and drops the cached clicks.
	/// </summary>
	public static void HideAllWindows()
	{
		PruneGoneWindows();
		foreach (iWindow window in _sShownWindows.ToArray())
		{
			FullScreenWindow fullScreenWindow = window as FullScreenWindow;
			if (fullScreenWindow != null)
			{
				fullScreenWindow.Hide(true, false);
			}
			else
			{
				window.Hide();
			}
		}
	}

	/// <summary>
	/// Forgets windows whose objects were destroyed without closing.
	/// </summary>
	private static void PruneGoneWindows()
	{
		_sShownWindows.RemoveAll(IsGone);
		_sHidingWindows.RemoveAll(IsGone);
	}

	private static bool IsGone(iWindow window)
	{
		UnityEngine.Object unityObject = window as UnityEngine.Object;
		return window == null || (unityObject != null && unityObject == null);
	}
	#endregion

	#region Settings
	[NonSerialized]
	public Transform _expandFromPosition;
	public TransitionType _transitionIn = TransitionType.scale;
	public TransitionType _transitionOut = TransitionType.scale;
	public bool _playOpenCloseSounds = true;
	public bool _closeFromBlackClick = true;
	public bool _stillShowTopBar = false;
	#endregion

	#region State
	[NonSerialized]
	public bool _shown;
	[NonSerialized]
	public bool _inStateTransition;
	protected float _windowOpenTime;

	private bool _hiding;
	private bool _closed;
	private bool _runPendingActions = true;
	private event Action _onClose;

	private Transform _t;
	private Vector3 _restScale;
	private Vector3 _restPosition;
	private Quaternion _restRotation;
	private Tweener _moveTween;
	private Tweener _transitionTween;
	#endregion

	public virtual void Awake()
	{
		_t = transform;

		_expandFromPosition = _sExpandFromPosition;
		_sExpandFromPosition = null;
	}

	/// <summary>
	/// Windows call DoneLoading once they are filled in (most from Start, some from their data
	/// setter), which shows them.
	/// </summary>
	public virtual void Start()
	{
	}

	#region Hooks
	protected virtual void BeforeShow()
	{
	}

	protected virtual void AfterShow()
	{
	}

	protected virtual void BeforeClose()
	{
	}

	/// <summary>
	/// Asked before an ordinary Hide: true means the request was used up (the window moved on or
	/// cannot close now) and the window stays. By default a window closes unless it is in the middle
	/// of a transition.
	/// </summary>
	protected virtual bool Advance()
	{
		return _inStateTransition;
	}
	#endregion

	#region Showing
	/// <summary>
	/// Shows the window. Later calls (a dialog changing its contents) leave it as it is.
	/// </summary>
	public void DoneLoading()
	{
		if (_shown || _hiding || _closed)
		{
			return;
		}

		_shown = true;
		_windowOpenTime = Time.time;

		WindowIsShowing(this);

		BeforeShow();

		UiManager.instance.SetBlackStatus(true, true, TRANSITION_TIME, 0f, BLACK_ALPHA);
		PlayOpenCloseSound();

		_inStateTransition = true;
		_restScale = _t.localScale;
		_restPosition = _t.position;
		_restRotation = _t.localRotation;
		PlayTransition(_transitionIn, true, ShowComplete);
	}

	private void ShowComplete()
	{
		_inStateTransition = false;
		AfterShow();
	}

	public bool Shown()
	{
		return _shown;
	}

	public bool IsShown()
	{
		return _shown;
	}
	#endregion

	#region Hiding
	public virtual void Hide()
	{
		Hide(false, true);
	}

	/// <summary>
	/// Closes the window with its transition out. Without overrideAdvance the window is asked first
	/// (Advance). Without runPendingActions its close callbacks and the cached clicks are dropped.
	/// </summary>
	public virtual void Hide(bool overrideAdvance = false, bool runPendingActions = true)
	{
		if (!_shown || _hiding || _closed)
		{
			return;
		}

		if (!overrideAdvance && Advance())
		{
			return;
		}

		BeginHide(runPendingActions);
		PlayTransition(_transitionOut, false, FinishHide);
	}

	/// <summary>
	/// Closes the window at once, without asking it and without a transition. A window still
	/// loading is simply destroyed.
	/// </summary>
	public void HideImmediately()
	{
		if (_closed)
		{
			return;
		}

		if (!_shown && !_hiding)
		{
			_closed = true;
			Destroy(gameObject);
			return;
		}

		if (!_hiding)
		{
			// Through Hide, so the windows' own Hide overrides still run.
			_transitionOut = TransitionType.none;
			Hide(true);
			return;
		}

		KillTweens();
		FinishHide();
	}

	/// <summary>
	/// Hides with the transition when the window is up and still; while it is loading or in a
	/// transition it is hidden at once.
	/// </summary>
	public void HideOrHideImmediately(bool overrideAdvance = false)
	{
		if (_shown && !_inStateTransition)
		{
			Hide(overrideAdvance);
		}
		else
		{
			HideImmediately();
		}
	}

	/// <summary>
	/// The close buttons of the windows: an ordinary close request.
	/// </summary>
	public void CloseButtonOnClick()
	{
		Hide();
	}

	private void BeginHide(bool runPendingActions)
	{
		KillTweens();
		_shown = false;
		_hiding = true;
		_inStateTransition = true;
		_runPendingActions = runPendingActions;

		BeforeClose();
		PlayOpenCloseSound();

		WindowIsHiding(this);
		if (_sShownWindows.Count == 0)
		{
			UiManager.instance.SetBlackStatus(false, true, TRANSITION_TIME, 0f, BLACK_ALPHA);
		}
	}

	private void FinishHide()
	{
		if (_closed)
		{
			return;
		}
		_closed = true;
		_hiding = false;
		_inStateTransition = false;

		if (!_runPendingActions)
		{
			_lastWindowHidingCallback = null;
		}
		WindowIsHidden(this);

		if (_runPendingActions && _onClose != null)
		{
			Action callbacks = _onClose;
			_onClose = null;
			callbacks();
		}

		Destroy(gameObject);
	}

	public void AddOnCloseCallback(Action cb)
	{
		_onClose += cb;
	}

	public void RemoveOnCloseCallback(Action cb)
	{
		_onClose -= cb;
	}

	public bool CanCloseFromBlackClick()
	{
		return _closeFromBlackClick;
	}

	public bool StillShowTopBar()
	{
		return _stillShowTopBar;
	}
	#endregion

	#region Buttons
	/// <summary>
	/// Turns every button of the window on or off (e.g. while a purchase is running).
	/// </summary>
	public void SetButtonStatus(bool status)
	{
		UnityEngine.UI.Button[] buttons = GetComponentsInChildren<UnityEngine.UI.Button>(true);
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].interactable = status;
		}

		tk2dButton[] tk2dButtons = GetComponentsInChildren<tk2dButton>(true);
		for (int i = 0; i < tk2dButtons.Length; i++)
		{
			tk2dButtons[i].enabled = status;
		}
	}
	#endregion

	#region Transitions
	private void PlayOpenCloseSound()
	{
		if (_playOpenCloseSounds)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideClosedOut, 0, 1, null, null, 0, 1, 0, null,
				AudioPlayer.SoundGroup.Important);
		}
	}

	/// <summary>
	/// Moves the window between its resting pose (taken when it started showing) and its hidden
	/// pose for the transition type, then calls done.
	/// </summary>
	private void PlayTransition(TransitionType type, bool showing, Action done)
	{
		switch (type)
		{
			case TransitionType.scale:
			{
				Vector3 hiddenPosition = _restPosition;
				if (_expandFromPosition != null)
				{
					hiddenPosition = new Vector3(_expandFromPosition.position.x, _expandFromPosition.position.y, _restPosition.z);
				}

				if (showing)
				{
					_t.localScale = Vector3.zero;
					_t.position = hiddenPosition;
				}
				_moveTween = HOTween.To(_t, TRANSITION_TIME, new TweenParms()
					.Prop("position", showing ? _restPosition : hiddenPosition)
					.Ease(showing ? EaseType.EaseOutCubic : EaseType.EaseInCubic));
				_transitionTween = HOTween.To(_t, TRANSITION_TIME, new TweenParms()
					.Prop("localScale", showing ? _restScale : Vector3.zero)
					.Ease(showing ? EaseType.EaseOutBack : EaseType.EaseInCubic)
					.OnComplete(() => done()));
				break;
			}
			case TransitionType.flip:
			{
				Quaternion edgeOn = _restRotation * Quaternion.Euler(0f, 90f, 0f);
				if (showing)
				{
					_t.localRotation = edgeOn;
				}
				_transitionTween = HOTween.To(_t, TRANSITION_TIME, new TweenParms()
					.Prop("localRotation", showing ? _restRotation : edgeOn)
					.Ease(showing ? EaseType.EaseOutCubic : EaseType.EaseInCubic)
					.OnComplete(() => done()));
				break;
			}
			case TransitionType.slide:
			{
				Vector3 belowScreen = _restPosition - new Vector3(0f, Screen.height, 0f);
				if (showing)
				{
					_t.position = belowScreen;
				}
				_transitionTween = HOTween.To(_t, TRANSITION_TIME, new TweenParms()
					.Prop("position", showing ? _restPosition : belowScreen)
					.Ease(showing ? EaseType.EaseOutCubic : EaseType.EaseInCubic)
					.OnComplete(() => done()));
				break;
			}
			default:
				done();
				break;
		}
	}

	private void KillTweens()
	{
		if (_moveTween != null)
		{
			_moveTween.Kill();
			_moveTween = null;
		}

		if (_transitionTween != null)
		{
			_transitionTween.Kill();
			_transitionTween = null;
		}
	}
	#endregion
}
