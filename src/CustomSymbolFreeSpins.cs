/*
 * Awards free spins after each spin when a reel shows exactly the required number of a configured
 * symbol. Init hooks the model's post-processing event. OnPostProcessSpinResults scans the final
 * board and records each qualifying symbol's reel and row in the public runtime lists, which other
 * components read after the spin. Unless a custom animation is used, it also adds a scatter
 * payline result to the summary.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;

// custom mechanic that awards free spins for each reel holding the required number of a symbol
public class CustomSymbolFreeSpins : CustomMechanics
{
	// used on prefabs
	[JsonSerialize]	public SymbolValue _symbol;
	/// <summary>
	/// Matched exactly: a reel with more of the symbol than this does not qualify.
	/// </summary>
	[JsonSerialize]	public int _numberPerReelRequired;
	/// <summary>
	/// Added once per qualifying reel.
	/// </summary>
	[JsonSerialize] public int _freeSpinsPerSymbol;
	[JsonSerialize] public bool _usingCustomAnimation;

	///////////////// RUNTIME
	public bool _triggered { get; private set; }
	public int _freeSpins { get; private set; }
	public List<int> _reelPositions { get; private set; }
	public List<int> _symbolPositions { get; private set; }

	protected override void Init()
	{
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
	}

	public override void Unload()
	{
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
	}

	/// <summary>
	/// col is compared against the recorded row index; the parallel lists are matched entry by
	/// entry.
	/// </summary>
	public bool ContainsSymbol(int reelId, int col)
	{
		for (int i = 0; i < _reelPositions.Count; i++)
		{
			if (_reelPositions[i] == reelId && _symbolPositions[i] == col)
				return true;
		}

		return false;
	}

	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary)
	{
		// Runtime state is rebuilt every spin, so readers see only the latest result.
		_triggered = false;
		_freeSpins = 0;
		_symbolPositions = new List<int>();
		_reelPositions = new List<int>();

		// One entry per qualifying reel for the payline, always at row 0, unlike the runtime
		// lists, which hold every symbol.
		List<int> symbolPositions = new List<int>();
		List<int> reelPositions = new List<int>();

		SymbolSpriteData[,] board = _model._symbolCollectionManagerModel._finalBoard;

		for (int reel = 0; reel < board.GetLength(0); reel++)
		{
			int count = 0;
			List<int> rowsWithSymbols = new List<int>();
			for (int row = 0; row < board.GetLength(1); row++)
			{
				SymbolValue symbol = board[reel, row]._symbolValue;
				if (symbol == _symbol)
				{
					count += 1;
					rowsWithSymbols.Add(row);
				}
			}

			// Example: 3 required, 3 rows, 5 spins per symbol; two full reels give _freeSpins = 10
			// and six recorded positions.
			if (count == _numberPerReelRequired)
			{
				_triggered = true;
				_freeSpins += _freeSpinsPerSymbol;
				for( int i = 0; i < rowsWithSymbols.Count; i++ )
				{
					_reelPositions.Add( reel );
					_symbolPositions.Add( rowsWithSymbols[i] );
				}
				// if no gaps then create  PaylineResult
				if(_numberPerReelRequired == board.GetLength(1))
				{
					reelPositions.Add( reel );
					symbolPositions.Add( 0 );
				}
				else
				{
					FC.Debug.LogError("Payline symbol positions should be fixed.");
				}
			}
		}

		if (_triggered)
		{
			if(!_usingCustomAnimation)
			{
				var result = new PaylineResult(_model, PaylineResultMatchType.Scatter, _symbol, reelPositions.Count, false, string.Empty, 0, 1);
				summary._freeSpinsPaylines.Add(result);
				results.Add( result );

				// Positions are left unset when no qualifying reel filled its column.
				if( reelPositions.Count > 0 && symbolPositions.Count > 0)
				{
					result._reelPositions = reelPositions.ToArray();
					result._symbolPositions = symbolPositions.ToArray();
				}
			}
			summary._freeSpins = _freeSpins;
		}
	}
}
