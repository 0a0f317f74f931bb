using System;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Wild multipliers: every wild that lands draws a multiplier from the weighted _weights. A win
/// that uses wilds pays times the sum of its wilds' multipliers (a x2 and a x3 wild make x5).
/// After the spin is resolved, _triggered says whether any paid win used a wild, and _wilds lists
/// those wilds. FreeSpinsWithMultipliers changes when it applies and where the multipliers come
/// from.
/// </summary>
public class WildsMultiplier : CustomMechanics
{
	[Serializable]
	public class Weight
	{
		public int _multiplier;
		public int _weight;
	}

	public class Wild
	{
		public int _reel;
		public int _row;
		public int _multiplier;
	}

	[JsonSerialize]
	public List<Weight> _weights = new List<Weight>();
	[JsonSerialize]
	public bool _onlyInFreeSpins;

	public bool _triggered { get; private set; }
	public List<Wild> _wilds { get; private set; }

	/// <summary>
	/// The multiplier of each wild cell this spin, drawn the first time the cell is resolved so a
	/// board resolved again gives the same answer.
	/// </summary>
	private Dictionary<int, int> _cellMultipliers = new Dictionary<int, int>();

	protected override void Init()
	{
		_triggered = false;
		_wilds = new List<Wild>();
		_model.OnBeforeFinalBoardGeneration += OnBeforeFinalBoardGeneration;
		_model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
		_model.OnPreProcessSpinResults += OnPreProcessSpinResults;
	}

	public override void Unload()
	{
		_model.OnBeforeFinalBoardGeneration -= OnBeforeFinalBoardGeneration;
		_model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
		_model.OnPreProcessSpinResults -= OnPreProcessSpinResults;
	}

	private void OnBeforeFinalBoardGeneration()
	{
		_cellMultipliers.Clear();
		_triggered = false;
		_wilds = new List<Wild>();
	}

	protected virtual bool IsActive()
	{
		return !_onlyInFreeSpins || _model._isFreeSpinning;
	}

	private void OnBeforeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawResults)
	{
		if (!IsActive())
		{
			return;
		}

		foreach (List<PaylineResult> candidates in rawResults._paylines.Values)
		{
			foreach (PaylineResult result in candidates)
			{
				if (result._match == PaylineResultMatchType.None || result._payOut <= 0f)
				{
					continue;
				}

				int multiplier = 0;
				foreach (SymbolPosition cell in GetMatchedCells(result))
				{
					multiplier += GetWildMultiplier(cell);
				}
				if (multiplier > 0)
				{
					result._payOut *= multiplier;
					result._multiplier = multiplier;
				}
			}
		}
	}

	/// <summary>
	/// The cell's multiplier, or 0 when it holds no wild.
	/// </summary>
	private int GetWildMultiplier(SymbolPosition cell)
	{
		SymbolSpriteData[,] board = _model._symbolCollectionManagerModel._finalBoard;
		if (board[cell._reel, cell._position]._symbolValue != SymbolValue.Hi_Wild)
		{
			return 0;
		}

		int key = CellKey(board, cell);
		int multiplier;
		if (!_cellMultipliers.TryGetValue(key, out multiplier))
		{
			multiplier = DrawMultiplier();
			_cellMultipliers[key] = multiplier;
		}
		return multiplier;
	}

	private static int CellKey(SymbolSpriteData[,] board, SymbolPosition cell)
	{
		return cell._reel * board.GetLength(1) + cell._position;
	}

	protected virtual int DrawMultiplier()
	{
		int total = 0;
		foreach (Weight w in _weights)
		{
			total += w._weight;
		}
		if (total <= 0)
		{
			return 1;
		}

		int roll = _brain._secureRnd.Next(total);
		foreach (Weight w in _weights)
		{
			if (roll < w._weight)
			{
				return w._multiplier;
			}
			roll -= w._weight;
		}
		return 1;
	}

	/// <summary>
	/// Records which wilds took part in the wins that are paid.
	/// </summary>
	private void OnPreProcessSpinResults(List<PaylineResult> results)
	{
		_wilds = new List<Wild>();
		if (!IsActive())
		{
			_triggered = false;
			return;
		}

		SymbolSpriteData[,] board = _model._symbolCollectionManagerModel._finalBoard;
		HashSet<int> seen = new HashSet<int>();
		foreach (PaylineResult result in results)
		{
			if (result._payOut <= 0f || result._match == PaylineResultMatchType.Scatter)
			{
				continue;
			}
			foreach (SymbolPosition cell in GetMatchedCells(result))
			{
				int key = CellKey(board, cell);
				int multiplier;
				if (_cellMultipliers.TryGetValue(key, out multiplier) && seen.Add(key))
				{
					_wilds.Add(new Wild { _reel = cell._reel, _row = cell._position, _multiplier = multiplier });
				}
			}
		}
		_triggered = _wilds.Count > 0;
	}
}
