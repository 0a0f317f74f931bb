/*
 * Animates one pop-up target between its resting pose (the config object's transform) and its
 * raised pose (the config's _endTransform). It tracks visibility, hit state and show time, and
 * reports taps and finished hides through OnClick and OnHide. Show and Hide each start a coroutine
 * unless that animation is already running. A target counts as visible only once its rise
 * completes, and stops being visible when a hide's delay and hit flash end. Update hides the
 * target after its show time unless it is hittable with a ball on the way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;


public class WhackAMoleTarget : MonoBehaviour
{
	public System.Action<WhackAMoleTarget> OnHide;
	public System.Action<WhackAMoleTarget> OnClick;
	public GameObject _targetIndicator;
	public WhackAMoleBall _ball;

	public bool _canBeHit;

	public bool isVisible { get { return _isVisible; } }
	public bool isAnimating { get { return _isAnimatingShow || _isAnimatingHide; } }
	public int index { get { return _index; } }

	public tk2dSprite _targetSprite;
	public tk2dSprite _targetHitSprite;

	private const float HIT_SPRITE_SHOW_TIME = 0.7f;

	private WhackAMoleTargetConfig _config;
	private bool _isVisible;
	private bool _isAnimatingShow;
	private bool _isAnimatingHide;
	private float _hideAnimTime = 0.3f;
	private float _showAnimTime = 0.3f;
	private float _showTime = 1.5f;
	private float _showTimeElapsed;
	private bool _hit;
	private int _index = -1;
	Tweener _tweenPos;
	Tweener _tweenRot;
	Tweener _tweenScale;

	void Update()
	{
		if(_isVisible) {
			_showTimeElapsed += Time.deltaTime;
			if (_showTimeElapsed > _showTime && !_isAnimatingHide) {
				// A hittable target with a ball on the way stays up past its show time so the ball
				// can land.
				if (!_canBeHit || _ball == null)
				{
					Hide();
				}
			}
		}
	}
	
	////////////////////////////////////////////////////////////////////////////////////////////////

	public void InitWithConfig(WhackAMoleTargetConfig config)
	{
		_config = config;
		tk2dButton button = GetComponent<tk2dButton>();
		// Requires a tk2dButton on the same object; its button-down event becomes a click.
		button.ButtonDownEvent += ButtonDownEvent;
	}

	private void ButtonDownEvent(tk2dButton source)
	{
		OnTargetClick();
	}

	public void Show(float showTime)
	{
		_showTime = showTime;

		// A call during a running rise only updates the show time.
		if(!_isAnimatingShow) {
			StartCoroutine(ShowCor());
		}

		if(_targetIndicator != null)
			_targetIndicator.SetActive(false);
	}
	
	public void Hide(float delay = 0, bool hit = false)
	{
		// While a hide is running, further calls are dropped, including one with hit set.
		if(!_isAnimatingHide) {
			StartCoroutine(HideCor(delay, hit));
		}
	}
	
	public Transform TargetTransform()
	{
		if(_config != null) {
			return _config._endTransform;
		}
		return null;
	}

	IEnumerator ShowCor()
	{
		if(_config == null)
			yield break;
		StopAnimations();
		// Old tweens are killed first so a hide tween cannot fight the rise.
		_hit = false;

		_isAnimatingShow = true;
		_isAnimatingHide = false;

		Tweener tween = AnimateTo(_config._endTransform.position, _config._endTransform.localRotation, _config._endTransform.localScale, _showAnimTime);
		yield return StartCoroutine (tween.WaitForCompletion());

		// Visibility and the show timer start only after the rise finishes, so taps during the
		// rise are ignored.
		_isVisible = true;
		_showTimeElapsed = 0.0f;

		_isAnimatingShow = false;
		_isAnimatingHide = false;
		
	}

	public bool IsHit()
	{
		return _hit;
	}
	
	IEnumerator HideCor(float delay, bool hit = false)
	{
		if(_config == null)
			yield break;

		// _hit is set before the delay, so IsHit is already true while waiting.
		if(hit)
			_hit = true;

		_isAnimatingShow = false;
		_isAnimatingHide = true;

		if(delay != 0) {
			yield return new WaitForSeconds(delay);
		}

		// A hit swaps in the hit sprite for 0.7 seconds before the target drops.
		if(hit) {
			if(_targetSprite != null)
				_targetSprite.gameObject.SetActive(false);
			if(_targetHitSprite != null)
				_targetHitSprite.gameObject.SetActive(true);
			yield return new WaitForSeconds(HIT_SPRITE_SHOW_TIME);

			if(_targetSprite != null)
				_targetSprite.gameObject.SetActive(true);
			if(_targetHitSprite != null)
				_targetHitSprite.gameObject.SetActive(false);
		}

		_isVisible = false;
		_index = -1;

		if(_targetIndicator != null)
			_targetIndicator.SetActive(false);

		StopAnimations();

		// Returns to the config's own transform, the resting pose, and raises OnHide only after
		// that tween completes.
		Tweener tween = AnimateTo(_config.transform.position, _config.transform.rotation, _config.transform.localScale, _hideAnimTime);
		yield return StartCoroutine(tween.WaitForCompletion());

		if(OnHide != null) {
			OnHide(this);
		}
		
		_isAnimatingHide = false;
		_isAnimatingShow = false;
	}
	
	Tweener AnimateTo(Vector3 pos, Quaternion rot, Vector3 sc, float time)
	{
		// Position eases with overshoot; callers wait only on this position tween.
		_tweenPos = HOTween.To(transform, time, new TweenParms()
		                      .Prop("position", pos)
		                      .Ease(EaseType.EaseOutBack));
		_tweenRot = HOTween.To(transform, time, "localRotation", rot);

		return _tweenPos;
	}

	void StopAnimations()
	{
		// Tweens are killed and cleared so a later show or hide starts from the current pose.
		if(_tweenPos != null)
			_tweenPos.Kill();
		if(_tweenRot != null)
			_tweenRot.Kill();
		if(_tweenScale != null)
			_tweenScale.Kill();
		_tweenPos = null;
		_tweenRot = null;
		_tweenScale = null;
	}
	
	private void OnTargetClick()
	{
		if(!isVisible)
			return;
		if(_targetIndicator != null)
			_targetIndicator.SetActive(true);
		if(OnClick != null) {
			OnClick(this);
		}
	}
}
