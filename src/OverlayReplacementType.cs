/// <summary>
/// What already occupies a final-board cell when overlay symbols are placed. None (0) is a free
/// cell, which is what a new board array starts with.
/// </summary>
public enum OverlayReplacementType
{
	None = 0,
	Special,
	Payline
}
