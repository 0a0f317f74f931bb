/*
 * Moves shared top-bar widgets (credit balance, experience display, options button) between
 * placeholder transforms for the lobby and for the slot machine. Awake collects placeholders from
 * the lobby bars and the machine UI and pairs them by name, such as "slot-jackpot-lobby" with
 * "slot-jackpot-slotmachine". On machine load, on lobby show, or on the first frame
 * Brain._fullyLoaded turns true, each widget is reparented into the placeholder for that mode. The
 * options button's children whose names end in the other mode's suffix are then hidden.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CustomUILayout : MonoBehaviour {

	[Serializable]
	public class Slot {
		public RectTransform _slotMachine;
		public RectTransform _lobby;
		/// <summary>
		/// Turned false when either placeholder is missing or a placement lacks a source or target;
		/// nothing sets it back, so the slot is skipped from then on.
		/// </summary>
		public bool isValid = true;
	}

	private Slot _slotCreditBalance = new Slot();
	private Slot _slotExpManager = new Slot();
	private Slot _slotOptions = new Slot();
	private Slot _slotJackpot = new Slot();

	private Transform _vipButton;
	private RectTransform _optionsButton;
	private tk2dFcButtonWrapper _backButton;
	private RectTransform _expManager;

	private CreditBalance _balance;
	
	private List<Transform> _slots = new List<Transform>();

	void Awake()
	{
		SlotMachine.instance.OnEarlyLoad += OnEnterSlotMachine;
		UiManager.instance._onLobbyShow += OnEnterLobby;

		_slots.AddRange(LobbyTopBar.instance._uiSlots);
		_slots.AddRange(LobbyBottomBar.instance._uiSlots);
		_slots.AddRange(SlotMachine.instance._uiManagerSlotMachine._uiSlots);

		// Get all UI slots from the sprite sheets we use
		LinkSlot(_slotCreditBalance, "credit_balance");
		LinkSlot(_slotExpManager, "exp_manager");
		LinkSlot(_slotJackpot, "jackpot");
		LinkSlot(_slotOptions, "options");

		_vipButton = LobbyTopBar.instance._vipButton;
		// The as-cast yields null when the transform is not a RectTransform; PlaceInSlot then
		// invalidates the slot.
		_optionsButton = LobbyTopBar.instance._optionsButton as RectTransform;
		_backButton = LobbyTopBar.instance._backButton;
		_expManager = ExpManager.instance.transform as RectTransform;
		_balance = LobbyTopBar.instance._creditBalance;
	}

	private bool _prevFullLoaded = false;

	void Update()
	{
		// Acts on the rising edge only: OnEnterLobby runs on the single frame _fullyLoaded goes
		// from false to true.
		if (!_prevFullLoaded && Brain._fullyLoaded)
			OnEnterLobby();
		_prevFullLoaded = Brain._fullyLoaded;
	}

	private void OnEnterLobby()
	{
		if (_vipButton != null) _vipButton.gameObject.SetActive(true);

		// True stretches the widget to fill its placeholder; the options button keeps its own
		// anchors and size.
		PlaceInSlot(_slotCreditBalance, _balance, false, true);
		PlaceInSlot(_slotExpManager, _expManager, false, true);
		PlaceInSlot(_slotOptions, _optionsButton, false, false);

		StyleObject(_optionsButton, false);
	}

	private void OnEnterSlotMachine()
	{
		if (_vipButton != null) _vipButton.gameObject.SetActive(false);

		PlaceInSlot(_slotCreditBalance, _balance, true, true);
		PlaceInSlot(_slotExpManager, _expManager, true, true);
		PlaceInSlot(_slotOptions, _optionsButton, true, false);

		StyleObject(_optionsButton, true);
	}

	private void LinkSlot(Slot slot, string comp)
	{
		// Find returns the first matching name, and the as-cast gives null for a plain Transform.
		slot._slotMachine = _slots.Find(a => a.name == "slot-" + comp + "-slotmachine") as RectTransform;
		slot._lobby = _slots.Find(a => a.name == "slot-" + comp + "-lobby") as RectTransform;

		if (slot._slotMachine == null)
			slot.isValid = false;
		if (slot._lobby == null)
			slot.isValid = false;
	}

	private void PlaceInSlot(Slot slot, MonoBehaviour component, bool inSlotMachine, bool updateAnchors)
	{
		PlaceInSlot(slot, component.transform as RectTransform, inSlotMachine, updateAnchors);
	}

	private void PlaceInSlot(Slot slot, RectTransform src, bool inSlotMachine, bool updateAnchors)
	{
		RectTransform dest = inSlotMachine ? slot._slotMachine : slot._lobby;

		// A missing source or target invalidates the slot for both modes, not just the current
		// one.
		if (src == null || dest == null) {
			slot.isValid = false;
			return;
		}
		if (!slot.isValid) return;

		src.SetParent(dest);
		src.anchoredPosition = Vector2.zero;
		if (updateAnchors) {
			// Anchors spanning 0 to 1 with zero offsets make the widget fill the placeholder's
			// rect exactly.
			src.anchorMin = new Vector2(0.0f, 0.0f);
			src.anchorMax = new Vector2(1.0f, 1.0f);
			src.offsetMin = new Vector2(0.0f, 0.0f);
			src.offsetMax = new Vector2(0.0f, 0.0f);
		}
	}

	private void StyleObject(MonoBehaviour component, bool inSlotMachine)
	{
		StyleObject(component.transform, inSlotMachine);
	}

	private void StyleObject(Transform tr, bool inSlotMachine)
	{
		if (tr == null) return;

		for (int a = 0; a < tr.childCount; a++) {
			var child = tr.GetChild(a);
			// Children with neither suffix are left as they are.
			if (child.name.EndsWith("-lobby")) {
				child.gameObject.SetActive(!inSlotMachine);
			}
			if (child.name.EndsWith("-slotmachine")) {
				child.gameObject.SetActive(inSlotMachine);
			}
		}
	}
}
