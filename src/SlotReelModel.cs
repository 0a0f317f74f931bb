/*
 * Holds one reel's state for a slot machine: its id, symbol counts, a count of symbols still to
 * pass, and the machine and symbol collection models taken from the brain.
 */
using UnityEngine;

public class SlotReelModel
{
	public enum ReelConfigId
	{
		Config3x5,
		Config4x5,
		Config23432,
		Config3x3
	}
	public const int NUM_MAX_SYMBOLS_VISIBLE = 4;
	public const int EXTRA_SYMBOLS_TOP = 1;
	public const int EXTRA_SYMBOLS_BOT = 1;
	public int _numSymbolsVisible;
	public int _numSymbolsAboveMiddleSymbol = 2;
	public int _middleSymbol = 2;
	public const int NUM_MAX_SYMBOLS = 6;
	public int _numSymbols;
	public int _reelId;
	private int _symbolsToPass;
	public SlotReelDistance _view;
	
	public SlotMachineModel _machine;
	public SymbolCollectionManagerModel _symbolCollectionModel;

	public SlotReelModel(int reelId, Brain brain)
	{
		_reelId = reelId;
		// The brain's slot machine model must be set before construction, since the next line
		// reads the symbol collection manager from it.
		_machine = brain._slotMachineModel;
		_symbolCollectionModel = _machine._symbolCollectionManagerModel;
	}
	public int symbolsToPass
	{
		get { return _symbolsToPass; }
		set
		{
			_symbolsToPass = value;
		}
	}
}
