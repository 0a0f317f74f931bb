using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The save file written by DataPersister with its hash, and read back at the next start.</summary>
public class SaveTests
{
	[Fact]
	public void SaveIsReadBackOnlyWhileItsHashHolds()
	{
		RuleWorld.Boot();
		// The save is written only once the UI exists; the UI's own Awake needs the whole lobby, so an
		// un-awoken one stands in its place.
		GameObject ui = new GameObject("UiManager");
		ui.SetActive(false);
		UiManager.instance = ui.AddComponent<UiManager>();
		PersistedData pd = DataPersister.instance._data;
		pd.guid = "guid-1";
		pd.numCoins = 12345;
		DataPersister.instance.WriteData();

		new DataPersister().Start();
		Assert.Equal("guid-1", DataPersister.instance._data.guid);
		Assert.Equal(12345, DataPersister.instance._data.numCoins);

		string file = Path.Combine(Application.persistentDataPath, "Save_0.exe");
		File.WriteAllText(file, File.ReadAllText(file).Replace("12345", "99999"));
		new DataPersister().Start();
		// refused: a new player's save instead
		Assert.Equal("", DataPersister.instance._data.guid);
		Assert.Equal(GameSettings.instance.startCoins, DataPersister.instance._data.numCoins);
	}

	[Fact]
	public void ARetryOnTheSaveErrorDialogSavesOnce()
	{
		using (var game = new GameBoot())
		{
			GameBoot.PassAgeGate(game);
			game.Quit();
			game.StartHost();
			// the save files can no longer be written (each is a folder now)
			for (int i = 0; i < 5; i++)
			{
				string file = Path.Combine(game.Data, "Save_" + i + ".exe");
				File.Delete(file);
				Directory.CreateDirectory(file);
			}
			GameBoot.UntilShown(game, "DailyBonus(Clone)");
			game.Do("tap DailyBonus(Clone)/Collect");
			GameBoot.UntilShown(game, "OneButton \"Retry\"");
			int actions = GameBoot.SaveLog(game).GetProperty("numActions").GetInt32();

			string log = game.Do("tap OneButton");
			Assert.Single(log.Split('\n'), l => l.StartsWith("ShowDownloadingAndErrorDialog: GenericError"));
			Assert.Equal(actions + 1, GameBoot.SaveLog(game).GetProperty("numActions").GetInt32());
		}
	}
}
