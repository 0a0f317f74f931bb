/*
 * Drives one scrolling digit strip by moving its RectTransform's anchored y. Each digit takes one
 * tenth of _yMax, and positions wrap modulo _yMax. ScrollToDigit picks a forward distance, and
 * Scroll either jumps or tweens there with DOTween. ResetText and SetDollarSign switch between the
 * strip and a static "$". ToggleScrollDirection negates every offset so the same math runs the
 * other way.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class JackpotCounterDigit : MonoBehaviour {
	public TextBoxProxy _digitText;
	public GameObject _comma;
	public float _yStart;
	public float _yMax;
	public bool _snapToGrid;
	public float _dollarSignY;

	/// <summary>
	/// Keeps the unsnapped value so tweens add up smoothly. When _snapToGrid is set, the displayed
	/// position is rounded to whole snap steps, each a tenth of a digit.
	/// </summary>
	float _y {
		get { return _yFree; }
		set {
			_yFree = value;
			if(_rt != null) {
				_rt.anchoredPosition = new Vector2(_rt.anchoredPosition.x, _snapToGrid ? Mathf.Round(value / _ySnap) * _ySnap : value);
			}
		}
	}

	RectTransform _rt;
	float _yStep;
	float _ySnap;
	bool _isScrolling;
	Tweener _tweener;
	bool _reverse = false;

	float _yFree;
	string _startText;
	bool _dollarSign;
	bool _visible;

	// Use this for initialization
	void Awake () {
		_visible = true;
		_rt = GetComponent<RectTransform>();
		_yStep = _yMax / 10f;
		_ySnap = _yStep / 10f;

		_startText = _digitText._tmProUGUI.text;
	}

	public void ToggleScrollDirection() {
		_reverse = !_reverse;
		_y *= -1f;
		_yStep *= -1f;
		_ySnap *= -1f;
		_yStart *= -1f;
		_yMax *= -1f;
	}

	public void SetDollarSign() {
		ResetText();

		if(_comma != null) {
			_comma.SetActive(false);
		}
		_y = -_ySnap / 2f;
		_digitText.text = "$";
		_dollarSign = true;
	}

	public void SetVisisble(bool visible) {
		_visible = visible;
		_digitText.gameObject.SetActive(visible);
		if(_comma != null) {
			_comma.SetActive(visible);
		}
	}

	public void ResetText() {
		if(_tweener != null) {
			_tweener.Kill();
		}
		_y = 0;
		SetVisisble(true);
		_digitText.text = _startText;
		_dollarSign = false;
	}

	public void ScrollToDigit(long digit, float animTime, bool forceCycle = false) {
		if(_dollarSign || !_digitText.enabled || !_visible) {
			ResetText();
		}
		Scroll(GetDistanceToDigit(digit, forceCycle), animTime, !forceCycle);
	}

	public void Scroll(float distance, float animTime, bool linear = true) {
		if(_tweener != null) {
			_tweener.Kill();
		}
		if(animTime <= 0) {
			_y += distance;
			_y %= _yMax;
			return;
		}
		_tweener = DOTween.To(() => _y, value => _y = value % _yMax, _y + distance, animTime)
                .SetEase(linear ? Ease.Linear : Ease.OutSine)
                .OnComplete(()=>_tweener=null);
	}

	float GetDistanceToDigit(long digit, bool forceCycle) {
		long roundDown = digit;
		float goTo = roundDown * _yStep;
		// Adds a full turn when forced, or when the target lies behind the current position in the
		// scroll direction, so the strip only moves forward. With _yMax 1000 at 700 (digit 7),
		// digit 2 gives 1200, a distance of 500, and the tween wraps past 1000 to 200.
		if(forceCycle || (!_reverse && _y < (goTo - 0.1f)) || (_reverse && _y > (goTo + 0.1f))) {
			goTo += _yMax;
		}
		return goTo - _y;
	}
}
