/*
 * Builds background objects from configured parts when the component wakes, and swaps between a
 * normal and a free-spins background as the slot machine enters and leaves free spins. Awake picks
 * either the compound or the simple part arrays. It builds the normal background from them, and
 * builds a hidden free-spins background only when the chosen free-spins array is non-empty. The
 * two free-spins handlers toggle visibility only when that second background exists, so with no
 * free-spins parts the normal background stays shown throughout.
 */
using UnityEngine;
using System;

public class CustomBackgrounds : MonoBehaviour {
	[Serializable]
	public class BackgroundPart {
		public tk2dSprite _sprite = null;
		public Sprite _spriteU = null;
		public Vector3 _position = Vector3.zero;
		public Vector3 _scale = Vector3.one;
	}

	public BackgroundPart[] _bgCompound = null;
	public BackgroundPart[] _bgCompoundFreeSpins = null;
	public BackgroundPart[] _bgSimple = null;
	public BackgroundPart[] _bgSimpleFreeSpins = null;
	public bool _useCompoundBackground = false;
	/// <summary>
	/// Local scale for each whole container, applied on top of each part's own scale.
	/// </summary>
	public Vector3 _scale = Vector3.one;

	private GameObject _background = null;
	private GameObject _fsBackground = null;
	private SlotMachine _slotMachine = null;

	private void Awake() {
		_slotMachine = SlotMachine.instance;

		_slotMachine.OnStartFreeSpins += OnStartFreeSpins;
		_slotMachine.OnBeforeFreeSpinsSummary += OnBeforeFreeSpinsSummary;
		
		if (_useCompoundBackground) {
			_background = CreateBackground("bg", _bgCompound);
			if (_bgCompoundFreeSpins.Length > 0) {
				_fsBackground = CreateBackground("fs_bg", _bgCompoundFreeSpins);
				_fsBackground.SetActive(false);
			}
		} else {
			_background = CreateBackground("bg", _bgSimple);
			if (_bgSimpleFreeSpins.Length > 0) {
				_fsBackground = CreateBackground("fs_bg", _bgSimpleFreeSpins);
				_fsBackground.SetActive(false);
			}
		}
	}

	private void OnDestroy() {
		_slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
		_slotMachine.OnBeforeFreeSpinsSummary -= OnBeforeFreeSpinsSummary;

		if (_background != null) {
			Destroy(_background);
		}
		if (_fsBackground != null) {
			Destroy(_fsBackground);
		}
	}

	private void OnStartFreeSpins(int numSpins) {
		if (_fsBackground != null) {
			_fsBackground.SetActive(true);
			if (_background != null) {
				_background.SetActive(false);
			}
		}
	}

	private void OnBeforeFreeSpinsSummary(double freeSpinPayout) {
		if (_fsBackground != null) {
			_fsBackground.SetActive(false);
			if (_background != null) {
				_background.SetActive(true);
			}
		}
	}

	private GameObject CreateBackground(string name, BackgroundPart[] parts) {
		GameObject container = new GameObject(name);
		container.transform.parent = _slotMachine.transform;

		// The container keeps the reels holder's z but sits at x and y zero under the slot
		// machine; a holder at (120, -40, 5) gives (0, 0, 5).
		Vector3 pos = _slotMachine._reelsHolder.localPosition;
		pos.x = 0.0f;
		pos.y = 0.0f;
		container.transform.localPosition = pos;
		container.transform.localScale = _scale;

		// The container and every part share the reels layer.
		container.layer = Layers.reelsLayerMask;

		for (int i = 0; i < parts.Length; i++) {
			BackgroundPart part = parts[i];
			// Children are named p0, p1, ... in array order, and each takes its part's local
			// position and scale.
			GameObject obj = new GameObject("p" + i);
			obj.transform.parent = container.transform;
			obj.transform.localPosition = part._position;
			obj.transform.localScale = part._scale;
			obj.layer = Layers.reelsLayerMask;
			if (part._spriteU != null) {
				SpriteRenderer spr = obj.AddComponent<SpriteRenderer>();
				spr.sprite = part._spriteU;
			} else if (part._sprite != null) {
				tk2dSprite spr = obj.AddComponent<tk2dSprite>();
				// For a tk2d part, the configured sprite's style is copied onto a newly added
				// sprite component.
				Utils.CopyStyleSprite(part._sprite, spr, false);
			}
		}

		return container;
	}
}
