/*
 * Pauses the free-spins start to show an option pick screen, then applies the player's choice. The
 * chosen multiplier set is persisted and handed to the multiplier mechanic, and the wild symbol's
 * animation skin switches to the chosen option. The skin goes back to the configured default when
 * free spins end. The selection arrives through the screen's event and is held in two fields until
 * the screen closes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//display the start screen, and select an option

public class CustomFreeSpinsStartScreen : MonoBehaviour {
	public OptionPickScreen _pickScreenPrefab = null;
	public string _defaultSkinName;

	private string _selectedOption;
	private FreeSpinsWithMultipliers.Multipliers _selectedMultiplier;
	private SlotMachine _slotMachine = null;
	private FreeSpinsWithMultipliers _freeSpinsWithMultipliers = null;
	

	private void Awake() {
		_slotMachine = SlotMachine.instance;
		
		_freeSpinsWithMultipliers = _slotMachine._model.GetCustomMechanics<FreeSpinsWithMultipliers>();
		if (_freeSpinsWithMultipliers == null) {
			FC.Debug.LogError("Free spins mechanics not set.");
		}

		_slotMachine.OnStartFreeSpinsBlocking += OnStartFreeSpinsBlocking;
		_slotMachine.OnEndFreeSpins += OnEndFreeSpins;
	}

	private void OnDestroy() {
		_slotMachine.OnStartFreeSpinsBlocking -= OnStartFreeSpinsBlocking;
		_slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
	}

	//pause and show the picking mechanic
	private IEnumerator OnStartFreeSpinsBlocking(int numFreeSpins) {
		if (_pickScreenPrefab == null) {
			FC.Debug.LogError("Pick screen not set.");
			yield break;
		}

		List<PaylineResult> fsPaylines = _slotMachine._model._currentSpinResultSummary._freeSpinsPaylines;
				
		// The paylines that triggered free spins are shown behind the pick screen.
		PaylineController.instance.ShowPaylineResults(fsPaylines, false);

		OptionPickScreen ps = Instantiate(_pickScreenPrefab);
		ps.OnOptionSelect += OptionOnSelect;
		ps.Show();
		FullScreenWindow.WindowIsShowing(ps);
		

		// Polls once per frame until the screen reports it has finished.
		while (ps._isRunning) {
			yield return 1;
		}
		
		ps.Hide();
		FullScreenWindow.WindowIsHiding(ps);
		//await fullscreenwindow hide start
		yield return new WaitForSeconds(2);
		FullScreenWindow.WindowIsHidden(ps);

		Destroy(ps.gameObject);

		// These use whatever the last selection event stored; if none fired, the fields keep their
		// earlier or default values.
		PersistedDataChangeInfoCustomFreeSpinsMultiplier.SetMultipliers(Brain.instance, _selectedMultiplier);
		_freeSpinsWithMultipliers.SetStartingOption(_selectedMultiplier);
		SymbolAnimationSkinOverrides.instance.SetSkin(SymbolValue.Hi_Wild, _selectedOption);
	}

	private void OnEndFreeSpins(double freeSpinPayout) {
		SymbolAnimationSkinOverrides.instance.SetSkin(SymbolValue.Hi_Wild, _defaultSkinName);
	}

	/// <summary>
	/// Called by the pick screen, and each call overwrites the previous choice.
	/// </summary>
	private void OptionOnSelect(OptionPickScreenButton option) {
		_selectedOption = option._pickOptionId;
		_selectedMultiplier = option._multiplier;
	}

	/// <summary>
	/// Maps colour ids to multiplier sets; an unknown id gets the same set as yellow.
	/// </summary>
	private FreeSpinsWithMultipliers.Multipliers OptionToModel(string id) {
		switch (id) {
			case "white": return FreeSpinsWithMultipliers.Multipliers.x10x15x30;
			case "blue": return FreeSpinsWithMultipliers.Multipliers.x8x10x15;
			case "black": return FreeSpinsWithMultipliers.Multipliers.x5x8x10;
			case "red": return FreeSpinsWithMultipliers.Multipliers.x3x5x8;
			case "yellow": return FreeSpinsWithMultipliers.Multipliers.x2x3x5;
			default: return FreeSpinsWithMultipliers.Multipliers.x2x3x5;
		}
	}
}
