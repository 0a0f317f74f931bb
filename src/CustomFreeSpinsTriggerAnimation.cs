/*
 * Plays a short-lived animation over the reels when free spins start. It also exposes a flag that
 * stays true from then until the next time the reels stop.
 */
using UnityEngine;
using FC;

//called only when fs triggered, not on retrigger

public class CustomFreeSpinsTriggerAnimation : MonoBehaviour {
	public Transform _animationPrefab = null;

	public bool _triggered {
		get;
		private set;
	}

	private Transform _animation = null;
	private SlotMachine _slotMachine = null;
	

	private void Awake() {
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnReelsStopped += OnReelsStopped;
		_slotMachine.AddStartFreeSpinsCallback(OnStartFreeSpins);
	}

	private void OnDestroy() {
		_slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
		_slotMachine.OnReelsStopped -= OnReelsStopped;
	}

	private void OnReelsStopped() {
		_triggered = false;
	}
	
	private void OnStartFreeSpins(int numSpins) {
		if (_animationPrefab != null) {
			// Placed at the reels' x and y with z zero, parented here, and destroyed after 3
			// seconds.
			Vector3 pos = new Vector3(_slotMachine._uiManagerSlotMachine._reels.position.x, _slotMachine._uiManagerSlotMachine._reels.position.y, 0f);
			_animation = Instantiate(_animationPrefab, pos, Quaternion.identity) as Transform;
			_animation.parent = transform;
			Destroy(_animation.gameObject, 3);
			_triggered = true;
		} else {
			// Without a prefab the flag stays false.
			FC.Debug.LogError("Animation not set.");
		}
	}
}
