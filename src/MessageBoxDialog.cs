/*
 * Shows a title and body text. The button id is passed to the optional callback from SetData at
 * most once; closing through Hide sends "cancel". ButtonClicked clears the callback before calling
 * Hide(true), so any later Hide() goes straight to the base hide.
 */
using UnityEngine;
using System;

public class MessageBoxDialog : FullScreenWindow {
	public TextBoxProxy _title1;
	public TextBoxProxy _bodyText;
	public TextBoxProxy _yesButtonText;
	public TextBoxProxy _noButtonText;

	private Action<string> _dialogClosedCb;

	public override void Awake() {
		base.Awake();
	}

	public override void Start() {
		base.Start();
		DoneLoading();
	}

	public void SetData(string title, string bodyText, Action<string> callback = null) {
		_title1.text = title;
		_bodyText.text = bodyText;

		_dialogClosedCb = callback;
	}

	public override void Hide() {
		if (_dialogClosedCb != null) {
			ButtonClicked("cancel");
		}
		else {
			base.Hide();
		}
	}

	public void ButtonClicked(string buttonId) {
		if (_dialogClosedCb != null) {
			_dialogClosedCb(buttonId);
			_dialogClosedCb = null;
		}

		Hide(true);
	}
}
