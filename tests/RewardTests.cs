using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static GameBoot;

/// <summary>
/// Timed rewards, gifts and promos as a player meets them from the start: the hourly bonus, the daily
/// gift and its window, the free-gift inbox, the treasure prizes the gifts give, the promos the server
/// serves and the machine's info bar. Server time is the server's clock, which a test moves on with its
/// clock.txt (seconds ahead of the real clock).
/// </summary>
public class RewardTests
{
	#region Helpers
	/// <summary>
	/// A new player's first start, run until the server's tuning has come (so the player has a guid and
	/// the top bar's gifts show); the age gate is answered (18).
	/// </summary>
	static void FirstStart(GameBoot game)
	{
		// the server answers in real time while game time runs fast
		Until(game, () => Shown(game.Do("screen"), "TopBar/DailyGift/Text") != "");
		PassAgeGate(game);
	}

	/// <summary>The player's guid, from the save written when the game was left.</summary>
	static string Guid(GameBoot game)
	{
		return Save(game).GetProperty("guid").GetString();
	}

	/// <summary>Starts the game again and runs it until the server's tuning has come (the top bar's gift shows).</summary>
	static void Restart(GameBoot game)
	{
		game.StartHost();
		Until(game, () => Shown(game.Do("screen"), "TopBar/DailyGift/Text") != "");
		game.Do("run 2");
	}

	/// <summary>The save the game wrote last.</summary>
	static JsonElement Save(GameBoot game)
	{
		string file = Directory.GetFiles(game.Data, "Save_?.exe").OrderBy(File.GetLastWriteTimeUtc).Last();
		return JsonDocument.Parse(File.ReadAllText(file)).RootElement;
	}

	internal static string Coins(string screen)
	{
		return Shown(screen, "TopBar/slot-credit_balance-lobby/_creditBalance/_textBox");
	}

	static TimeSpan Countdown(string text)
	{
		return TimeSpan.ParseExact(text, @"hh\:mm\:ss", null);
	}
	#endregion

	[Fact]
	public void HourlyBonusCountsDownRefusesBeforeItsTimeAndPaysWhenItComes()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			string screen = game.Do("screen");
			// a new player's first bonus comes 15 minutes after the player was made
			TimeSpan left = Countdown(Shown(screen, "TopBar/Bonus/Timer"));
			Assert.InRange(left.TotalMinutes, 14, 15);
			Assert.Equal("100,000", Coins(screen));

			string log = game.Do("tap TopBar/Bonus/Collect") + game.Do("run 2");
			Assert.DoesNotContain("GetBonus - opening chest!", log);
			Thread.Sleep(2000);
			game.Do("run 2");
			screen = game.Do("screen");
			Assert.Equal("100,000", Coins(screen));
			Assert.True(Countdown(Shown(screen, "TopBar/Bonus/Timer")) < left);

			// the next time is saved: when the countdown ends
			TimeSpan shown = Countdown(Shown(screen, "TopBar/Bonus/Timer"));
			DateTime at = DateTime.UtcNow;
			game.Quit();
			DateTime next = Save(game).GetProperty("bct").GetDateTime().ToUniversalTime();
			Assert.InRange((next - at - shown).TotalSeconds, -2, 2);

			// the server's clock moves on past that time; the game reads it at its next start (the daily gift first)
			TimeSpan ahead = next - DateTime.UtcNow + TimeSpan.FromSeconds(5);
			ServerFile(game, "clock.txt", ((int)ahead.TotalSeconds).ToString());
			game.StartHost();
			UntilShown(game, "DailyBonus(Clone)");
			game.Do("tap DailyBonus(Clone)/Collect");
			game.Do("run 4");
			Assert.Equal("105,000", Coins(game.Do("screen")));
			Assert.Equal("READY!", Shown(game.Do("screen"), "TopBar/Bonus/Text"));

			log = game.Do("tap TopBar/Bonus/Collect") + game.Do("run 3");
			Assert.Contains("GetBonus - opening chest!", log);
			screen = game.Do("screen");
			// the tuning's hourly base, 2,000
			Assert.Equal("107,000", Coins(screen));
			Assert.InRange(Countdown(Shown(screen, "TopBar/Bonus/Timer")).TotalMinutes, 59, 60);
			Assert.DoesNotContain("GetBonus - opening chest!", game.Do("tap TopBar/Bonus/Collect") + game.Do("run 2"));

			game.Quit();
			JsonElement save = Save(game);
			Assert.Equal(107000, save.GetProperty("numCoins").GetDouble());
			// the next bonus an hour (the tuning's hourlyCollectTime) from now
			Assert.InRange((save.GetProperty("bct").GetDateTime().ToUniversalTime() - DateTime.UtcNow - ahead).TotalMinutes, 59, 60);
		}
	}

	[Fact]
	public void DailyGiftWindowPaysTheBaseOnceADay()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			// not on the first start before a machine was played
			string log = game.Do("tap TopBar/DailyGift/Collect") + game.Do("run 2");
			Assert.DoesNotContain("GetGift - opening chest!", log);
			Assert.DoesNotContain("DailyBonus(Clone)", game.Do("screen"));
			game.Quit();

			game.StartHost();
			UntilShown(game, "DailyBonus(Clone)");
			game.Do("run 3");
			string screen = game.Do("screen");
			Assert.Equal("100,000", Coins(screen));
			Assert.Equal("COLLECT!", Shown(screen, "TopBar/DailyGift/Text"));
			// the tuning's daily base; no return bonus (not played yesterday), no VIP extra (no VIP level)
			Assert.Equal("5,000", Shown(screen, "DailyBonus(Clone)/DailyBonusBar/BaseAmount"));
			Assert.Equal("", Shown(screen, "DailyBonus(Clone)/PlayedYesterdayBar/ReturnAmount"));
			Assert.Equal("Play tomorrow to DOUBLE your Bonus!", Shown(screen, "DailyBonus(Clone)/ReturnDetails"));
			Assert.Equal("", Shown(screen, "DailyBonus(Clone)/VipLevelBar/VipAmount"));
			Assert.Equal("Level up VIP to MULTIPLY your Bonus!", Shown(screen, "DailyBonus(Clone)/VipDetails"));
			Assert.Equal("5,000", Shown(screen, "DailyBonus(Clone)/TotalBar/TotalAmount"));

			log = game.Do("tap DailyBonus(Clone)/Collect") + game.Do("run 4");
			Assert.Contains("GetGift - opening chest!", log);
			screen = game.Do("screen");
			Assert.DoesNotContain("DailyBonus(Clone)", screen);
			Assert.Equal("105,000", Coins(screen));
			// the next gift at the next day (the server's day, in the game's local time)
			TimeSpan toMidnight = DateTime.Now.Date.AddDays(1) - DateTime.Now;
			Assert.InRange((Countdown(Shown(screen, "TopBar/DailyGift/Text")) - toMidnight).TotalSeconds, -5, 5);
			game.Quit();
			JsonElement save = Save(game);
			Assert.Equal(105000, save.GetProperty("numCoins").GetDouble());
			Assert.Equal(DateTime.Now.Date, save.GetProperty("lastDayPlayed").GetDateTime().Date);

			// the same day again: no window, and the button refuses
			Restart(game);
			log = game.Do("tap TopBar/DailyGift/Collect") + game.Do("run 2");
			Assert.DoesNotContain("GetGift - opening chest!", log);
			screen = game.Do("screen");
			Assert.DoesNotContain("DailyBonus(Clone)", screen);
			Assert.Equal("105,000", Coins(screen));

			// the next server day: a returning player's extra, the base times the tuning's multiplier less one
			game.Quit();
			ServerFile(game, "clock.txt", "86400");
			game.StartHost();
			UntilShown(game, "DailyBonus(Clone)");
			game.Do("run 3");
			screen = game.Do("screen");
			Assert.Equal("5,000", Shown(screen, "DailyBonus(Clone)/PlayedYesterdayBar/ReturnAmount"));
			Assert.Equal("10,000", Shown(screen, "DailyBonus(Clone)/TotalBar/TotalAmount"));
			game.Do("tap DailyBonus(Clone)/Collect");
			game.Do("run 4");
			Assert.Equal("115,000", Coins(game.Do("screen")));
		}
	}

	[Fact]
	public void GiftsTheServerHoldsAreFetchedClaimedOnceAndPaid()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			game.Quit();
			string guid = Guid(game);
			ServerFile(game, "gifts/" + guid + ".json", "[{\"prizeId\":0,\"quantity\":25000,\"giftDescription\":\"Welcome back\",\"senderFirstName\":\"Admin\"}]");

			game.StartHost();
			// the daily gift of this second start first
			UntilShown(game, "DailyBonus(Clone)");
			game.Do("tap DailyBonus(Clone)/Collect");
			game.Do("run 4");
			Assert.Equal("105,000", Coins(game.Do("screen")));

			game.Do("tap TopBar/GiftBox");
			string screen = UntilShown(game, "Welcome back");
			Assert.Equal("Welcome back from Admin: 25,000 Coins", Shown(screen, "GiftBox(Clone)/Gifts/Gift(Clone)"));
			string log = game.Do("tap GiftBox(Clone)/Gifts/Gift(Clone)");
			Assert.Contains("GiftBoxWindow.ClaimGift", log);
			UntilLogged(game, "ClaimFreeGift: server claimed", log);
			game.Do("run 2");
			screen = game.Do("screen");
			Assert.Equal("130,000", Coins(screen));
			Assert.Equal("No gifts right now. Check back later!", Shown(screen, "GiftBox(Clone)/NoGifts"));
			game.Quit();
			JsonElement save = Save(game);
			Assert.Equal(130000, save.GetProperty("numCoins").GetDouble());
			Assert.Equal(1, save.GetProperty("claimedGifts").GetArrayLength());

			// claimed once: the server does not hand it out again
			Restart(game);
			game.Do("tap TopBar/GiftBox");
			game.Do("run 2");
			screen = game.Do("screen");
			Assert.Equal("No gifts right now. Check back later!", Shown(screen, "GiftBox(Clone)/NoGifts"));
			Assert.Equal("130,000", Coins(screen));
		}
	}

	[Fact]
	public void GiftsGiveTreasurePrizesOfEachType()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			Assert.Equal("1", Shown(game.Do("screen"), "TopBar/KeyManagerUI/_text"));
			game.Quit();
			string guid = Guid(game);
			// keys, VIP points, XP, coins
			ServerFile(game, "gifts/" + guid + ".json",
				"[{\"prizeId\":2,\"quantity\":2},{\"prizeId\":4,\"quantity\":100},{\"prizeId\":1,\"quantity\":100000},{\"prizeId\":0,\"quantity\":1000}]");

			game.StartHost();
			UntilShown(game, "DailyBonus(Clone)");
			game.Do("tap DailyBonus(Clone)/Collect");
			game.Do("run 4");
			game.Do("tap TopBar/GiftBox");
			UntilShown(game, "2 Keys");
			string log = "";
			for (int i = 0; i < 4; i++)
				log += game.Do("tap GiftBox(Clone)/Gifts/Gift(Clone)") + game.Do("run 3");
			UntilShown(game, "NoGifts \"No gifts");
			Assert.Contains("KeyManager.AddKeys: 1 + 2", log);
			Assert.Contains("prize(100 x VIPPoints)", log);
			Assert.Contains("prize(100000 x ExperienceVariableAmount)", log);

			string screen = game.Do("screen");
			// each on screen: keys, VIP progress (100 of the first level's 150 points), coins
			Assert.Equal("3", Shown(screen, "TopBar/KeyManagerUI/_text"));
			Assert.Equal("67%", Shown(screen, "TopBar/VipManagerView/VipProgress"));
			Assert.Equal("106,000", Coins(screen));
			// the XP is kept; the level it makes comes with the next spin in a machine
			Assert.Equal("1", Shown(screen, "TopBar/slot-exp_manager-lobby/ExpManager/Level"));
			game.Quit();
			JsonElement save = Save(game);
			Assert.Equal(3, save.GetProperty("keyCount").GetDouble());
			Assert.Equal(100, save.GetProperty("vipPoints").GetDouble());
			Assert.Equal(100000, save.GetProperty("xpAmount").GetDouble());
			Assert.Equal(106000, save.GetProperty("numCoins").GetDouble());
		}
	}

	[Fact]
	public void InfoBarShowsMessagesOnLoadSpinAndResult()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			game.Do("tap vegaslights");
			string screen = UntilShown(game, "XPaysY");
			Assert.Equal("Playing 20 lines - Good Luck!", Shown(screen, "SlotMachine/UI/XPaysY"));

			game.Do("tap Spin");
			game.Do("run 0.5");
			screen = game.Do("screen");
			Assert.DoesNotContain("XPaysY", screen);
			string onSpin = Regex.Match(screen, "YouWonX \"(.+)\"").Groups[1].Value;
			Assert.NotEqual("", onSpin);
			Assert.DoesNotContain("%", onSpin);
			game.Do("run 8");
			Assert.Matches("YouWonX \".+\"", game.Do("screen"));
		}
	}

	[Fact]
	public void PromoServedForThePlayerIsDownloadedShownAndPlaysItsMachine()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			game.Quit();
			string guid = Guid(game);
			const string bundle = "promos-2/1/spring-sale/spring-sale.2x.android.0.unity3d";
			ServerFile(game, "bundles/" + bundle, "{\"assets\":[\"promos/spring-sale\"]}");
			ServerFile(game, "promos.json", "[{\"_id\":\"spring-sale\",\"_segmentName\":\"everyone\",\"_url\":\"" + bundle + "\","
				+ "\"_triggerTime\":60,\"_retriggerTime\":1440,\"_showTime\":5,\"_priority\":1,\"_vipLevel\":\"All\","
				+ "\"_sku\":\"coins_tier_2\",\"_coinAmount\":90000,\"_vipPoints\":50,\"_coinStoreName\":\"spring\","
				+ "\"_iapPackageData\":[{\"sku\":\"coins_tier_2\",\"baseSku\":\"coins_tier_2\",\"dollarPrice\":4.99,\"baseCreditAmount\":90000,\"percentBonus\":1.5,\"vipPoints\":50,\"packageType\":2}],"
				+ "\"guids\":[\"" + guid + "\"]}]");

			// fetched, checked and its bundle downloaded; the daily gift window comes first on this start
			game.StartHost();
			string screen = UntilShown(game, "SpringSale(Clone)");
			Assert.True(File.Exists(Path.Combine(game.Data, "promos-2/1/spring-sale.2x.android.0.unity3d")));
			screen = UntilShown(game, "DailyBonus(Clone)");
			Assert.DoesNotContain("SpringSaleWindow(Clone)", screen);
			game.Do("tap DailyBonus(Clone)/Collect");
			game.Do("run 4");
			game.Quit();
			Assert.True(SaveLog(game).GetProperty("seenPromoLog").TryGetProperty("spring-sale", out _));

			// the next start shows it as a popup with its offer
			game.StartHost();
			screen = UntilShown(game, "SpringSaleWindow(Clone)");
			game.Do("run 2");
			screen = game.Do("screen");
			Assert.Single(Regex.Matches(screen, "SpringSaleWindow\\(Clone\\)"));
			Assert.Equal("135000 coins for $4.99 (1.5x bonus)", Shown(screen, "SpringSaleWindow(Clone)/PromoOffer"));
			game.Do("tap SpringSaleWindow(Clone)/PromoClose");
			game.Do("run 2");
			Assert.DoesNotContain("SpringSaleWindow(Clone)", game.Do("screen"));

			// its lobby tile plays the promo's machine
			string log = game.Do("tap PromoTile/_button") + game.Do("run 1");
			Assert.Contains("Promo play button pressed! Playing machine vegaslights", log);
			UntilLogged(game, "SlotMachine.LoadSlotMachine: done! vegaslights", log);
			Assert.Equal("Playing 20 lines - Good Luck!", Shown(UntilShown(game, "XPaysY"), "SlotMachine/UI/XPaysY"));
		}
	}

	[Fact]
	public void ThemeUnlockPromoOpensALockedMachineWhileItRuns()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			game.Quit();
			const string bundle = "promos-2/1/goldrush-unlock/goldrush-unlock.2x.android.0.unity3d";
			ServerFile(game, "bundles/" + bundle, "{\"assets\":[\"promos/goldrush-unlock\"]}");
			ServerFile(game, "promos.json", "[{\"_id\":\"goldrush-unlock\",\"_segmentName\":\"everyone\",\"_url\":\"" + bundle + "\","
				+ "\"_triggerTime\":60,\"_retriggerTime\":1440,\"_showTime\":5,\"_priority\":1,\"_vipLevel\":\"All\",\"guids\":[\"" + Guid(game) + "\"]}]");

			game.StartHost();
			UntilShown(game, "GoldrushUnlock(Clone)");
			UntilShown(game, "DailyBonus(Clone)");
			game.Do("tap DailyBonus(Clone)/Collect");
			game.Do("run 4");
			// the machine needs 3 keys, the player has 1: the promo opens it all the same, and unlocks nothing for good
			string log = game.Do("tap goldrush") + game.Do("run 3");
			Assert.Contains("newTheme=goldrush", log);
			Assert.DoesNotContain("KeyManagerWindow(Clone)", game.Do("screen"));
			game.Quit();
			Assert.DoesNotContain("goldrush", Save(game).GetProperty("unlockedMachines").EnumerateArray().Select(e => e.GetString()));
		}
	}

	[Fact]
	public void GiftedVipPointsThatRaiseTheTierUnlockAllMachinesAlsoAfterARestart()
	{
		using (var game = new GameBoot())
		{
			FirstStart(game);
			game.Quit();
			ServerFile(game, "gifts/" + Guid(game) + ".json", "[{\"prizeId\":4,\"quantity\":200}]");

			game.StartHost();
			UntilShown(game, "DailyBonus(Clone)");
			game.Do("tap DailyBonus(Clone)/Collect");
			game.Do("run 4");
			game.Do("tap TopBar/GiftBox");
			UntilShown(game, "200 VIP Points");
			game.Do("tap GiftBox(Clone)/Gifts/Gift(Clone)");
			UntilShown(game, "All machines unlocked for 24 hours!");
			game.Quit();
			Assert.True(Save(game).GetProperty("vipAllThemesUnlockStart").GetDateTime().ToUniversalTime() > DateTime.UtcNow.AddMinutes(-5));

			// the next start keeps them unlocked: no tile shows what it needs
			Restart(game);
			string screen = game.Do("screen");
			Assert.Contains("goldrush", screen);
			Assert.DoesNotContain("Tag(Clone)", screen);
		}
	}
}
