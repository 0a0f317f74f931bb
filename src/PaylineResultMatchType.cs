/// <summary>
/// How a payline result matched: not at all, as a run from the left of the line, or as symbols
/// counted anywhere on the board.
/// </summary>
public enum PaylineResultMatchType
{
	None,
	InARow,
	Scatter,
}
