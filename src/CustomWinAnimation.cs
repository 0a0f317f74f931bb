/*
 * Spawns a prefab over the reels at payout, but only when the spin paid something and no
 * free-spins trigger animation on the same object has fired. The instance is parented to this
 * object and destroyed after three seconds.
 */
using UnityEngine;

// spawns a win animation over the reels on payouts
public class CustomWinAnimation : MonoBehaviour
{
	public Transform _animationPrefab;
	Transform _animation;
	CustomFreeSpinsTriggerAnimation _fsAnim;
	SlotMachine _slotMachine;

	private void Awake()
	{
		// Read from the same GameObject; if absent, only the payout check applies.
		_fsAnim = GetComponent<CustomFreeSpinsTriggerAnimation>();
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnPayout += OnPayout;
	}

	private void OnDestroy()
	{
		_slotMachine.OnPayout -= OnPayout;
	}

	private void OnPayout()
	{
		bool playAnimation = true;
		if (_fsAnim != null && _fsAnim._triggered)
		{
			playAnimation = false;
		}

		if (_slotMachine._model._currentSpinResultSummary._totalPayout <= 0)
		{
			playAnimation = false;
		}

		if (!playAnimation)
		{
			return;
		}

		if (_animationPrefab != null)
		{
			// Takes x and y from the reels and forces z to 0.
			Vector3 pos = new Vector3(_slotMachine._uiManagerSlotMachine._reels.position.x, _slotMachine._uiManagerSlotMachine._reels.position.y, 0);
			_animation = Instantiate(_animationPrefab, pos, Quaternion.identity) as Transform;
			_animation.parent = transform;
			Destroy(_animation.gameObject, 3);
		}
		else
		{
			FC.Debug.LogError("Animation not set.");
		}
	}
}
