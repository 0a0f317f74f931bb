using System.Collections;
using UnityEngine;

/// <summary>
/// A theme's bar over the middle reel: every bonus symbol that lands on the middle reel fills it
/// a step; when it is full the spin earns a bonus game, and the flow waits while the bar's
/// celebration plays and the bar empties again.
/// </summary>
public class MidReelAnimation : MonoBehaviour
{
	public static MidReelAnimation instance;

	public SymbolValue _symbol = SymbolValue.Hi_Bonus;
	public int _symbolsToFill = 10;
	public Transform _fill;
	public float _fillTime = 0.5f;
	public GameObject _filledEffect;
	public float _filledEffectTime = 2f;

	/// <summary>
	/// True after a CheckBoard that filled the bar.
	/// </summary>
	[System.NonSerialized]
	public bool _barFilled;
	/// <summary>
	/// True while the full bar's celebration plays.
	/// </summary>
	[System.NonSerialized]
	public bool _blockFlow;

	int _count;

	void Awake()
	{
		instance = this;
		_filledEffect.SetActive(false);
		SetFill(0f);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Counts the symbols on the middle reel of the final board and fills the bar by them.
	/// </summary>
	public IEnumerator CheckBoard(SlotMachine slotMachine)
	{
		_barFilled = false;
		int reel = SlotMachineModel.MIDDLE_REEL_IDX;
		int found = 0;
		for (int row = 0; row < slotMachine._reels[reel]._model._numSymbolsVisible; row++)
		{
			if (slotMachine.GetFinalBoardSymbolData(reel, row)._symbolValue == _symbol)
			{
				found++;
			}
		}
		if (found == 0)
		{
			yield break;
		}

		float from = (float)_count / _symbolsToFill;
		_count = Mathf.Min(_count + found, _symbolsToFill);
		float to = (float)_count / _symbolsToFill;
		for (float t = 0f; t < _fillTime; t += Time.deltaTime)
		{
			SetFill(Mathf.Lerp(from, to, t / _fillTime));
			yield return null;
		}
		SetFill(to);

		if (_count >= _symbolsToFill)
		{
			_barFilled = true;
			_count = 0;
			_blockFlow = true;
			StartCoroutine(CelebrateCor());
		}
	}

	IEnumerator CelebrateCor()
	{
		_filledEffect.SetActive(true);
		yield return new WaitForSeconds(_filledEffectTime);
		_filledEffect.SetActive(false);
		SetFill(0f);
		_blockFlow = false;
	}

	void SetFill(float amount)
	{
		_fill.localScale = new Vector3(amount, 1f, 1f);
	}
}
