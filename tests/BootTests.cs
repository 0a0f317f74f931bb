using Xunit;

public class BootTests
{
	[Fact]
	public void BootReachesTheLobbyAndASecondStartLoadsTheSave()
	{
		using (var game = new GameBoot())
		{
			string screen = game.Do("screen");
			Assert.Contains("vegaslights", screen);
			Assert.Contains("GoldenDragons", screen);
			Assert.Contains("_textBox \"100,000\"", screen);
			game.Quit();
			// Quitting writes the save file into the game's data folder, and the second start
			// below depends on finding it there.
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(game.Data, "Save_Log.exe")));

			game.StartHost();
			string log = game.Do("run 1");
			// The second start reads the save, so the player guid comes from the save and is not
			// fetched again.
			Assert.DoesNotContain("guid is null so fetching a new one", log);
			Assert.Contains("_textBox \"100,000\"", game.Do("screen"));
		}
	}

	[Fact]
	public void WithoutTheServerTheNoConnectionDialogShowsAndRetries()
	{
		using (var game = new GameBoot(withServer: false))
		{
			string screen = game.Do("screen");
			Assert.Contains("Internet Connection Required", screen);
			// No Retry button may show while the first wait is still running.
			Assert.DoesNotContain("Retry", screen);
			// its buttons come once the wait is over; Retry waits again
			game.Do("run 31");
			screen = game.Do("screen");
			Assert.Contains("GetHelp \"Get Help\"", screen);
			Assert.Contains("Retry \"Retry\"", screen);
			game.Do("tap Retry");
			screen = game.Do("screen");
			Assert.Contains("ProgressBar", screen);
			Assert.DoesNotContain("Retry", screen);
		}
	}
}
