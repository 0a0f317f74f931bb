using System;
using UnityEngine;

/// <summary>
/// A question with a yes and a no button (or a message with one button when no text is given for
/// no). The answer goes once to the callback given to SetData; closing the dialog any other way
/// (back key, a tap on the dim) answers no.
/// </summary>
public class GenericDialog : FullScreenWindow
{
	public static GenericDialog instance;

	public TextBoxProxy _title;
	public TextBoxProxy _bodyText;
	public TextBoxProxy _yesButtonText;
	public TextBoxProxy _noButtonText;
	public GameObject _noButton;

	private Action<bool> _callback;

	public override void Awake()
	{
		instance = this;
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		DoneLoading();
	}

	public void SetData(string title, string bodyText, Action<bool> callback, string yesButtonText, string noButtonText)
	{
		_title.text = title;
		_bodyText.text = bodyText;
		_callback = callback;

		_yesButtonText.text = yesButtonText;
		if (string.IsNullOrEmpty(noButtonText))
		{
			_noButton.SetActive(false);
		}
		else
		{
			_noButton.SetActive(true);
			_noButtonText.text = noButtonText;
		}
	}

	public void YesButtonClicked()
	{
		Answer(true);
	}

	public void NoButtonClicked()
	{
		Answer(false);
	}

	public override void Hide()
	{
		if (_callback != null)
		{
			Answer(false);
		}
		else
		{
			base.Hide();
		}
	}

	/// <summary>
	/// The callback is cleared before it runs, so it answers at most once.
	/// </summary>
	private void Answer(bool answer)
	{
		Action<bool> callback = _callback;
		_callback = null;

		if (callback != null)
		{
			callback(answer);
		}

		Hide(true);
	}
}
