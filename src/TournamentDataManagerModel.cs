using System;
using UnityEngine;

/// <summary>
/// The data side of TournamentDataManager: the tournament being played, the ranks and results the
/// server sent, what was last sent, and the rules that turn bets into points and guids into guest
/// names and pictures.
/// </summary>
public class TournamentDataManagerModel
{
	/// <summary>
	/// How many guest pictures there are; a guest always gets the same one.
	/// </summary>
	private const int NUM_GUEST_PICTURES = 12;
	private const string GUEST_PICTURES_PATH = "GuestPictures/";

	public string name;
	public Tournament _data;
	public LeaderboardRank[] _leaderboardRanks;
	public TournamentUserScore[] _tournamentHistory;
	public TournamentUserScore _finalUserScore;

	public double _lastSentScore;
	public double _lastSentBet;
	public double _lastUpdateScore;
	public DateTime _timeLastTournamentRefresh;
	public DateTime _timeLastPayoutsSent;
	public TournamentPayoutLevel[] _payouts;

	/// <summary>
	/// Stores the ranks for the ranking screen. Guests get their guest name, as the in-game strip
	/// gives them.
	/// </summary>
	public void GotTournamentRanks(LeaderboardRank[] ranks)
	{
		if (ranks != null)
		{
			foreach (LeaderboardRank rank in ranks)
			{
				if (string.IsNullOrEmpty(rank.n))
				{
					rank.n = GetGuestName(rank.g);
				}
			}
		}
		_leaderboardRanks = ranks;
	}

	#region Points

	/// <summary>
	/// Points for a spin at this bet: the bet at the tournament's points ratio, so a minimum bet
	/// earns 100.
	/// </summary>
	public static double GetNormalPointsForBet(double bet)
	{
		return Math.Round(bet * TournamentDataManager.instance.GetTournamentPointRatio());
	}

	/// <summary>
	/// Points a big win adds: the spin's points times the tournament's big-win points.
	/// </summary>
	public static double GetBigWinPointsForBet(double bet)
	{
		return Math.Round(GetNormalPointsForBet(bet) * TournamentDataManager._data.bigWinPoints);
	}

	/// <summary>
	/// Points a gem on the reels is worth, for the bet share it stands for.
	/// </summary>
	public static double GetBonusReelPointsForBet(double betShare)
	{
		return GetNormalPointsForBet(betShare);
	}

	#endregion

	#region Names and pictures

	/// <summary>
	/// A number from the guid that stays the same on every device and run.
	/// </summary>
	private static int GuidNumber(string guid)
	{
		return (int)(SimpleHash.GetHashCode(HelperMethods.GetBytesUtf8(guid ?? "")) & 0x7fffffff);
	}

	public static string GetGuestPictureName(string guid)
	{
		return string.Format("guest_{0:D2}", GuidNumber(guid) % NUM_GUEST_PICTURES);
	}

	public static string GetGuestName(string guid)
	{
		return string.Format("Guest {0:D4}", GuidNumber(guid) % 10000);
	}

	/// <summary>
	/// The guest's picture from Resources; null when it is missing.
	/// </summary>
	public static Sprite GetGuestSprite(string guid)
	{
		return Resources.Load<Sprite>(GUEST_PICTURES_PATH + GetGuestPictureName(guid));
	}

	/// <summary>
	/// The file of a theme's tournament icon on the asset server.
	/// </summary>
	public static string IconFilenameForTheme(string themeId)
	{
		return string.Format("tournament_icon_{0}.png", themeId.ToLower());
	}

	/// <summary>
	/// A rank with its English ending: 1st, 2nd, 3rd, 4th, 11th, 21st.
	/// </summary>
	public static string GetEndedRank(long rank, bool withNumber)
	{
		string ending = "th";
		long lastTwo = rank % 100;
		if (lastTwo < 11 || lastTwo > 13)
		{
			switch (rank % 10)
			{
				case 1:
					ending = "st";
					break;
				case 2:
					ending = "nd";
					break;
				case 3:
					ending = "rd";
					break;
			}
		}
		return rank.ToString("N0") + ending;
	}

	#endregion
}
