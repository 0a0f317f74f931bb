using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;
using static GameBoot;

/// <summary>
/// Playing a slot machine from the lobby, as a player does it: enter by its tile, spin, bet, the
/// wins and their features, level up, back to the lobby; and the theme mechanics in play on the
/// themes that carry them. Outcomes come from the server's random seed, so the tests that need a
/// feature spin until the game shows it; the tuning's forced results (a win within 3 spins, a big
/// win within 15, free spins within 20, the bonus game within 30) bound how long that takes.
/// </summary>
public class SlotTests
{
	#region Helpers
	/// <summary>A new player in the lobby, past the age gate.</summary>
	static GameBoot Boot()
	{
		var game = new GameBoot();
		PassAgeGate(game);
		return game;
	}

	/// <summary>
	/// Taps the theme's lobby tile and waits until its machine has loaded. A window the game put up
	/// by itself in the lobby (a daily gift, ...) refuses the tap; the player closes it with back
	/// and taps again.
	/// </summary>
	static string Enter(GameBoot game, string theme)
	{
		string log = "";
		for (int i = 0; i < 5 && !log.Contains("HideLobbyAndLoadSlotMachine"); i++)
		{
			string tap = game.Do("tap " + theme) + game.Do("run 1");
			log += tap;
			if (tap.Contains("_currentFullScreenWindow: True"))
				log += game.Do("key Escape") + game.Do("run 3");
			else if (!tap.Contains("HideLobbyAndLoadSlotMachine"))
				log += game.Do("run 2");
		}
		for (int i = 0; i < 10 && !log.Contains("SlotMachine.LoadSlotMachine: done! " + theme); i++)
			log += game.Do("run 1");
		Assert.Contains("SlotMachine.LoadSlotMachine: done! " + theme, log);
		return log + game.Do("run 1");
	}

	/// <summary>The save the game loads next (Save_Log's fileId), as JSON; empty before the first save.</summary>
	static JsonElement Save(GameBoot game)
	{
		if (File.Exists(Path.Combine(game.Data, "Save_Log.exe")) && File.Exists(SaveFile(game)))
			return GameBoot.Save(game);
		return JsonDocument.Parse("{\"numCoins\": -1, \"numSpins\": 0, \"numActions\": -1}").RootElement;
	}

	static double Coins(GameBoot game) { return Save(game).GetProperty("numCoins").GetDouble(); }

	static int Spins(GameBoot game) { return Save(game).GetProperty("numSpins").GetInt32(); }

	static int Actions(GameBoot game) { return Save(game).GetProperty("numActions").GetInt32(); }

	/// <summary>Changes the save the game loads next, in the game's own format and with its hash.</summary>
	static void EditSave(GameBoot game, Action<PersistedData> edit)
	{
		string file = SaveFile(game);
		PersistedData pd = JsonFx.Json.JsonReader.Deserialize<PersistedData>(File.ReadAllText(file));
		edit(pd);
		pd.SetHash();
		File.WriteAllText(file, JsonFx.Json.JsonWriter.Serialize(pd));
	}

	static double Number(string text)
	{
		return double.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
	}

	/// <summary>The coin balance the top bar shows.</summary>
	static double Balance(GameBoot game) { return Number(Text(game.Do("screen"), "_textBox")); }

	/// <summary>"Current balance before spin: X" of the spin in the log (after the bet was charged).</summary>
	static double BalanceAfterBet(string log)
	{
		return Number(Regex.Match(log, "Current balance before spin: ([0-9,]+)").Groups[1].Value);
	}

	/// <summary>
	/// Presses (key Space, or another command) and plays the spin out as a player: the level-up
	/// chests, the bonus game's moles and a pick screen are played as they come, until the machine
	/// has saved the spin and is idle again, or until stop (log, screen) holds. Returns the log.
	/// </summary>
	internal static string Spin(GameBoot game, string press = "key Space", Func<string, string, bool> stop = null, int seconds = 400)
	{
		int spins = Spins(game);
		int actions = Actions(game);
		string log = game.Do(press);
		int idle = 0;
		for (int i = 0; i < seconds; i++)
		{
			log += game.Do("run 1");
			string screen = game.Do("screen");
			if (stop != null && stop(log, screen))
				return log;
			if (screen.Contains("Level Up Animation(Clone)"))
				log += PickLevelUpChests(game);
			if (log.Contains("Starting bonus game") && !log.Contains("Whack-A-Mole ended"))
				log += WhackMoles(game);
			if (screen.Contains("PearlPick(Clone)"))
				log += game.Do("tap Ruby") + game.Do("run 3");
			// A spin ends with its save; the last free spin (which saves nothing) a few seconds
			// after the spin button is back.
			bool ready = Text(screen, "SpinText") == "SPIN!" && !screen.Contains("Level Up Animation(Clone)");
			idle = ready && log.Contains("Free spins remaining: 0 ") ? idle + 1 : 0;
			if (ready && ((Spins(game) > spins && Actions(game) > actions) || idle >= 3))
				return log + game.Do("run 1");
		}
		return log;
	}

	/// <summary>Runs a second of game time, playing the level-up chests or the bonus game when they come.</summary>
	static string Play(GameBoot game)
	{
		string log = game.Do("run 1");
		string screen = game.Do("screen");
		if (screen.Contains("Level Up Animation(Clone)"))
			log += PickLevelUpChests(game);
		if (screen.Contains("WhackAMole(Clone)"))
			log += WhackMoles(game);
		return log;
	}

	/// <summary>Opens two of the level-up chests and closes the prize screen.</summary>
	static string PickLevelUpChests(GameBoot game)
	{
		string log = game.Do("run 2") + game.Do("tap Chest1") + game.Do("run 1") + game.Do("tap Chest2") + game.Do("run 4");
		return log + game.Do("tap TapToClose") + game.Do("run 3");
	}

	/// <summary>Throws at every mole of the bonus game until the game ends.</summary>
	static string WhackMoles(GameBoot game)
	{
		string log = "";
		for (int i = 0; i < 240 && !log.Contains("MiniGame Whack-A-Mole ended"); i++)
		{
			for (int hole = 1; hole <= 6; hole++)
				log += game.Do("tap Hole" + hole + "/Mole(Clone)");
			log += game.Do("run 0.5");
		}
		return log;
	}

	/// <summary>Max bet with its confirm dialog: the bet is the level's highest, and the spin starts.</summary>
	static string MaxBet(GameBoot game)
	{
		game.Do("tap MaxBet");
		Assert.Contains("Body \"Confirm Max Bet\"", game.Do("screen"));
		return Spin(game, "tap ConfirmOk");
	}
	#endregion

	[Fact]
	public void TappingALobbyTileEntersItsMachine()
	{
		using (var game = Boot())
		{
			string log = Enter(game, "vegaslights");
			Assert.Contains("HideLobbyAndLoadSlotMachine: lobbyState=Lobby", log);
			Assert.Contains("processed 20 payLines.", log);
			Assert.Contains("FREE SPINS REELS CONFIG FOUND", log);
			string screen = game.Do("screen");
			Assert.Contains("SpinText \"SPIN!\"", screen);
			// the bet, level 1's lowest
			Assert.Contains("SlotMachine \"100\"", screen);
			Assert.Equal(5, Regex.Matches(screen, "^    Reel\\(Clone\\)$", RegexOptions.Multiline).Count);
		}
	}

	[Fact]
	public void SpaceSpinsAndTheResolversWinIsPaidIntoTheBalanceAndSaved()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			// the tuning forces a win within 3 spins
			double coins = Balance(game);
			bool feature = false;
			for (int i = 0; i < 8; i++)
			{
				int spins = Spins(game);
				string log = game.Do("key Space");
				Assert.Contains("SpinReelsRoutine: Spinning slot machine for 100.", log);
				Assert.Equal(coins - 100, BalanceAfterBet(log));
				// the reels take their time on the simulated clock
				game.Do("run 1");
				Assert.Equal(spins, Spins(game));
				log += Spin(game, "run 0");
				string screen = game.Do("screen");
				// the count-up and the coins flying to the balance
				game.Do("run 30");
				if (Regex.IsMatch(log, "FREE Spinning|Starting bonus game|ActivateJackpot"))
				{
					// (features have their own tests)
					coins = Balance(game);
					feature = true;
					continue;
				}
				// a win's lines keep showing in the info bar: the payout the resolver gave the spin
				Match shown = Regex.Match(Text(screen, "YouWonX"), "^Win ([0-9,]+): .*of a Kind .* pays [0-9,]+");
				double win = shown.Success ? Number(shown.Groups[1].Value) : 0;
				Assert.Equal(coins - 100 + win, Balance(game));
				Assert.Equal(coins - 100 + win, Coins(game));
				// free spins save their count with the next spin
				if (feature)
					Assert.True(Spins(game) > spins);
				else
					Assert.Equal(spins + 1, Spins(game));
				feature = false;
				coins = Coins(game);
				if (win > 0)
				{
					Assert.Equal(win, Number(Text(game.Do("screen"), "LastWin")));
					return;
				}
			}
			Assert.Fail("no win in 8 spins");
		}
	}

	[Fact]
	public void TheSpinButtonSpins()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			double coins = Balance(game);
			string log = Spin(game, "tap Spin");
			Assert.Contains("SpinReelsRoutine: Spinning slot machine for 100.", log);
			Assert.Equal(coins - 100, BalanceAfterBet(log));
		}
	}

	[Fact]
	public void ASecondPressStopsTheReels()
	{
		using (var game = Boot())
		{
			Enter(game, "GoldenDragons");
			// a spin's last reel stops at 3.5 s; stopped at 0.5 s, a spin without features is over
			// (and saved) at once
			double fastest = double.MaxValue;
			for (int i = 0; i < 4 && fastest > 2; i++)
			{
				int spins = Spins(game);
				game.Do("key Space");
				game.Do("run 0.5");
				string log = game.Do("key Space");
				Assert.Contains("not spinning: stopping reels instead because we're already spinning.", log);
				double t = 0.5;
				for (; t < 20 && Spins(game) == spins; t += 0.25)
					game.Do("run 0.25");
				fastest = Math.Min(fastest, t);
				Spin(game, "run 0");
			}
			Assert.True(fastest < 3, "the quickest stopped spin took " + fastest + " s");
		}
	}

	[Fact]
	public void HoldingTheSpinButtonAutoSpins()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			string log = game.Do("hold Spin 1.5");
			Assert.Contains("auto spin: True", log);
			// the machine spins again by itself, after a feature the first spin brings; free spins
			// take the auto-spin over and end it, and the player holds again
			string played = "";
			for (int i = 0; i < 3 && !played.Contains("Autospin: True"); i++)
			{
				log = Spin(game, log.Contains("FREE Spinning") ? "hold Spin 1.5" : "run 0", (l, screen) => l.Contains("Autospin: True"));
				played += log;
			}
			Assert.Contains("Autospin: True", played);
		}
	}

	[Fact]
	public void BetButtonsChangeTheBetAndMaxBetAsksFirst()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			game.Do("tap BetPlus");
			Assert.Contains("SlotMachine \"200\"", game.Do("screen"));
			game.Do("tap BetPlus");
			game.Do("tap BetMinus");
			Assert.Contains("SlotMachine \"200\"", game.Do("screen"));
			game.Do("tap BetMinus");
			Assert.Contains("SlotMachine \"100\"", game.Do("screen"));
			game.Do("tap BetCycle");
			Assert.Contains("SlotMachine \"200\"", game.Do("screen"));
			string log = MaxBet(game);
			Assert.Contains("Spinning slot machine for 2,000.", log);
			Assert.Contains("SlotMachine \"2,000\"", game.Do("screen"));
			// (a spin that brings free spins is saved with the next spin)
			if (log.Contains("FREE Spinning"))
				Spin(game);
			// the bet index of the theme is kept in the log save
			game.Do("run 1");
			JsonElement bets = SaveLog(game).GetProperty("betAmounts");
			Assert.Equal(5, bets.GetProperty("vegaslights").GetInt32());
		}
	}

	[Fact]
	public void WithTooFewCoinsTheSpinIsRefusedWithTheOutOfCoinsMessage()
	{
		using (var game = Boot())
		{
			game.Quit();
			// the next start of the day brings the daily bonus; the player collects it
			game.StartHost();
			if (game.Do("screen").Contains("DailyBonus(Clone)"))
				game.Do("tap DailyBonus(Clone)/Collect");
			game.Do("run 20");
			game.Quit();
			// and is down to 50 coins
			EditSave(game, pd => pd.numCoins = 50);

			game.StartHost();
			Assert.Contains("_textBox \"50\"", game.Do("screen"));
			Enter(game, "vegaslights");
			string log = game.Do("key Space") + game.Do("run 1");
			Assert.Contains("not spinning: out of coins", log);
			Assert.DoesNotContain("Spinning slot machine for", log);
			Assert.Contains("YouWonX \"You're out of coins. Get more now!\"", game.Do("screen"));
			Assert.Equal(50, Coins(game));
		}
	}

	[Fact]
	public void ScattersGiveFreeSpinsThatCountDownAndPayTheirTotal()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			// the tuning forces free spins within 20 spins
			for (int i = 0; i < 25; i++)
			{
				string screen = null;
				string log = Spin(game, stop: (l, sc) => Text(screen = sc, "SpinSubText") == "Free Spins Left");
				if (Text(game.Do("screen"), "SpinSubText") != "Free Spins Left")
					continue;
				double afterBet = BalanceAfterBet(log);
				// they play by themselves, uncharged, counting down
				// their wins go to the free-spin bank (FreeSpinWin)
				double bank = 0;
				Func<string, string, bool> watchBank = (l, sc) =>
				{
					bank = Math.Max(bank, Number(Text(sc, "FreeSpinWin")));
					return false;
				};
				for (int s = 0; s < 300 && !log.Contains("Free spins remaining: 0 "); s++)
				{
					log += Play(game);
					watchBank(log, game.Do("screen"));
				}
				log += Spin(game, "run 0", stop: watchBank, seconds: 400);
				// the spins won (CustomFreeSpins: 6, 8 or 10 for 3, 4 or 5 scatters)
				int won = int.Parse(Regex.Match(log, "FREE Spinning slot machine for 100. Free spins remaining: ([0-9]+) ").Groups[1].Value) + 1;
				Assert.Contains(won, new[] { 6, 8, 10 });
				Assert.Contains("Free spins remaining: 0 ", log);
				Assert.DoesNotContain("Spinning slot machine for 100. Current balance", log.Substring(log.IndexOf("FREE Spinning")));
				game.Do("run 35");
				screen = game.Do("screen");
				Assert.Equal("0", Text(screen, "FreeSpinWin"));
				Assert.Equal("SPIN!", Text(screen, "SpinText"));
				// the summary paid the bank into the balance (shown, and the one the next spin is
				// charged from), with the trigger's own win
				double balance = Balance(game);
				double coins = BalanceAfterBet(game.Do("key Space")) + 100;
				Assert.Equal(coins, balance);
				// (the summary may start while a last big win still counts up in the bank; the log
				// shows whole coins)
				double total = Number(Regex.Match(log, @"AddFeatureWin: free_spins: bet\(100\) winAmt\(([0-9,]+)\)").Groups[1].Value);
				Assert.True(bank > 0 == total > 0, "free-spin bank " + bank + ", total " + total);
				if (!Regex.IsMatch(log, "ActivateJackpot|Starting bonus game"))
					Assert.True(coins - afterBet >= total - 1, "gain " + (coins - afterBet) + ", free-spin total " + total);
				return;
			}
			Assert.Fail("no free spins in 25 spins");
		}
	}

	[Fact]
	public void BonusSymbolsStartTheWhackAMoleGameWhichPaysIntoTheBalance()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			for (int i = 0; i < 35; i++)
			{
				string log = Spin(game);
				if (!log.Contains("Starting bonus game WhackAMole"))
					continue;
				Match won = Regex.Match(log, "MiniGame Whack-A-Mole ended, won ([0-9,]+)");
				Assert.True(won.Success);
				double bonus = Number(won.Groups[1].Value);
				Assert.True(bonus > 0);
				Assert.Contains("Showing bonus game done", log);
				// counted: the forced-bonus rule has its first bonus game
				Assert.Contains("GotForcedWinObjective: Bonus x 1", log);
				if (log.Contains("ActivateJackpot") || log.Contains("FREE Spinning"))
					return;
				// the spin's line win (LastWin, once counted up, or the bonus alone when the lines paid
				// nothing) and the bonus
				game.Do("run 30");
				string screen = game.Do("screen");
				double lastWin = Number(Text(screen, "LastWin"));
				double gain = Coins(game) - BalanceAfterBet(log);
				Assert.True(gain == bonus || gain == bonus + lastWin, "gain " + gain + ", bonus " + bonus + ", last win " + lastWin);
				return;
			}
			Assert.Fail("no bonus game in 35 spins");
		}
	}

	[Fact]
	public void ABigWinShowsItsBanner()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			// the tuning forces a big win (4 bets or more) within 15 spins
			for (int i = 0; i < 20; i++)
			{
				string banner = null;
				// (the banner also carries the free-spins messages and their summary, "FREE SPINS WIN!")
				Func<string, string, bool> bigWin = (l, sc) => Regex.IsMatch(banner = sc, "\"(BIG|HUGE|MEGA) WIN!\"") && Text(sc, "Credits") != null;
				string log = Spin(game, stop: bigWin);
				if (!bigWin(log, banner))
					continue;
				Assert.Contains("BigWinBanner(Clone)", banner);
				// the banner counts its amount up; the spin's whole win shows in LastWin when it is done
				// (a level-up's chest prize, a bonus game or free spins add their own coins)
				log += Spin(game, "run 0");
				game.Do("run 35");
				if (!Regex.IsMatch(log, "FREE Spinning|Starting bonus game|ActivateJackpot"))
				{
					double win = Number(Text(game.Do("screen"), "LastWin"));
					Assert.True(win >= 4 * 100);
					Assert.Equal(BalanceAfterBet(log) + win, Coins(game));
				}
				return;
			}
			Assert.Fail("no big win in 20 spins");
		}
	}

	[Fact]
	public void XpFromSpinsLevelsUpAndTheChestsGiveTheirPrizes()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			// level 1 needs four max bets of XP
			string log = MaxBet(game);
			// (a spin that brings free spins is saved with the next spin)
			if (!log.Contains("FREE Spinning"))
			{
				Assert.Equal(1, Save(game).GetProperty("xpLevel").GetInt32());
				Assert.True(Save(game).GetProperty("xpAmount").GetDouble() > 0);
			}
			for (int i = 0; i < 5 && !log.Contains("ExpManager.ActivateJackpot: level 1 -> 2"); i++)
				log += Spin(game, stop: (l, sc) => sc.Contains("Level Up Animation(Clone)"));
			Assert.Contains("ExpManager.ActivateJackpot: level 1 -> 2", log);
			game.Do("run 3");
			string screen = game.Do("screen");
			Assert.Contains("LevelLabel \"LEVEL 2\"", screen);
			Assert.Contains("Label \"Open!\"", screen);
			game.Do("tap Chest1");
			game.Do("run 1");
			// the accept button opens the second pick, and no chest past it
			Assert.DoesNotContain("Exception", game.Do("tap Accept") + game.Do("run 4"));
			screen = game.Do("screen");
			Assert.Contains("Label \"Play on!\"", screen);
			// level 2's pick (tuning jackpotPrizesPick2): 10,000 coins and a key
			Assert.Contains("Amount \"10,000\"", screen);
			Assert.Contains("Amount \"1\"", screen);
			game.Do("tap TapToClose");
			game.Do("run 30");
			screen = game.Do("screen");
			Assert.DoesNotContain("Level Up Animation(Clone)", screen);
			Assert.Contains("Level \"2\"", screen);
			Assert.Equal(2, Save(game).GetProperty("xpLevel").GetInt32());
			Assert.Equal(2, Save(game).GetProperty("keyCount").GetDouble());
			// the prize coins on top of the level-up spin's own win
			if (!log.Contains("FREE Spinning") && !log.Contains("Starting bonus game"))
			{
				// (LastWin keeps the last paying spin's win when this one paid nothing)
				double gain = Coins(game) - BalanceAfterBet(log.Substring(log.LastIndexOf("Current balance before spin")));
				Assert.True(gain == 10000 || gain == 10000 + Number(Text(screen, "LastWin")), "gain " + gain);
			}
		}
	}

	[Fact]
	public void TheMachinesPaytableButtonOpensThePaytable()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			game.Do("tap MachinePaytable");
			game.Do("run 2");
			Assert.Contains("Paytable(Clone)", game.Do("screen"));
		}
	}

	[Fact]
	public void BackAndEscapeGoBackToTheLobby()
	{
		using (var game = Boot())
		{
			Enter(game, "vegaslights");
			string log = game.Do("tap Back") + game.Do("run 3");
			Assert.Contains("UiManager.ShowLobby: lobbyState=SlotMachine", log);
			Assert.DoesNotContain("SpinText", game.Do("screen"));

			Enter(game, "GoldenDragons");
			Assert.Contains("SpinText \"SPIN!\"", game.Do("screen"));
			log = game.Do("key Escape") + game.Do("run 3");
			Assert.Contains("UiManager.ShowLobby: lobbyState=SlotMachine, gameState=SlotMachine, machineTheme=GoldenDragons", log);
			Assert.DoesNotContain("SpinText", game.Do("screen"));
		}
	}

	[Fact]
	public void VegasLightsMechanicsRunInPlay()
	{
		using (var game = Boot())
		{
			string log = Enter(game, "vegaslights");
			foreach (string m in new[] { "CustomFreeSpins order=0", "CustomCoinRewards order=1", "CustomOverlaySymbols order=2", "CustomRandomSymbols order=3" })
				Assert.Contains("Found custom mechanics: " + m, log);
			string screen = game.Do("screen");
			// CustomObjects; CustomBackgrounds
			Assert.Contains("Marquee(Clone)", screen);
			Assert.Contains("ReelLights(Clone)", screen);
			Assert.Matches("(?m)^  bg$", screen);
			bool win = false, wilds = false, freeSpins = false, banner = false;
			Func<string, string, bool> watch = (l, sc) =>
			{
				// CustomWinAnimation; CustomRandomSymbols seen by CustomSymbolStopAnimation
				win |= sc.Contains("WinSparkles(Clone)");
				wilds |= sc.Contains("WildDrop(Clone)") && sc.Contains("FlyingWild(Clone)");
				// CustomFreeSpinsAnimation, with the free-spins background of CustomBackgrounds
				if (sc.Contains("FreeSpinsGlow(Clone)"))
				{
					freeSpins = true;
					Assert.Matches("(?m)^  fs_bg$", sc);
				}
				// CustomFreeSpinsBanner
				banner |= Regex.IsMatch(sc, "BannerMessage \"[0-9]+ FREE SPINS WON!\"");
				return false;
			};
			for (int i = 0; i < 60 && !(win && wilds && freeSpins && banner); i++)
			{
				log += Spin(game, stop: watch, seconds: 400);
				Assert.DoesNotContain("Exception", log);
			}
			Assert.True(win, "win animation");
			Assert.True(wilds, "random wilds");
			Assert.True(freeSpins, "free-spins animation");
			Assert.True(banner, "free-spins banner");
			// CustomCoinRewards pays gold coins on reels 1, 3 and 5 in free spins (when they land)
			foreach (Match m in Regex.Matches(log, "CustomCoinRewards: you won x([0-9]+) ([0-9,]+)"))
				Assert.Equal(int.Parse(m.Groups[1].Value) * 100, Number(m.Groups[2].Value));
		}
	}

	[Fact]
	public void GoldenDragonsMechanicsRunInPlay()
	{
		using (var game = Boot())
		{
			string log = Enter(game, "GoldenDragons");
			foreach (string m in new[] { "CustomSymbolReplacement order=0", "ExpandingSymbols order=1", "CustomSymbolFreeSpins order=2", "FreeSpinsWithMultipliers order=3" })
				Assert.Contains("Found custom mechanics: " + m, log);
			bool picked = false, banner = false, badge = false;
			Func<string, string, bool> watch = (l, sc) =>
			{
				// free spins start with the pick of a multiplier set (CustomFreeSpinsStartScreen)
				if (sc.Contains("PearlPick(Clone)"))
				{
					// (Spin picks Ruby)
					Assert.Contains("Title \"PICK A DRAGON FOR YOUR WILD MULTIPLIERS\"", sc);
					picked = true;
				}
				// and their start banner, queued as the pick opens (CustomFreeSpinsBanner)
				banner |= Regex.IsMatch(sc, "BannerMessage \"[0-9]+ FREE SPINS WON!\"");
				// wilds in those free spins draw a multiplier of the set (WinMultiplierAnimation)
				Match x = Regex.Match(sc, "MultiplierBadge\\(Clone\\) \"x([0-9]+)\"");
				if (x.Success)
				{
					Assert.Contains(int.Parse(x.Groups[1].Value), new[] { 3, 5, 8 });
					badge = true;
				}
				return false;
			};
			for (int i = 0; i < 60 && !(picked && banner && badge); i++)
			{
				log += Spin(game, stop: watch, seconds: 400);
				Assert.DoesNotContain("Exception", log);
			}
			Assert.True(picked, "pick screen");
			Assert.True(banner, "free spins start banner");
			Assert.Contains("FreeSpinsWithMultipliers: option x3x5x8", log);
			// the wilds on the reels wear the picked colour's skin (SymbolAnimationSkinOverrides)
			Assert.Matches("SymbolAnimationSkinOverrides: Hi_Wild on reel [1-5] wears skin red", log);
			Assert.True(badge, "multiplier badge");
		}
	}

	[Fact]
	public void LuckyCloverMechanicsRunInPlay()
	{
		using (var game = Boot())
		{
			game.Quit();
			// a player who has opened the machine with keys
			EditSave(game, pd => pd.unlockedMachines.Add("luckyclover"));
			game.StartHost();
			string log = Enter(game, "luckyclover");
			Assert.Contains("processed 5 payLines.", log);
			Assert.Equal(3, Regex.Matches(game.Do("screen"), "^    Reel\\(Clone\\)$", RegexOptions.Multiline).Count);
			foreach (string m in new[] { "CustomScatterPayout order=0", "WildsMultiplier order=1" })
				Assert.Contains("Found custom mechanics: " + m, log);
			bool multiplied = false, scatterPaid = false;
			Func<string, string, bool> watch = (l, sc) =>
			{
				// a win through wilds is multiplied by their multiplier, which WinMultiplierAnimation shows
				Match x = Regex.Match(sc, "MultiplierBadge\\(Clone\\) \"x([0-9]+)\"");
				Match line = Regex.Match(sc, "YouWonX \"Win [0-9,]+: ([0-9]+)x 3 of a Kind");
				if (x.Success && line.Success)
				{
					Assert.Contains(int.Parse(x.Groups[1].Value), new[] { 2, 3, 5 });
					multiplied = true;
				}
				// three scatters pay twice the bet (CustomScatterPayout) besides the free spins
				scatterPaid |= Regex.IsMatch(sc, "YouWonX \"You won [0-9]+ FREE SPINS and 200 COINS!\"");
				return false;
			};
			for (int i = 0; i < 80 && !(multiplied && scatterPaid); i++)
			{
				log += Spin(game, stop: watch, seconds: 300);
				Assert.DoesNotContain("Exception", log);
			}
			Assert.True(multiplied, "wild multiplier");
			Assert.True(scatterPaid, "scatter pay");
		}
	}

	[Fact]
	public void GoldRushPaysAllWaysAndDoublesItsFreeSpins()
	{
		using (var game = Boot())
		{
			game.Quit();
			// a player who has opened the machine with keys
			EditSave(game, pd => pd.unlockedMachines.Add("goldrush"));
			game.StartHost();
			string log = Enter(game, "goldrush");
			Assert.Contains("Using Ways To Pay", log);
			Assert.Contains("Found custom mechanics: CustomFreeSpins order=0", log);
			bool ways = false, freeSpins = false;
			Func<string, string, bool> watch = (l, sc) =>
			{
				ways |= Regex.IsMatch(sc, "YouWonX \"Win [0-9,]+: .*of a Kind .* pays [0-9,]+");
				// CustomFreeSpins: 8, 12 or 15 for 3, 4 or 5 scatters
				if (Text(sc, "SpinSubText") == "Free Spins Left" && !freeSpins)
				{
					Assert.Contains(int.Parse(Text(sc, "SpinText")), new[] { 8, 12, 15 });
					freeSpins = true;
				}
				return false;
			};
			for (int i = 0; i < 40 && !(ways && freeSpins); i++)
			{
				log += Spin(game, stop: watch, seconds: 400);
				Assert.DoesNotContain("Exception", log);
			}
			Assert.True(ways, "ways win");
			Assert.True(freeSpins, "free spins");
			Assert.Equal(4, Regex.Matches(game.Do("screen"), "^      symbol [0-9]+$", RegexOptions.Multiline).Count / 5 - 2);
		}
	}

	[Fact]
	public void TheLayoutHidesVipAndMovesTheTopBarIntoTheMachineAndBack()
	{
		using (var game = Boot())
		{
			// the credit balance, the XP bar and the options button sit in the slots of the screen shown
			Action<string, string> inSlots = (root, screen) =>
			{
				foreach (string slot in new[] { "credit_balance-{0}/_creditBalance/_textBox", "exp_manager-{0}/ExpManager/Level", "options-{0}/Options" })
					Line(screen.Split('\n'), root + "/slot-" + string.Format(slot, root == "TopBar" ? "lobby" : "slotmachine"));
			};
			inSlots("TopBar", game.Do("screen"));
			Enter(game, "vegaslights");
			string machine = game.Do("screen");
			Assert.DoesNotMatch("(?m)^  Vip$", machine);
			inSlots("SlotMachine", machine);
			game.Do("tap Back");
			game.Do("run 3");
			string lobby = game.Do("screen");
			Assert.Matches("(?m)^  Vip$", lobby);
			inSlots("TopBar", lobby);
		}
	}

	[Fact]
	public void BackTakenWhileAWinCountsUpLeavesTheTopBarCounting()
	{
		// a start whose count ends before Back is taken proves nothing: the game starts again
		for (int start = 0; start < 20; start++)
		{
			using (var game = new GameBoot(withHost: false))
			{
				// the served tuning forces a big win on the first spin
				ServerFile(game, "tuning.json", File.ReadAllText(ServerPath(game, "tuning.json")).Replace("2 1 15", "2 1 1"));
				game.StartHost();
				PassAgeGate(game);
				Enter(game, "vegaslights");
				game.Do("key Space");
				Until(game, () => Spins(game) > 0);
				bool midCount = false;
				string log = "";
				for (int i = 0; i < 30 && !log.Contains("UiManager.ShowLobby: lobbyState=SlotMachine"); i++)
				{
					midCount = Balance(game) < Coins(game);
					log = game.Do("tap Back") + game.Do("run 1");
				}
				if (!midCount)
					continue;
				// a coin add in the lobby counts up on the top bar: the daily gift, once a machine was played
				game.Do("run 3");
				Assert.Contains("GetGift - opening chest!", game.Do("tap TopBar/DailyGift/Collect") + game.Do("run 12"));
				double shown = Balance(game);
				game.Quit();
				Assert.Equal(Coins(game), shown);
				return;
			}
		}
		Assert.Fail("every count ended before Back was taken");
	}

	[Fact]
	public void AfterAVegasLightsWinTheSymbolsDarkenUntilTheNextSpin()
	{
		using (var game = Boot())
		{
			string dark = "darkened to RGBA(0.400, 0.400, 0.400, 1.000)";
			string log = Enter(game, "vegaslights");
			for (int i = 0; i < 10 && !log.Contains(dark); i++)
				log += Spin(game);
			log += Spin(game);
			Assert.Matches(Regex.Escape(dark) + "[\\s\\S]*restored to RGBA\\(1.000, 1.000, 1.000, 1.000\\)[\\s\\S]*Spinning slot machine", log);
		}
	}
}
