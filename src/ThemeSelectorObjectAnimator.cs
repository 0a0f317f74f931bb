using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The lobby tile's own animation: a short bounce when the tile is tapped to open its machine.
/// </summary>
public class ThemeSelectorObjectAnimator : MonoBehaviour
{
	public float _shortAnimationTime = 0.3f;
	public float _shortAnimationScale = 1.1f;

	private Vector3 _restScale;
	private Tweener _tween;

	void Awake()
	{
		_restScale = transform.localScale;
	}

	/// <summary>
	/// Grows the tile a little and back again.
	/// </summary>
	public void PlayShortAnimation()
	{
		if (_tween != null)
		{
			_tween.Kill();
		}

		transform.localScale = _restScale;
		_tween = HOTween.To(transform, _shortAnimationTime * 0.5f, new TweenParms()
			.Prop("localScale", _restScale * _shortAnimationScale)
			.Loops(2, LoopType.Yoyo)
			.Ease(EaseType.EaseOutQuad)
			.OnComplete(() =>
			{
				_tween = null;
				transform.localScale = _restScale;
			}));
	}
}
