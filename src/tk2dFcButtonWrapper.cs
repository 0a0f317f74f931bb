using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The game's handle on one of its buttons, a tk2d button or a uGUI button on the same object. The
/// button itself takes the taps; Enabled turns the whole button (and this handle) on or off,
/// Interactable greys it out, and Show pops it in or out.
/// </summary>
public class tk2dFcButtonWrapper : MonoBehaviour
{
	private tk2dButton _tk2dButton;
	private UnityEngine.UI.Button _button;
	private bool _found;
	private bool _interactable = true;
	private Vector3 _shownScale;
	private Tweener _showTween;

	/// <summary>
	/// Off, the button takes no taps, and anything that asks this handle whether it is enabled
	/// (e.g. the spin) gets no.
	/// </summary>
	public bool Enabled
	{
		set
		{
			FindButton();
			enabled = value;
			if (_tk2dButton != null)
			{
				_tk2dButton.enabled = value && _interactable;
			}
			if (_button != null)
			{
				_button.enabled = value;
			}
		}
	}

	/// <summary>
	/// Off, the button shows greyed out and takes no taps, while staying enabled.
	/// </summary>
	public bool Interactable
	{
		set
		{
			FindButton();
			_interactable = value;
			if (_button != null)
			{
				_button.interactable = value;
			}
			if (_tk2dButton != null)
			{
				_tk2dButton.enabled = value && enabled;
			}
		}
	}

	void Awake()
	{
		FindButton();
	}

	/// <summary>
	/// Shows or hides the button: at once with no time, or by scaling it up from nothing (down to
	/// nothing) over the time.
	/// </summary>
	public void Show(bool show, float time)
	{
		FindButton();
		if (_showTween != null)
		{
			_showTween.Kill();
			_showTween = null;
		}

		if (time <= 0f)
		{
			transform.localScale = _shownScale;
			gameObject.SetActive(show);
			return;
		}

		if (show)
		{
			if (!gameObject.activeSelf)
			{
				transform.localScale = Vector3.zero;
				gameObject.SetActive(true);
			}
			_showTween = HOTween.To(transform, time, new TweenParms()
				.Prop("localScale", _shownScale)
				.Ease(EaseType.EaseOutBack));
		}
		else
		{
			_showTween = HOTween.To(transform, time, new TweenParms()
				.Prop("localScale", Vector3.zero)
				.Ease(EaseType.EaseInCubic)
				.OnComplete(() =>
				{
					gameObject.SetActive(false);
					transform.localScale = _shownScale;
				}));
		}
	}

	private void FindButton()
	{
		if (_found)
		{
			return;
		}
		_found = true;

		_tk2dButton = GetComponent<tk2dButton>();
		_button = GetComponent<UnityEngine.UI.Button>();
		_shownScale = transform.localScale;
	}
}
