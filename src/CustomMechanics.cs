using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Base of a theme's rule add-ons. They sit on the theme's mechanics container; when a machine
/// loads, SlotMachineModel.CustomMechanicsLoad finds them, sorts them by executionOrder, calls
/// Init(Brain) on each and then LateInit on each; Unload runs when the machine unloads. A
/// mechanic hooks the model's spin events in Init and lets go of them in Unload.
/// </summary>
public abstract class CustomMechanics : MonoBehaviour
{
	/// <summary>
	/// Lower runs first, both for Init and for the order its event handlers are added in.
	/// </summary>
	[JsonSerialize]
	public int executionOrder;

	/// <summary>
	/// The words for this mechanic's reward in information messages (%MECH_REWARD%).
	/// </summary>
	[JsonSerialize]
	public string _rewardLiteral = string.Empty;

	protected SlotMachineModel _model;
	protected Brain _brain;

	public void Init(Brain brain)
	{
		_brain = brain;
		_model = brain._slotMachineModel;
		Init();
	}

	/// <summary>
	/// Runs with the secure random source locked: a mechanic must not draw from it here.
	/// </summary>
	protected virtual void Init()
	{
	}

	/// <summary>
	/// Runs after every mechanic has had Init, so other mechanics can be looked up here.
	/// </summary>
	public virtual void LateInit()
	{
	}

	public virtual void Unload()
	{
	}

	public virtual string RewardLiteral()
	{
		return _rewardLiteral;
	}

	#region Board helpers

	/// <summary>
	/// Puts another symbol into a cell of the final board, keeping the board's symbol counts and
	/// giving the cell the new symbol's art. The cell stops being part of a tall symbol.
	/// </summary>
	protected void ReplaceFinalBoardSymbol(int reel, int row, SymbolValue value)
	{
		SymbolCollectionManagerModel collection = _model._symbolCollectionManagerModel;
		collection.ReplaceExistingSymbolValueInFinalBoard(reel, row, value);
		SymbolSpriteData cell = collection._finalBoard[reel, row];
		cell._tallSymbolPosition = -1;
		collection._finalBoard[reel, row] = collection.PutSpriteInfoIntoSymbolData(cell);
	}

	/// <summary>
	/// The final-board cells a win is made of. A payline match covers its reels from the match
	/// start for its count; a ways or scatter match lists every cell it uses.
	/// </summary>
	protected List<SymbolPosition> GetMatchedCells(PaylineResult result)
	{
		List<SymbolPosition> cells = new List<SymbolPosition>();
		if (result._reelPositions == null || result._symbolPositions == null)
		{
			return cells;
		}

		int count = Mathf.Min(result._reelPositions.Length, result._symbolPositions.Length);
		int first = 0;
		int last = count;
		if (result._match == PaylineResultMatchType.InARow && !_model._themeConfig._use1024Paylines)
		{
			first = result._matchPositionStart;
			last = Mathf.Min(count, first + result._count);
		}

		for (int i = first; i < last; i++)
		{
			cells.Add(new SymbolPosition(result._reelPositions[i], result._symbolPositions[i]));
		}
		return cells;
	}

	#endregion
}
