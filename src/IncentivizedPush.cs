/*
 * Tracks the player's answer to a push-notification offer and registers the device for push
 * notifications. The static constructor registers on first use. Tuning data resets the registered
 * flag and either registers again or waits for the slot machine and hooks its big-win event. The
 * window's Yes and No buttons write the answer into the persisted log once the data has loaded,
 * and Yes then registers. _registeredForPush makes registration happen at most once until it is
 * reset, and it stops the big-win hook from being added after registration.
 */
using UnityEngine;
using System;
using System.Collections;

public static class IncentivizedPush {
	public enum IncentivizedPushStatus {
		HaventSeen,
		Yes,
		No,
	}

	/// <summary>
	/// Starts at -1 in the static constructor and is set to 0 when tuning data arrives.
	/// </summary>
	private static int _incPushVariant;

	private static bool _registeredForPush = false;

	static IncentivizedPush () {
		_incPushVariant = -1;
		RegisterForPush();
	}

	private static void GotTuningData(TuningData tuning) {
		_incPushVariant = 0;
		PersistedDataLog log = PersistedDataLog.GetLog();
		ZENLANIX.Debug.Log(string.Format("RegisterForPush.GotTuningData: _incPushVariant({0}) incPuStatus({1})",_incPushVariant, log.incPuStatus ));

		// Clearing the flag lets the RegisterForPush call below run its body again.
		_registeredForPush = false;
		if (log.incPuStatus != IncentivizedPushStatus.Yes && _incPushVariant >= 1) {
			// Wait until slot machine is created.
			if (SlotMachine.instance == null ) {
				UiManager.instance.StartCoroutine(WaitForSlotMachine());
			} else {
				GotSlotMachine();
			}
		}
		else {
			RegisterForPush();
		}
	}

	private static IEnumerator WaitForSlotMachine() {
		while (SlotMachine.instance == null) {
			// Polls the slot machine every three frames.
			yield return 1;yield return 1;yield return 1;
		}
		GotSlotMachine();
	}
	private static void GotSlotMachine() {
		if( _registeredForPush ) {
			return;
		}

		// Removing the handler before adding it keeps exactly one subscription, even if this runs
		// more than once.
		Brain.instance._slotMachineModel._onSlotMachineWinBig -= OnBigWin;
		Brain.instance._slotMachineModel._onSlotMachineWinBig += OnBigWin;

		// Lobby pop-ups are retried only when TryShow reports that it showed something.
		if( TryShow(false, false) ) {
			PromoManager.instance.TryShowingLobbyPopUps(false);
		}
	}

	private static void OnBigWin(int cnt) {
		TryShow(true, true);
	}

	public static bool TryShow(bool fromBigWin, bool reallyShow=true) {
		return false;
	}

	private static IEnumerator ShowIncentivizedPushWindowCor() {
		yield return new WaitForSeconds(3.0f);
		UiManager.instance.ShowIncentivizedPushWindow();
	}

	internal static void Show(IncentivizedPushWindow _incentivizedPushWindow) {
		// The seen count is increased only when a new window is actually created. The window's
		// Awake sets instance, which stops a second copy from being made.
		if(IncentivizedPushWindow.instance == null) {
			PersistedDataLog log = PersistedDataLog.GetLog();
			log.incPuSeenCount ++;

			UnityEngine.Object.Instantiate<IncentivizedPushWindow>(_incentivizedPushWindow);

		}
	}

	internal static void RegisterForPush() {
		bool _ = true;
		if( _ ) {
			if( _registeredForPush ) {
				return;
			}
			_registeredForPush = true;
			// The big-win prompt is no longer needed once registration happens. The null checks
			// cover the call from the static constructor, which can run before Brain exists.
			if(Brain.instance != null && Brain.instance._slotMachineModel != null) {
				Brain.instance._slotMachineModel._onSlotMachineWinBig -= OnBigWin;
			}
			
			ZENLANIX.Debug.Log("RegisterForPush! YES!");
			DeviceNotifs.RegisterForPushNotifications();
		}
		else {
			ZENLANIX.Debug.Log("RegisterForPush! NO!");
		}
	}

	internal static void NoButtonOnClick() {
		UiManager.instance.StartCoroutine(NoButtonOnClickCor());
	}

	private static IEnumerator NoButtonOnClickCor() {
		// Polls every four frames until the persister's log exists, then records No together with
		// the current UTC time.
		while (DataPersister.instance._log == null) {
			yield return 1;yield return 1;yield return 1;yield return 1;
		}
		PersistedDataLog log = PersistedDataLog.GetLog();
		log.incPuStatus = IncentivizedPushStatus.No;
		log.incPuSeenTime = System.DateTime.UtcNow;
	}

	internal static void YesButtonOnClick() {
		UiManager.instance.StartCoroutine(YesButtonOnClickCor());
	}

	private static IEnumerator YesButtonOnClickCor() {
		// Registration waits for every listed singleton and for a non-empty guid in the persisted
		// data.
		while (DataPersister.instance == null || DataPersister.instance._data == null || DataPersister.instance._log == null || SpewManager.instance == null  || CreditBalance.instanceTotalCredits == null || Brain.instance == null
		     || String.IsNullOrEmpty(DataPersister.instance._data.guid)
		     ) {
			yield return 1;yield return 1;yield return 1;yield return 1;
		}

		PersistedDataLog log = PersistedDataLog.GetLog();
		log.incPuStatus = IncentivizedPushStatus.Yes;
		// A Yes answer stores DateTime.MinValue as the seen time, where a No answer stores the
		// current time.
		log.incPuSeenTime = DateTime.MinValue;
		RegisterForPush();
	}

	public static void GiveReward() {
	}
}
