/*
 * Plays a transition sound on any spin whose result includes minigame plays. It answers the slot
 * machine's bonus win-accent query with false, so the default accent is turned off.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomBonusSounds : MonoBehaviour {
	public FCSoundClip _toBonusGame = null;

	private SlotMachine _slotMachine = null;


	private void Awake() {
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
		_slotMachine.ShouldPlayBonusGameWinAccent += ShouldPlayBonusGameWinAccent;
	}

	private void OnDestroy() {
		_slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
		_slotMachine.ShouldPlayBonusGameWinAccent -= ShouldPlayBonusGameWinAccent;
	}

	private bool ShouldPlayBonusGameWinAccent() {
		return false;
	}

	private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary) {
		// Any non-zero count of minigame plays triggers the sound once for that calculated spin.
		if (summary._minigamePlays != 0) {
			AudioPlayer.instance.PlaySoundEffect(_toBonusGame, 0.5f, 1.0f, null, null, 0.0f, 1.0f, 0.0f, null, AudioPlayer.SoundGroup.Important);
		}
	}
}
