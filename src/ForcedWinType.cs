/// <summary>
/// The kinds of result a forced spin can aim for (or deny). The first four are the tuning-file types
/// 1..4 (ForcedWin turns index n into the flag 2^(n-1)); the rest are the debug screen's own targets.
/// </summary>
[System.Flags]
public enum ForcedWinType
{
	None = 0,
	Win = 1 << 0,
	BigWin = 1 << 1,
	Scatter = 1 << 2,
	Bonus = 1 << 3,
	BigWinOver10 = 1 << 4,
	BigWinOver25 = 1 << 5,
	BigWinOver50 = 1 << 6,
	WinWithSymbol = 1 << 7,
	WinWithWildsCount = 1 << 8,
	WinOverX = 1 << 9,
	AllSymbolsOnReelAre = 1 << 10,
	ScattersCount = 1 << 11,
	ScatterWinWithSymbol = 1 << 12,
	NoWin = 1 << 13,
	BonusSymbolOnMidReel = 1 << 14,
}
