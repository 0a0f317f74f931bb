using System.Collections;
using UnityEngine;

/// <summary>
/// The "xN" badge of a wild multiplier win. AnimateX shows the multiplier, popping it in over
/// _popTime, and shrinks it away again after _showTime.
/// </summary>
public class WildsMultiplierAnimation : MonoBehaviour
{
	public TextBoxProxy _text;
	public float _popTime = 0.3f;
	public float _showTime = 2f;

	public Transform _t { get { return transform; } }

	private Vector3 _baseScale;

	private void Awake()
	{
		_baseScale = _t.localScale;
	}

	public void AnimateX(int multiplier, bool stay)
	{
		_text.text = "x" + multiplier.ToString();
		StopAllCoroutines();
		StartCoroutine(AnimateCor());
	}

	private IEnumerator AnimateCor()
	{
		// Grows past its size to 1.2 and settles back, then holds.
		yield return StartCoroutine(ScaleCor(0f, 1.2f, _popTime * 0.7f));
		yield return StartCoroutine(ScaleCor(1.2f, 1f, _popTime * 0.3f));
		yield return new WaitForSeconds(_showTime);
		yield return StartCoroutine(ScaleCor(1f, 0f, _popTime));
		gameObject.SetActive(false);
	}

	private IEnumerator ScaleCor(float from, float to, float time)
	{
		float elapsed = 0f;
		while (elapsed < time)
		{
			_t.localScale = _baseScale * Mathf.Lerp(from, to, elapsed / time);
			yield return null;
			elapsed += Time.deltaTime;
		}
		_t.localScale = _baseScale * to;
	}
}
