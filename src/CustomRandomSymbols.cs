using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Random symbols: on a spin that triggers (_triggerChance percent) between _minSymbols and
/// _maxSymbols ordinary cells of the final board are turned into _symbol before the spin is paid.
/// _changedSymbols[reel, visible row] holds what each changed cell was and became, for the views
/// that fly the new symbols in; it is null where nothing changed.
/// </summary>
public class CustomRandomSymbols : CustomMechanics
{
	public class ChangedSymbol
	{
		public SymbolValue _from;
		public SymbolValue _to;

		public ChangedSymbol(SymbolValue from, SymbolValue to)
		{
			_from = from;
			_to = to;
		}
	}

	[JsonSerialize]
	public SymbolValue _symbol = SymbolValue.Hi_Wild;
	[JsonSerialize]
	public int _triggerChance = 10;
	[JsonSerialize]
	public int _minSymbols = 2;
	[JsonSerialize]
	public int _maxSymbols = 5;
	[JsonSerialize]
	public bool _onlyInFreeSpins;

	public bool _triggered { get; private set; }
	public ChangedSymbol[,] _changedSymbols { get; private set; }

	protected override void Init()
	{
		_triggered = false;
		_model.OnSpinReels += OnSpinReels;
	}

	public override void Unload()
	{
		_model.OnSpinReels -= OnSpinReels;
	}

	/// <summary>
	/// Runs once the final board exists and before it is resolved, so the new symbols pay.
	/// </summary>
	private void OnSpinReels()
	{
		SymbolSpriteData[,] board = _model._symbolCollectionManagerModel._finalBoard;
		_changedSymbols = new ChangedSymbol[board.GetLength(0), board.GetLength(1)];
		_triggered = false;

		if (_onlyInFreeSpins && !_model._isFreeSpinning)
		{
			return;
		}
		if (_brain._secureRnd.Next(100) >= _triggerChance)
		{
			return;
		}

		// Special symbols, tall pieces, empty cells and cells already showing the symbol stay.
		List<SymbolPosition> candidates = new List<SymbolPosition>();
		for (int reel = 0; reel < board.GetLength(0); reel++)
		{
			for (int row = 0; row < board.GetLength(1); row++)
			{
				SymbolSpriteData cell = board[reel, row];
				if (cell._symbolValue != SymbolValue.None && cell._symbolValue != _symbol
					&& !Symbol.IsSpecialSymbol(cell._symbolValue) && cell._tallSymbolPosition == -1)
				{
					candidates.Add(new SymbolPosition(reel, row));
				}
			}
		}

		int numToChange = Mathf.Min(_brain._secureRnd.Next(_minSymbols, _maxSymbols + 1), candidates.Count);
		for (int i = 0; i < numToChange; i++)
		{
			int pick = _brain._secureRnd.Next(candidates.Count);
			SymbolPosition pos = candidates[pick];
			candidates.RemoveAt(pick);

			_changedSymbols[pos._reel, pos._position] = new ChangedSymbol(board[pos._reel, pos._position]._symbolValue, _symbol);
			ReplaceFinalBoardSymbol(pos._reel, pos._position, _symbol);
			_triggered = true;
		}

		if (_triggered && !_model.SimulatorRunning())
		{
			_model.LogActionFormat("CustomRandomSymbols: {0} cells turned into {1}", numToChange.ToString(), _symbol.ToString());
		}
	}
}
