using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// What the rule tests stand on: a fresh player holding the scene's services, made in the order the
/// game's loader makes them (its Awake makes the DataPersister; the test then plays the loader's
/// part), with a new player's save loaded from an empty data folder.
/// </summary>
static class RuleWorld
{
	public static Brain Boot()
	{
		Player.Reset();
		string data = Path.Combine(Path.GetTempPath(), "game-rule-tests-" + System.Environment.ProcessId);
		if (Directory.Exists(data))
			Directory.Delete(data, true);
		Application.persistentDataPath = Directory.CreateDirectory(data).FullName;
		TuningDataManager._data = null;
		UiManager.instance = null;

		// the loader wakes (and makes the DataPersister) but doesn't start: the test makes what it needs
		Player.CreateSceneObject("GameLoadingManager", typeof(GameLoadingManager)).GetComponent<GameLoadingManager>().enabled = false;
		Player.CreateSceneObject("GameSettings", typeof(GameSettings));
		// Brain's Start reads the UI camera's screen size
		Player.CreateSceneObject("Cameras", typeof(CameraLocator));
		Brain brain = Player.CreateSceneObject("Brain", typeof(Brain)).GetComponent<Brain>();
		brain._gameConsts = new GameConsts();
		Player.CreateSceneObject("RemoteSaves", typeof(RemoteSaves));
		Player.CreateSceneObject("TuningDataManager", typeof(TuningDataManager));
		brain._tdm = new GameObject("Tournament Manager").AddComponent<TournamentDataManager>();
		new ServerTimeManager();
		DataPersister.instance.Start();
		return brain;
	}

	/// <summary>The tuning data arriving from the server, as RemoteSaves hands it over.</summary>
	public static void ReceiveTuning(TuningData data)
	{
		TuningDataManager.instance.SendMessage("GotTuningData", data);
	}
}
