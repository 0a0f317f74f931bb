using System.Collections;
using UnityEngine;

/// <summary>
/// The game scene's loader. It starts the game's services in the order their constructors and
/// Awakes need them, builds the views from the footprint's prefab names, loads the save and waits
/// until Brain reports the game fully loaded, then fades the loading screen away.
///
/// It must wake before the other objects of the scene: GameSettings hands itself to it in Awake,
/// and TuningDataManager's Awake needs the DataPersister made here.
/// </summary>
public class GameLoadingManager : MonoBehaviour
{
	public static GameLoadingManager instance;

	/// <summary>Set once every service and view exists and the save is loaded.</summary>
	public static bool _loaded;

	/// <summary>
	/// True on screens narrower than the machines' widescreen layout (tablets): the tablet machine
	/// and bars are used there.
	/// </summary>
	public static bool _tabletSlotMachine;

	/// <summary>The scene's settings; GameSettings sets this in its Awake.</summary>
	public GameSettings _gameSettings;

	/// <summary>Paylines of machines whose tuning names none.</summary>
	public TextAsset _defaultPaylineFile;

	/// <summary>Every numbered payline the machines can pick from.</summary>
	public TextAsset _globalPaylineFile;

	/// <summary>The age gate a new player passes before playing.</summary>
	private const string AGE_GATE_PREFAB = "ui/dialogs/age-gate";

	private void Awake()
	{
		instance = this;
		_loaded = false;

		float longSide = Mathf.Max(Screen.width, Screen.height);
		float shortSide = Mathf.Min(Screen.width, Screen.height);
		_tabletSlotMachine = longSide / shortSide < Brain.ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE;

		// Log capture first, so the whole boot is in the log dump.
		gameObject.AddComponent<ConsoleLog>();
		gameObject.AddComponent<BrainForPausing>();

		new DataPersister();

		FC.Debug.Log(string.Format("GameLoadingManager Awake: screen({0}x{1}) tablet({2})", Screen.width, Screen.height, _tabletSlotMachine));
	}

	private void Start()
	{
		StartCoroutine(LoadGame());
	}

	private IEnumerator LoadGame()
	{
		Brain brain = Brain.instance;

		#region services
		brain._gameConsts = new GameConsts();
		new AssetBundleManager();
		AsynchronousLoadingManager.ManageSingleton();
		new FCHelpshift();

		// The save before Brain.Init, which reads its log; load listeners added later run at once.
		DataPersister.instance.Start();
		brain._credits = new CreditBalanceModel();

		// IAP, VIP, level-up and tournaments; sets the art resolution before any view loads.
		brain.Init();

		new ServerTimeManager();

		AddManager<AudioPlayer>("AudioPlayer");
		AddManager<MusicController>("MusicController");
		AddManager<PromoManager>("PromoManager");
		AddManager<FreeGiftManager>("FreeGiftManager");
		AddManager<DownloadManager>("DownloadManager");
		AddManager<DailyHourlyGiftController>("DailyHourlyGiftController");
		#endregion

		#region views
		// The bars before the UI manager, which takes their buttons in its Awake; the UI manager
		// before the machine, which registers with it in its Awake.
		PrefabFootprintConfig footprint = _gameSettings._footprint;
		LoadView(Pick(footprint.topBar, footprint.topBarTablet));
		LoadView(Pick(footprint.bottomBar, footprint.bottomBarTablet));
		if (footprint.sideBar.IsNotEmpty())
		{
			LoadView(footprint.sideBar);
		}

		UiManager uiManager = Instantiate<UiManager>(TuningDataManager.instance._uiManagerPrefab);
		uiManager.gameObject.SetActive(true);

		LoadView(footprint.tiledLobby);

		// The machine a frame later: the UI manager's Start shows the lobby at once (the save is
		// loaded), which would turn off a machine whose own Start (its setup, then turning itself
		// off) had not run yet.
		yield return null;
		LoadView(Pick(footprint.phone, footprint.tablet));

		// The prize definitions come with the views; the level-up and jackpot prizes read them.
		TreasurePrizeDefinitions prizeDefinitions = FindObjectOfType<TreasurePrizeDefinitions>();
		if (prizeDefinitions != null)
		{
			prizeDefinitions.LoadPrizes();
		}
		else
		{
			FC.Debug.LogError("GameLoadingManager: no TreasurePrizeDefinitions in the loaded views");
		}
		#endregion

		_loaded = true;
		FC.Debug.Log(string.Format("GameLoadingManager: loaded: time({0:N2}) frame({1})", Time.time, Time.frameCount));

		yield return StartCoroutine(brain.CheckFullyLoaded());

		// Scene 1 can be started on its own (without the loading screen of scene 0).
		if (LoadingBackgroundController._instance != null)
		{
			LoadingBackgroundController._instance.FadeBackground();
		}

		// A new save's log starts with the age gate unseen; it shows at every launch until the
		// player passes it (a failed player sees the lock's timer again).
		if (!DataPersister.instance._log.seenAgeGateScreen)
		{
			uiManager.AsyncInstantiate(AGE_GATE_PREFAB);
		}
	}

	/// <summary>The tablet variant on tablets when the footprint has one, else the phone one.</summary>
	private static string Pick(string phone, string tablet)
	{
		return _tabletSlotMachine && tablet.IsNotEmpty() ? tablet : phone;
	}

	/// <summary>A copy of the prefab of that name from Resources, active.</summary>
	private static void LoadView(string prefabName)
	{
		GameObject prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null)
		{
			FC.Debug.LogError("GameLoadingManager: no prefab named '" + prefabName + "' in Resources");
			return;
		}
		GameObject view = Instantiate(prefab);
		view.name = prefab.name;
		view.SetActive(true);
	}

	private static void AddManager<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		DontDestroyOnLoad(go);
		go.AddComponent<T>();
	}
}
