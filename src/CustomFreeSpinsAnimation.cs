/*
 * Spawns an animation over the reels when free spins start and removes it before the free-spins
 * summary. It also tells the slot machine not to use its default free-spins effect. Each start
 * first destroys any earlier instance, so at most one is live at a time.
 */
using UnityEngine;

//create animation when starting fs

public class CustomFreeSpinsAnimation : MonoBehaviour {
	public Transform _animationPrefab = null;

	private Transform _animation = null;
	private SlotMachine _slotMachine = null;


	private void Awake() {
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnStartFreeSpins += OnStartFreeSpins;
		_slotMachine.OnBeforeFreeSpinsSummary += OnBeforeFreeSpinsSummary;
		_slotMachine.ShouldUseDefaultFreeSpinsEffect += ShouldUseDefaultFreeSpinsEffect;
	}

	private void OnDestroy() {
		_slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
		_slotMachine.OnBeforeFreeSpinsSummary -= OnBeforeFreeSpinsSummary;
		_slotMachine.ShouldUseDefaultFreeSpinsEffect -= ShouldUseDefaultFreeSpinsEffect;
	}

	private void OnStartFreeSpins(int numSpins) {
		DestroyAnimation();

		if (_animationPrefab != null) {
			// Parented under this component and placed at the reels' world position.
			_animation = Instantiate(_animationPrefab) as Transform;
			_animation.parent = transform;
			_animation.position = _slotMachine._uiManagerSlotMachine._reels.position;
		}
	}

	private void OnBeforeFreeSpinsSummary(double freeSpinPayout) {
		DestroyAnimation();
	}

	private bool ShouldUseDefaultFreeSpinsEffect() {
		return false;
	}

	private void DestroyAnimation() {
		if (_animation != null) {
			Destroy(_animation.gameObject);
			// Cleared so that later calls do nothing until a new instance exists.
			_animation = null;
		}
	}
}
