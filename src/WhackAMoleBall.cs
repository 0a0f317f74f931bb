using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A ball thrown at a Whack-A-Mole target. Animate flies it in an arc, _arcHeight high, from where
/// it is to the target's end point over the given game time, shrinking to _endScale. While it
/// flies the target holds it in _ball, so no other ball is thrown at it; on arrival OnArrive fires,
/// the target lets go of it, and the ball is destroyed.
/// </summary>
public class WhackAMoleBall : MonoBehaviour
{
	public Action<WhackAMoleBall> OnArrive;
	public float _arcHeight = 150f;
	public float _endScale = 0.6f;

	public WhackAMoleTarget target { get; private set; }

	public void Animate(WhackAMoleTarget toTarget, float time)
	{
		target = toTarget;
		target._ball = this;
		StartCoroutine(FlyCor(time));
	}

	private IEnumerator FlyCor(float time)
	{
		Transform t = transform;
		Transform end = target.TargetTransform();
		Vector3 start = t.position;
		Vector3 startScale = t.localScale;

		for (float elapsed = 0f; elapsed < time; elapsed += Time.deltaTime)
		{
			float k = elapsed / time;
			// The arc peaks halfway: 4k(1-k) is 0 at both ends and 1 in the middle.
			t.position = Vector3.Lerp(start, end.position, k) + Vector3.up * (_arcHeight * 4f * k * (1f - k));
			t.localScale = startScale * Mathf.Lerp(1f, _endScale, k);
			yield return null;
		}
		t.position = end.position;

		if (OnArrive != null)
		{
			OnArrive(this);
		}
		if (target._ball == this)
		{
			target._ball = null;
		}
		Destroy(gameObject);
	}
}
