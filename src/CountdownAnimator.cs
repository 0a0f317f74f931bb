using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The "3, 2, 1, GO!" before a mini-game starts. Animate counts down from _from, one number every
/// _stepTime seconds of game time, shows _goText for one more step, hides the text and then fires
/// OnCountdownComplete.
/// </summary>
public class CountdownAnimator : MonoBehaviour
{
	public Action<CountdownAnimator> OnCountdownComplete;

	public TextBoxProxy _text;
	public int _from = 3;
	public float _stepTime = 1f;
	public string _goText = "GO!";

	public void Animate()
	{
		StartCoroutine(AnimateCor());
	}

	private IEnumerator AnimateCor()
	{
		_text.gameObject.SetActive(true);
		for (int i = _from; i > 0; i--)
		{
			_text.text = i.ToString();
			yield return new WaitForSeconds(_stepTime);
		}
		_text.text = _goText;
		yield return new WaitForSeconds(_stepTime);
		_text.gameObject.SetActive(false);

		if (OnCountdownComplete != null)
		{
			OnCountdownComplete(this);
		}
	}
}
