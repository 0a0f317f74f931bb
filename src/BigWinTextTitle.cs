/*
 * Shrinks the object to zero scale over 0.4 seconds when hidden.
 */
using DG.Tweening;
using UnityEngine;

public class BigWinTextTitle : MonoBehaviour {

private Transform _t;

private void Awake()
{
_t = this.transform;
}

public void Hide()
{
_t.DOScale(Vector3.zero, 0.4f).SetEase(Ease.Linear).SetDelay(0.1f);
}
}
