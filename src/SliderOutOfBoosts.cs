using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A notice that slides in over the machine, stays _showTime seconds and slides out again, such as
/// "bet can't change now". Each slider registers by its _type, so callers reach the free-spin one
/// and the no-bet-change one by name; HideAllSliders clears every one, e.g. when leaving a machine.
/// </summary>
public class SliderOutOfBoosts : MonoBehaviour
{
	public enum SliderType
	{
		FreeSpin,
		NoBetChange
	}

	public static SliderOutOfBoosts instanceFreeSpin;
	public static SliderOutOfBoosts instanceNoBetChange;
	private static List<SliderOutOfBoosts> _sliders = new List<SliderOutOfBoosts>();

	public SliderType _type;
	public Vector3 _shownPosition;
	public Vector3 _hiddenPosition;
	public float _slideTime = 0.3f;
	public float _showTime = 3f;

	private Coroutine _slideCor;

	protected virtual void Awake()
	{
		_sliders.Add(this);
		if (_type == SliderType.FreeSpin)
		{
			instanceFreeSpin = this;
		}
		else
		{
			instanceNoBetChange = this;
		}
	}

	protected virtual void OnDestroy()
	{
		_sliders.Remove(this);
	}

	public static void HideAllSliders(bool immediately)
	{
		foreach (SliderOutOfBoosts slider in _sliders)
		{
			slider.Hide(immediately);
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		StartSlide(ShowCor());
	}

	public void Hide(bool immediately = false)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		if (immediately)
		{
			if (_slideCor != null)
			{
				StopCoroutine(_slideCor);
				_slideCor = null;
			}
			transform.localPosition = _hiddenPosition;
			gameObject.SetActive(false);
			return;
		}
		StartSlide(HideCor());
	}

	private void StartSlide(IEnumerator slide)
	{
		if (_slideCor != null)
		{
			StopCoroutine(_slideCor);
		}
		_slideCor = StartCoroutine(slide);
	}

	private IEnumerator ShowCor()
	{
		yield return StartCoroutine(SlideCor(_hiddenPosition, _shownPosition));
		yield return new WaitForSeconds(_showTime);
		yield return StartCoroutine(HideCor());
	}

	private IEnumerator HideCor()
	{
		yield return StartCoroutine(SlideCor(transform.localPosition, _hiddenPosition));
		_slideCor = null;
		gameObject.SetActive(false);
	}

	private IEnumerator SlideCor(Vector3 from, Vector3 to)
	{
		for (float elapsed = 0f; elapsed < _slideTime; elapsed += Time.deltaTime)
		{
			transform.localPosition = Vector3.Lerp(from, to, elapsed / _slideTime);
			yield return null;
		}
		transform.localPosition = to;
	}
}
