/*
 * Before payline results are shown, applies the darkening effect on each reel symbol icon that has
 * a SymbolAnimationDarkWhileSpinning component, but only when the current spin has at least one
 * payline result.
 */
using UnityEngine;

public class DarkSymbolsWhenNotInPaylines : MonoBehaviour
{
	private SlotMachine _slotMachine;

	void Awake()
	{
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnBeforeShowPaylineResults += OnBeforeShowPaylineResults;
	}

	void OnDestroy()
	{
		// Unsubscribes so the slot machine's event no longer calls into this destroyed object.
		_slotMachine.OnBeforeShowPaylineResults -= OnBeforeShowPaylineResults;
	}

	void OnBeforeShowPaylineResults()
	{
		if (_slotMachine._model._currentPaylineResults.Count == 0)
			return;
	
		foreach (SlotReelDistance reel in _slotMachine._reels) {
			foreach (SlotReelSymbol symbol in reel._symbolsFromTopToBottom) {

				if (symbol._symbolIcon != null) {
					SymbolAnimationDarkWhileSpinning sym = symbol._symbolIcon.GetComponent<SymbolAnimationDarkWhileSpinning>();
					if (sym != null) sym.Apply();
				}
			}
		}
	}
}
