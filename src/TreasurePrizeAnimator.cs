/*
 * Shows prize effects: starts and stops a highlight particle effect, and shows an amount label
 * that fades in the first time it appears.
 */
using UnityEngine;

public class TreasurePrizeAnimator : MonoBehaviour
{
	public TreasurePrizeType _type;

	public ParticleSystem _highlightFx;

	public SpriteRenderer _sprite;

	public TextBoxProxy _amount;

	private void Awake()
	{
		if (_amount != null)
		{
			_amount.gameObject.SetActive(false);
		}
	}

	public void Highlight()
	{
		if (_highlightFx != null)
		{
			_highlightFx.Play();
		}
	}

	public void StopHighlight()
	{
		if (_highlightFx != null)
		{
			// Passing true stops and clears the child particle systems as well.
			_highlightFx.Stop(true);
			_highlightFx.Clear(true);
		}
	}

	public void ShowText(string str)
	{
		if (_amount != null)
		{
			if (!_amount.gameObject.activeSelf)
			{
				_amount.gameObject.SetActive(true);

				Color currentColor = _amount.color;
				Color newColor = new Color(currentColor.r, currentColor.g, currentColor.b, 0.0f);

				// Fades in from zero alpha over 0.2 seconds, only when the label is shown for the
				// first time. Later calls only replace the text.
				Holoville.HOTween.HOTween.From(_amount, 0.2f, new Holoville.HOTween.TweenParms().Prop("color", newColor));
			}

			_amount.text = str;
		}
	}

	public void ShowText(double amt)
	{
		// "N0" rounds to a whole number and adds group separators by the current culture. In an
		// en-US culture, 1234.6 becomes "1,235".
		ShowText(amt.ToString("N0"));
	}
}
