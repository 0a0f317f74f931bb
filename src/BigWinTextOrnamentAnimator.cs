/*
 * Pops the object in from zero scale after a delay when it wakes, and shrinks it back to zero on
 * Hide.
 */
using DG.Tweening;
using UnityEngine;

public class BigWinTextOrnamentAnimator : MonoBehaviour {

public float _delay = 1.0f;
public float _animationTime = 0.2f;
public float _delayDelta;
private Transform _t;

private void Awake()
{
_t = this.transform;
_t.DOScale(Vector3.zero, _animationTime).SetDelay(_delay + _delayDelta).SetEase(Ease.Linear).From();
}

public void Hide()
{
_t.DOScale(Vector3.zero, 0.4f).SetEase(Ease.Linear).SetDelay(0.1f);
}
}
