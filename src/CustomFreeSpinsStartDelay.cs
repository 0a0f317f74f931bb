/*
 * Holds the flow for a set time when free spins begin, and sets the slot machine's free-spins
 * delay to the extra amount. That delay is set back to zero every time the reels stop. The flag
 * picks where the hold happens: after payline results are shown, or at the blocking free-spins
 * start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//delay reels start after blocking code, only for FS
//delay fs start

public class CustomFreeSpinsStartDelay : MonoBehaviour {
	public float _delay = 1f;
	public float _extraDelay = 0f;
	
	//if true, after win counting/before win halo+dims
	public bool _showPaylinesBeforeBlocking = false;

	private SlotMachine _slotMachine = null;
	private SlotMachineModel _model = null;
	

	private void Awake() {
		_slotMachine = SlotMachine.instance;
		_model = _slotMachine._model;

		if (_showPaylinesBeforeBlocking) {
			_slotMachine.OnAfterShowPaylineResultsBlocking += OnAfterShowPaylineResultsBlocking;
		} else {
			_slotMachine.OnStartFreeSpinsBlocking += OnStartFreeSpinsBlocking;
		}
		_slotMachine.OnReelsStopped += OnReelsStopped;
	}

	private void OnDestroy() {
		if (_showPaylinesBeforeBlocking) {
			_slotMachine.OnAfterShowPaylineResultsBlocking -= OnAfterShowPaylineResultsBlocking;
		} else {
			_slotMachine.OnStartFreeSpinsBlocking -= OnStartFreeSpinsBlocking;
		}
		_slotMachine.OnReelsStopped -= OnReelsStopped;
	}

	//first time fs triggered
	private IEnumerator OnAfterShowPaylineResultsBlocking() {
		// Only the spin that first enters free spins waits: the previous count is zero and the new
		// count is above zero, so a retrigger with spins still left does not.
		if (_model._isFreeSpinning && (_slotMachine._prevNumFreeSpins == 0 && _model._numFreeSpins > 0)) {
			_slotMachine._freeSpinsDelay = _extraDelay;
			yield return new WaitForSeconds(_delay);
		}
	}

	private IEnumerator OnStartFreeSpinsBlocking(int numFreeSpins) {
		_slotMachine._freeSpinsDelay = _extraDelay;
		yield return new WaitForSeconds(_delay);
	}

	private void OnReelsStopped() {
		// Clears the extra delay each time the reels stop.
		_slotMachine._freeSpinsDelay = 0f;
	}
}
