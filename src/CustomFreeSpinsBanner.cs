/*
 * Shows a big-win style banner when free spins start or retrigger, with the spin count put into
 * the message. The retrigger flag picks the plus-count wording and the continue prompt. The Guam
 * tournament check picks the diamond wording.
 */
using UnityEngine;

//classic banner shown when fs start/retrigger. use message/messageFreeSpin

public class CustomFreeSpinsBanner : MonoBehaviour {
	private const string _message = "%FREE_SPINS% FREE SPINS WON!";
	private const string _messageGuam = "<sprite=0>%FREE_SPINS% DIAMOND SPINS!";
	private const string _rotatorText = "TAP TO START";

	private const string _messageFreeSpin = "+%FREE_SPINS% FREE SPINS!";
	private const string _messageFreeSpinGuam = "<sprite=0>+%FREE_SPINS% DIAMOND SPINS!";
	private const string _rotatorTextFreeSpin = "TAP TO CONTINUE";

	/// <summary>
	/// Both message phases last 3 seconds; the banner call itself is passed 2.5.
	/// </summary>
	private const float _message1Time = 3f;
    private const float _message2Time = 3f;
	
	private SlotMachine _slotMachine = null;

	private void Awake() {
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnStartFreeSpins += OnStartFreeSpins;
		_slotMachine.OnRetriggerFreeSpins += OnRetriggerFreeSpins;
	}

	private void OnDestroy() {
		_slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
		_slotMachine.OnRetriggerFreeSpins -= OnRetriggerFreeSpins;
	}

	private void OnStartFreeSpins(int numFreeSpins) {
		ShowBanner(numFreeSpins, false);
	}

	private void OnRetriggerFreeSpins(int numFreeSpins) {
		ShowBanner(numFreeSpins, true);
	}

	private void ShowBanner(int numFreeSpins, bool retrigger) {
		// No banner is shown while the machine is in its free-spins summary state.
		if (_slotMachine._state == SlotMachine.State.FreeSpinsSummary) {
			return;
		}

		// A count of zero shows nothing.
		if (numFreeSpins != 0) {
			bool isGuam = TournamentDataManager.instance.GuamStyleTournamentPoints();
			// Retrigger first, then Guam, picks one of four texts; for example, a retrigger of 5
			// outside Guam reads "+5 FREE SPINS!".
			string message = retrigger ? isGuam ? _messageFreeSpinGuam : _messageFreeSpin : isGuam ? _messageGuam : _message;
			string replaced = message.Replace("%FREE_SPINS%", numFreeSpins.ToString());
			BigWinText.CustomBigWin.Message bigWin = new BigWinText.CustomBigWin.Message(replaced);
			bigWin._rotatorText = retrigger ? _rotatorTextFreeSpin : _rotatorText;
			bigWin._source = BigWinText.CustomBigWin.Message.Source.FreeSpinsStart;
			bigWin._message1Time = _message1Time;
			bigWin._message2Time = _message2Time;
			BigWinText.instance.ShowCustomBanner(bigWin, 2.5f);
		}
	}
}
