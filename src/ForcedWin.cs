/*
 * Holds forced-win settings. ForcedWinOverride maps one win type to another, with a symbol and an
 * integer argument. ForcedWin counts spins since the last win and reports when that count reaches
 * a spin limit, while a shared static switch can turn counting off.
 */
using UnityEngine;
using System;
using JsonFx.Json;

[Serializable]
public class ForcedWinOverride
{
	public ForcedWinType		_fromWin;
	public ForcedWinType		_toWin;
	public SymbolValue			_argSymbolValue;
	public int					_argInt;

	public ForcedWinOverride() {}
	public ForcedWinOverride(ForcedWinType winType)
	{
		_fromWin = winType;
		_toWin = winType;
	}

	public override string ToString()
	{
		return string.Format("type({0} => {1}) symbol({2}) int({3})", _fromWin, _toWin, _argSymbolValue, _argInt);
	}
}

public class ForcedWin
{
	public ForcedWinType	_type;
	public int				_objectiveCount;
	public int				_maxSpins;
	public int				_spinsSinceWin;

	public ForcedWin() {}
	public ForcedWin(int type, int objectiveCount, int maxSpins, int spinsSinceWin)
	{
		if (type > 0) {
			// A type index n above zero becomes the flag value 2^(n-1): 1 gives 1, 3 gives 4, 4
			// gives 8; zero and negatives pass through unchanged.
			type = Mathf.RoundToInt(Mathf.Pow(2, type - 1)); // See ForcedWinType
		}

		_type = (ForcedWinType)type;
		_objectiveCount = objectiveCount;
		_maxSpins = maxSpins;
		_spinsSinceWin = spinsSinceWin;
	}

	/// <summary>
	/// Static, so one switch covers every ForcedWin instance.
	/// </summary>
	public static bool _enabled = true;

	public bool AddSpin()
	{
		if (!_enabled) return false;

		_spinsSinceWin++;
		FC.Debug.Log("ForcedWin: type(" + _type + ") spins(" + _spinsSinceWin + ") MaxSpin: " + _maxSpins);

		// Nothing here resets the counter, so once the limit is reached every later call also
		// returns true; with _enabled false the counter does not advance.
		return (_spinsSinceWin >= _maxSpins);
	}

	public bool IsActiveForObjectiveCount(int objectiveCount)
	{
		// Active only while the given count is below the stored objective count.
		return (objectiveCount < _objectiveCount);
	}

	public override string ToString()
	{
		return JsonWriter.Serialize(this);
	}
}
