using UnityEngine;

/// <summary>
/// The slot machine's symbol collection, instantiated from a prefab that holds the symbols every
/// theme shares (the XP star and the tournament symbol). Its model picks and keeps the symbols of
/// the reels and the final board.
/// </summary>
public class SymbolCollectionManager : MonoBehaviour
{
	public Symbol _starSymbol;
	public Symbol _tourneySymbol;

	[System.NonSerialized]
	public SymbolCollectionManagerModel _model;

	public void InitModel(SlotMachine slotMachine)
	{
		_model = new SymbolCollectionManagerModel(this, Brain.instance, slotMachine);
	}

	void Start()
	{
		// The machine has handed its model to the symbol model by now, so the forced wins can be
		// set up as soon as the save and the tuning data are there.
		_model.Start();
	}
}
