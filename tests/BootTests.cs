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
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(game.Data, "Save_Log.exe")));

			game.StartHost();
			string log = game.Do("run 1");
			Assert.DoesNotContain("guid is null so fetching a new one", log);
			Assert.Contains("_textBox \"100,000\"", game.Do("screen"));
		}
	}

	[Fact]
	public void WithoutTheServerTheNoConnectionDialogShows()
	{
		using (var game = new GameBoot(withServer: false))
		{
			Assert.Contains("Internet Connection Required", game.Do("screen"));
		}
	}
}
