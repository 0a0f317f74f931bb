/*
 * Shows a money amount on a row of digit displays, with the least significant digit first. The
 * position after the highest digit shows a dollar sign, and the positions past it are hidden.
 * AddToCounter marks which digits should spin a full turn, and SetAmount applies those marks and
 * then clears them.
 */
using UnityEngine;

public class JackpotCounter : MonoBehaviour {
	public JackpotCounterDigit[] _digits;
	public TextBoxProxy _description;

	bool[] _cycleDigits;
	double _currentAmount;
	Coroutine _updateCor;

	void Awake () {
		_cycleDigits = new bool[_digits.Length];
		for(int i = 0; i < _cycleDigits.Length; i++) {
			_digits[i].ToggleScrollDirection();
		}
	}

	public void AddToCounter(double amount, float animTime = 0) {
		_currentAmount += amount;
		long val = (long)amount;

		// Digit i cycles when the increment reaches 10^(i+1). For example, adding 250 marks digits
		// 0 and 1 but not digit 2.
		for(int i = 0; i < _cycleDigits.Length; i++) {
			val /= 10;
			_cycleDigits[i] = val > 0;
		}
		SetAmount(_currentAmount, animTime);
	}

	public void SetAmount(double amount, float animTime = 0) {
		_currentAmount = amount;
		long val = (long)amount;
		bool showDollarSign = false;

		for(int i = 0; i < _digits.Length; i++) {
			long digit = val % 10;
			// For 1234 on six digits, the digits read 4, 3, 2, 1, then digit 4 shows "$" and digit
			// 5 is hidden. An amount of 0 shows "0" and then "$".
			if(val == 0 && i != 0) {
				if(!showDollarSign) {
					_digits[i].SetDollarSign();
					showDollarSign = true;
				} else {
					_digits[i].SetVisisble(false);
				}
			} else {
				_digits[i].ScrollToDigit(digit, animTime, _cycleDigits[i]);
			}
			val /= 10;
			_cycleDigits[i] = false;
		}
	}

	public void SetText(string text) {
		if(_description != null) {
			_description.text = text;
		}
	}
}
