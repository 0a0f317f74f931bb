using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;
using static GameBoot;

/// <summary>
/// The top bar's and the lobby's windows, opened from the start as the player does: the coin store,
/// options, the paytable, the VIP window and pop-up, the key unlock window, the review screen, the
/// new-version dialog and the quit dialog.
/// </summary>
public class WindowTests
{
	/// <summary>The newest save file the game wrote (Save_0..3 rotate; numActions counts up).</summary>
	internal static JsonElement Save(GameBoot game)
	{
		return Directory.GetFiles(game.Data, "Save_?.exe")
			.Select(f => JsonDocument.Parse(File.ReadAllText(f)).RootElement)
			.OrderBy(d => d.GetProperty("numActions").GetDouble())
			.Last();
	}

	/// <summary>
	/// Taps a button that opens a window. A window the game put up by itself (a daily gift, ...)
	/// keeps the top bar's buttons off, so the player closes it with back and taps again.
	/// </summary>
	internal static string Open(GameBoot game, string button, string window)
	{
		for (int i = 0; i < 5; i++)
		{
			game.Do("tap " + button);
			game.Do("run 2");
			string screen = game.Do("screen");
			if (screen.Contains(window))
				return screen;
			if (screen.Split('\n').Any(l => l.EndsWith("(Clone)") && !l.StartsWith(" ") && l != "UiManager(Clone)"))
				game.Do("key Escape");
			game.Do("run 3");
		}
		return game.Do("screen");
	}

	[Fact]
	public void CoinStoreListsThePacksAndAnUnpaidPurchaseShowsTheErrorWithoutCoins()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			game.Do("tap AddCredits");
			game.Do("run 2");
			string store = game.Do("screen");
			Assert.Contains("CoinStore(Clone)", store);
			Assert.Contains("Coins \"3,500,000\"", store);
			Assert.Contains("Coins \"20,000\"", store);
			Assert.Contains("99.99\"", store);

			string log = game.Do("tap Buy") + game.Do("run 2");
			Assert.Contains("GoogleIAB.purchaseProduct", log);
			Assert.Contains("IAPManager: purchase failed", log);
			string screen = game.Do("screen");
			Assert.Contains("Error \"Purchase not paid", screen);
			Assert.Contains("_textBox \"100,000\"", screen);

			game.Do("tap StoreClose");
			game.Do("run 2");
			Assert.DoesNotContain("CoinStore(Clone)", game.Do("screen"));
			game.Quit();
			Assert.Equal(100000, Save(game).GetProperty("numCoins").GetDouble());
			Assert.Equal(0, Save(game).GetProperty("numPurchases").GetDouble());
		}
	}

	[Fact]
	public void VipWindowShowsTheTiersAndTheProgress()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			string badge = game.Do("screen");
			Assert.Contains("Tier \"BRONZE\"", badge);
			Assert.Contains("VipProgress \"0%\"", badge);
			game.Do("tap Vip");
			game.Do("run 2");
			string screen = game.Do("screen");
			Assert.Contains("VipMain(Clone)", screen);
			Assert.Contains("LevelName \"<#FFFFFFDC>BRONZE</color>\"", screen);
			Assert.Contains("Points \"0 VIP POINTS\"", screen);
			Assert.Contains("Name \"Diamond  <sprite=0>\"", screen);
			Assert.Contains("Caption \"Current VIP Level\"", screen);
			Assert.Contains("Caption \"Next VIP Level\"", screen);

			game.Do("tap VipClose");
			game.Do("run 2");
			Assert.DoesNotContain("VipMain(Clone)", game.Do("screen"));
		}
	}

	[Fact]
	public void OptionsTogglesAreSavedAndSurviveARestartAndTheLinksGoOn()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			game.Do("tap Options");
			game.Do("run 2");
			string screen = game.Do("screen");
			Assert.Contains("Options(Clone)", screen);
			Assert.Matches("Version \"v\\d+\\.\\d+\\.\\d+\\.\\d+\"", screen);

			string log = game.Do("tap Music") + game.Do("tap Sound") + game.Do("tap Notifications") + game.Do("run 1");
			log += game.Do("tap Faq") + game.Do("run 1");
			Assert.Contains("Helpshift.showFAQs: ", log);
			Assert.Contains("info1=OptionsScreen info2=Button", log);
				Assert.DoesNotContain("Exception", log);
			game.Quit();
			Assert.False(Save(game).GetProperty("music").GetBoolean());
			Assert.False(Save(game).GetProperty("sounds").GetBoolean());
			Assert.False(SaveLog(game).GetProperty("notifications").GetBoolean());

			// After a restart the switches show the saved state: one tap turns music back on.
			game.StartHost();
			Assert.Contains("Options(Clone)", Open(game, "Options", "Options(Clone)"));
			game.Do("tap Music");
			game.Do("tap OptionsClose");
			game.Quit();
			Assert.True(Save(game).GetProperty("music").GetBoolean());
			Assert.False(Save(game).GetProperty("sounds").GetBoolean());
			Assert.False(SaveLog(game).GetProperty("notifications").GetBoolean());
		}
	}

	[Fact]
	public void PaytableFromAMachineAndFromTheTopBarPagesThroughTheThemesSymbolsAndLines()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			game.Do("tap vegaslights");
			Assert.True(game.RunUntil("SlotMachine.LoadSlotMachine: done! vegaslights", 10));
			game.Do("run 2");
			string log = game.Do("tap Paytable") + game.Do("run 2");
			string firstPage = game.Do("screen");
			Assert.Contains("Paytable(Clone)", firstPage);
			Assert.Matches("Line1 \"5: \\d+\"", firstPage);

			// Back from the first page wraps to the last one, the paylines; forward returns.
			log += game.Do("tap PaytableBack");
			string lastPage = game.Do("screen");
			Assert.Matches("Caption \"\\d+ PAY LINES\"", lastPage);
			Assert.Contains("Number \"1\"", lastPage);
			log += game.Do("tap PaytableForward");
			Assert.Matches("Line1 \"5: \\d+\"", game.Do("screen"));
			string pages = string.Empty;
			for (int i = 0; i < 6; i++)
			{
				log += game.Do("tap PaytableForward");
				pages += game.Do("screen");
			}
			Assert.Contains("Caption \"WILD W\"", pages);
			log += game.Do("tap PaytableClose") + game.Do("run 2");
			Assert.DoesNotContain("Paytable(Clone)", game.Do("screen"));

			// Back in the lobby the top bar offers no paytable: it is a machine's.
			game.Do("key Escape");
			game.Do("run 3");
			Assert.Contains("no active object: Paytable", game.Do("tap Paytable"));
			Assert.DoesNotContain("Exception", log);
		}
	}

	// The locked themes the key test expects in scene1.json: one costing 1 key (a new player has 1)
	// and one costing 3.
	const string LockedThemeOneKey = "luckyclover";
	const string LockedThemeTooDear = "goldrush";

	/// <summary>A lobby tile's lines on the screen: its own and its children's.</summary>
	static string Tile(string screen, string theme)
	{
		return Regex.Match(screen, "^      " + theme + "\n(        .*\n)*", RegexOptions.Multiline).Value;
	}

	[Fact]
	public void KeysUnlockALockedMachineOrShowWhatItRequires()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			// the locked tiles' tags: what each needs
			string lobby = game.Do("screen");
			Assert.Contains("NeedsMoreKeysTag(Clone)", Tile(lobby, LockedThemeTooDear));
			Assert.Contains("UnlockNowTag(Clone)", Tile(lobby, LockedThemeOneKey));
			game.Do("tap " + LockedThemeTooDear);
			game.Do("run 2");
			string screen = game.Do("screen");
			Assert.Contains("KeyManagerWindow(Clone)", screen);
			Assert.Contains("Price \"Requires 3 keys\"", screen);
			Assert.DoesNotContain("UnlockWithKeys", screen);
			game.Do("tap KeyWindowClose");
			game.Do("run 2");

			game.Do("tap " + LockedThemeOneKey);
			game.Do("run 2");
			Assert.Contains("Price \"1 key\"", game.Do("screen"));
			string log = game.Do("tap UnlockWithKeys") + game.Do("run 5");
			Assert.Contains("KeyManagerUI: theme was unlocked, so triggering download: " + LockedThemeOneKey, log);
			screen = game.Do("screen");
			Assert.DoesNotContain("KeyManagerWindow(Clone)", screen);
			Assert.DoesNotContain("Tag(Clone)", Tile(screen, LockedThemeOneKey));
			// The unlocked machine now opens from its tile.
			Assert.Contains("newTheme=" + LockedThemeOneKey, game.Do("tap " + LockedThemeOneKey) + game.Do("run 3"));
			game.Quit();
			Assert.Equal(0, Save(game).GetProperty("keyCount").GetDouble());
			Assert.Contains(LockedThemeOneKey, Save(game).GetProperty("unlockedMachines").EnumerateArray().Select(e => e.GetString()));
		}
	}

	[Fact]
	public void ReviewScreenFromOptionsAnswersLaterReviewAndNo()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			Func<string, string> answer = button =>
			{
				game.Do("tap Options");
				game.Do("run 2");
				game.Do("tap Rate");
				game.Do("run 2");
				Assert.Contains("Text \"Enjoying the game? Please rate us!\"", game.Do("screen"));
				string said = game.Do("tap " + button) + game.Do("run 2");
				Assert.DoesNotContain("Review(Clone)", game.Do("screen"));
				return said;
			};
			Assert.Contains("ReviewScreen: New interval: 2", answer("ReviewLater"));
			string reviewed = answer("ReviewRate");
			Assert.Contains("EtceteraAndroid.openReviewPageInPlayStore", reviewed);
			Assert.Contains("ReviewScreen: Back from pause", reviewed);
			Assert.Contains("ReviewScreen: New interval: NEXT RELEASE", answer("ReviewNo"));
			game.Quit();
			Assert.Equal(59, Save(game).GetProperty("lastReviewAppVersion").GetDouble());
			Assert.Equal(7, SaveLog(game).GetProperty("currentReviewAppInterval").GetDouble());
		}
	}

	[Fact]
	public void NewVersionDialogShowsWhenTheServerRequiresOrOffersAnUpdate()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			string version = ServerPath(game, "version.txt");

			// A required update leaves no way to close the dialog.
			File.WriteAllText(version, "99,99");
			game.Quit();
			game.StartHost();
			string screen = game.Do("screen");
			Assert.Contains("TopText \"A new version is available!\"", screen);
			Assert.DoesNotContain("NoThanks", screen);
			Assert.DoesNotContain("NewVersionClose", screen);
			Assert.Contains("Application.OpenURL", game.Do("tap Upgrade"));

			// The upgrade tap put off the offer of versions up to 99; a newer optional one shows.
			File.WriteAllText(version, "1,150");
			game.Quit();
			game.StartHost();
			Assert.Contains("NoThanks", game.Do("screen"));
			game.Do("tap NoThanks");
			game.Do("run 2");
			Assert.DoesNotContain("NewVersion(Clone)", game.Do("screen"));
			game.Quit();
			Assert.Equal(151, SaveLog(game).GetProperty("nextOptionalVersionForDialog").GetDouble());
		}
	}

	[Fact]
	public void EscapeInTheLobbyAsksToQuit()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			game.Do("key Escape");
			game.Do("run 2");
			string screen = game.Do("screen");
			Assert.Contains("Title \"Quit?\"", screen);
			Assert.Contains("Label \"Cancel\"", screen);
			game.Do("tap DialogNo");
			game.Do("run 2");
			Assert.DoesNotContain("GenericDialog(Clone)", game.Do("screen"));

			game.Do("key Escape");
			game.Do("run 2");
			string log = game.Do("tap DialogYes");
			Assert.Contains("Application.Quit", log);
			// the app is paused before it ends: the first session's save is written
			Assert.Contains("BrainForPausing: paused", log);
			Assert.True(SaveLog(game).GetProperty("seenAgeGateScreen").GetBoolean());
		}
	}

	[Fact]
	public void TroubleUpgradingAsksSupportWithTheVersionsAndThePlayersIds()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			File.WriteAllText(ServerPath(game, "version.txt"), "99,99");
			game.Quit();
			game.StartHost();
			game.Do("tap UpgradeTrouble");
			game.Do("run 1");
			string log = game.Do("tap UpgradeFeedback") + game.Do("run 1");
			Assert.Contains("Helpshift.showConversation: ", log);
			Assert.Contains("guid=" + Save(game).GetProperty("guid").GetString(), log);
			Assert.Contains("info2=Upgrade Dialog: req 99 vs 59, opt 99", log);
		}
	}
}

/// <summary>
/// A purchase the store stand-in pays for: the test runs the game in its own process and sets the
/// store's switch itself; the next start is the player's own, as a process.
/// </summary>
public class PaidStoreWindowTests
{
	[Fact]
	public void APaidPackIsVerifiedThenPaysCoinsAndVipPointsAndRaisesTheVipTier()
	{
		using (var game = new GameBoot(withHost: false))
		{
			Prime31.GoogleIAB.TestPurchaseSucceeds = true;
			try
			{
				game.StartHere();
				Buy(game);
			}
			finally
			{
				Prime31.GoogleIAB.TestPurchaseSucceeds = false;
			}
			JsonElement save = WindowTests.Save(game);
			Assert.Equal(3600000, save.GetProperty("numCoins").GetDouble());
			Assert.Equal(1000, save.GetProperty("vipPoints").GetDouble());
			Assert.Equal(1, save.GetProperty("numPurchases").GetDouble());
			Assert.Equal(6, save.GetProperty("keyCount").GetDouble());

			// the next start asks a VIP to sync by signing in; the daily gift from the top bar then pays the
			// base with the VIP extra: the tier's multiplier (Gold, 3x) on the base
			game.StartHost();
			for (int i = 0; i < 30 && !game.Do("screen").Contains("VipPopUp(Clone)"); i++)
			{
				game.Do("run 1");
				System.Threading.Thread.Sleep(100);
			}
			game.Do("tap VipPopUpClose");
			game.Do("run 2");
			string log = game.Do("tap TopBar/DailyGift/Collect") + game.Do("run 4");
			Assert.Contains("GetGift - opening chest!", log);
			Assert.Contains("_textBox \"3,615,000\"", game.Do("screen"));
		}
	}

	/// <summary>The first pack bought, its receipt checked, the coins and the VIP tier it brings; then the player quits.</summary>
	static void Buy(GameBoot game)
	{
		PassAgeGate(game);
		game.Do("tap AddCredits");
		game.Do("run 2");
		string log = game.Do("tap Buy") + game.Do("run 3");
		Assert.Contains("IAP: receipt validation success: coins_tier_6", log);
		Assert.Contains("IAPScreen.PurchaseComplete: Adding unverified sku and giving credits: coins_tier_6", log);

		string screen = game.Do("screen");
		Assert.Contains("_textBox \"3,600,000\"", screen);
		Assert.DoesNotContain("CoinStore(Clone)", screen);
		Assert.Contains("You've reached a new VIP level!", screen);
		Assert.Contains("BoxText \"Gold\"", screen);
		Assert.Contains("SubText \"You've won 5 free keys!\"", screen);

		// Closing the pop-up flies the keys in; the lobby's VIP badge shows the new tier and opens the window.
		game.Do("tap VipPopUpClose");
		game.Do("run 5");
		screen = game.Do("screen");
		Assert.Contains("Tier \"GOLD\"", screen);
		Assert.Contains("VipProgress \"8%\"", screen);
		game.Do("tap VipBadge");
		game.Do("run 2");
		screen = game.Do("screen");
		Assert.Contains("LevelName \"<#FFFFFFDC>GOLD</color>\"", screen);
		Assert.Contains("Points \"1,000 VIP POINTS\"", screen);

		game.Quit();
	}
}
