/*
 * Drives the highlight and blink state of the spin, max bet, buy coins, pay table and bet buttons
 * from slot machine events. Entering the machine dims all five, closing the pay table lights them,
 * and a spin dims them, leaving spin lit during free spins. A payout with no win relights them and
 * may blink the buy button; a win blinks spin and max bet while a count-up timer runs. Update ends
 * that timer, and any of these button clicks can end it early; either way buttons relight only if
 * the machine is still handling results.
 */
using UnityEngine;

public class CustomSlotMachineButtonsBehaviour : MonoBehaviour {

	/// <summary>
	/// The buy button blinks when the balance covers fewer than this many bets.
	/// </summary>
	private const int _BUY_BUTTON_BLINK_WAGER = 10;
	private const float _BUY_BUTTON_ON_TIME = 1.5f;
	private const float _BUY_BUTTON_OFF_TIME = 0.5f;
	private const float _SPIN_BUTTONS_ON_TIME = 0.4f;
	private const float _SPIN_BUTTONS_OFF_TIME = 0.6f;

	private CustomSlotMachineButton _spin;
	private CustomSlotMachineButton _maxBet;
	private CustomSlotMachineButton _buyCoins;
	private CustomSlotMachineButton _payTable;
	private CustomSlotMachineButton _bet;

	private SlotMachine _sm;

	/// <summary>
	/// Count-up window started by OnPayout and ended by Update or ButtonClicked.
	/// </summary>
	private bool _winCountUp;
	private float _winCountUpTime;
	private float _winCountUpTimeTotal;

	void Awake()
	{
		_sm = SlotMachine.instance;

		_sm.OnEarlyLoad += OnEnterSlotMachine;
		_sm.OnSpinStarted += OnSpinStarted;
		_sm.OnReelsStopped += OnReelsStopped;
		_sm.OnPayout += OnPayout;
		UiManager.instance._onPaytableClosed += OnCloseHelpScreen;

		UiManagerSlotMachine sm_ui = SlotMachine.instance._uiManagerSlotMachine;

		if (sm_ui._spinButton != null) {
			_spin = sm_ui._spinButton.GetComponent<CustomSlotMachineButton>();
			_spin.OnClick += ButtonClicked;
		}
		if (sm_ui._maxBet != null) {
			_maxBet = sm_ui._maxBet.GetComponent<CustomSlotMachineButton>();
			_maxBet.OnClick += ButtonClicked;
		}
		if (sm_ui._buyCredits != null) {
			_buyCoins = sm_ui._buyCredits.GetComponent<CustomSlotMachineButton>();
			_buyCoins.OnClick += ButtonClicked;
		}
		if (sm_ui._payTable != null) {
			_payTable = sm_ui._payTable.GetComponent<CustomSlotMachineButton>();
			_payTable.OnClick += ButtonClicked;
		}
		if (sm_ui._betCycle != null) {
			_bet = sm_ui._betCycle.GetComponent<CustomSlotMachineButton>();
			_bet.OnClick += ButtonClicked;
		}
	}

	void Update()
	{
		if (_winCountUp) {
			_winCountUpTime += Time.deltaTime;

			if (_winCountUpTime >= _winCountUpTimeTotal) {
				_winCountUp = false;

				if (_sm._state == SlotMachine.State.HandlingResults) {
					SetAll(true, false);
					// SetAll was told to leave the buy button alone, and SetHighlighted would stop
					// its blinking, so it is only lit when not already blinking.
					if (!_buyCoins._blinking)
						_buyCoins.SetHighlighted(true);
				}
			}
		}
	}

	void OnEnterSlotMachine()
	{
		SetAll(false, true);
	}

	void OnCloseHelpScreen()
	{
		SetAll(true, true);

		if (DoBlinkBuyButton()) {
			_buyCoins.StartBlinking(_BUY_BUTTON_ON_TIME, _BUY_BUTTON_OFF_TIME);
		}
	}

	void OnSpinStarted()
	{
		SetAll(false);

		// During free spins the spin button stays lit while the others are dimmed.
		if (_sm._totalFreeSpins > 0 && _sm._model._isFreeSpinning)
			_spin.SetHighlighted(true);
	}

	void OnReelsStopped()
	{
	}

	void OnPayout()
	{
		double creditsWon = _sm._model._currentSpinResultSummary._totalPayout;

		if (creditsWon <= 0) {
			
			SetAll(true, false);

			if (DoBlinkBuyButton()) {
				_buyCoins.StartBlinking(_BUY_BUTTON_ON_TIME, _BUY_BUTTON_OFF_TIME);
			} else {
				_buyCoins.SetHighlighted(true);
			}

		} else {

			// This blinking ends when a later SetAll calls SetHighlighted, which clears the blink
			// flag.
			_spin.StartBlinking(_SPIN_BUTTONS_ON_TIME, _SPIN_BUTTONS_OFF_TIME);
			_maxBet.StartBlinking(_SPIN_BUTTONS_ON_TIME, _SPIN_BUTTONS_OFF_TIME);

			_winCountUp = true;
			_winCountUpTime = 0.0f;
			// The window lasts as long as the credit balance's animation for this win amount.
			_winCountUpTimeTotal = CreditBalance.AnimationTimeForWinAmountSpew(creditsWon, 0);
		}
	}

	void ButtonClicked(CustomSlotMachineButton btn)
	{
		// Allow user to skip counting up the won credits
		if (_winCountUp) {
			// Clicks outside the count-up window do nothing here.
			_winCountUp = false;
			_sm.StopCountUp();

			if (_sm._state == SlotMachine.State.HandlingResults) {
				
				SetAll(true, false);
				// The Buy Credits button may currently be blinking
				if (!_buyCoins._blinking)
					_buyCoins.SetHighlighted(true);
			}
		}
	}

	private void SetAll(bool val, bool effectBuyButton = true)
	{
		if (_spin != null) _spin.SetHighlighted(val);
		if (_maxBet != null) _maxBet.SetHighlighted(val);
		if (_payTable != null) _payTable.SetHighlighted(val);
		if (_bet != null) _bet.SetHighlighted(val);

		if (effectBuyButton && _buyCoins != null) _buyCoins.SetHighlighted(val);
	}
	
	private bool DoBlinkBuyButton()
	{
		// Blink Buy Coins button if user's balance is below a threshold
		double bet = _sm._model.GetBetAmount(false);
		// With bet 100 a balance of 900 gives ratio 9, under 10, so the button blinks; a balance
		// of 1000 gives 10 and it does not. A zero or negative bet always blinks.
		if (bet > 0) {
			double currBalance = CreditBalance.instanceTotalCredits._actualCredits;
			double ratio = currBalance / bet;
			return (ratio < _BUY_BUTTON_BLINK_WAGER);
		}

		return true;
	}
}
