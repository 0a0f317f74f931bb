using System.Collections;
using UnityEngine;

/// <summary>
/// The flash on the top bar where spewed coins land. Each Play restarts a short punch: the effect
/// grows to _punchScale and shrinks back to its own scale over _time.
/// </summary>
public class CoinHitAnimation : MonoBehaviour
{
	public float _time = 0.25f;
	public float _punchScale = 1.3f;

	public Transform _t { get { return transform; } }

	private Vector3 _baseScale;
	private Coroutine _playing;

	private void Awake()
	{
		_baseScale = _t.localScale;
	}

	public void Play()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		if (_playing != null)
		{
			StopCoroutine(_playing);
		}
		_playing = StartCoroutine(PlayCor());
	}

	private IEnumerator PlayCor()
	{
		float elapsed = 0f;
		while (elapsed < _time)
		{
			// Up for the first half, back down for the second.
			float t = elapsed / _time;
			float punch = t < 0.5f ? t * 2f : (1f - t) * 2f;
			_t.localScale = _baseScale * Mathf.Lerp(1f, _punchScale, punch);
			yield return null;
			elapsed += Time.deltaTime;
		}
		_t.localScale = _baseScale;
		_playing = null;
	}
}
