/*
 * Holds one configurable message as plain serializable fields: its text, a Condition value with
 * three argument fields, the events on which it may show, a weight, a storage mode, and free-form
 * tag and data strings, plus a predicate delegate field that callers can assign.
 */
using UnityEngine;

[System.Serializable]
public class InformationMessage
{
    public enum Condition
    {
        None,
        NotBettingMax,
        BettingMax,
        FinalFreeSpin,
        NumberOfFreeSpinsRemainingEqualTo,
        NumberOfFreeSpinsRemainingGreaterThan,
        NumberOfSymbolsEqualTo,
        NumberOfSymbolsLessThan,
        NumberOfSymbolsGreaterThan,
        WinInARowNoMultipliers,
        WinInARowWithMultipliers,
        WinAny,
        EndFreeSpins,
        PayoutGreaterThan,
        FreeSpinsWonGreaterThan,
        BonusGamePlaysGreaterThan,
        LevelUpPercentGreaterThan,
        LevelUpPercentLessThan,
        LevelUpPercentInRange,
        NumberOfSymbolsPerReelsEqualTo,
        NumberOfSymbolsPerReelsLessThan,
        NumberOfSymbolsPerReelsGreaterThan,
        NumberOfSymbolsPerReelsInRange,
    }

    public enum Storage
    {
        OrderedList,
        ShuffleBag,
    }

    /// <summary>
    /// Each member is a distinct bit, so events combine with bitwise OR; for example OnSpin | OnWin
    /// gives 2 | 16 = 18.
    /// </summary>
    [System.Flags]
    public enum ShowEvent
    {
        OnLoad = 1 << 0,
        OnSpin = 1 << 1,
        OnStopAndWin = 1 << 2,
        OnNoWin = 1 << 3,
        OnWin = 1 << 4,
        OnStopAndWinFS = 1 << 5,
        OnNoWinFS = 1 << 6,
        OnWinFS = 1 << 7,
    }

    public string _text;
    public Condition _condition;
    [SerializeField]
    [EnumFlags]
    public ShowEvent _showEvent = ShowEvent.OnLoad;
    /// <summary>
    /// Same flags type as _showEvent and also defaults to OnLoad, but carries no EnumFlags
    /// attribute.
    /// </summary>
    public ShowEvent _secondaryShowEvent = ShowEvent.OnLoad;
    public float _arg1;
    public SymbolValue _arg2;
    public float _arg3;
    /// <summary>
    /// Defaults to 1; the class itself puts no bounds on it.
    /// </summary>
    public int _weight = 1;
    public Storage _storage;
    public string _tag;
    public string _data;

	/// <summary>
	/// Takes any object and returns a bool; nothing in this class invokes it, and the field stays
	/// null until assigned.
	/// </summary>
	public delegate bool CheckConditionDelegate( object arg );
	public CheckConditionDelegate CheckCondition;
}
