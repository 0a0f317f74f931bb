using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using static GameBoot;

/// <summary>
/// Cloud save and account, the social link, invites, the age gate, and the debug console and admin
/// commands, as a player (or an admin) meets them from the start.
/// </summary>
public class CloudTests
{
	#region helpers
	/// <summary>Opens the options window; a window the game put up by itself is closed with back first.</summary>
	static string OpenOptions(GameBoot game)
	{
		for (int i = 0; i < 5; i++)
		{
			game.Do("tap Options");
			game.Do("run 2");
			string screen = game.Do("screen");
			if (screen.Contains("Options(Clone)"))
				return screen;
			game.Do("key Escape");
			game.Do("run 3");
		}
		return game.Do("screen");
	}

	/// <summary>
	/// Starts the game with that user signing in at the social network's next login (handed to the game's
	/// process in its environment; the tests run one at a time, so no other test's game inherits it).
	/// </summary>
	static T SignedIn<T>(string userId, Func<T> start)
	{
		Environment.SetEnvironmentVariable("SOCIAL_TEST_USER_ID", userId);
		try
		{
			return start();
		}
		finally
		{
			Environment.SetEnvironmentVariable("SOCIAL_TEST_USER_ID", null);
		}
	}

	/// <summary>
	/// A player whose linked social id is one the game lists as an admin's: before the link the options
	/// window has no debug buttons; after a restart (the admin check runs on loading the save) it has.
	/// </summary>
	static GameBoot AdminGame()
	{
		string adminId = DataPersister._adminFbIds.First();
		GameBoot game = SignedIn(adminId, () => new GameBoot());
		PassAgeGate(game);
		string screen = OpenOptions(game);
		Assert.DoesNotContain("SetServerLocal", screen);
		Assert.Contains("no active object: SetupCUDLR", game.Do("tap SetupCUDLR"));
		game.Do("tap Facebook");
		Assert.True(game.RunUntil("OnFbConnected: registered our current guid", 5));
		game.Quit();
		game.StartHost();
		return game;
	}

	/// <summary>Starts the console as an admin does (options, CUDLR) and gives its port.</summary>
	static int StartConsole(GameBoot game)
	{
		OpenOptions(game);
		string log = game.Do("tap SetupCUDLR") + game.Do("run 2");
		Assert.Contains("CUDLR: Started!", log);
		int port = int.Parse(Regex.Match(log, "CUDLR IP: 127\\.0\\.0\\.1:(\\d+)").Groups[1].Value);
		Assert.Contains("Label \"CUDLR:\\n127.0.0.1:" + port + "\"", game.Do("screen"));
		game.Do("tap OptionsClose");
		game.Do("run 2");
		return port;
	}

	/// <summary>Types a command into the console on 127.0.0.1 while the game runs; gives its answer.</summary>
	static string Console(GameBoot game, int port, string command)
	{
		using (var client = new HttpClient())
		{
			Task<string> answer = client.GetStringAsync("http://127.0.0.1:" + port + "/console/run?command=" + Uri.EscapeDataString(command));
			while (!answer.IsCompleted)
				game.Do("run 0.1");
			return answer.Result;
		}
	}
	#endregion

	[Fact]
	public void TheSaveIsUploadedAndANewerSaveOnTheServerReplacesTheLocalOneAfterTheDialog()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			game.Quit();
			string guid = Save(game).GetProperty("guid").GetString();
			string stale = game.Folder + "-stale";
			CopyFolder(game.Data, stale);

			// each start uploads the save; the server keeps it under the guid
			game.StartHost();
			game.Quit();
			game.StartHost();
			game.Quit();
			JsonElement held = JsonDocument.Parse(File.ReadAllText(ServerPath(game, "saves/" + guid + ".json"))).RootElement;
			Assert.Equal(guid, held.GetProperty("guid").GetString());
			Assert.True(held.GetProperty("versionNumber").GetInt32() >= 0);

			// this device goes back to its older save: the server answers that it has a newer one
			Directory.Delete(game.Data, true);
			CopyFolder(stale, game.Data);
			Directory.Delete(stale, true);
			Assert.Equal(-1, Save(game).GetProperty("versionNumber").GetInt32());
			game.StartHost();
			string screen = game.Do("screen");
			Assert.Contains("We found your existing game on our servers.", screen);
			string log = game.Do("tap OneButton") + game.Do("run 5");
			Assert.Contains("loaded ##remote## save successfully", log);
			Assert.DoesNotContain("Exception", log);
			game.Quit();
			held = JsonDocument.Parse(File.ReadAllText(ServerPath(game, "saves/" + guid + ".json"))).RootElement;
			Assert.Equal(held.GetProperty("versionNumber").GetInt32(), Save(game).GetProperty("versionNumber").GetInt32());
			Assert.Equal(guid, Save(game).GetProperty("guid").GetString());
		}
	}

	static void CopyFolder(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(to, Path.GetRelativePath(from, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
	}

	[Fact]
	public void AGameTakenOverByAnotherDeviceLocksTheServerCallsUntilItIsTakenBack()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			game.Quit();
			string guid = Save(game).GetProperty("guid").GetString();
			string devicesFile = ServerPath(game, "devices.json");
			var devices = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(devicesFile));
			string thisDevice = devices[guid];
			devices[guid] = "a-another-device";
			File.WriteAllText(devicesFile, JsonSerializer.Serialize(devices));

			game.StartHost();
			Assert.Equal("Your game is being played on another device. Play it on this device instead?", Text(game.Do("screen"), "Message"));
			// the gift check waits while the calls are locked
			Assert.DoesNotContain("GetFreeGiftsCor", game.Do("run 3"));

			string log = game.Do("tap PlayHere") + game.Do("run 2");
			Assert.Contains("RegisterGuidCor complete. no longer _apiLocked!", log);
			Assert.Contains("GetFreeGiftsCor", log);
			Assert.DoesNotContain("DeviceGuidConflictDialog", game.Do("screen"));
			devices = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(devicesFile));
			Assert.Equal(thisDevice, devices[guid]);
		}
	}

	[Fact]
	public void LinkingASocialIdThatHoldsAnotherGameSwitchesToThatGame()
	{
		const string socialId = "5550101";
		using (GameBoot game = SignedIn(socialId, () => new GameBoot()))
		{
			PassAgeGate(game);
			OpenOptions(game);
			game.Do("tap Facebook");
			Assert.True(game.RunUntil("OnFbConnected: registered our current guid", 5));
			game.Quit();
			string linkedGuid = Save(game).GetProperty("guid").GetString();
			Assert.Equal(socialId, Save(game).GetProperty("fbUserId").GetString());
			// the next start uploads the linked game
			game.StartHost();
			game.Quit();
			Assert.True(File.Exists(ServerPath(game, "saves/" + linkedGuid + ".json")));

			// a new install links the same id
			Directory.Delete(game.Data, true);
			SignedIn(socialId, () => { game.StartHost(); return game; });
			PassAgeGate(game);
			OpenOptions(game);
			string log = game.Do("tap Facebook") + game.Do("run 3");
			Assert.Contains("RegisterSocialNetworkIdCor changed guid to " + linkedGuid, log);
			Assert.Contains("OnFbConnected: found existing guid", log);
			string screen = game.Do("screen");
			Assert.Equal("Load the cloud save", Text(screen, "CloudSyncYes"));
			Assert.Contains("Level: 1\\nCoins: ", Text(screen, "CloudSave"));

			game.Do("tap CloudSyncYes");
			Assert.True(game.RunUntil("loaded ##remote## save successfully", 12));
			game.Quit();
			Assert.Equal(linkedGuid, Save(game).GetProperty("guid").GetString());
			Assert.Equal(socialId, Save(game).GetProperty("fbUserId").GetString());
		}
	}

	[Fact]
	public void InvitesByEmailAndTextCarryTheSignedInviteLink()
	{
		using (var game = new GameBoot())
		{
			PassAgeGate(game);
			OpenOptions(game);
			string mail = game.Do("tap EmailFriend") + game.Do("run 2");
			OpenOptions(game);
			string text = game.Do("tap TextFriend") + game.Do("run 2");
			game.Quit();
			string guid = Save(game).GetProperty("guid").GetString();

			// the short-link service can't be reached here: the long link goes out
			string mailUrl = Regex.Match(mail.Substring(mail.IndexOf("EtceteraAndroid.showEmailComposer: ")), "href=\"([^\"]+)\"").Groups[1].Value;
			string textUrl = Regex.Match(text, "EtceteraAndroid.showSMSComposer: body\\(Check out this fun slots game! (\\S+)\\)").Groups[1].Value;
			AssertSignedInvite(mailUrl, guid, (int)InviteFriends.FriendRequestType.Email);
			AssertSignedInvite(textUrl, guid, (int)InviteFriends.FriendRequestType.TextMessage);
		}
	}

	static void AssertSignedInvite(string url, string guid, int type)
	{
		Assert.StartsWith("https://saves-cdn.example/friendInvite/invite?", url);
		Dictionary<string, string> query = url.Substring(url.IndexOf('?') + 1).Split('&')
			.ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => p.Substring(p.IndexOf('=') + 1));
		Assert.Equal(guid, Encoding.UTF8.GetString(Convert.FromBase64String(query["senderGuid"])));
		Assert.Equal(type.ToString(), query["type"]);
		Assert.Equal("ddc", query["gameId"]);
		var request = new FriendRequest { senderGuid = guid, friendRequestType = type, hash = query["hash"] };
		Assert.True(request.ValidateMessage(0));
	}

	[Fact]
	public void TheAgeGateLetsAnAdultInAndLocksAMinorOutForFourHours()
	{
		using (var game = new GameBoot())
		{
			// under 18: told to check, one retry, then the lock
			Assert.Equal("17 and below", Text(game.Do("screen"), "17"));
			game.Do("tap AgeConfirm");
			string screen = game.Do("screen");
			Assert.NotNull(Text(screen, "VerifyAge"));
			Assert.Equal("Retry", Text(screen, "AgeRetry"));
			game.Do("tap AgeRetry");
			Assert.Null(Text(game.Do("screen"), "VerifyAge"));
			game.Do("tap AgeConfirm");
			screen = game.Do("screen");
			Assert.NotNull(Text(screen, "RetryLater"));
			Assert.Null(Text(screen, "AgeRetry"));
			game.Quit();
			JsonElement log = SaveLog(game);
			Assert.False(log.GetProperty("seenAgeGateScreen").GetBoolean());
			DateTime lockedUntil = log.GetProperty("canSelectAgeAgainTime").GetDateTime().ToUniversalTime();
			Assert.InRange(lockedUntil, DateTime.UtcNow.AddHours(3.9), DateTime.UtcNow.AddHours(4));

			// still locked at the next start
			game.StartHost();
			screen = game.Do("screen");
			Assert.NotNull(Text(screen, "RetryLater"));
			Assert.Null(Text(screen, "AgeRetry"));
			game.Quit();

			// a new player of 18 goes in, and is not asked again
			Directory.Delete(game.Data, true);
			game.StartHost();
			game.Do("tap AgeDown");
			game.Do("tap AgeConfirm");
			game.Do("run 1");
			Assert.DoesNotContain("AgeGateScreen(Clone)", game.Do("screen"));
			game.Quit();
			Assert.True(SaveLog(game).GetProperty("seenAgeGateScreen").GetBoolean());
			game.StartHost();
			Assert.DoesNotContain("AgeGateScreen(Clone)", game.Do("screen"));
		}
	}

	[Fact]
	public void AMemoryWarningUnloadsAndIsReportedAtMostEveryThirtySeconds()
	{
		using (GameBoot game = AdminGame())
		{
			int port = StartConsole(game);
			string first = Console(game, port, "memory warning");
			Assert.Contains("UiManager: unloading assets!", first);
			Assert.Contains("Error: ReceivedMemoryWarning !!!!!!!!!!!!!!!: warnings=1,", first);
			// unloads are spaced 3 s apart, the report 30 s
			string second = Console(game, port, "memory warning");
			Assert.Contains("ReceivedMemoryWarning: need to wait", second);
			Assert.DoesNotContain("ReceivedMemoryWarning !!!", second);
			game.Do("run 2");
			game.Quit();
			Assert.Equal(2, SaveLog(game).GetProperty("memoryWarnings").GetInt32());
			Assert.Single(File.ReadAllLines(ServerPath(game, "tracking.jsonl")), l => l.Contains("memory_warning"));
		}
	}

	[Fact]
	public void TheConsoleStartedFromTheOptionsRunsEachCommand()
	{
		using (GameBoot game = AdminGame())
		{
			int port = StartConsole(game);
			string guid = Save(game).GetProperty("guid").GetString();

			string answer = Console(game, port, "guid");
			Assert.Contains("guid             : " + guid, answer);
			Assert.Contains("sn id            : " + DataPersister._adminFbIds.First(), answer);
			Assert.StartsWith(guid + ",", Console(game, port, "save hash"));
			Assert.Contains("warnings=0, secondsSinceGameStart=", Console(game, port, "memory print"));
			Assert.DoesNotContain("Command not found", Console(game, port, "skus"));

			string heldFile = ServerPath(game, "saves/" + guid + ".json");
			int heldVersion = JsonDocument.Parse(File.ReadAllText(heldFile)).RootElement.GetProperty("versionNumber").GetInt32();
			answer = Console(game, port, "force save");
			Assert.Contains("RemoteSaves.SaveCor: starting to save", answer);
			game.Do("run 1");
			Assert.Equal(heldVersion + 1, JsonDocument.Parse(File.ReadAllText(heldFile)).RootElement.GetProperty("versionNumber").GetInt32());

			// a required argument missing
			Assert.Contains("Warning: promo showpromo - error, requires 1 or more argument", Console(game, port, "promo showpromo"));
			// no promos from the server yet: the commands say so and go on
			Assert.Contains("Could not find promo on the client! ID: nosuch", Console(game, port, "promo showpromo nosuch"));
			Assert.DoesNotContain("Exception", Console(game, port, "promo reset"));
			// a promo the server has for this player
			ServerFile(game, "promos.json", "[{\"_id\":\"console-promo\",\"_segmentName\":\"everyone\",\"_url\":\"promos-2/1/console-promo/console-promo.2x.android.0.unity3d\","
				+ "\"_triggerTime\":60,\"_retriggerTime\":1440,\"_showTime\":5,\"_priority\":1,\"_vipLevel\":\"All\",\"_coinAmount\":1000}]");
			Assert.Contains("Grabbing new promos from the server", Console(game, port, "promo refresh"));
			game.Do("run 3");
			// an id the server does not have, once its promos are here: said, and the game goes on
			answer = Console(game, port, "promo showpromo nosuch");
			Assert.Contains("Could not find promo on the client! ID: nosuch", answer);
			Assert.DoesNotContain("Exception", answer);
			Assert.Contains("Found promo with id console-promo on the client", Console(game, port, "promo showpromo console-promo"));
			answer = Console(game, port, "promo reset");
			Assert.Contains("Removing all active and inactive promos", answer);
			Assert.DoesNotContain("Exception", answer);
			// the player's promo record, empty after the reset
			Assert.StartsWith("{", Console(game, port, "promo list"));

			// the cloud sync empties the coins, then loads the save the server holds
			double heldCoins = JsonDocument.Parse(File.ReadAllText(heldFile)).RootElement.GetProperty("numCoins").GetDouble();
			Assert.True(heldCoins > 0);
			answer = Console(game, port, "cloud sync");
			Assert.Contains("downloading our existing save", answer);
			game.Do("run 2");
			game.Do("tap OneButton");
			Assert.True(game.RunUntil("loaded ##remote## save successfully", 8));
			game.Quit();
			Assert.Equal(heldCoins, Save(game).GetProperty("numCoins").GetDouble());
		}
	}

	[Fact]
	public void TheAdminButtonsWorkForAnAdmin()
	{
		using (GameBoot game = AdminGame())
		{
			string screen = OpenOptions(game);
			Assert.Equal("https://saves-cdn.example", Text(screen, "Server"));
			Assert.Equal(1, Save(game).GetProperty("xpLevel").GetInt32());
			string guid = Save(game).GetProperty("guid").GetString();

			// the local server: the game's local address, reached through the host map
			string log = game.Do("tap SetServerLocal") + game.Do("run 3");
			Assert.Equal("http://10.0.0.5:8080", Text(game.Do("screen"), "Server"));
			Assert.Contains("GetTuningDataCor: got tuning data from server.", log);
			Assert.DoesNotContain("Exception", log);

			OpenOptions(game);
			log = game.Do("tap AddKeys") + game.Do("run 2");
			Assert.Contains("KeyManager.AddKeys: 1 + 5", log);
			// the XP that level 1 needs (the level goes up in a machine)
			OpenOptions(game);
			game.Do("tap IncreaseLevel");
			game.Do("run 2");
			game.Quit();
			Assert.Equal(6, Save(game).GetProperty("keyCount").GetDouble());
			Assert.Equal(8000, Save(game).GetProperty("xpAmount").GetDouble());
			Assert.Equal((int)RemoteSaves.ServerType.Local, SaveLog(game).GetProperty("serverTypeOverride").GetInt32());

			// the next start stays on the local server; in a machine, a forced win of sevens on the next spin
			game.StartHost();
			game.Do("tap vegaslights");
			Assert.True(game.RunUntil("SlotMachine.LoadSlotMachine: done! vegaslights", 10));
			game.Do("run 2");
			OpenOptions(game);
			game.Do("tap WinWithMid7");
			game.Do("run 2");
			log = game.Do("tap Spin") + game.Do("run 4");
			Assert.Contains("FORCE WIN: type(None => WinWithSymbol) symbol(Mid7)", log);
			Assert.Contains("gotWin(True)", log);

			game.Quit();

			// reset data (in the lobby): a new player
			game.StartHost();
			OpenOptions(game);
			game.Do("tap ResetData");
			Assert.True(game.RunUntil("GetNewGuidCor: got new guid", 10));
			game.Quit();
			Assert.NotEqual(guid, Save(game).GetProperty("guid").GetString());
			Assert.Equal(0, Save(game).GetProperty("xpAmount").GetDouble());
		}
	}

	[Fact]
	public void AnAdminsForcedCloudSyncLoadsTheSaveTheServerHolds()
	{
		using (GameBoot game = AdminGame())
		{
			string guid = Save(game).GetProperty("guid").GetString();
			OpenOptions(game);
			string log = game.Do("tap ForceCloudSync") + game.Do("run 3");
			int held = JsonDocument.Parse(File.ReadAllText(ServerPath(game, "saves/" + guid + ".json"))).RootElement.GetProperty("versionNumber").GetInt32();
			Assert.Contains("ForceCloudSync: http://admin.server.example/admin/forceCloudSync?guid=" + guid + ", " + held + ", ", log);
			// the upload after it is answered that the server has a newer save; the download waits for the lobby
			Assert.Contains("Save fail. server has newer saved game.", log);
			game.Do("tap OptionsClose");
			UntilShown(game, "We found your existing game on our servers.");
			game.Do("tap OneButton");
			Assert.True(game.RunUntil("loaded ##remote## save successfully", 8));
			game.Quit();
			Assert.Equal(held, Save(game).GetProperty("versionNumber").GetInt32());
		}
	}
}
