using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A full-screen "pick one" window, such as the free-spins option pick. Show opens it and starts
/// listening to its OptionPickScreenButtons; the first tap on one fires OnOptionSelect and ends
/// the pick (_isRunning goes false). Hide shrinks it away over _hideTime and runs the close
/// callbacks; a pick is needed, so a tap on the dim does not close it.
/// </summary>
public class OptionPickScreen : MonoBehaviour, iWindow
{
	public event Action<OptionPickScreenButton> OnOptionSelect;

	public float _hideTime = 0.5f;

	public bool _isRunning { get; private set; }

	private OptionPickScreenButton[] _buttons;
	private event Action _onClose;
	private bool _hidden;

	public void Show()
	{
		gameObject.SetActive(true);
		_buttons = GetComponentsInChildren<OptionPickScreenButton>();
		foreach (OptionPickScreenButton button in _buttons)
		{
			button.OnClick += ButtonOnClick;
		}
		_isRunning = true;
	}

	private void ButtonOnClick(OptionPickScreenButton button)
	{
		if (!_isRunning)
		{
			return;
		}
		_isRunning = false;

		foreach (OptionPickScreenButton b in _buttons)
		{
			b.OnClick -= ButtonOnClick;
		}
		if (OnOptionSelect != null)
		{
			OnOptionSelect(button);
		}
	}

	#region iWindow

	/// <summary>
	/// Closing without a pick (e.g. the back key) also ends the pick, with nothing selected.
	/// </summary>
	public void Hide()
	{
		if (_hidden)
		{
			return;
		}
		_hidden = true;
		_isRunning = false;
		StartCoroutine(HideCor());
	}

	private IEnumerator HideCor()
	{
		Transform t = transform;
		Vector3 scale = t.localScale;
		for (float elapsed = 0f; elapsed < _hideTime; elapsed += Time.deltaTime)
		{
			t.localScale = scale * (1f - elapsed / _hideTime);
			yield return null;
		}
		Close();
	}

	private void Close()
	{
		gameObject.SetActive(false);
		if (_onClose != null)
		{
			_onClose();
		}
	}

	public void AddOnCloseCallback(Action cb)
	{
		_onClose += cb;
	}

	public bool CanCloseFromBlackClick()
	{
		return false;
	}

	public bool StillShowTopBar()
	{
		return false;
	}

	#endregion
}
