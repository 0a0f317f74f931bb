using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The lobby's tournament side bar. In the lobby it sits collapsed at the edge of the screen where
/// it was laid out; entering a machine slides it out by _hiddenOffset.
/// </summary>
public class TournamentLobbySideBar : MonoBehaviour
{
	public static TournamentLobbySideBar instance;

	public Vector3 _hiddenOffset = new Vector3(-400f, 0f, 0f);
	public float _slideTime = 0.5f;

	private Vector3 _collapsedPosition;
	private Tweener _slideTween;

	void Awake()
	{
		instance = this;
		_collapsedPosition = transform.localPosition;
	}

	public void Hide()
	{
		SlideTo(_collapsedPosition + _hiddenOffset, EaseType.EaseInCubic);
	}

	/// <summary>
	/// Puts the bar back out of sight at once, ready to come in again.
	/// </summary>
	public void Reset()
	{
		KillSlide();
		transform.localPosition = _collapsedPosition + _hiddenOffset;
	}

	public void ShowCollapsed(bool animated)
	{
		SlideTo(_collapsedPosition, EaseType.EaseOutCubic);
	}

	private void SlideTo(Vector3 target, EaseType ease)
	{
		KillSlide();
		_slideTween = HOTween.To(transform, _slideTime, new TweenParms()
			.Prop("localPosition", target)
			.Ease(ease));
	}

	private void KillSlide()
	{
		if (_slideTween != null)
		{
			_slideTween.Kill();
			_slideTween = null;
		}
	}
}
