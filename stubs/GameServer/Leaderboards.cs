// Stands in for the game's server: the leaderboard (tournament) routes. /leaderboard/List answers the
// running tournaments of the data folder's tournaments.json with the player's score and rank (a
// progressive one with its jackpot pool);
// /PostScore and /PostProgressiveScore record the player's score and answer the ranks; /PostScoreFinal
// answers the player's result, with the prizes of the payout table once the tournament has ended;
// /Results answers the ranks around the player.
// tournaments.json: a JSON list of tournaments (see TournamentEntry); a tournament without startTime /
// endTime gets them from startInSeconds (from when the server first reads it) and durationMinutes, and
// they are written back. scores.json: key -> guid -> the player's score, total bet and when it was
// reached; progressive.json: key -> the progressive jackpot's state; a jackpot won goes into the winner's
// gifts/<guid>.json too, where it waits until claimed. Ranks are 0-based; payout ranks 1-based, as
// TournamentPayoutLevel says.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	/// <summary>One tournament of tournaments.json (the Tournament fields the server sets, plus its own).</summary>
	public class TournamentEntry
	{
		/// <summary>Unique; a progressive (jackpot) tournament's key contains "pj".</summary>
		public string key;
		public string name;
		public string displayName;
		public string image;
		/// <summary>The start theme (a theme id) and the themes it can be played in, joined by '-'.</summary>
		public string theme;
		public string supportedThemes;
		public DateTime? startTime;
		public DateTime? endTime;
		/// <summary>When startTime is missing: the start, in seconds from when the server first reads the entry.</summary>
		public double startInSeconds;
		public double durationMinutes;
		public bool special;
		public int unlockLevel;
		public ulong prizePool;
		public ulong xpPool;
		public double minBetAmount;
		public bool forceJoin;
		public float gemsOnReels;
		public float bigWinPoints;
		public bool ianPointMode;
		/// <summary>The payout table; missing: shares of prizePool and xpPool (see DefaultPayouts).</summary>
		public List<TournamentPayoutLevel> payouts;
		/// <summary>Progressive only: the share of each bet that feeds the jackpot, and the pool at which it is won.</summary>
		public double progressiveShare = 0.01;
		public ulong mustHitBy;
	}

	/// <summary>A player's standing in a tournament: score, total bet, when the score was reached.</summary>
	public class ScoreEntry
	{
		public double s;
		public double b;
		public DateTime t;
	}

	/// <summary>A progressive jackpot: what bets added to the pool, and how many times it was won.</summary>
	public class ProgressiveState
	{
		public double pool;
		public int wins;
	}

	public partial class Server
	{
		private const string TOURNAMENTS_FILE = "tournaments.json";
		private const string SCORES_FILE = "scores.json";
		private const string PROGRESSIVE_FILE = "progressive.json";
		private const int TOP_RANKS = 10;
		/// <summary>How long past the tournament's end a progressive win can still be taken.</summary>
		private const int PROGRESSIVE_GIFT_SECONDS = 300;
		/// <summary>Default payout shares: ranks 1, 2, 3, 4-10 each, 11-20 each.</summary>
		private static readonly double[][] DEFAULT_SHARES =
		{
			new double[] { 1, 1, 0.30 },
			new double[] { 2, 2, 0.20 },
			new double[] { 3, 3, 0.10 },
			new double[] { 4, 10, 0.05 },
			new double[] { 11, 20, 0.005 },
		};

		#region data
		/// <summary>The tournaments, their times pinned (and written back) the first time they are read.</summary>
		private List<TournamentEntry> LoadTournaments()
		{
			List<TournamentEntry> tournaments = Load(TOURNAMENTS_FILE, () => new List<TournamentEntry>());
			bool pinned = false;
			foreach (TournamentEntry t in tournaments)
			{
				if (t.startTime == null)
				{
					t.startTime = Now.AddSeconds(t.startInSeconds);
					pinned = true;
				}
				if (t.endTime == null)
				{
					t.endTime = t.startTime.Value.AddMinutes(t.durationMinutes);
					pinned = true;
				}
			}
			if (pinned)
			{
				Save(TOURNAMENTS_FILE, tournaments);
			}
			return tournaments;
		}

		private TournamentEntry FindTournament(string key)
		{
			TournamentEntry t = LoadTournaments().Find(x => x.key == key);
			if (t == null)
			{
				throw new Rejected(404, "no tournament " + key);
			}
			return t;
		}

		private static DateTime Start(TournamentEntry t) { return t.startTime.Value.ToUniversalTime(); }
		private static DateTime End(TournamentEntry t) { return t.endTime.Value.ToUniversalTime(); }

		private static bool IsRunning(TournamentEntry t, DateTime now)
		{
			return Start(t) <= now && now < End(t);
		}

		private Dictionary<string, Dictionary<string, ScoreEntry>> LoadScores()
		{
			return Load(SCORES_FILE, () => new Dictionary<string, Dictionary<string, ScoreEntry>>());
		}

		/// <summary>The tournament's players, best score first (an earlier score first on a tie).</summary>
		private static List<KeyValuePair<string, ScoreEntry>> Ranked(Dictionary<string, Dictionary<string, ScoreEntry>> scores, string key)
		{
			if (!scores.TryGetValue(key, out Dictionary<string, ScoreEntry> players))
			{
				return new List<KeyValuePair<string, ScoreEntry>>();
			}
			return players.OrderByDescending(p => p.Value.s).ThenBy(p => p.Value.t).ToList();
		}

		private static List<TournamentPayoutLevel> Payouts(TournamentEntry t)
		{
			if (t.payouts != null && t.payouts.Count > 0)
			{
				return t.payouts;
			}
			var levels = new List<TournamentPayoutLevel>();
			foreach (double[] share in DEFAULT_SHARES)
			{
				var level = new TournamentPayoutLevel();
				level.startRank = (long)share[0];
				level.endRank = (long)share[1];
				level.coinPrize = (ulong)(t.prizePool * share[2]);
				level.xpPrize = (ulong)(t.xpPool * share[2]);
				levels.Add(level);
			}
			return levels;
		}

		/// <summary>The payout level of a 0-based rank, or null when the rank wins nothing.</summary>
		private static TournamentPayoutLevel PayoutFor(List<TournamentPayoutLevel> payouts, long rank)
		{
			return payouts.Find(l => l.startRank <= rank + 1 && rank + 1 <= l.endRank);
		}

		/// <summary>The posted score of a running tournament becomes the player's; a new score is dated now.</summary>
		private void RecordScore(TournamentEntry t, LeaderboardScore score, out double previousBet)
		{
			Dictionary<string, Dictionary<string, ScoreEntry>> scores = LoadScores();
			if (!scores.TryGetValue(t.key, out Dictionary<string, ScoreEntry> players))
			{
				players = new Dictionary<string, ScoreEntry>();
				scores[t.key] = players;
			}
			players.TryGetValue(score.g, out ScoreEntry entry);
			previousBet = entry != null ? entry.b : 0;
			if (!IsRunning(t, Now))
			{
				return;
			}
			if (entry == null || entry.s != score.s)
			{
				entry = new ScoreEntry { s = score.s, t = Now };
				players[score.g] = entry;
			}
			entry.b = score.b;
			Save(SCORES_FILE, scores);
		}

		/// <summary>The social network id linked to a guid (shown as the player's picture), or null.</summary>
		private string SocialIdOf(string guid, Dictionary<string, string> socialIds)
		{
			foreach (KeyValuePair<string, string> kv in socialIds)
			{
				if (kv.Value == guid)
				{
					return kv.Key.Substring(kv.Key.IndexOf(':') + 1);
				}
			}
			return null;
		}

		private LeaderboardRank Rank(KeyValuePair<string, ScoreEntry> player, int rank, List<TournamentPayoutLevel> payouts, Dictionary<string, string> socialIds)
		{
			TournamentPayoutLevel level = PayoutFor(payouts, rank);
			var r = new LeaderboardRank();
			r.g = player.Key;
			r.f = SocialIdOf(player.Key, socialIds);
			r.s = player.Value.s;
			r.r = rank;
			r.p = level != null ? level.coinPrize : 0;
			r.x = level != null ? level.xpPrize : 0;
			return r;
		}
		#endregion

		#region signed messages
		/// <summary>A tournament as the list answers it to one player, signed for the request.</summary>
		private static Tournament TournamentFor(TournamentEntry t, string guid, List<KeyValuePair<string, ScoreEntry>> ranked, DateTime now, int rid)
		{
			int index = ranked.FindIndex(p => p.Key == guid);
			var m = new Tournament();
			m.key = t.key;
			m.name = t.name;
			m.displayName = t.displayName;
			m.image = t.image;
			m.theme = t.theme;
			m.supportedThemes = t.supportedThemes;
			m.special = t.special;
			m.startTime = Start(t);
			m.endTime = End(t);
			m.durationMinutes = (End(t) - Start(t)).TotalMinutes;
			m.startSeconds = (Start(t) - now).TotalSeconds;
			m.endSeconds = (End(t) - now).TotalSeconds;
			m.unlockLevel = t.unlockLevel;
			m.numPlayers = (ulong)ranked.Count;
			m.prizePool = t.prizePool;
			m.xpPool = t.xpPool;
			m.guid = guid;
			m.yourScore = index >= 0 ? ranked[index].Value.s : 0;
			m.yourRank = index >= 0 ? index : ranked.Count;
			m.yourBet = index >= 0 ? ranked[index].Value.b : 0;
			m.minBetAmount = t.minBetAmount;
			m.forceJoin = t.forceJoin;
			m.gemsOnReels = t.gemsOnReels;
			m.bigWinPoints = t.bigWinPoints;
			m.ianPointMode = t.ianPointMode;
			m.rid = rid;
			m.SetHash();
			return m;
		}

		/// <summary>
		/// The player's result, signed for the request: final once the tournament has ended, with the
		/// prizes of the player's rank and the coin and XP gifts that pay them.
		/// </summary>
		private static TournamentUserScore UserScore(TournamentEntry t, string guid, List<KeyValuePair<string, ScoreEntry>> ranked,
			Dictionary<string, List<string>> claims, DateTime now, int rid)
		{
			int index = ranked.FindIndex(p => p.Key == guid);
			var u = new TournamentUserScore();
			u.guid = guid;
			u.key = t.key;
			u.score = index >= 0 ? ranked[index].Value.s : 0;
			u.rank = index >= 0 ? index : ranked.Count;
			u.final = now >= End(t);
			u.endDate = End(t);
			u.machine = t.theme;
			u.displayName = t.displayName;
			u.giftList = new List<FreeGifts>();
			TournamentPayoutLevel level = u.final && index >= 0 ? PayoutFor(Payouts(t), index) : null;
			if (level != null)
			{
				u.coinPrize = level.coinPrize;
				u.xpPrize = level.xpPrize;
				if (level.coinPrize > 0)
				{
					u.giftList.Add(TournamentGift(t, guid, Tournament.GetCoinGiftGuid(t.key), FreeGiftPrize.Coins, level.coinPrize, claims));
				}
				if (level.xpPrize > 0)
				{
					u.giftList.Add(TournamentGift(t, guid, Tournament.GetXpGiftGuid(t.key), FreeGiftPrize.Xp, level.xpPrize, claims));
				}
			}
			u.rid = rid;
			u.SetHash();
			return u;
		}

		private static FreeGifts TournamentGift(TournamentEntry t, string guid, string giftGuid, FreeGiftPrize prize, ulong quantity, Dictionary<string, List<string>> claims)
		{
			var gift = new FreeGifts();
			gift.guid = guid;
			gift.giftGuid = giftGuid;
			gift.createdDate = End(t);
			gift.prizeId = (int)prize;
			gift.quantity = quantity;
			gift.giftDescription = t.displayName;
			gift.isTournament = true;
			gift.giftSource = "tournament";
			gift.claimed = IsClaimed(claims, guid, giftGuid);
			return gift;
		}

		/// <summary>For the gift list: results of ended tournaments whose prizes the player has not all claimed.</summary>
		private Dictionary<string, TournamentUserScore> UnclaimedTournamentResults(string guid, Dictionary<string, List<string>> claims)
		{
			var results = new Dictionary<string, TournamentUserScore>();
			Dictionary<string, Dictionary<string, ScoreEntry>> scores = LoadScores();
			DateTime now = Now;
			foreach (TournamentEntry t in LoadTournaments())
			{
				if (now < End(t) || !scores.TryGetValue(t.key, out Dictionary<string, ScoreEntry> players) || !players.ContainsKey(guid))
				{
					continue;
				}
				TournamentUserScore result = UserScore(t, guid, Ranked(scores, t.key), claims, now, 0);
				if (result.giftList.Exists(g => !g.claimed))
				{
					results[t.key] = result;
				}
			}
			return results;
		}

		/// <summary>
		/// The score form of the PostScore routes (g, k, s, b, v, d, hash; rid for the final score),
		/// checked against its hash as LeaderboardScore signs it.
		/// </summary>
		private static LeaderboardScore ReadScore(Request r)
		{
			var score = new LeaderboardScore();
			score.g = r.Form("g");
			score.k = r.Form("k");
			score.s = r.FormDouble("s");
			score.b = r.FormDouble("b");
			score.v = r.FormInt("v");
			score.d = r.Form("d");
			score.rid = r.FormInt("rid");
			score.hash = r.Form("hash");
			if (!score.ValidateMessage(0))
			{
				throw new Rejected(400, "bad hash");
			}
			SafeName(score.g);
			return score;
		}
		#endregion

		/// <summary>The running tournaments, each with the player's standing, signed for the request.</summary>
		private Answer ListTournaments(Request r)
		{
			PostData pd = ReadPostData(r);
			DateTime now = Now;
			Dictionary<string, Dictionary<string, ScoreEntry>> scores = LoadScores();
			Dictionary<string, ProgressiveState> states = Load(PROGRESSIVE_FILE, () => new Dictionary<string, ProgressiveState>());
			var list = new List<Tournament>();
			foreach (TournamentEntry t in LoadTournaments())
			{
				if (IsRunning(t, now))
				{
					Tournament m = TournamentFor(t, pd.guid, Ranked(scores, t.key), now, pd.rid);
					if (states.TryGetValue(t.key, out ProgressiveState state))
					{
						// a progressive tournament's pool is the jackpot, grown by the bets since its last win
						m.prizePool = t.prizePool + (ulong)state.pool;
						m.SetHash();
					}
					list.Add(m);
				}
			}
			return Answer.Json(list, list.Count + " running for level " + pd.snType);
		}

		/// <summary>Records the score; answers the top ranks and the player's, the pool, the player count and the seconds left.</summary>
		private Answer PostScore(Request r)
		{
			LeaderboardScore score = ReadScore(r);
			var response = new LeaderboardResponse();
			if (IsLockedElsewhere(score.g, score.d))
			{
				response.e = GUID_ON_OTHER_DEVICE_CODE;
				return Answer.Json(response, score.g + " is registered to another device");
			}
			TournamentEntry t = FindTournament(score.k);
			RecordScore(t, score, out _);

			List<KeyValuePair<string, ScoreEntry>> ranked = Ranked(LoadScores(), t.key);
			List<TournamentPayoutLevel> payouts = Payouts(t);
			Dictionary<string, string> socialIds = LoadMap(SOCIAL_IDS_FILE);
			response.r = new List<LeaderboardRank>();
			for (int i = 0; i < ranked.Count; i++)
			{
				if (i < TOP_RANKS || ranked[i].Key == score.g)
				{
					response.r.Add(Rank(ranked[i], i, payouts, socialIds));
				}
			}
			response.p = t.prizePool;
			response.c = (ulong)ranked.Count;
			response.e = Math.Max(0, (End(t) - Now).TotalSeconds);
			response.k = t.key;
			return Answer.Json(response, score.g + " score " + score.s + " in " + t.key);
		}

		/// <summary>
		/// Records the score and feeds the jackpot with a share of the bet added since the last post; when
		/// the pool reaches mustHitBy, this player wins it (a progressive gift, also kept with the player's
		/// gifts until claimed) and it starts again.
		/// </summary>
		private Answer PostProgressiveScore(Request r)
		{
			LeaderboardScore score = ReadScore(r);
			var response = new ProgressiveTournamentResponse();
			if (IsLockedElsewhere(score.g, score.d))
			{
				response.n = GUID_ON_OTHER_DEVICE;
				return Answer.Json(response, score.g + " is registered to another device");
			}
			TournamentEntry t = FindTournament(score.k);
			RecordScore(t, score, out double previousBet);
			DateTime now = Now;

			Dictionary<string, ProgressiveState> states = Load(PROGRESSIVE_FILE, () => new Dictionary<string, ProgressiveState>());
			if (!states.TryGetValue(t.key, out ProgressiveState state))
			{
				state = new ProgressiveState();
				states[t.key] = state;
			}
			if (IsRunning(t, now))
			{
				state.pool += Math.Max(0, score.b - previousBet) * t.progressiveShare;
			}
			ulong pool = t.prizePool + (ulong)state.pool;
			string note = score.g + " pool " + pool;
			if (IsRunning(t, now) && t.mustHitBy > 0 && pool >= t.mustHitBy)
			{
				state.wins++;
				var gift = new FreeGifts();
				gift.guid = score.g;
				gift.giftGuid = t.key + "-win-" + state.wins;
				gift.prizeId = (int)FreeGiftPrize.Coins;
				gift.quantity = pool;
				gift.giftDescription = t.displayName;
				gift.isProgressive = true;
				gift.giftSource = "progressive";
				gift.createdDate = now;
				response.g = gift;
				// kept in the player's gifts until claimed, so a win the game has not paid yet is listed with them
				List<FreeGifts> gifts = LoadGifts(score.g);
				gifts.Add(gift);
				Save(GiftFile(score.g), gifts);
				response.s = PROGRESSIVE_GIFT_SECONDS;
				state.pool = 0;
				note += ", won by " + score.g;
				pool = t.prizePool;
			}
			Save(PROGRESSIVE_FILE, states);

			response.p = pool;
			response.t = End(t);
			response.e = now >= End(t);
			response.SetHash();
			return Answer.Json(response, note);
		}

		/// <summary>Records the score (while running) and answers the player's result, signed with the request's rid.</summary>
		private Answer PostScoreFinal(Request r)
		{
			LeaderboardScore score = ReadScore(r);
			if (IsLockedElsewhere(score.g, score.d))
			{
				var locked = new TournamentUserScore();
				locked.score = GUID_ON_OTHER_DEVICE_CODE;
				return Answer.Json(locked, score.g + " is registered to another device");
			}
			TournamentEntry t = FindTournament(score.k);
			RecordScore(t, score, out _);
			TournamentUserScore result = UserScore(t, score.g, Ranked(LoadScores(), t.key), LoadClaims(), Now, score.rid);
			return Answer.Json(result, score.g + " rank " + result.rank + (result.final ? " final, prize " + result.coinPrize + "/" + result.xpPrize : " not final"));
		}

		/// <summary>The ranks around the player (?tournamentKey, playerGuid, ranksAbove, ranksBelow).</summary>
		private Answer Results(Request r)
		{
			TournamentEntry t = FindTournament(r.QueryValue("tournamentKey"));
			string guid = r.QueryValue("playerGuid");
			long.TryParse(r.QueryValue("ranksAbove"), out long above);
			long.TryParse(r.QueryValue("ranksBelow"), out long below);

			List<KeyValuePair<string, ScoreEntry>> ranked = Ranked(LoadScores(), t.key);
			int index = ranked.FindIndex(p => p.Key == guid);
			if (index < 0)
			{
				index = ranked.Count;
			}
			List<TournamentPayoutLevel> payouts = Payouts(t);
			Dictionary<string, string> socialIds = LoadMap(SOCIAL_IDS_FILE);
			var ranks = new List<LeaderboardRank>();
			for (long i = Math.Max(0, index - above); i <= index + below && i < ranked.Count; i++)
			{
				ranks.Add(Rank(ranked[(int)i], (int)i, payouts, socialIds));
			}
			return Answer.Json(ranks, ranks.Count + " ranks of " + t.key);
		}
	}
}
