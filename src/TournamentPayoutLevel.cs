/// <summary>
/// One prize level of a tournament, as the leaderboard server's payout routes return it: the
/// players ranked from startRank to endRank (1-based, inclusive) each win coinPrize coins and
/// xpPrize experience.
/// </summary>
public class TournamentPayoutLevel
{
	public TournamentPayoutLevel() { } //empty to keep JSON library from complaining

	public long startRank { get; set; }
	public long endRank { get; set; }
	public ulong coinPrize { get; set; }
	public ulong xpPrize { get; set; }
}
