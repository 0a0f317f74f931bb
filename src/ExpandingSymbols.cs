using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Expanding wilds: when a reel shows _symbol, it may expand and turn every cell of that reel into
/// _symbol before the spin is paid. In the base game each such reel expands with _expandChance
/// percent; during free spins it always expands when _alwaysExpandInFreeSpins is set.
/// </summary>
public class ExpandingSymbols : CustomMechanics
{
	[JsonSerialize]
	public SymbolValue _symbol = SymbolValue.Hi_Wild;
	[JsonSerialize]
	public int _expandChance = 25;
	[JsonSerialize]
	public bool _alwaysExpandInFreeSpins = true;

	protected override void Init()
	{
		_model.OnSpinReels += OnSpinReels;
	}

	public override void Unload()
	{
		_model.OnSpinReels -= OnSpinReels;
	}

	/// <summary>
	/// Runs once the final board exists and before it is resolved, so the expanded reels pay.
	/// </summary>
	private void OnSpinReels()
	{
		SymbolSpriteData[,] board = _model._symbolCollectionManagerModel._finalBoard;
		int numReels = board.GetLength(0);
		int numRows = board.GetLength(1);

		for (int reel = 0; reel < numReels; reel++)
		{
			bool hasSymbol = false;
			bool coveredAlready = true;
			for (int row = 0; row < numRows; row++)
			{
				if (board[reel, row]._symbolValue == _symbol)
				{
					hasSymbol = true;
				}
				else
				{
					coveredAlready = false;
				}
			}
			if (!hasSymbol || coveredAlready)
			{
				continue;
			}

			// The chance is drawn only for reels that can expand, so boards without the symbol
			// leave the random sequence alone.
			bool expand = _model._isFreeSpinning && _alwaysExpandInFreeSpins;
			if (!expand)
			{
				expand = _brain._secureRnd.Next(100) < _expandChance;
			}
			if (!expand)
			{
				continue;
			}

			for (int row = 0; row < numRows; row++)
			{
				if (board[reel, row]._symbolValue != _symbol)
				{
					ReplaceFinalBoardSymbol(reel, row, _symbol);
				}
			}

			if (!_model.SimulatorRunning())
			{
				_model.LogActionFormat("ExpandingSymbols: reel {0} expanded to {1}", reel.ToString(), _symbol.ToString());
			}
		}
	}
}
