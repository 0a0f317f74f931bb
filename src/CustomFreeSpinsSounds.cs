/*
 * Sets custom free-spins music when free spins start and switches music back when they end. It
 * also plays a transition sound on any spin that awards free spins. Each part runs only when its
 * clip has an audio clip assigned. The win-accent query is answered false, so the machine's
 * default free-spins accent does not also play.
 */
using System.Collections.Generic;
using UnityEngine;
using FC;

public class CustomFreeSpinsSounds : MonoBehaviour {	
	//play music, before fs start
	public FCMusicClip _freeSpinsMusic = null;

	//sound when winning free spins
	public FCSoundClip _toFreeSpins = null;

	private SlotMachine _slotMachine = null;
	

	private void Awake() {
		_slotMachine = SlotMachine.instance;

		// Handlers are registered only for assigned clips, and OnDestroy uses the same checks to
		// decide what to remove.
		if (_freeSpinsMusic._audioClip != null) {
			_slotMachine.AddStartFreeSpinsCallback(OnStartFreeSpins);
			_slotMachine.OnEndFreeSpins += OnEndFreeSpins;
		}

		if (_toFreeSpins._audioClip != null) {
			_slotMachine.ShouldPlayFreeSpinsWinAccent += ShouldPlayFreeSpinsWinAccent;
			_slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
		}
	}

	private void OnDestroy() {
		if (_freeSpinsMusic._audioClip != null) {
			_slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
			_slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
		}

		if (_toFreeSpins._audioClip != null) {
			_slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
			_slotMachine.ShouldPlayFreeSpinsWinAccent -= ShouldPlayFreeSpinsWinAccent;
		}
	}

	private bool ShouldPlayFreeSpinsWinAccent() {
		return false;
	}

	private void OnStartFreeSpins(int numSpins) {
		MusicController.instance.SetFreeSpinsMusic(_freeSpinsMusic);
		MusicController.instance.PlayFreeSpinsMusic();
	}

	private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary) {
		// Any non-zero free-spins award on the calculated spin plays the sound.
		if (summary._freeSpins != 0 && _toFreeSpins._audioClip != null) {
			AudioPlayer.instance.PlaySoundEffect(_toFreeSpins, 0.5f, 1.0f, null, null, 0.0f, 1.0f, 0.0f, null, AudioPlayer.SoundGroup.Important);
		}
	}

	private void OnEndFreeSpins(double freeSpinPayout) {
		// Music goes back through the controller's general play call once free spins end.
		MusicController.instance.PlayMusic(0.0f, false);
	}
}
