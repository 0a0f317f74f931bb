using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;
using static GameBoot;

/// <summary>
/// Tournaments as a player meets them from the start, against the server stand-in's leaderboard
/// routes: the list and its refresh, joining by spinning, the rank strip, leaving and the end, the
/// results and their prizes, the leaderboard, the progressive jackpot. A test writes the server's
/// tournaments.json (and other players' scores in scores.json); times are the server's real clock,
/// so the tests that play to a tournament's end wait for it.
/// </summary>
public class TournamentTests
{
	#region Helpers
	const string LOBBY_CARD = "Lobby/ScrollRect/Tiles/vegaslights/_animationRoot/lobbycard-vegaslights(Clone)/_progressiveDisplay/LobbyJackpotCounter(Clone)";
	const string STRIP = "SlotMachine/UI/TournamentStrip/Strip";

	/// <summary>A new player's first start (the age gate answered) and leave; returns the player's guid.</summary>
	static string FirstStart(GameBoot game)
	{
		UntilShown(game, "AgeGateScreen");
		PassAgeGate(game);
		game.Quit();
		return Save(game).GetProperty("guid").GetString();
	}

	/// <summary>Starts the game again (the server's list is read at the start), the daily bonus collected.</summary>
	static void Start(GameBoot game)
	{
		game.StartHost();
		game.Do("run 2");
		if (game.Do("screen").Contains("DailyBonus(Clone)"))
		{
			game.Do("tap DailyBonus(Clone)/Collect");
			game.Do("run 4");
		}
	}

	/// <summary>Spins until a win brings tournament points; returns the log.</summary>
	static string SpinToAWin(GameBoot game)
	{
		string log = "";
		for (int i = 0; i < 10 && !log.Contains("TDM.AddPointsToView"); i++)
			log += SlotTests.Spin(game);
		Assert.Contains("TDM.AddPointsToView", log);
		return log;
	}

	/// <summary>The player's score as the server holds it.</summary>
	static double ServerScore(GameBoot game, string key, string guid)
	{
		return JsonDocument.Parse(ServerText(game, "scores.json")).RootElement.GetProperty(key).GetProperty(guid).GetProperty("s").GetDouble();
	}

	/// <summary>The texts of the objects of that name anywhere under the path, in screen order.</summary>
	static string[] ShownAll(string screen, string path, string name)
	{
		string[] lines = screen.Split('\n');
		int from = Line(lines, path);
		int depth = lines[from].Length - lines[from].TrimStart().Length;
		var texts = new System.Collections.Generic.List<string>();
		for (int i = from + 1; i < lines.Length && lines[i].Length - lines[i].TrimStart().Length > depth; i++)
		{
			Match m = Regex.Match(lines[i], "^ *" + Regex.Escape(name) + " \"(.*)\"$");
			if (m.Success)
				texts.Add(m.Groups[1].Value);
		}
		return texts.ToArray();
	}

	static string ServerText(GameBoot game, string name)
	{
		string path = ServerPath(game, name);
		return File.Exists(path) ? File.ReadAllText(path) : "";
	}

	/// <summary>A tournament of the vegaslights machine, started a minute ago, ending in that many seconds.</summary>
	static object Tournament(string key, double endInSeconds, ulong prizePool = 100000, ulong mustHitBy = 0, double startInSeconds = -60)
	{
		return new
		{
			key,
			name = "Vegas Cup",
			displayName = "Vegas Cup",
			theme = "vegaslights",
			supportedThemes = "vegaslights",
			startTime = DateTime.UtcNow.AddSeconds(startInSeconds),
			endTime = DateTime.UtcNow.AddSeconds(endInSeconds),
			prizePool,
			xpPool = 1000UL,
			minBetAmount = 1.0,
			unlockLevel = 1,
			mustHitBy,
		};
	}

	/// <summary>Other players' scores in a tournament: count players from best down by step points.</summary>
	static void OtherScores(GameBoot game, string key, int count, double best, double step, string playerGuid = null, double playerScore = 0)
	{
		var players = new System.Collections.Generic.Dictionary<string, object>();
		for (int i = 0; i < count; i++)
			players["other-" + i] = new { s = best - i * step, b = 100.0, t = DateTime.UtcNow.AddMinutes(-30) };
		if (playerGuid != null)
			players[playerGuid] = new { s = playerScore, b = 500.0, t = DateTime.UtcNow.AddMinutes(-20) };
		ServerFile(game, "scores.json", JsonSerializer.Serialize(new System.Collections.Generic.Dictionary<string, object> { [key] = players }));
	}
	#endregion

	[Fact]
	public void TheListIsRefreshedAndALiveJackpotTournamentShowsOnItsMachinesCard()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			Start(game);
			Assert.DoesNotContain("LobbyJackpotCounter", game.Do("screen"));

			// the list is asked for again every 15 seconds: a tournament added meanwhile comes in
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("pj-vegaslights-1", 1200, 50000) }));
			string screen = UntilShown(game, "LobbyJackpotCounter(Clone)");
			Assert.Equal("Bet 1 or above to win jackpot", Shown(screen, LOBBY_CARD + "/Description"));
			Assert.DoesNotContain("LobbyJackpotCounter", screen.Substring(screen.IndexOf("      GoldenDragons")));
			Assert.Contains("tournament_load_time", ServerText(game, "tracking.jsonl"));
		}
	}

	[Fact]
	public void TheLobbyJackpotCounterRollsUpWithThePrizePool()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("pj-vegaslights-1", 1200, 50000) }));
			Start(game);
			string screen = UntilShown(game, "LobbyJackpotCounter(Clone)");
			// 50,000: five digits and the dollar sign above them
			Assert.Equal("$", Shown(screen, LOBBY_CARD + "/Digits/Digit5"));
			Assert.DoesNotContain("Digit6", screen);

			// the pool grows to millions: the counter rolls up past a million (seven digits, "$" above them)
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("pj-vegaslights-1", 1200, 5000000) }));
			screen = UntilShown(game, "Digit7 \"$\"", 60);
			Assert.NotEqual("$", Shown(screen, LOBBY_CARD + "/Digits/Digit5"));
			Assert.NotEqual("$", Shown(screen, LOBBY_CARD + "/Digits/Digit6"));
		}
	}

	[Fact]
	public void ASpinInTheMachineJoinsItsTournamentAndPostsTheScore()
	{
		using (var game = new GameBoot())
		{
			string guid = FirstStart(game);
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("t-vegaslights-1", 1200) }));
			Start(game);

			string log = game.Do("tap vegaslights") + game.Do("run 5");
			Assert.Contains("TV2: Joining tournament: t-vegaslights-1", log);

			log = SlotTests.Spin(game);
			// free spins the spin brings count their bets too; the last post sends the total
			int bets = 100 * Regex.Matches(log, "TV2: AddingBet: 100 ").Count;
			Assert.NotEqual(0, bets);
			string total = "guid(" + guid + ") bet(" + bets.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + ")";
			log = UntilLogged(game, total, log);
			UntilLogged(game, "PostScoreAPI returned!", log.Substring(log.LastIndexOf(total)));
			Assert.Matches(@"PostScoreAPI: Post tournament score leaderboard score: key\(t-vegaslights-1\) score\([\d,]+\) " + Regex.Escape(total), log);
			JsonElement player = JsonDocument.Parse(ServerText(game, "scores.json")).RootElement.GetProperty("t-vegaslights-1").GetProperty(guid);
			Assert.Equal(bets, player.GetProperty("b").GetDouble());
		}
	}

	[Fact]
	public void TheRankStripShowsTheLeadersAndThePlayerAndFollowsTheScore()
	{
		using (var game = new GameBoot())
		{
			string guid = FirstStart(game);
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("t-vegaslights-1", 1200) }));
			OtherScores(game, "t-vegaslights-1", 6, 60, 10);
			Start(game);
			game.Do("tap vegaslights");

			// the top three and the player, last of seven with no points yet
			string screen = UntilShown(game, "RankSlot(Clone)");
			Assert.Equal(new[] { "1", "2", "3", "7" }, ShownAll(screen, STRIP, "Rank"));
			Assert.Equal(new[] { "60", "50", "40", "0" }, ShownAll(screen, STRIP, "Score"));
			Assert.Equal("7", Shown(screen, STRIP + "/Players"));
			Assert.Equal("100,000", Shown(screen, STRIP + "/PrizePool"));
			Assert.Matches(@"^(19|20):\d\d$", Shown(screen, STRIP + "/TimeLeft"));

			// a win's points take the player to the top
			SpinToAWin(game);
			Until(game, () => ShownAll(game.Do("screen"), STRIP, "Rank").SequenceEqual(new[] { "1", "2", "3", "4" }));
			game.Do("run 3");
			screen = game.Do("screen");
			Assert.Equal(ServerScore(game, "t-vegaslights-1", guid).ToString("N0"), ShownAll(screen, STRIP, "Score")[0]);
			Assert.Equal(new[] { "60", "50", "40" }, ShownAll(screen, STRIP, "Score").Skip(1));
		}
	}

	[Fact]
	public void LeavingPostsTheScoreAndAfterTheEndTheFinalScoreBringsTheResults()
	{
		using (var game = new GameBoot())
		{
			string guid = FirstStart(game);
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("t-vegaslights-1", 60) }));
			OtherScores(game, "t-vegaslights-1", 3, 100000000, 1000000);
			Start(game);
			game.Do("tap vegaslights");
			game.Do("run 5");
			SpinToAWin(game);
			string log = UntilLogged(game, "PostScoreAPI returned!");
			double score = ServerScore(game, "t-vegaslights-1", guid);

			// back to the lobby: the tournament ends for the player, with the score sent
			log = game.Do("tap TopBar/Back") + game.Do("run 3");
			Assert.Contains("TBI: ENDING TOURNAMENT!", log);
			Assert.Contains("PostScore: " + score, log);
			Assert.DoesNotContain("TournamentStrip", game.Do("screen"));

			// once it has ended, the final score is posted; the server's final answer brings the results
			UntilLogged(game, "PostTournamentScoreFinalCor: got response!", "", 90);
			string screen = UntilShown(game, "Rank \"RANK");
			Assert.Equal("RANK 4th", Shown(screen, "TournamentResults(Clone)/Results/Rank"));
			Assert.Equal(score.ToString("N0"), Shown(screen, "TournamentResults(Clone)/Results/Points"));
			Assert.Equal("Vegas Cup", Shown(screen, "TournamentResults(Clone)/Results/ThemeName"));
		}
	}

	[Fact]
	public void AtTheEndInTheMachineTheFinalScoreIsPostedAndTheResultsShow()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("t-vegaslights-1", 50) }));
			Start(game);
			game.Do("tap vegaslights");
			game.Do("run 5");
			SlotTests.Spin(game);

			// the strip counts down; at zero the final score goes out and the results screen waits for it
			string log = UntilLogged(game, "POSTING THE FINAL SCORE", "", 90);
			UntilLogged(game, "PostTournamentScoreFinalCor: got response!", log);
			string screen = UntilShown(game, "Rank \"RANK");
			Assert.Equal("RANK 1st", Shown(screen, "TournamentResults(Clone)/Results/Rank"));
			Assert.Equal("30,000", Shown(screen, "TournamentResults(Clone)/Results/Coins"));
			Assert.Equal("300", Shown(screen, "TournamentResults(Clone)/Results/Xp"));
		}
	}

	[Fact]
	public void TheResultsOfAnEndedTournamentShowTheRankAndCollectTheCoinAndXpPrizes()
	{
		using (var game = new GameBoot())
		{
			string guid = FirstStart(game);
			// ended a minute ago: the player is 10th of 13
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("t-vegaslights-1", -60, 100000, 0, -3600) }));
			OtherScores(game, "t-vegaslights-1", 12, 9000, 500, guid, 5000);
			Start(game);

			string screen = UntilShown(game, "Rank \"RANK");
			Assert.Equal("RANK 10th", Shown(screen, "TournamentResults(Clone)/Results/Rank"));
			Assert.Equal("5,000", Shown(screen, "TournamentResults(Clone)/Results/Points"));
			Assert.Equal("5,000", Shown(screen, "TournamentResults(Clone)/Results/Coins"));
			Assert.Equal("50", Shown(screen, "TournamentResults(Clone)/Results/Xp"));
			double coins = Save(game).GetProperty("numCoins").GetDouble();
			double xp = Save(game).GetProperty("xpAmount").GetDouble();

			string log = game.Do("tap TournamentResults(Clone)/Results/Collect") + game.Do("run 3");
			Assert.Contains("ClaimFreeGift: server claimed: t-vegaslights-1-coin", log);
			Assert.Contains("ClaimFreeGift: server claimed: t-vegaslights-1-xp", log);
			Assert.DoesNotContain("TournamentResults(Clone)", game.Do("screen"));
			game.Quit();
			Assert.Equal(coins + 5000, Save(game).GetProperty("numCoins").GetDouble());
			Assert.Equal(xp + 50, Save(game).GetProperty("xpAmount").GetDouble());
			Assert.Contains("t-vegaslights-1-coin", ServerText(game, "claims.json"));
		}
	}

	[Fact]
	public void TheLeaderboardListsTheRanksAroundThePlayer()
	{
		using (var game = new GameBoot())
		{
			string guid = FirstStart(game);
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("t-vegaslights-1", -60, 100000, 0, -3600) }));
			OtherScores(game, "t-vegaslights-1", 12, 9000, 500, guid, 5000);
			Start(game);
			UntilShown(game, "Rank \"RANK");

			// collect and see the results: the ranking opens on the ranks around the player's 10th
			string log = game.Do("tap TournamentResults(Clone)/Results/CollectSeeResults");
			log = UntilLogged(game, "TOURNAMENT RANKS RECEIVED", log);
			string screen = UntilShown(game, "ALL PRIZES");
			string content = "TournamentRanking(Clone)/Ranks/Content";
			Assert.Equal(new[] { "TOP PRIZES", "ALL PRIZES" }, ShownAll(screen, content, "RankTitle(Clone)"));
			Assert.Equal(new[] { "7", "8", "9", "10", "11", "12", "13" }, ShownAll(screen, content, "Rank"));
			Assert.Equal(new[] { "6,000", "5,500", "5,000", "5,000", "4,500", "4,000", "3,500" }, ShownAll(screen, content, "Points"));
			Assert.Equal(new[] { "5,000", "5,000", "5,000", "5,000", "500", "500", "500" }, ShownAll(screen, content, "Coins"));
		}
	}

	[Fact]
	public void AProgressiveWinShowsTheWinnerDialogAndPaysTheJackpot()
	{
		using (var game = new GameBoot())
		{
			string guid = FirstStart(game);
			// the jackpot of 50,000 is won when a bet's share takes it to 50,001
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("pj-vegaslights-1", 1200, 50000, 50001) }));
			Start(game);
			game.Do("tap vegaslights");
			string screen = UntilShown(game, "SlotsJackpotCounter(Clone)");
			Assert.Equal("Bet 1 or above to win jackpot", Shown(screen, "SlotMachine/UI/JackpotPos/SlotsJackpotCounter(Clone)/Description"));

			// the first spin's bet wins it on the server; the results of that spin (or of the next one
			// played at a bet, not a free spin, when the answer comes later) pay it
			string log = SlotTests.Spin(game);
			Assert.Contains("bet(100) Progressive? True", log);
			for (int i = 0; i < 8 && !log.Contains("ClaimFreeGift: server claimed: pj-vegaslights-1-win-1"); i++)
				log += SlotTests.Spin(game);
			Assert.Contains("ClaimFreeGift: server claimed: pj-vegaslights-1-win-1", log);
			Assert.Matches(@"FreeGiftManager.ClaimFreeGift: playerGuid\(" + guid + @"\) giftGuid\(pj-vegaslights-1-win-1\) prize\(50001 x", log);
			screen = UntilShown(game, "JackpotWinner(Clone)");
			Assert.Equal("JACKPOT WINNER!", Shown(screen, "JackpotWinner(Clone)/Title"));

			// the dialog holds a few seconds before it can be closed
			game.Do("run 4");
			game.Do("tap JackpotClose");
			game.Do("run 2");
			Assert.DoesNotContain("JackpotWinner(Clone)", game.Do("screen"));
			game.Quit();
			Assert.True(Save(game).GetProperty("numCoins").GetDouble() > 150000);
		}
	}

	[Fact]
	public void AJackpotWonJustBeforeAQuitIsPaidFromTheGiftsAtTheNextStart()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			ServerFile(game, "tournaments.json", JsonSerializer.Serialize(new[] { Tournament("pj-vegaslights-1", 1200, 50000, 50001) }));
			Start(game);
			game.Do("tap vegaslights");
			UntilShown(game, "SlotsJackpotCounter(Clone)");

			// the spin's bet wins the jackpot on the server; the player leaves as soon as the answer is in
			string log = game.Do("key Space");
			for (int i = 0; i < 200 && !Regex.IsMatch(log, @"Progressive\? True[\s\S]*PostScoreAPI returned!"); i++)
				log += game.Do("run 0.05");
			game.Quit();
			Assert.DoesNotContain("ClaimFreeGift", log);

			// the next start lists it with the gifts, and the gift box pays it
			game.StartHost();
			game.Do("tap TopBar/GiftBox");
			string screen = UntilShown(game, "Gift(Clone) \"Vegas Cup: 50,001 Coins\"");
			double coins = double.Parse(RewardTests.Coins(screen).Replace(",", ""));
			UntilLogged(game, "ClaimFreeGift: server claimed: pj-vegaslights-1-win-1", game.Do("tap GiftBox(Clone)/Gifts/Gift(Clone)"));
			game.Quit();
			Assert.Equal(coins + 50001, Save(game).GetProperty("numCoins").GetDouble());
		}
	}
}
