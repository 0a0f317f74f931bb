using System.Collections.Generic;

/// <summary>
/// What one spin (or one run of free spins) won: coins, free spins, bonus games, bonus XP and
/// tournament points, with the payline results that gave the free spins and bonus games.
/// </summary>
public class SpinResultSummary
{
	public double _totalPayout;
	public int _freeSpins;
	public int _minigamePlays;
	public List<PaylineResult> _freeSpinsPaylines = new List<PaylineResult>();
	public List<PaylineResult> _minigamePaylines = new List<PaylineResult>();
	/// <summary>
	/// The star (Xp_Star) result of the spin, null when no stars landed.
	/// </summary>
	public PaylineResult _bonusXp;
	public double _totalXp;
	public double _tournamentPoints;
	public string _tournamentKey;

	/// <summary>
	/// True when the spin paid coins or gave free spins or a bonus game.
	/// </summary>
	public bool _containsAnyWin
	{
		get { return _totalPayout > 0 || _freeSpins > 0 || _minigamePlays > 0; }
	}

	public SpinResultSummary()
	{
	}

	public SpinResultSummary(double totalPayout)
	{
		_totalPayout = totalPayout;
	}
}
