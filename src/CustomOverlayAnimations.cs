using System.Collections;
using UnityEngine;

/// <summary>
/// Put on an overlay star (XP star or tournament gem) that lands with the final board of reel
/// _reelId. When that reel stops the star drops onto its symbol from _dropHeight above, easing
/// out; it rides on the symbol until the next spin starts, which removes it.
/// </summary>
public class CustomOverlayAnimations : MonoBehaviour
{
	public int _reelId;

	private const float _dropHeight = 40f;
	private const float _dropTime = 0.3f;

	private SlotMachine _slotMachine;

	// Awake, not Start: the star is added while its reel is still spinning, and that reel may stop
	// before the star's first frame.
	private void Awake()
	{
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnReelStop += OnReelStop;
		_slotMachine.OnSpinStart += OnSpinStart;
	}

	private void OnDestroy()
	{
		_slotMachine.OnReelStop -= OnReelStop;
		_slotMachine.OnSpinStart -= OnSpinStart;
	}

	private void OnReelStop(int reelId)
	{
		if (reelId == _reelId && gameObject.activeInHierarchy)
		{
			StartCoroutine(DropCor());
		}
	}

	private IEnumerator DropCor()
	{
		Transform t = transform;
		Vector3 rest = t.localPosition;
		for (float elapsed = 0f; elapsed < _dropTime; elapsed += Time.deltaTime)
		{
			float left = 1f - elapsed / _dropTime;
			t.localPosition = rest + Vector3.up * (_dropHeight * left * left);
			yield return null;
		}
		t.localPosition = rest;
	}

	private void OnSpinStart()
	{
		Destroy(gameObject);
	}
}
