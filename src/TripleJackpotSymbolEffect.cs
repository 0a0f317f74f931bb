using UnityEngine;

/// <summary>
/// The effect a theme plays when three jackpot symbols land: it puts itself on the machine when
/// created, plays when the reels stop with three or more jackpot symbols on the board, and stops
/// when the machine resets for the next spin.
/// </summary>
public class TripleJackpotSymbolEffect : MonoBehaviour
{
	const int JACKPOT_SYMBOLS_NEEDED = 3;

	public GameObject _effect;
	public Animator _animator;
	public string _playState = "play";

	SlotMachine _slotMachine;

	void Awake()
	{
		_slotMachine = SlotMachine.instance;
		_slotMachine._tripleJackpotEffect = this;
		_slotMachine.OnReelsStopped += OnReelsStopped;
		_effect.SetActive(false);
	}

	void OnDestroy()
	{
		_slotMachine.OnReelsStopped -= OnReelsStopped;
		if (_slotMachine._tripleJackpotEffect == this)
		{
			_slotMachine._tripleJackpotEffect = null;
		}
	}

	void OnReelsStopped()
	{
		var boardSymbols = _slotMachine._symbolCollectionManager._model._boardSymbols;
		int count;
		if (boardSymbols.TryGetValue(SymbolValue.Jackpot_Symbol, out count) && count >= JACKPOT_SYMBOLS_NEEDED)
		{
			_effect.SetActive(true);
			_animator.Play(_playState);
		}
	}

	public void StopAnimation()
	{
		_effect.SetActive(false);
	}
}
