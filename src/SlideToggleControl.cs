using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Holoville.HOTween;

/// <summary>
/// An on/off switch whose knob slides between two places. A tap flips it and reports the new state
/// through _onToggle.
/// </summary>
public class SlideToggleControl : MonoBehaviour, IPointerClickHandler
{
	public Transform _knob;
	public Vector3 _knobOnPosition;
	public Vector3 _knobOffPosition;
	public float _slideTime = 0.2f;
	public bool _state;

	public event Action<bool> _onToggle;

	private Tweener _slideTween;

	/// <summary>
	/// Sets the switch. immediately puts the knob in place without sliding; notify reports the state
	/// to the _onToggle listeners.
	/// </summary>
	public void SetState(bool state, bool immediately, bool notify)
	{
		_state = state;
		MoveKnob(immediately);

		if (notify && _onToggle != null)
		{
			_onToggle(_state);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		SetState(!_state, false, true);
	}

	private void MoveKnob(bool immediately)
	{
		if (_slideTween != null)
		{
			_slideTween.Kill();
			_slideTween = null;
		}

		Vector3 target = _state ? _knobOnPosition : _knobOffPosition;
		if (immediately)
		{
			_knob.localPosition = target;
		}
		else
		{
			_slideTween = HOTween.To(_knob, _slideTime, new TweenParms()
				.Prop("localPosition", target)
				.Ease(EaseType.EaseOutQuad));
		}
	}
}
