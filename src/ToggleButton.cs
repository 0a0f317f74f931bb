/*
 * Two-state button that cross-fades its on and off sprites and labels with HOTween; a press flips
 * the state and reports it through _onPressEvent, while UpdateState sets the look without raising
 * the event.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class ToggleButton : MonoBehaviour
{
	public tk2dSprite _onState;
	public tk2dSlicedSprite _onStateSliced;

	public tk2dSprite _offState;
	public tk2dSlicedSprite _offStateSliced;

	public bool _state;
	public TextBoxProxy _onStateText;
	public TextBoxProxy _offStateText;

	public event Action<bool> _onPressEvent;
	float _animationTime = 0.25f;

	public void UpdateState(bool state)
	{
		_state = state;

		Color transparentColor = new Color(1, 1, 1, 0);
		Color opaqueColor = new Color(1, 1, 1, 1);

		// The two colours swap when the state is on, so on visuals fade to alpha 1 and off visuals
		// to 0, linearly over 0.25 seconds.
		if (_state)
		{
			transparentColor.a = 1; 
			opaqueColor.a = 0;
		}
		AnimateColor(_offState, opaqueColor, _animationTime);
		AnimateColor(_offStateSliced, opaqueColor, _animationTime);
		AnimateColor(_offStateText, opaqueColor, _animationTime);

		AnimateColor(_onState, transparentColor, _animationTime);
		AnimateColor(_onStateSliced, transparentColor, _animationTime);
		AnimateColor(_onStateText, transparentColor, _animationTime);

	}

	void ButtonPressed()
	{
		_state = !_state;

		UpdateState(_state);

		if (_onPressEvent != null)
		{
			_onPressEvent(_state);
		}
	}

	void AnimateColor(UnityEngine.Object target, Color clr, float time){
		// Missing visuals are skipped; HOTween tweens the target's color property.
		if(target != null)
		{
			HOTween.To(target, time, new  TweenParms().Prop("color", clr).Ease(EaseType.Linear) );
		}
	}

}
