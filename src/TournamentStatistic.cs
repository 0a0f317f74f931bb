/// <summary>
/// Per-tournament tallies kept by TournamentDataManager for the tournament being played.
/// </summary>
public class TournamentStatistic
{
	public double score;
	public double totalBet;
	public double bonusGameDiamonds;
	public int numSpins;
	public int numBigWins;
}
