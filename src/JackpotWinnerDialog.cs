/*
 * Keeps the jackpot winner window open for _forceOpenSeconds after it shows, with the close button
 * hidden, and plays the winner sound before showing. Closing calls SetWin with zero for
 * _tournamentKey, which snaps that counter to zero and stops its animation.
 */
using UnityEngine;
using System.Collections;

public class JackpotWinnerDialog : FullScreenWindow {
	public GameObject _closeButton;
	public float _forceOpenSeconds;

	[HideInInspector]
	public string _tournamentKey;

	bool _forceOpen;

	public override void Start () {
		base.Start();
		_closeButton.SetActive(false);
		_forceOpen = true;
		DoneLoading();
	}

	protected override void BeforeShow() {
		base.BeforeShow();
		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._jackpotWinner, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
	}

	protected override void AfterShow() {
		base.AfterShow();
		StartCoroutine(ForceShow());
	}

	protected override void BeforeClose() {
		base.BeforeClose();
		JackpotCounterManager.instance.SetWin(_tournamentKey, 0);
	}

	protected override bool Advance() {
		// While the window is forced open, Advance returns true without asking the base.
		return _forceOpen || base.Advance();
	}

	IEnumerator ForceShow() {
		yield return new WaitForSeconds(_forceOpenSeconds);
		_forceOpen = false;
		_closeButton.SetActive(true);
	}
}
