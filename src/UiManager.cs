/*
 * Coordinates the lobby, the slot machine and full-screen windows from one singleton
 * MonoBehaviour. Awake builds the UI button list and theme dictionary and subscribes to window
 * open and close events; Start registers OnDataLoaded, which starts WaitForLoaded to show the
 * lobby once the Brain reports full load. Entering a machine runs HideLobbyAndLoadSlotMachine,
 * then either a theme download or a Resources load; both meet in LoadSlotMachineAssetBundle, which
 * configures the machine and calls HideLobby, and ShowLobby reverses the trip. _state,
 * _parentState and _inStateTransition are shared by most methods: most window openers first pass
 * CacheSlotMachineButtonClick, which defers the call while a transition, spin or window is in the
 * way, then TryShowingFullscreenWindow. Data reset and cloud-save loading run as coroutines that
 * bring the UI back to the lobby before they replace data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Awake reads the LobbyTopBar, LobbyBottomBar, Brain, GameSettings, TuningDataManager and
/// CameraLocator instances, so those singletons must already exist when this component wakes.
/// </summary>
public class UiManager : MonoBehaviour
{
	/// <summary>
	/// What the player is in, as other systems ask it: the lobby, a slot machine, or play in general.
	/// </summary>
	public enum GameState
	{
		Lobby,
		SlotMachine,
		/// <summary>
		/// GetCurrentGameState returns only Lobby or SlotMachine.
		/// </summary>
		Gameplay
	}

	#region Instance
	/// <summary>
	/// Set in Awake. Static helpers such as IsInLobby and GetThemeLobbyConfig read it, and
	/// IsInLobby returns false while it is null.
	/// </summary>
	public static UiManager instance;
	#endregion
	#region Serialized
	public Canvas _canvas;
	public Camera _cameraUi;
	public MachineSymbolTutorial _machineSymbolTutorial;
	public AnimationCurve _bounceCurve;
	public AnimationCurve _easeInOutCurve;
	public AnimationCurve _easeInCurve;
	public AnimationCurve _easeOutCurve;
	public AnimationCurve _prizeMoveCurve;
	public AnimationCurve _prizeMoveCurveUp;
	public AnimationCurve _prizeScaleCurve;
	public AnimationCurve _prizeTextScaleCurveIn;
	public AnimationCurve _prizeTextScaleCurveOut;
	public AnimationCurve _textComeInCurve;
	/// <summary>
	/// When the application is playing, Awake replaces the serialized list with the buttons of the
	/// top and bottom bars. GetUiButtonStatus reads only the first entry.
	/// </summary>
	public List<tk2dFcButtonWrapper> _uiButtons;
	public SlotMachine _slotMachine;
	public SlotMachineModel _slotMachineModel;
	/// <summary>
	/// May be null. LoadSlotMachineAssetBundle and SetSlotMachineButtonStatus return early in that
	/// case, so no machine is brought up without it.
	/// </summary>
	public UiManagerSlotMachine _slotMachineUi;
	public UIComponent _mainScreenMiddle;
	public UIComponent _topBar;
	public UIComponent _mainScreenBottom;
	/// <summary>
	/// Overwritten in Awake with the top bar's coin bank target, so any value set in the scene is
	/// replaced.
	/// </summary>
	public Transform _coinFlyTargetBank = null;
	public UnityEngine.UI.Image _black;
	public UnityEngine.UI.Image _white;
	/// <summary>
	/// True while a lobby or slot slide tween runs. GoBack swallows presses,
	/// CacheSlotMachineButtonClick defers clicks and IsInLobby reports false until it clears.
	/// </summary>
	public bool _inStateTransition = false;
	/// <summary>
	/// The state the player currently sees. OnOtherUiOpen switches it to FullScreenWindow, and
	/// OnOtherUiClosed copies _parentState back into it.
	/// </summary>
	public UiState _state = UiState.Intro;
	/// <summary>
	/// Written only by OnOtherUiOpen, which copies _parentState into it just before a window opens.
	/// </summary>
	public UiState _lastState = UiState.Intro;
	/// <summary>
	/// The Lobby or SlotMachine state beneath any open full-screen window. It does not change when
	/// a window opens, which is how closing the window returns to the right place.
	/// </summary>
	public UiState _parentState = UiState.Intro;
	/// <summary>
	/// Read by BackButtonPressed, BlackClicked, SetUiButtonsToProperStatus and
	/// EnterThemeDelayedCor. A non-null value keeps UI buttons disabled and holds back delayed
	/// theme entry.
	/// </summary>
	public iWindow _currentFullScreenWindow = null;
	/// <summary>
	/// Invoked, without being cleared here, by BackButtonPressed and by every
	/// TryShowingFullscreenWindow call that gets past the load check.
	/// </summary>
	public Action _pendingExpManagerStars = null;
	/// <summary>
	/// True while CallAfterTransition waits for a transition to end. IsInLobby reports false during
	/// that wait.
	/// </summary>
	private bool _callAfterTransition = false;
	/// <summary>
	/// Only the y of _lobbyPositionOut is read: HideLobby negates it, so the lobby scroll rect
	/// slides to y = 1920.
	/// </summary>
	public Vector3 _lobbyPositionIn = new Vector3(828f, -670f, 100f);
	public Vector3 _lobbyPositionOut = new Vector3(828f, -1920f, 2000f);
	#endregion
	#region Analytics
	/// <summary>
	/// Converts raw touch deltas into units of a 768-high screen for reel dragging. On a
	/// 1536-pixel-high screen it is 0.5, so a 40-pixel drag counts as 20.
	/// </summary>
	private float _screenRatio = 0f;
	#endregion
	#region private members
	/// <summary>
	/// Next Time.time at which a timer-respecting UnloadAssets call may start. Any call that starts
	/// an unload pushes it 3 seconds ahead.
	/// </summary>
	private float _nextUnloadTime = -1f;
	/// <summary>
	/// Kept so SetBlackStatus can kill a running fade before it starts a new one.
	/// </summary>
	private Holoville.HOTween.Tweener _blackTween = null;
	/// <summary>
	/// Guards OnDataLoaded against running twice. ResetDataCor clears it when resetting from the
	/// options screen.
	/// </summary>
	public bool _loaded = false;
	/// <summary>
	/// Supplies the resource names that AsyncInstantiate loads for each window.
	/// </summary>
	private PrefabFootprintConfig _footprint;
	#endregion
	#region Ambience
	[HideInInspector]
	public AudioSource _ambientMusic;
	[HideInInspector]
	public bool _ambientMusicStarted;
	#endregion
	#region properties
	/// <summary>
	/// Also true while a full-screen window is open over a machine, because _parentState stays
	/// SlotMachine in that case.
	/// </summary>
	public bool InSlotMachine
	{
		get {
			if (_parentState == UiState.SlotMachine || _state == UiState.SlotMachine) {
				return true;
			}
			return false;
		}
	}
	#endregion
	#region MonoBehaviour messages
	/// <summary>
	/// Runs before any AsyncInstantiate call is possible, because it creates _asyncLock. It also
	/// disables UI buttons until the lobby is ready.
	/// </summary>
	private void Awake()
	{
		_loaded = false; // since we have moved this from enable to awake.
		FC.Debug.Log("UiManager Awake: " + Time.realtimeSinceStartup);
		// Assigned first so that code reached from the calls below can already use
		// UiManager.instance.
		instance = this;

		// Top bar references are taken from the LobbyTopBar singleton rather than the inspector,
		// so that bar must be awake first.
		_topBar = LobbyTopBar.instance._mainScreenTop;
		_coinFlyTargetBank = LobbyTopBar.instance._coinBankFlyTarget;

		// get real screen ratio to full height ratio (in order to always be 1024 wide) - Analytics
		_screenRatio = 768f / Brain._realScreenHeight;

		Brain.instance.GetScreenSize();

		// for each theme in the game settings
		foreach (SlotMachineLobbyConfig theme in GameSettings.instance._themes)
		{
			// Theme ids are dictionary keys. Dictionary.Add throws on a duplicate id, so each
			// theme in the settings needs a unique _id.
			string configName = theme._id;

			// add theme to dictionary
			_themeConfigs.Add(configName, theme);
		}

		_footprint = GameSettings.instance._footprint;

		// Registers GotTuningData with TuningDataManager so it is called back when tuning data
		// arrives.
		TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);

		// closing last window will make UI buttons enabled again
		FullScreenWindow._onOtherWindowClosed += OnOtherUiClosed;
		// These handlers drive the FullScreenWindow state switch: OnOtherUiOpen on opening,
		// OnOtherUiClosed when the last window closes.
		FullScreenWindow._onOtherWindowOpening += OnOtherUiOpen;

		// get 2D camera
		_cameraUi = CameraLocator.instance._ui;
		// Holds resource names with a load in flight. AsyncInstantiate checks it to drop duplicate
		// requests.
		_asyncLock = new HashSet<string>();
		// Outside play mode the serialized button list is left as it is, and buttons are not
		// toggled.
		if (HelperMethods.IsApplicationPlaying()) {
			_uiButtons = new List<tk2dFcButtonWrapper>();
			// Top bar buttons come first, then bottom bar buttons. GetUiButtonStatus relies on
			// index 0 being a top bar button when the top bar has any.
			for (int i = 0; i < LobbyTopBar.instance._buttons.Length; ++i) {
				_uiButtons.Add(LobbyTopBar.instance._buttons[i]);
			}
			for (int i = 0; i < LobbyBottomBar.instance._buttons.Length; ++i) {
				_uiButtons.Add(LobbyBottomBar.instance._buttons[i]);
			}
			// disable it until the lobby ui shows
			SetUiButtonStatus(false);
		}
	}

	/// <summary>
	/// Data loading drives the rest of startup: OnDataLoaded is registered here, and it then starts
	/// WaitForLoaded.
	/// </summary>
	private void Start() {
		FC.Debug.Log("UiManager Start: " + Time.realtimeSinceStartup);
		if (HelperMethods.IsApplicationPlaying()) {
			DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
		}

		if (!_black.enabled) {
			SetBlackStatus(false, false, 2f, 0f, 0.8f);
		}
	}
	#endregion
	#region TuningData
	private void GotTuningData(TuningData data) {
	}
	#endregion
	#region Main UI Functions
	#region Sounds
	/// <summary>
	/// Called from WaitForLoaded and each ShowLobby. It always asks MusicController for lobby
	/// music, but starts the ambience loop only once until StopLobbyAmbience resets the flags.
	/// </summary>
	public void PlayFirstMusic()
	{
		MusicController.instance.Play(AudioPlayer.instance._globalAudio._lobbyMusic, true, 0f, 100);

		if (AudioPlayer.instance._globalAudio._lobbyAmbience._audioClip != null) {
			// A set flag with no stored source lets a new ambience start; this covers the case
			// where the source was never handed back.
			if (!_ambientMusicStarted || _ambientMusic == null) {
				// When the music group is muted, no ambience starts and the flag stays false, so a
				// later call can try again.
				if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music)) {
					_ambientMusicStarted = true;
					float volume = 1f;
					// Classic builds play the ambience at half volume in the Music group; other
					// builds play it at full volume in the Important group, so the sound toggle
					// rather than the music toggle mutes it.
					if (GameSettings.instance._isClassic) {
						volume = 0.5f;
						// PlaySoundEffect hands back the playing AudioSource through this
						// callback, which is the source StopLobbyAmbience later fades.
						AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._lobbyAmbience, 0, volume, (AudioSource aSrc) => {
							_ambientMusic = aSrc;
						},
						null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Music);						
					}
					else
					{
						AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._lobbyAmbience, 0, volume, (AudioSource aSrc) => {
							_ambientMusic = aSrc;
						},
						null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);						
					}
				}
			}
		}
	}
	/// <summary>
	/// Called when a machine finishes loading. It passes the stored source to FadeAudioSource and
	/// clears both fields so the next PlayFirstMusic starts fresh.
	/// </summary>
	public void StopLobbyAmbience() {
		if (_ambientMusicStarted) {
			AudioPlayer.instance.FadeAudioSource(_ambientMusic, 1f, 0f, 0f, false);
            _ambientMusicStarted = false;
			_ambientMusic = null;
		}
	}
	#endregion

	/// <summary>
	/// Set by SetSlotMachineButtonStatusForSpin. False means a spin is in progress, which makes
	/// CacheSlotMachineButtonClick park clicks and blocks reel dragging.
	/// </summary>
	public bool _slotMachineButtonsEnabled = true;
	/// <summary>
	/// Holds a single deferred action: AddOnSlotMachineButtonEnableCallback assigns rather than
	/// adds, so a newer cached click replaces an older one.
	/// </summary>
	private event Action _onSlotMachineButtonEnableCallback;
	/// <summary>
	/// Raised at the start of SpinReels and before the paytable opens.
	/// </summary>
	private event Action _onMakeAction;
	/// <summary>
	/// Raised only by the animated branch of ShowLobby.
	/// </summary>
	public event Action _onLobbyShow;
	/// <summary>
	/// Raised only when the entered machine's id differs from the last machine saved in the log.
	/// </summary>
	public event Action<SlotMachineThemeConfig> _onSlotMachineChanged;

	/// <summary>
	/// Started by OnDataLoaded. It shows the lobby at once with buttons off, then waits in stages
	/// for full load and for FreeGiftManager before music, gifts, promos and tuning are set up.
	/// </summary>
	private IEnumerator WaitForLoaded()
	{
		SetUiButtonStatus(false);
		ShowLobby(true);
		// Checks the flag every second frame, because each pass yields twice.
		while (!Brain.FullyLoaded) {
			yield return 1;
			yield return 1;
		}
		PlayFirstMusic();

		while (FreeGiftManager.instance == null) {
			yield return 1;
			yield return 1;
		}
		FreeGiftManager.instance.Init();

		FreeGiftManager fgm = FreeGiftManager.instance;
		fgm.AddGotTournamentGiftsCallback(TournamentDataManager.instance.TournamentGiftsReceived);

		// Promos are checked now and shown 2 seconds later by that coroutine.
		StartCoroutine(CheckAndShowPromoAfterDelay());

		// we don't want solve our dynamic tuning data until startup is complete
		if (Brain.instance._dtm == null) {
			Brain.instance._dtm = new DynamicTuningManager(Brain.instance);
		}

		// Re-enables buttons only when no full-screen window is open and the lobby UI has loaded.
		SetUiButtonsToProperStatus();
	}

    public bool CanLeaveLobby()
    {
        // Leaving the lobby is blocked while a downloaded save is pending load.
        if (_getNewestSave) return false;
        return true;
    }

	/// <summary>
	/// True from the start of ResetDataCor until its end. While it is set, ShouldLoadSlotMachine
	/// refuses.
	/// </summary>
	bool _isDataResetting = false;
	/// <summary>
	/// Refuses during a data reset, while the gift box is shown, or outside the Lobby state, so a
	/// machine is loaded only from a settled lobby.
	/// </summary>
	public bool ShouldLoadSlotMachine()
	{
		if (_isDataResetting)
		{
			FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're reloading data.");
			return false;
		}

		if (GiftBoxWindow.instance != null && GiftBoxWindow.instance._shown)
		{
			FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're in the gift box window");
			return false;
		}

		// when the ui theme is not the lobby, do not attempt to load the slot machine... just return.
		if (_state != UiState.Lobby)
		{
			FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're not in UiState == Lobby. state(" + _state + ")");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Switching to a different theme first drops the cached theme config, releases the previous
	/// asset bundle and unloads assets. Re-entering the same theme keeps _themeConfig, so the
	/// Resources path can skip reloading.
	/// </summary>
	public void HideLobbyAndLoadSlotMachine(SlotMachineLobbyConfig theme, bool immediately = false)
	{
		// Clear the theme config if we're loading a different theme version
		if (_themeConfigForLobby != null && _themeConfigForLobby._id != theme._id) {
			// On the first entry _themeConfigForLobby is null and nothing is cleared.
			if (_themeConfig != null) {
				_themeConfig = null;
			}

			if (_currentAssetBundle != null) {
				_currentAssetBundle.DoneWithAssetBundle(DownloadRequestSource.SlotMachine);
				_currentAssetBundle = null;
			}

			if (_lastSlotMachineResource != null) {
				_lastSlotMachineResource = null;
			}

			UnloadAssets(0f);
		}

		UILobby.instance.SetLockStatus(true);

		// Cleared again by HideLobby's tween callback or by ShowLobby, both reached after the
		// theme finishes loading.
		_inStateTransition = true;
		FC.Debug.Log(string.Format("UiManager.HideLobbyAndLoadSlotMachine: {0}, newTheme={1}", GetCurrentStateDebugInfo(), theme._id));
		// States change before the load starts. If the player returns to the lobby first,
		// LoadSlotMachineAssetBundle sees _parentState is no longer SlotMachine and stops.
		_state = UiState.SlotMachine;
		_parentState = UiState.SlotMachine;
		_themeConfigForLobby = theme;
		// Read later by LoadSlotMachineAssetBundle, which passes it on to HideLobby once the load
		// has finished.
		this._loadSlotMachineImmediately = immediately;
		LobbyTopBar.instance.SetupForSlots(immediately);
		if (theme._Download == true) {

			// A finished download goes SlotMachineDownloaded, LoadSlotMachine,
			// req.LoadAssetBundle, and the loaded bundle comes back through
			// LoadSlotMachineAssetBundle.
			DownloadRequestCallbackGroup dLoadCb = new DownloadRequestCallbackGroup();
			dLoadCb._successCb = SlotMachineDownloaded;
			dLoadCb._assetBundleLoadedCb = LoadSlotMachineAssetBundle;

			DownloadManager.instance.DownloadTheme(theme._id, DownloadRequestSource.SlotMachine, dLoadCb);

		} else {
			StartCoroutine(LoadSlotMachineFromResources(theme));
		}
	}

	/// <summary>
	/// Requests for a name already in _asyncLock are dropped silently, so a second tap opens no
	/// second window. The name is released after the callback runs.
	/// </summary>
	public void AsyncInstantiate<T>(string resourceName, Action<T> cb = null, bool ignoreLock = false)
	{
		if (_asyncLock.Contains(resourceName)) {
			return;
		}

		// With ignoreLock the name is not recorded, so parallel loads of it are allowed; the
		// Contains check above still blocks it while a locked load of the same name is running.
		if (!ignoreLock) {
			_asyncLock.Add(resourceName);
		}

		AsynchronousLoadingManager._instance.RequestComponentLoad<T>(resourceName, true, (T comp) =>
		{
			if (cb != null) {
				cb(comp);
			}

			RemoveAsyncLock(resourceName);
		});
	}

    /// <summary>
    /// Same locking as the generic overload, but loads a bare GameObject.
    /// </summary>
    public void AsyncInstantiate(string resourceName, Action<GameObject> cb = null, bool ignoreLock = false) 
	{        
		if (_asyncLock.Contains(resourceName)) {
			return;
		}

		if (!ignoreLock) {
			_asyncLock.Add(resourceName);
		}

		AsynchronousLoadingManager._instance.RequestGameObjectLoad(resourceName, true, (GameObject go) => 
		{
			if (cb != null) {
				cb(go);
			}

			RemoveAsyncLock(resourceName);
		});
    }

	/// <summary>
	/// Public so callers can release a name themselves; removing a name that is not held does
	/// nothing.
	/// </summary>
	public void RemoveAsyncLock(string resourceName)
	{
		if (_asyncLock.Contains(resourceName)) {
			_asyncLock.Remove(resourceName);
		}
	}

	/// <summary>
	/// Loads a built-in theme only when no config is cached, then enters the shared setup with a
	/// null request. For a theme id "Ruby" the path becomes "slot machine - ruby".
	/// </summary>
	private IEnumerator LoadSlotMachineFromResources(SlotMachineLobbyConfig theme)
	{
		if (_themeConfig == null) {

			// Make sure any assetbundles are removed first (unload) before loading in the theme.
			yield return StartCoroutine(DownloadManager.WaitForAssetBundleUnloaded());

			// Load the theme
			_lastSlotMachineResource = Resources.Load("slot machine - " + theme._id.ToLower()) as GameObject;
			_themeConfig = _lastSlotMachineResource.GetComponent<SlotMachineThemeConfig>();
		}

		// A null request tells LoadSlotMachineAssetBundle to use the _themeConfig loaded above
		// instead of reading a bundle.
		LoadSlotMachineAssetBundle(null);
	}

	/// <summary>
	/// Download success callback. It always reports true after handing the request to
	/// LoadSlotMachine.
	/// </summary>
	private bool SlotMachineDownloaded(DownloadRequest req)
	{
		LoadSlotMachine(req);

		return true;
	}

	// called when the theme download has finished
	private void LoadSlotMachine(DownloadRequest req)
	{
		// if a slot machine has already loaded, let's not mix things up by
		// starting one that might be what we want
		// this could probably happen when enter and exit uibutton is pressed on a fresh install
		if (SlotMachine.instance != null && SlotMachine.instance.enabled) {
			FC.Debug.Log("not playing slot machine because we already have one enabled");
			return;
		}

		// this happens on a fresh install with no machine selected
		if (_themeConfigForLobby == null) {
			FC.Debug.LogError("ThemeConfig is null in UiManager.LoadSlotMachine!");
			return;
		}

		// A request is used only when its theme matches the currently selected theme; a download
		// finishing for an earlier selection is ignored.
		bool isLoad = false;
		// has the theme been downloaded already for loading
		if (req == null) {
			FC.Debug.LogError("LoadSlotMachine: DownloadRequest is null. this should not happen.");
			return;
		} else if(req._theme == _themeConfigForLobby._id) {
			isLoad = true;
		}

		if (!isLoad) {
			FC.Debug.Log("not playing slot machine because we are trying to play " + _themeConfigForLobby._id + " but it isnt downloaded yet");
			return;
		}

		// load the slot machine
		req.LoadAssetBundle(DownloadRequestSource.SlotMachine);
	}

	// When the Asset Bundle is done loading - bring up the slot machine
	private void LoadSlotMachineAssetBundle(DownloadRequest req)
	{
		// we're not in the slot machine anymore!
		if (_parentState != UiState.SlotMachine || _slotMachineUi == null) {
			// Both load paths end here. If ShowLobby has already run, _parentState is Lobby, and
			// the loaded theme is not set up.
			return;
		}

		// loading the theme from Resources - not being downloaded in
		if (req == null && _themeConfigForLobby._Download) {
			// A downloadable theme has to arrive with a request; only Resources loads pass null.
			FC.Debug.Log("LoadSlotMachineAssetBundle: DownloadRequest is null. this should not happen.");
			return;
		}

		// If the request is done LoadSlotMachine from Downloads - not from Resources
		if (req != null) {

			// make sure the request is for the current theme
			if (req._theme != _themeConfigForLobby._id) {
				// A bundle for a theme the player has since left is released right away instead of
				// being set up.
				req.DoneWithAssetBundle(DownloadRequestSource.SlotMachine);
				return;
			}

			// The config is taken from the first asset in the bundle, which must be a GameObject
			// carrying SlotMachineThemeConfig.
			AssetBundleManager.addBundle(req._assetBundle);

			UnityEngine.Object[] objects = req._assetBundle.LoadAllAssets();
			_themeConfig = (objects[0] as GameObject).GetComponent<SlotMachineThemeConfig>();
		}

		if (_themeConfig == null) {
			FC.Debug.LogError("LoadSlotMachineAssetBundle: _themeConfig is null!");
			return;
		}

		// Setup order matters: the model gets the config, the reel layout is built from its reel
		// config id, and only then can reels, theme visuals and symbols be set up.
		_slotMachineModel._themeConfig = _themeConfig;

		// set up reel arrangement based on theme
		_slotMachineModel.SetupReelsForConfig(_themeConfig._reelConfigId);

		// must run AFTER reel arrangement is set up
		_slotMachine.SetupReels();

		// load the theme into the machine -> sets up theme specific stuff
		_slotMachineUi.LoadTheme(_themeConfig);
		if (!(_slotMachine.enabled && _slotMachine.gameObject.activeSelf)) {
			_slotMachine.enabled = true;
			_slotMachine.gameObject.SetActive(true);
		}
		StopLobbyAmbience();
		// Compared before the log is overwritten below, so the event fires only on an actual
		// change of machine.
		if (DataPersister.instance._log.lastSlotMachine != _themeConfig._id) {
			if (_onSlotMachineChanged != null) {
				_onSlotMachineChanged(_themeConfig);
			}
		}		
		DataPersister.instance._log.lastSlotMachine = _themeConfig._id;

		_slotMachine.SlotMachineIsEntered();

		// if config has file set, load in the new tuning data file into the machines spin resolver
		if (_themeConfig._tuningConfig != null) {
			// Spin data is reloaded only for themes that carry their own tuning config; otherwise
			// the resolver keeps what it has.
			_slotMachine._spinResolver.LoadDataNew(_themeConfig);
		}

		_slotMachine._symbolCollectionManager._model.LoadSymbols(_themeConfig._symbols);

		// if a help screen exists using this system -> load the reels system in
		if (_themeConfig._helpScreenReels != null && _themeConfig._helpScreenReels.Length > 0) {
			// Themes without their own list use reels 0, 2 and 4 for help symbols.
			SlotReelDistance.REELS_WITH_HELP_SYMBOL = _themeConfig._helpScreenReels;
		} else {
			SlotReelDistance.REELS_WITH_HELP_SYMBOL = new int[] { 0, 2, 4 };
		}

		// set animation on payline symbol highlight to match the theme
		if (PaylineController.instance._symbolHighlights.Count > 0) {
			SymbolHighlight symbolHighlight = PaylineController.instance._symbolHighlights[0];
			// Every symbol with an animation replaces the highlight's library and restarts "clip",
			// so the last animated symbol in the array is the one left playing.
			foreach (Symbol symbol in _themeConfig._symbols) {
				if (symbol._anim != null && symbolHighlight != null) {
					symbolHighlight._animSprite.Library = symbol._anim;
					symbolHighlight._animSprite.Play("clip");
				}
			}
		}

		// methods require symbol config
		SymbolPoolManager.CreatePools(_themeConfig);

		// Iterates the model's reel count, so _reels must hold at least _numReels entries.
		for (int i = 0; i < _slotMachine._model._numReels; ++i)
		{
			SlotReelDistance reel = _slotMachine._reels[i];

			// methods require symbol config
			reel.CreateBonusSymbolAnimation();
			reel.CreateTallSymbol();
			reel.SeedReelSymbols();
		}

		_slotMachine._model.UpdateBetAmounts(false);
		PaylineController.instance.gameObject.SetActive(true);
		PaylineController.instance.SetupSymbolHighlightSprites();
		// With a reel mask the paylines sit at z 194; without one SetZ uses its default.
		if (_slotMachine._reelMask == null) {
			PaylineController.instance.SetZ();
		} else {
			PaylineController.instance.SetZ(194f);
		}

		PaylineController.instance.Hide();
		CreditBalance.instanceLastWin.Reset();
		
		_slotMachine._music = _themeConfig._music;
		MusicController.instance.SetSlotMachineRef(_slotMachine);
		// A theme with its own music plays it; otherwise non-classic builds fade out the music and
		// drop the music source.
		if (_themeConfig._music != null && _themeConfig._music._audioClip != null) {
			MusicController.instance.PlayMusic(0f, false);
		} else {
			if(!GameSettings.instance._isClassic) {
				MusicController.instance.FadeMusic(0f, false, 0f, 0);
				if (AudioPlayer.instance._musicAudioSource != null) {
					AudioPlayer.instance._musicAudioSource = null;
				}				
			}
		}

		// The flag stored by HideLobbyAndLoadSlotMachine decides whether the lobby slides out or
		// vanishes at once.
		HideLobby(this._loadSlotMachineImmediately);

		_slotMachineModel.LoadSlotMachine();

		// Kept so the next theme switch can release this bundle. It is null when the theme came
		// from Resources.
		_currentAssetBundle = req;
	}

	/// <summary>
	/// Replaces any callback already waiting, so only the most recent deferred click survives.
	/// </summary>
	public void AddOnSlotMachineButtonEnableCallback(Action cb)
	{
		_onSlotMachineButtonEnableCallback = cb;
	}

	public void AddOnMakeActionCallback(Action cb)
	{
		_onMakeAction += cb;
	}

	public void RemoveOnMakeActionCallback(Action cb)
	{
		_onMakeAction -= cb;
	}

	/// <summary>
	/// Polls every frame until the transition ends and then runs the action. While it waits,
	/// IsInLobby reports false.
	/// </summary>
	private IEnumerator CallAfterTransition(Action toCall)
	{
		_callAfterTransition = true;
		while (_inStateTransition) {
			yield return 1;
		}
		_callAfterTransition = false;
		toCall();
	}

	/// <summary>
	/// True tells the caller to stop: the action was either deferred or, before full load, dropped.
	/// False means nothing blocks and the caller should act now. Cases are checked in order: not
	/// loaded, transition, spinning machine with buttons off, full-screen window.
	/// </summary>
	public bool CacheSlotMachineButtonClick(Action cb)
	{
		if (!Brain.FullyLoaded) {
			FC.Debug.Log("CacheSlotMachineButtonClick: Brain.FullyLoaded == false, not doing anything!");
			// Nothing is cached here, so clicks before the Brain is fully loaded are lost.
			return true;
		}

		if (_inStateTransition) {
			FC.Debug.Log("CacheSlotMachineButtonClick: _inStateTransition = true, caching click via CallAfterTransition");
			StartCoroutine(CallAfterTransition(cb));
			return true;
		}

		// During a spin the click is parked until SetSlotMachineButtonStatusForSpin(true), and
		// SpinReels is called.
		if (_slotMachine.enabled && _slotMachine._loaded && _state == UiState.SlotMachine && !_slotMachineButtonsEnabled) {
			FC.Debug.Log("CacheSlotMachineButtonClick: in slot machine while spinning and no other windows are up, caching click via AddOnSlotMachineButtonEnableCallback");
			AddOnSlotMachineButtonEnableCallback(cb);
			SpinReels();
			return true;
		}

		if (_state == UiState.FullScreenWindow) {
			FC.Debug.Log("CacheSlotMachineButtonClick: in FSW state, caching click via AddLastWindowHidingCallback");
			// The action runs when the last full-screen window starts hiding.
			FullScreenWindow.AddLastWindowHidingCallback(cb);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the Coroutine so callers such as ResetDataAndLoadSaveCor can yield until the reset
	/// finishes.
	/// </summary>
	public Coroutine ResetData(bool fromOptionsScreen = true, Action doneCb = null)
	{
		return StartCoroutine(ResetDataCor(fromOptionsScreen, doneCb));
	}

	/// <summary>
	/// Walks the UI back to the lobby, clears runtime state and, when started from the options
	/// screen, also wipes downloads, saved data and asset bundles before buttons come back on.
	/// </summary>
	private IEnumerator ResetDataCor(bool fromOptionsScreen, Action doneCb)
	{
		// Blocks ShouldLoadSlotMachine for the whole reset so no machine starts loading halfway
		// through.
		_isDataResetting = true;

		while (!Brain.FullyLoaded) {
			yield return 1;
		}

		// go back to the lobby if we're inside a slot machine
		while (_state != UiState.Lobby) {
			// Windows are hidden all at once, with a 3-second pause for their close animations;
			// otherwise ShowLobby is retried until the state is Lobby.
			if (_state == UiState.FullScreenWindow) {
				FullScreenWindow.HideAllWindows();
				yield return new WaitForSeconds(3f);
			} else {
				ShowLobby();
			}

			while (_inStateTransition) {
				yield return 1;
			}
		}

		RemoteSaves.instance.StopAllCoroutines();
		TuningDataManager.instance._nextTuningDataCheck = 0f;


		if (GiftBoxWindow.instance != null && GiftBoxWindow.instance._shown) {
			GiftBoxWindow.instance.Hide();
		}

		UILobby.instance.Reset();

		// reset these IAPs for testing
		IAPManager.instance._unconsumedPurchases = new HashSet<string>();

		SetUiButtonStatus(false);

		// Only the options-screen reset deletes downloads and rebuilds save data.
		// ResetDataAndLoadSave passes false, because it replaces the data itself afterwards.
		if (fromOptionsScreen) {
			DownloadManager.instance.DeleteDirectory(string.Empty);
			DownloadManager.instance._queue.Clear();
			DownloadManager.instance._downloads.Clear();
			DownloadManager.instance.StopAllCoroutines();
			DownloadManager.instance._currentDownload = null;

			// Cleared before DataPersister's OnDataLoaded is called, so this class's own
			// OnDataLoaded is no longer held back by its _loaded check.
			_loaded = false;

			DataPersister.instance.SetupNewData();
			DataPersister.instance.OnDataLoaded();
			DataPersister.instance.SaveData(true);

			// unload all asset bundles
			AssetBundleManager.removeAllBundles();
		}


		_state = UiState.Lobby;
		_parentState = UiState.Lobby;

		SetUiButtonStatus(false);
		// Buttons stay disabled for at least 0.1 seconds before being re-enabled.
		yield return new WaitForSeconds(0.1f);

		if (fromOptionsScreen) {
			Caching.CleanCache();
		}

		SetUiButtonStatus(true);

		_state = UiState.Lobby;
		_parentState = UiState.Lobby;
		_isDataResetting = false;

		if (doneCb != null) {
			// Runs only after every step above, including the state reset and flag clear.
			doneCb();
		}
	}

	#region UI Button Helper Methods
	/// <summary>
	/// _onMakeAction fires on every press, even when the spin below is refused.
	/// </summary>
	public void SpinReels()
	{
		if (_onMakeAction != null) {
			_onMakeAction();
		}

		bool allowSpin = true;

		// In classic builds a press during credit count-up only stops the count-up; the player
		// must press again to spin.
		if (GameSettings.instance._isClassic) {
			// force credits to update if spin button is clicked while counting up
			// can't allow a spin to happen while counting up
			if (_slotMachine.IsCountingUp()) {
				allowSpin = false;
				_slotMachine.StopCountUp();
			}
		}

		if (allowSpin) {
			_slotMachine.SpinReels(_slotMachine._allowForceStop);
		}
	}

	/// <summary>
	/// BetMax, BetIncrease, BetDecrease and BetCycle forward to the slot machine with no state
	/// checks of their own.
	/// </summary>
	public void BetMax()
	{
		_slotMachine.BetMax();
	}

	public void BetIncrease()
	{
		_slotMachine.BetIncrease();
	}

	public void BetDecrease()
	{
		_slotMachine.BetDecrease();
	}

	public void BetCycle()
	{
		_slotMachine.BetCycle();
	}

	/// <summary>
	/// Stores where the window should expand from and whether the out-of-coins path opened it, then
	/// runs the normal flow.
	/// </summary>
	public void AddCreditsButton(Transform windowOpenPosition, bool fromOutOfCoins = false)
	{
		FullScreenWindow._sExpandFromPosition = windowOpenPosition;
		IAPScreen._fromOutOfCoins = fromOutOfCoins;
		AddCreditsButton();
	}

	/// <summary>
	/// Passes itself to CacheSlotMachineButtonClick, so a deferred press repeats the whole flow,
	/// including the promo check.
	/// </summary>
	public void AddCreditsButton()
	{
		FC.Debug.Log("Pressed add credits button");

		if (CacheSlotMachineButtonClick(AddCreditsButton)) {
			FC.Debug.Log("Cached button click, can't open coin store");
			return;
		}

		FC.Debug.Log("Trying to show coin store...");

		if (TryShowingFullscreenWindow()) {
			if (GameSettings.instance._isSlotsVacation) {
				// ShowSalePromo gets the store opener as its callback. When it shows nothing and
				// returns false, the store opens directly.
				if (!PromoManager.instance.ShowSalePromo(ShowIAPScreenInternal)) {
					ShowIAPScreenInternal();
				}
			}
			else {
				ShowIAPScreenInternal();
			}
		}
	}

	/// <summary>
	/// Skips CacheSlotMachineButtonClick here, but ShowIAPScreenInternal runs those checks itself.
	/// </summary>
	public void ShowIAPScreen(Transform windowOpenPosition = null, bool fromOutOfCoins = false)
	{
		FullScreenWindow._sExpandFromPosition = windowOpenPosition;
		IAPScreen._fromOutOfCoins = fromOutOfCoins;
		ShowIAPScreenInternal();
	}

	public void ShowIAPScreenInternal()
	{
		ShowIAPScreenInternal(FullScreenWindow.TransitionType.scale);
	}

	/// <summary>
	/// Opens the store only when none exists. A coin store promo shown by PromoManager takes its
	/// place, and missing tuning data shows a downloading dialog instead.
	/// </summary>
	public void ShowIAPScreenInternal(FullScreenWindow.TransitionType transitionIn)
	{
        if (IAPScreen.instance == null)
        {
			// The lambda keeps the transition type, so a deferred call opens the store the same
			// way.
			if (CacheSlotMachineButtonClick(() => ShowIAPScreenInternal(transitionIn))) {
				return;
			}

			if (TryShowingFullscreenWindow () && !PromoManager.instance.ShowCoinStorePromo ()) {
				IAPScreen._refer = "lobby";

				if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded) {
					Brain.instance.ShowDownloadingAndErrorDialog (DownloadingAndErrorDialog.DialogState.DownloadingTuningData, 
						@"trying to open coin store without tuning data", null, null, null, null);
					return;
				}

				AsyncInstantiate<FullScreenWindow>(_footprint.coinStore, (FullScreenWindow fsw) => {
					fsw._transitionIn = transitionIn;
				});
			}
        }
	}

	private void SetQuitButtonStatus(bool status, float animationTime = 0.0f)
	{
		//cut this button since it's not compatible with Android
		status = false;
	}

	/// <summary>
	/// Shows a two-button dialog; QuitResponseReturned quits only on the confirming answer.
	/// </summary>
	public void QuitButtonPressed()
	{
		FC.Debug.Log("UiManager.QuitButtonPressed");
		string msg = "Quit Double Diamond Casino?";
		instance.ShowGenericDialog("Quit?", msg, QuitResponseReturned, "Quit", "Cancel");
	}

	private void QuitResponseReturned(bool response)
	{
		if (response) {
			Application.Quit();
		}
	}
	#endregion
	#region Opening other screens 
	/// <summary>
	/// GoBack handles every known state and returns true for each, so the rest of this method runs
	/// only when GoBack returns false.
	/// </summary>
	public void BackButtonPressed()
	{
		SpewManager.instance.StopCoinLoopAudio();
		if (GoBack()) {
			return; // done with back presser
		}

		// Passes itself, so a deferred press goes through the whole method again.
		if (CacheSlotMachineButtonClick(BackButtonPressed)) {
			return;
		}

		if (_pendingExpManagerStars != null) {
			_pendingExpManagerStars();
		}

		// Hides the current window when one is set, otherwise returns to the lobby.
		if (instance._currentFullScreenWindow != null) {
			instance._currentFullScreenWindow.Hide();
		} else {
			ShowLobby();
		}
	}

    /// <summary>
    /// Opens the options window from its footprint name; the async lock keeps repeated presses from
    /// opening two.
    /// </summary>
    public void OptionsButtonPressed()
    {
        if (CacheSlotMachineButtonClick(OptionsButtonPressed))
        {
            return;
        }

        if (TryShowingFullscreenWindow())
        {
            AsyncInstantiate(_footprint.options);
        }
    }

	public void ShowDeviceGuidConflictScreen()
	{
		if (CacheSlotMachineButtonClick(ShowDeviceGuidConflictScreen)) {
			return;
		}

		// Also refuses when a conflict dialog already exists.
		if (TryShowingFullscreenWindow() && DeviceGuidConflictDialog.instance == null) {
			AsyncInstantiate(_footprint.deviceGuidConflict);
		}
	}

	/// <summary>
	/// The lambda keeps fromPos and transitionIn so a deferred call opens the window the same way.
	/// </summary>
	public void ShowVIPMainWindow(Transform fromPos = null, FullScreenWindow.TransitionType transitionIn = FullScreenWindow.TransitionType.scale)
	{
		if (VipMainWindow.instance == null) {
			if (CacheSlotMachineButtonClick(() => ShowVIPMainWindow(fromPos, transitionIn))) {
				return;
			}

			if (TryShowingFullscreenWindow()) {
				AsyncInstantiate<FullScreenWindow>(_footprint.vipMain, fsw => { fsw._expandFromPosition = fromPos; fsw._transitionIn = transitionIn; });
			}
		}
	}

	/// <summary>
	/// Polls every frame until the lobby is no longer starting play after a jump, then runs the
	/// callback.
	/// </summary>
	private IEnumerator ShowPromoAfterThemeEnter(System.Action cb)
	{
		while (UILobby.instance._startPlayingAfterJump) {
			yield return 1;
		}
		if (cb != null) {
			cb();
		}
	}

	/// <summary>
	/// Returns true only when a window creation was attempted, even if CreateFullScreenPromo
	/// returned null. It returns false when deferred, blocked, or when the promo has neither a
	/// window prefab nor a store screen.
	/// </summary>
	public bool ShowPromoPopup(Promo promo, Action onCloseCallback = null, string refer = "auto")
	{
		if (promo._fullScreenPromoWindowPrefab != null || promo._iapScreen != null) {
			if (UILobby.instance._startPlayingAfterJump) {
				// The retry calls this method again, so every check runs once more after the jump
				// ends.
				StartCoroutine(ShowPromoAfterThemeEnter(() => ShowPromoPopup(promo, onCloseCallback, refer)));
				return false;
			}

			if (CacheSlotMachineButtonClick(() => ShowPromoPopup(promo, onCloseCallback, refer))) {
				return false;
			}

			if (TryShowingFullscreenWindow()) {
				FullScreenWindow fsw = promo.CreateFullScreenPromo(refer);
				if (fsw != null) {
					fsw.AddOnCloseCallback(onCloseCallback);
				}

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Only one daily bonus window at a time; the controller opens it.
	/// </summary>
	public void ShowDailyBonusWindow()
	{
		if (DailyHourlyWindow.instance == null) {
			if (CacheSlotMachineButtonClick(ShowDailyBonusWindow)) {
				return;
			}

			if (TryShowingFullscreenWindow()) {
				DailyHourlyGiftController._instance.OpenDailyBonus();
			}
		}
	}

	/// <summary>
	/// Unlike most openers, this does not go through CacheSlotMachineButtonClick.
	/// </summary>
	public void ShowGiftBoxWindow(Transform fromPos = null)
	{
		if (GiftBoxWindow.instance == null && TryShowingFullscreenWindow()) {
			AsyncInstantiate<GiftBoxWindow>(_footprint.giftBox, gb => { gb._expandFromPosition = fromPos; });
		}
	}

	/// <summary>
	/// Fires _onMakeAction before the window opens. The loaded paytable gets _themeStart and,
	/// unless the layout is None, jumps to that layout after numPageSkips pages.
	/// </summary>
	public void ShowPaytable(PaytablePage.Layout startLayout = PaytablePage.Layout.None, int numPageSkips = 0, bool themeStart = false)
	{
		if (Paytable.instance == null) {
			if (CacheSlotMachineButtonClick(() => ShowPaytable(startLayout, numPageSkips, themeStart))) {
				return;
			}

			if (_onMakeAction != null) {
				_onMakeAction();
			}

			if (TryShowingFullscreenWindow()) {
				AsyncInstantiate<Paytable>(_footprint.paytable, delegate(Paytable paytable)
				{
					paytable._themeStart = themeStart;
					if (startLayout != PaytablePage.Layout.None) {
						paytable.SetPageToLayout(startLayout, numPageSkips);
					}
				});
			}
		}
	}

	public event Action _onPaytableClosed;
	/// <summary>
	/// Raises _onPaytableClosed.
	/// </summary>
	public void PaytableClosed()
	{
		if (_onPaytableClosed != null) {
			_onPaytableClosed();
		}
	}

	public void ShowTournamentBetDialog()
	{
		if (TournamentBetInterstitial.instance == null) {
			if (CacheSlotMachineButtonClick(ShowTournamentBetDialog)) {
				return;
			}

			if (TryShowingFullscreenWindow()) {
				AsyncInstantiate(_footprint.betInterstitial);
			}
		}
	}

	/// <summary>
	/// Shown on entering a machine. When the player can play a tournament that is not progressive,
	/// it returns without showing anything. Otherwise it shows the symbol tutorial if the theme
	/// lists help symbols, then the paytable if the theme asks for it.
	/// </summary>
	public void TryShowEnteringHelp()
	{
		if (CacheSlotMachineButtonClick(TryShowEnteringHelp)) {
			return;
		}

		if (TournamentDataManager.instance != null && TournamentDataManager.instance.CanPlayInTournament(true) && !TournamentDataManager.instance.ProgressiveTournamentActive()) {
			return;
		}

		// A theme's own tutorial wins; otherwise the serialized default is used.
		MachineSymbolTutorial customTutorial = (_themeConfig != null && _themeConfig._customTutorial != null) ? _themeConfig._customTutorial : _machineSymbolTutorial;
		if (TryShowingFullscreenWindow() && customTutorial != null && _themeConfig._helpScreenSymbols != null && _themeConfig._helpScreenSymbols.Length > 0) {
			Instantiate(customTutorial);
		}

		if (_themeConfig != null && _themeConfig._showPaytableOnStart && TryShowingFullscreenWindow()) {
			PaytablePage.Layout startLayout = PaytablePage.Layout.None;

			// Starts the paytable on the tournament page when the tournament data says the current
			// tournament is not progressive.
			if (TournamentDataManager.instance != null && TournamentDataManager._data != null && TournamentDataManager.instance.CanPlayInTournament(true) && !TournamentDataManager._data.IsProgressiveTournament()) {
				startLayout = PaytablePage.Layout.Tournament;
			}

			ShowPaytable(startLayout, 0, true);
		}
	}

	public bool ShowTournamentUi()
	{
		return false;
	}

	public void ShowTournamentRankingScreen()
	{
		ShowTournamentRankingScreen(false);
	}

	/// <summary>
	/// avoidCache skips the deferral check. The deferred retry calls the parameterless overload,
	/// which goes through the check again.
	/// </summary>
	public void ShowTournamentRankingScreen(bool avoidCache)
	{
		if (!avoidCache && CacheSlotMachineButtonClick(ShowTournamentRankingScreen)) {
			return;
		}

		if (TryShowingFullscreenWindow()) {
			AsyncInstantiate(_footprint.rankScreen);
		}
	}

	public void ShowTournamentFacebookIdentityScreen()
	{
		if (CacheSlotMachineButtonClick(ShowTournamentFacebookIdentityScreen)) {
			return;
		}

		// Opened only outside the lobby and while a tournament can be played. The instance is
		// stored so the results screen can close it.
		if (TryShowingFullscreenWindow() && TournamentDataManager.instance.CanPlayInTournament() && instance._state != UiState.Lobby) {
			AsyncInstantiate<TournamentIdentityScreen>(_footprint.identityScreen, identityScreen => { _tournamentFacebookIdentityScreen = identityScreen; });
		}
	}

	TournamentIdentityScreen _tournamentFacebookIdentityScreen = null;

	/// <summary>
	/// True if we want to delay showing the end of tournament popup until the machine fully stops
	/// </summary>
	private bool WaitingOnSlotMachine
	{
		get
		{
			return _inStateTransition || (SlotMachine.instance != null && (SlotMachine.instance._inBonusGame || SlotMachine.instance.IsSpinningOrEndOfSpin));
		}
	}

	/// <summary>
	/// Call this when the player locks in the results of a tournament. This could happen when you first enter or spin and win (you'd still have to exit to get results)
	/// </summary>
	/// <param name="data">The data for the tournament, if any</param>
	public bool ShowTournamentResultsScreen(TournamentUserScore data = null, TrackingEventSub5 trackingData = TrackingEventSub5.none)
	{
		// Only one results screen at a time; a repeat call returns false.
		if (TournamentResultsScreenFCE.instance != null) {
			return false;
		}

		// The identity screen is closed before the results screen opens, even when the results
		// screen is then deferred.
		if (_tournamentFacebookIdentityScreen != null) {
			_tournamentFacebookIdentityScreen.Hide(true);
		}

		if (CacheSlotMachineButtonClick(() => ShowTournamentResultsScreen(data, trackingData))) {
			return false;
		}

		if (TryShowingFullscreenWindow()) {
			// Returns true once the load is requested, before the screen has appeared.
			AsyncInstantiate<TournamentResultsScreenFCE>(_footprint.resultsScreen, resultsScreen => { resultsScreen.SetData(data); });
			return true;
		} else {
			FC.Debug.LogWarning("TRY SHOWING FULLSCREEN WINDOW FAILED FOR TOURNAMENT RESULTS SCREEN");
			return false;
		}
	}

	public bool ShowTournamentsUnlockedScreen()
	{
		return true;
	}
	#endregion
	#region In-Game Pop-ups
	#region In-Slot Pop-ups
	/// <summary>
	/// _blackIsClicked is true only while Hide runs, so the window can tell that the backdrop
	/// closed it.
	/// </summary>
	public void BlackClicked()
	{
		if (_currentFullScreenWindow != null && _currentFullScreenWindow.CanCloseFromBlackClick()) {
			_blackIsClicked = true;
			_currentFullScreenWindow.Hide();
			_blackIsClicked = false;
		}
	}
    #endregion
    #endregion
    #region State Transition (SLOT <-> UI <-> FULL SCREEN WINDOW)
    /// <summary>
    /// False before full load, and outside a settled lobby while a level-up runs. Any pending
    /// experience-star action runs before the level-up check.
    /// </summary>
    public bool TryShowingFullscreenWindow()
	{
		if (!Brain.FullyLoaded) {
			return false; // not back button
		}

		if (_pendingExpManagerStars != null) {
			_pendingExpManagerStars();
		}

		// IsInLobby is strict, so a lobby in mid-transition also counts as not in the lobby.
		if (!IsInLobby() && ExpManager.instance.IsLevelingUp()) {
			return false; // not back button
		}

		return true;
	}

	/// <summary>
	/// Returns true whenever it handled the press, including swallowing it during a transition or a
	/// reel drag. Only unknown states return false.
	/// </summary>
	public bool GoBack()
	{
		if (_inStateTransition) {
			FC.Debug.Log("UiManager.GoBack - _inStateTransition");
			return true;
		}

		switch (_state) {
			case UiState.Lobby:
				FC.Debug.Log("UiManager.GoBack - Lobby");
				// In the lobby, back asks whether to quit.
				instance.QuitButtonPressed();
				return true;

			case UiState.SlotMachine:
				if (_dragging) {
					return true;
				}

				// While a spin, its end or a bonus game is still running, back goes to SpinReels
				// instead of leaving.
				if (WaitingOnSlotMachine) {
					SpinReels();
					return true;
				} else {
					ShowLobby();
					return true;
				}

			case UiState.FullScreenWindow:
				FC.Debug.Log("UiManager.GoBack - FullScreenWindow");
				// Relies on _currentFullScreenWindow being set whenever _state is
				// FullScreenWindow.
				_currentFullScreenWindow.Hide();
				return true;

			default:
				return false; // could not go back. should not happen.
		}
	}

	/// <summary>
	/// Animated: buttons off and transition flag on while the bars and the lobby slide away over
	/// 0.5 seconds, and the tween's completion turns them back on. Immediate: the same end state is
	/// set at once. Both paths stop the credits animation, hide debug buttons and schedule an
	/// unload after 1 second.
	/// </summary>
	public void HideLobby(bool immediately = false)
	{
		if (!immediately) {
			SetUiButtonStatus(false);
			SetSlotMachineButtonStatus(false);
			_inStateTransition = true;

			Action lbbHideComplete = null;
			// Declared before it is assigned so the handler can unsubscribe itself after its first
			// call.
			lbbHideComplete = () =>
			{
				LobbyBottomBar.instance.gameObject.SetActive(false);
				LobbyBottomBar.instance._onHideComplete -= lbbHideComplete;
			};
			LobbyBottomBar.instance._onHideComplete += lbbHideComplete;
			LobbyBottomBar.instance.Hide();

			if (TournamentLobbySideBar.instance != null) {
				TournamentLobbySideBar.instance.Hide();
			}

			// Without a UILobby the older middle screen slides back with HOTween; with one, the
			// scroll rect slides to y = 1920 with DOTween.
			if (UILobby.instance == null) {
				Vector3 endPos = _mainScreenMiddle._startPosition;
				HOTween.To(_mainScreenMiddle._t, 0.5f, new TweenParms().Prop("localPosition", endPos).Ease(EaseType.EaseInCubic).
				   OnComplete(() =>
				   {
					   SetUiButtonStatus(true);
					   SetSlotMachineButtonStatus(true);
					   _mainScreenMiddle._go.SetActive(false);
					   _inStateTransition = false;
				   })
				   );
			} else {
				DOTween.To(() => (Vector2)UILobby.instance._scrollRectTransform.localPosition,
					x => UILobby.instance._scrollRectTransform.localPosition = x,
					new Vector2(UILobby.instance._scrollRectShownPos.x, -_lobbyPositionOut.y),
					0.5f).SetEase(Ease.InCubic).OnComplete(() =>
					{
						SetUiButtonStatus(true);
						SetSlotMachineButtonStatus(true);
						UILobby.instance.Hide();
						if (_mainScreenMiddle != null) {
							_mainScreenMiddle._go.SetActive(false);
						}
						_inStateTransition = false;
					});
			}

			tk2dFcButtonWrapper backButton = LobbyTopBar.instance._backButton;
			if (backButton != null) {
				backButton.Show(true, 0.5f);
				// adjusting button's z offset to tween easily
				backButton.transform.localPosition = new Vector3(backButton.transform.localPosition.x, backButton.transform.localPosition.y, -1f);
			}
			SetQuitButtonStatus(false, 0.5f);
		} else {
			SetUiButtonStatus(true);
			SetSlotMachineButtonStatus(true);
			SetQuitButtonStatus(false, 0f);
			LobbyTopBar.instance._backButton.Show(true, 0f);
			UILobby.instance.Hide();
			_mainScreenMiddle._go.SetActive(false);
		}

		CreditBalance.instanceTotalCredits.StopCreditsAnimation();
		LobbyTopBar.instance.EnableDebugButtons(false);
		UnloadAssets(1f);
	}

	/// <summary>
	/// Returns null when the component has been destroyed. With ignoreTimer false, calls are
	/// throttled: a call at t = 10 sets the next allowed time to 13, so a call at t = 12 returns
	/// null.
	/// </summary>
	public Coroutine UnloadAssets(float delay = 0f, bool ignoreTimer = true)
	{
		if (this == null || gameObject == null) {
			return null;
		}

		if (ignoreTimer || Time.time >= _nextUnloadTime) {
			_nextUnloadTime = Time.time + 3f;
			return StartCoroutine(UnloadAssetsCor(delay));
		}

		return null;
	}

	/// <summary>
	/// Waits for the delay, waits for Resources.UnloadUnusedAssets to finish, waits one more frame,
	/// then runs a garbage collection.
	/// </summary>
	private IEnumerator UnloadAssetsCor(float delay)
	{
		if (delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}

		FC.Debug.Log("UiManager: unloading assets!");
		yield return Resources.UnloadUnusedAssets();
		yield return 1;
		GC.Collect();
	}

	/// <summary>
	/// Waits until the slot machine ui exists and the game is fully loaded
	/// </summary>
	/// <returns></returns>
	private IEnumerator LoadSlotMachineAtStartup()
	{
		while (_slotMachineUi == null || !Brain.FullyLoaded) {
			yield return 1;
		}
	}

	/// <summary>
	/// This happens when the UI is transitioned back to the lobby
	/// whether from exiting the slot machine, exiting a fullscreen window,
	/// or launching the game
	/// </summary>
	public void ShowLobby()
	{
		ShowLobby(false);
	}

	/// <summary>
	/// Refuses while the loaded machine still has free spins or while a level-up runs. The
	/// non-immediate path also saves, refreshes purchases and requests tuning data before sliding
	/// the lobby back in.
	/// </summary>
	public void ShowLobby(bool immediately)
	{
		if (_slotMachine != null && _slotMachine._model._themeConfig != null && _slotMachine._model._numFreeSpins > 0) {
			return;
		}

		FC.Debug.Log("UiManager.ShowLobby: " + GetCurrentStateDebugInfo());

		if (ExpManager.instance.IsLevelingUp()) {
			FC.Debug.LogError("Cannot return to the lobby because we are leveling up!");
			return;
		}

		if (!immediately) {
			DataPersister.instance.SaveData(true);
			IAPManager.instance.RefreshPurchaseData();
			TuningDataManager.instance.DownloadTuningData(false);
		}

		LobbyTopBar.instance.EnableDebugButtons(true);

		LobbyTopBar.instance.SetupForLobby(immediately);
		CreditBalance.instanceTotalCredits.StopCreditsAnimation();

		// Set before the machine is disabled, so a load still in flight stops at
		// LoadSlotMachineAssetBundle's parent-state check.
		_state = UiState.Lobby;
		_parentState = UiState.Lobby;

		if (SlotMachine.instance != null) {
			SlotMachine.instance.BeforeDisable();
		}

		if (PaylineController.instance != null) {
			PaylineController.instance.Hide();
		}

		if (SliderFreeSpins.instance != null && SliderFreeSpins.instance._go.activeInHierarchy) {
			SliderFreeSpins.instance.Hide();
		}

		if (UILobby.instance != null) {
			UILobby.instance.Show();
		}

		if (!immediately) {
			PromoManager.instance.CheckForPromos(false);
			PromoManager.instance.TryShowingLobbyPopUps(false);
		}

		PlayFirstMusic();

		if (!immediately) {
			SetSlotMachineButtonStatus(false);
			SetUiButtonStatus(false);
			// Cleared in the tween callbacks below, so nothing reaches the lobby until the slide
			// ends.
			_inStateTransition = true;

			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideClosedOut, 0, 1f, null, null, 0f, 1f, 0f, null);

			if (SpewManager.instance != null) {
				SpewManager.instance.StartDisabling();
			}

			LobbyBottomBar.instance.gameObject.SetActive(true);
			LobbyBottomBar.instance.Show();

			if (TournamentLobbySideBar.instance != null) {
				TournamentLobbySideBar.instance.Reset();
				TournamentLobbySideBar.instance.ShowCollapsed(true);
			}

			LobbyTopBar.instance.RunCollapseAnimation(0.5f);
			LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();
			
			if (UILobby.instance == null) {
				HOTween.To(_mainScreenMiddle._t, 0.5f, new TweenParms().Prop("localPosition", _mainScreenMiddle._startPosition).Ease(EaseType.EaseOutCubic).
					OnComplete(() => {
						if (SlotMachine.instance != null) {
							// The machine is disabled only after the slide, so it stays visible
							// while the lobby moves over it.
							SlotMachine.instance.enabled = false;
							SlotMachine.instance.gameObject.SetActive(false);
						}

						if (FreeGiftManager.instance != null) {
							FreeGiftManager.instance.CheckForGifts(false);
						}

						SetUiButtonsToProperStatus();
						_inStateTransition = false;

						if (SpewManager.instance != null) {
							SpewManager.instance.DisableGameObject();
						}
					}));
			} else {
				// The scroll rect returns to its shown position over 1 second, twice as long as
				// the 0.5-second legacy tween.
				DOTween.To(() => (Vector2)UILobby.instance._scrollRectTransform.localPosition,
					x => UILobby.instance._scrollRectTransform.localPosition = x,
					UILobby.instance._scrollRectShownPos, 1f).SetEase(Ease.InCubic).OnComplete(() =>
				{
					if (SlotMachine.instance != null) {
						SlotMachine.instance.enabled = false;
						SlotMachine.instance.gameObject.SetActive(false);
					}

					if (FreeGiftManager.instance != null) {
						FreeGiftManager.instance.CheckForGifts(false);
					}

					SetUiButtonsToProperStatus();
					_inStateTransition = false;
					UILobby.instance.SetLockStatus(false);

					if (SpewManager.instance != null) {
						SpewManager.instance.DisableGameObject();
					}
				});
			}
			LobbyTopBar.instance._backButton.Show(false, 0.5f);
			SetQuitButtonStatus(true, 0.5f);
			if (_onLobbyShow != null) {
				_onLobbyShow();
			}

			SliderOutOfBoosts.HideAllSliders(true);
			TournamentDataManager.instance.LoadTournaments(false);
		} else {
			// The immediate path does the callback work of the animated path at once and leaves
			// _onLobbyShow unraised.
			LobbyTopBar.instance.RunCollapseAnimation(0.0f);
			if (UILobby.instance != null) {
				UILobby.instance._scrollRectTransform.localPosition = UILobby.instance._scrollRectShownPos;
				UILobby.instance.SetLockStatus(false);
			} else {
				_mainScreenMiddle._t.localPosition = _mainScreenMiddle._startPosition;
			}

			if (SlotMachine.instance != null) {
				SlotMachine.instance.enabled = false;
				SlotMachine.instance.gameObject.SetActive(false);
			}

			if (FreeGiftManager.instance != null) {
				FreeGiftManager.instance.CheckForGifts(false);
			}

			SetUiButtonsToProperStatus();
			_inStateTransition = false;
			SetSlotMachineButtonStatus(false);

			if (SpewManager.instance != null) {
				SpewManager.instance.DisableGameObject();
			}
			LobbyTopBar.instance._backButton.Show(false, 0f);
			SetQuitButtonStatus(true, 0f);

			SliderOutOfBoosts.HideAllSliders(true);
			TournamentDataManager.instance.LoadTournaments(false);
		}

		// The end-of-tournament, animation and unload steps below run for both paths.
		TournamentDataManager.instance.EndTournament(false);

		if (PaylineController.instance != null) {
			PaylineController.instance.StopAfterNextAnimFinishes();
		}

		SlotReelSymbol.StopAllAnimations();

		RemoteSaves.instance.CheckConnection();

		// Unloads after 2 seconds, past the 0.5-second legacy slide but not the 1-second scroll
		// slide plus delay.
		instance.UnloadAssets(2f);
	}

	private IEnumerator LoadTournamentsAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);

		TournamentDataManager.instance.LoadTournaments(false);
	}
	/// <summary>
	/// Closes a device conflict dialog first and will not open a second new-version dialog while
	/// one is shown.
	/// </summary>
	public void ShowNewVersionAvailableDialog(bool required = true)
	{
		// lobby is up and things are mostly loaded
		if (TryShowingFullscreenWindow()) {
			if (DeviceGuidConflictDialog.instance != null) {
				DeviceGuidConflictDialog.instance.Hide(true);
			}

			if (NewVersionAvailableDialog.instance != null && NewVersionAvailableDialog.instance.Shown()) {
				return;
			}

			AsyncInstantiate<NewVersionAvailableDialog>("ui/dialogs/new-version", dialog => dialog._required = required);
		}
	}

	/// <summary>
	/// Skips the deferral and window checks, and reparents the loaded window under _canvas.
	/// </summary>
	public void ShowCollectChestWindow()
	{
		AsyncInstantiate<PromptBonusChestWindow>(_footprint.hourlyBonusPopup, (PromptBonusChestWindow bonus) => {
			bonus.transform.SetParent(_canvas.transform);
		});
	}

	public void ShowFriendInvitedWindow()
	{
		Brain.instance.ShowGenericInfoMessage("Your friend bonus will be upgraded once your friend accepts your invite.", null, "OK", "WELL DONE!", false);
	}

	public void ShowIncentivizedPushWindow()
	{
		if (TryShowingFullscreenWindow()) {
		}
	}

	/// <summary>
	/// True only when every check passes: the instance exists, the state is Lobby, no transition
	/// runs, and no window-hiding, spin-enable or after-transition action is waiting.
	/// </summary>
	public static bool IsInLobby()
	{
		if (instance == null) {
			return false;
		}

		if (instance._state != UiState.Lobby) {
			return false;
		}

		if (instance._inStateTransition) {
			return false;
		}

		if (FullScreenWindow._lastWindowHidingCallback != null) {
			return false;
		}

		if (instance._onSlotMachineButtonEnableCallback != null) {
			return false;
		}

		if (instance._callAfterTransition) {
			return false;
		}

		return true;
	}
	#endregion
	#endregion
	#region Pop-ups
	/// <summary>
	/// Only one generic dialog at a time; while one exists, a new request is dropped and its
	/// callback is never called.
	/// </summary>
	public void ShowGenericDialog(string title, string bodyText, Action<bool> callback, string yesButtonText = "Yes", string noButtonText = "No")
	{
		if (GenericDialog.instance == null) {
			AsyncInstantiate<GenericDialog>(_footprint.generic, (GenericDialog dialog) => {
				dialog.SetData(title, bodyText, callback, yesButtonText, noButtonText);
			});
		}
	}

	/// <summary>
	/// Hides the downloading-save dialog before the sync dialog is loaded.
	/// </summary>
	public void ShowCloudSyncDialog(string bodyText1, string bodyText2, Action<CloudSyncDialog.CloudSyncData> callback,
		string newSaveJson, string newSaveGuid, Int32 newSaveRID, int newSaveVersion)
	{
		// hide the downloading dialog first
		DownloadingAndErrorDialog dialog = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
		if (dialog != null) {
			dialog.HideImmediately();
		}

		if (CloudSyncDialog.instance == null) {
			AsyncInstantiate<CloudSyncDialog>(_footprint.cloudSync, (CloudSyncDialog cloud) => {
				cloud.SetData(bodyText1, bodyText2, callback, newSaveJson, newSaveGuid, newSaveRID, newSaveVersion);
			});
		}
	}
	#endregion
	#region FullScreenWindow Utils

	/// <summary>
	/// Disables machine buttons when the window opens over a machine. _parentState is left alone so
	/// OnOtherUiClosed can restore it.
	/// </summary>
	public void OnOtherUiOpen(iWindow window)
	{
		if (_parentState == UiState.SlotMachine) {
			SetSlotMachineButtonStatus(false);
		}

		_lastState = _parentState;
		_state = UiState.FullScreenWindow;
	}

	/// <summary>
	/// Ignores the window argument and turns all UI buttons off.
	/// </summary>
	public void UpdateUIButtonStatusToWindow(iWindow window)
	{
		SetUiButtonStatus(false);
	}

	/// <summary>
	/// In a machine, the parked click is cleared before buttons are re-enabled, so a click deferred
	/// during a spin is dropped rather than run after the window closes.
	/// </summary>
	public void OnOtherUiClosed()
	{
		if (_parentState == UiState.SlotMachine) {
			_onSlotMachineButtonEnableCallback = null;
			SetSlotMachineButtonStatusForSpin(true);
			SetSlotMachineButtonStatus(true);
		}

		SetUiButtonsToProperStatus();

		_state = _parentState;
	}
	#endregion
	#region 2D UI Button Status
	/// <summary>
	/// Enabling takes the parked action and clears it; the action runs unless a level-up is about
	/// to happen, in which case it is dropped. Disabling hides the big-win message.
	/// </summary>
	public void SetSlotMachineButtonStatusForSpin(bool status)
	{
		_slotMachineButtonsEnabled = status;

		if (status) {
			if (_onSlotMachineButtonEnableCallback != null) {
				FC.Debug.Log("running callback 1");
				Action callback = _onSlotMachineButtonEnableCallback;
				_onSlotMachineButtonEnableCallback = null;

				if (!ExpManager.instance.WillLevelUp()) {
					FC.Debug.Log("running callback 2");
					callback();
				}
			}
		} else {
			BigWinText.instance.HideBigWinMessage(false);
		}
	}

	/// <summary>
	/// Does nothing when the status is unchanged, so SpinAgain runs only on a real change from
	/// disabled to enabled. Reel background buttons are toggled too, which also gates reel
	/// dragging.
	/// </summary>
	public void SetSlotMachineButtonStatus(bool status, bool hideBigWinMessage = true)
	{
		if (_slotMachineUi == null || _slotMachineUi._slotMachineButtonStatus == status) {
			return;
		}

		_slotMachineUi._slotMachineButtonStatus = status;
		for (int i = 0; i < _slotMachineUi._slotMachineButtons.Length; ++i) {
			tk2dFcButtonWrapper button = _slotMachineUi._slotMachineButtons[i];
			button.Enabled = status;
		}

		for (int i = 0; i < _slotMachineUi._reelBgButtons.Length; ++i) {
			tk2dButton button = _slotMachineUi._reelBgButtons[i];
			button.enabled = status;
		}

		if (!status && hideBigWinMessage && !ExpManager.instance.IsLevelingUp()) {
			BigWinText.instance.HideBigWinMessage(false);
		}

		if (status) {
			_slotMachine.SpinAgain();
		}
	}
	#endregion
	#region UI Button Status
	/// <summary>
	/// Reads the component's enabled flag on the first list entry. An empty list throws.
	/// </summary>
	public bool GetUiButtonStatus()
	{
		return _uiButtons[0].enabled;
	}

	/// <summary>
	/// Null entries, such as destroyed buttons, are skipped.
	/// </summary>
	public void SetUiButtonStatus(bool status)
	{
		for (int i = 0; i < _uiButtons.Count; ++i) {
			if (_uiButtons[i] != null) {
				_uiButtons[i].Enabled = status;
			}
		}
	}

	/// <summary>
	/// Buttons are enabled only when no full-screen window is open and the lobby UI has loaded.
	/// Machine buttons follow the same value only while a machine is enabled.
	/// </summary>
	public void SetUiButtonsToProperStatus()
	{
		bool uiButtonStatus = false;
		if (_currentFullScreenWindow == null) {
			uiButtonStatus = true;
		}

		if (UILobby.instance == null || !UILobby.instance._loaded) {
			uiButtonStatus = false;
		}

		SetUiButtonStatus(uiButtonStatus);

		if (SlotMachine.instance != null && SlotMachine.instance.enabled) {
			SetSlotMachineButtonStatus(uiButtonStatus);
		}
	}
	#endregion
	#region Black Screen
	public bool _blackIsClicked = false;

	/// <summary>
	/// Toggles the black (usually fading it to stop stuff from being seen) Needed flushing for Tour
	/// enties.
	/// </summary>
	/// <param name='status'>
	/// Turns state off or on?.
	/// </param>
	/// <param name='animated'>
	/// Do we fade or pop it on?
	/// </param>
	/// <param name='duration'>
	/// How long fade is (if animated).
	/// </param>
	/// <param name='delay'>
	/// How long to wait if animated?
	/// </param>
	/// <param name='alpha'>
	/// How much to fade?
	/// </param>
	public event Action<bool> _onBlackScreenChanged;
	/// <summary>
	/// The last requested state. SetBlackStatus ignores a request equal to it, so listeners hear
	/// only real changes.
	/// </summary>
	public bool _blackStatus = false;

	/// <summary>
	/// Listeners are told before the visuals change. Animated calls tween the image color and
	/// deactivate it at the end when hiding; other calls switch it at once. For example, (true,
	/// true, 2, 0, 0.8) fades to alpha 0.8 over 2 seconds.
	/// </summary>
	public void SetBlackStatus(bool status, bool animated = false, float duration = 2f, float delay = 0f, float alpha = 0.8f)
	{
		if ( status == _blackStatus ) {
			return;
		}
		_blackStatus = status;

		if (_onBlackScreenChanged != null) {
			_onBlackScreenChanged(_blackStatus);
		}
		
		// A fade still running is killed first so two tweens never fight over the color.
		if (_blackTween != null && !_blackTween.destroyed && !_blackTween.isComplete) {
			_blackTween.Kill();
		}

		Color color;
		if (status) {
			color = new Color(0f, 0f, 0f, alpha);
		} else {
			color = new Color(0f, 0f, 0f, 0f);
		}

		// move the black behind the textForIgnoreClick which is on default layer
		if (animated || status) {
			HelperMethods.ChangeLayer(_black.gameObject, "svUI");
		}

		_black.GetComponent<UnityEngine.UI.Button>().interactable = status;

		if (animated) {

			if (status) {
				// interactable was set to status just above, so this activates the image exactly
				// when its object is inactive.
				if ( !_black.GetComponent<UnityEngine.UI.Button>().interactable || !_black.gameObject.activeSelf ) {
					_black.enabled = true;
					_black.gameObject.SetActive( true );
				}
			}

			FC.Debug.Log(Time.realtimeSinceStartup + ": setting black status: " + status);
			_blackTween = HOTween.To(_black, duration,
					new TweenParms()
					.Prop("color", color)
					.Delay(delay)
					.Ease(EaseType.Linear)
					.OnComplete((TweenEvent p_callbackData) =>
					{
						if(!status) {
							_black.enabled = false;
							_black.gameObject.SetActive(false);
							HelperMethods.ChangeLayer(_black.gameObject, "svUI");
						}
					}));
		} else {

			_black.GetComponent<UnityEngine.UI.Button>().interactable = status;
			_black.enabled = status;
			_black.gameObject.SetActive(status);
			_black.color = color;
		}
	}

	/// <summary>
	/// Does nothing when there is no white image. The object is activated on start, so it stays
	/// hidden during the delay and is deactivated when the fade ends.
	/// </summary>
	public void FadeFromWhite(float time, float delay)
	{
		if (_white == null) {
			return;
		}

		// HOTween.From animates from opaque white to the image's current color. It targets the
		// color property of the Image component itself.
		HOTween.From(_white, time, new TweenParms()
			.Prop("color", new Color(1f, 1f, 1f, 1f))
			.Delay(delay)
			.OnStart((TweenEvent data) => { FC.Debug.Log("on start"); _white.gameObject.SetActive(true); })
			.OnComplete((TweenEvent data) => _white.gameObject.SetActive(false)));
	}
	#endregion
	#region Top Bar
	/// <summary>
	/// The flag is inverted: true leaves the top bar below the black screen, so it greys out with
	/// it.
	/// </summary>
	public void SetTopBarCanGreyOut(bool status = true)
	{
		LobbyTopBar.instance.MoveAboveBlack(!status);
	}
	#endregion
	#region FSM helper methods

	/// <summary>
	/// Returns a log line such as "lobbyState=Lobby, gameState=Lobby, machineTheme=null,
	/// machineState=null, frame=1,234".
	/// </summary>
	public string GetCurrentStateDebugInfo()
	{
		SlotMachine machine = SlotMachine.instance;
		return string.Format("lobbyState={0}, gameState={1}, machineTheme={2}, machineState={3}, frame={4:N0}",
			instance._state, GetCurrentGameState(), (machine != null) ? machine._id : "null", (machine != null) ? machine._state.ToString() : "null", Time.frameCount);
	}

	/// <summary>
	/// Any enabled machine counts as SlotMachine; everything else, windows included, counts as
	/// Lobby.
	/// </summary>
	public GameState GetCurrentGameState()
	{
		if (SlotMachine.instance != null && SlotMachine.instance.enabled) {
			return GameState.SlotMachine;
		}

		return GameState.Lobby;
	}

	/// <summary>
	/// Returns the machine's theme id inside a machine, otherwise "Lobby".
	/// </summary>
	public string GetCurrentGameStateTheme()
	{
		GameState state = GetCurrentGameState();

		if (state == GameState.SlotMachine) {
			return SlotMachine.instance._themeConfig._id;
		} else {
			return state.ToString();
		}
	}
	#endregion
	#region SlotMachineUI
	/// <summary>
	/// The _xPaysY and _youWonX labels are shown one at a time: each helper activates one and hides
	/// the other.
	/// </summary>
	public void ShowFreeSpinsRemaining(int cnt)
	{
		_slotMachineUi._xPaysY.text = string.Format("{0} free spins remaining.", cnt);
		_slotMachineUi._xPaysY.gameObject.SetActive(true);
		_slotMachineUi._youWonX.gameObject.SetActive(false);
	}

	public void ShowTextJackpotLevel()
	{
		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
	}

	public void ShowTextXPaysY(int cnt, String symbolName, double winAmount, int paylineId)
	{
		// For 3, "Cherry" and 1500 this shows "3 x Cherry pays 1,500.", with the group separator
		// from the current culture.
		_slotMachineUi._xPaysY.text = string.Format("{0} x {1} pays {2:N0}.", cnt, symbolName, winAmount);
		_slotMachineUi._xPaysY.gameObject.SetActive(true);
		_slotMachineUi._youWonX.gameObject.SetActive(false);
	}

	public void ShowTextXPaylinesWinsY(int numPaylines, double winAmount)
	{
		// Picks the singular form only for exactly one line: 1 gives "1 payline wins 250!".
		if (numPaylines == 1) {
			_slotMachineUi._youWonX.text = string.Format("{0} payline wins {1:N0}!", numPaylines, winAmount);
		} else {
			_slotMachineUi._youWonX.text = string.Format("{0} paylines wins {1:N0}!", numPaylines, winAmount);
		}

		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
	}

	public void ShowTextYouWonX(String win)
	{
		_slotMachineUi._youWonX.text = string.Format("You won {0}!", win);
		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
	}

	public void ShowOutOfCoins()
	{
		// Records the objective every time the message is shown.
		Tracking.CompleteObjective(TrackingObjective.SawOutOfMoneyMessage);
		_slotMachineUi._youWonX.text = "You're out of coins. Get more now!";
		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
	}

	public void ShowMessageRotation()
	{
		// Cycles through three messages: with _messageRotator at 4, 4 % 3 = 1 shows the level-up
		// text, and the next call shows case 2.
		int messageToShow = _messageRotator % MAX_LINES_PLAYED_MESSAGES;
		_messageRotator++;

		switch (messageToShow) {
			case 0:
				ShowLinesPlayed();
				break;

			case 1:
				ShowLinesPlayed("Level up to unlock scene!");
				break;

			case 2:
				ShowLinesPlayed("Bigger bets level up faster!");
				break;
		}
	}
	public void ShowLinesPlayed(string otherMsg = null)
	{
		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
		// The default message always reads 30 lines, whatever the machine has.
		int numLines = 30;
		if (otherMsg != null) {
			_slotMachineUi._youWonX.text = otherMsg;
		} else {
			_slotMachineUi._youWonX.text = "Playing " + numLines + " lines - Good Luck!";
		}
	}

	private int _messageRotator = 0;
	private const int MAX_LINES_PLAYED_MESSAGES = 3;

	/// <summary>
	/// Greying bet plus also switches off the bet plus and bet max effects when they exist.
	/// </summary>
	public void SetBetPlusGrey(bool isGrey)
	{
		_slotMachineUi._betPlus.Interactable = !isGrey;
		if (_slotMachineUi._betPlusFX != null) {
			_slotMachineUi._betPlusFX.SetActive(!isGrey);
		}
		if (_slotMachineUi._betMaxFX != null) {
			_slotMachineUi._betMaxFX.SetActive(!isGrey);
		}
	}

	public void SetMaxBetGrey(bool isGrey)
	{
		_slotMachineUi._maxBet.Interactable = !isGrey;
	}

	public void SetBetMinusGrey(bool isGrey)
	{
		_slotMachineUi._betMinus.Interactable = !isGrey;
	}

	#endregion
	#region utils
	/// <summary>
	/// Lets other code set the flag that GoBack, CacheSlotMachineButtonClick and IsInLobby check.
	/// </summary>
	public void SetInStateTransition(bool value)
	{
		_inStateTransition = value;
	}

	public void GenericMoveTransformInArc(Transform prize, Vector3 endPos, float totalTime, float arcAmount = 250f, Action onDoneCb = null)
	{
		StartCoroutine(GenericMoveTransformInArcCor(prize, endPos, totalTime, arcAmount, onDoneCb));
	}

	/// <summary>
	/// Moves the transform from its current position to endPos along _prizeMoveCurve, adding a
	/// sideways offset along _prizeMoveCurveUp, then calls onDoneCb.
	/// </summary>
	private IEnumerator GenericMoveTransformInArcCor(Transform prize, Vector3 endPos, float totalTime, float arcAmount, Action onDoneCb)
	{
		Vector3 startPos = prize.position;
		float time = 0f;

		// Both ends share a z 100 units below the smaller of the two z values, so the moving
		// object keeps one depth throughout.
		startPos.z = Mathf.Min(endPos.z, startPos.z) - 100f;
		endPos.z = startPos.z;

		prize.position = startPos;

		Vector3 diff = (endPos - startPos).normalized;
		// The offset is perpendicular to the path in the XY plane: moving along +x with arcAmount
		// 250 gives (0, -250, 0).
		Vector3 upVec = Vector3.Cross(diff, Vector3.forward) * arcAmount;
		upVec.z = 0f;

		while (true) {
			// Yields before the first update, so motion starts the frame after the call. The last
			// frame is evaluated at t of 1 or more before the loop ends.
			yield return 1;
			time += Time.deltaTime;

			float t = time / totalTime;
			prize.position = Vector3.Lerp(startPos, endPos, _prizeMoveCurve.Evaluate(t)) + Vector3.Lerp(Vector3.zero, upVec, _prizeMoveCurveUp.Evaluate(t));

			if (t >= 1f) {
				break;
			}
		}

		if (onDoneCb != null) {
			onDoneCb();
		}
	}
	#endregion
	#region Constants
	protected static Vector3 _youWonXSize = new Vector3(35, 35, 1);
	#endregion

	#region themes
	/// <summary>
	/// Used to match config with theme
	/// </summary>
	public Dictionary<string, SlotMachineLobbyConfig> _themeConfigs = new Dictionary<string, SlotMachineLobbyConfig>();
	/// <summary>
	/// This is the theme currently downloaded/entering
	/// </summary>
	public SlotMachineThemeConfig _themeConfig = null;
	/// <summary>
	/// Prefab from the Resources path; cleared when switching to a different theme.
	/// </summary>
	private GameObject _lastSlotMachineResource = null;

	/// <summary>
	/// This is the current theme the user has selected/playing
	/// </summary>
	private SlotMachineLobbyConfig _themeConfigForLobby = null;
	/// <summary>
	/// Stored by HideLobbyAndLoadSlotMachine and read after loading to choose between a sliding and
	/// an instant HideLobby.
	/// </summary>
	private bool _loadSlotMachineImmediately = false;
	/// <summary>
	/// The bundle request behind the current machine. Switching themes releases it.
	/// </summary>
	private DownloadRequest _currentAssetBundle = null;

	#region Async
	/// <summary>
	/// Created in Awake, read and written by both AsyncInstantiate overloads and by
	/// RemoveAsyncLock.
	/// </summary>
	private HashSet<string> _asyncLock = null;
	#endregion

	/// <summary>
	/// Resets without wiping downloads or saved data, then replaces the data with the downloaded
	/// save.
	/// </summary>
	public void ResetDataAndLoadSave(string json, string newGuid, int expectedRandomId)
	{
		StartCoroutine(ResetDataAndLoadSaveCor(json, newGuid, expectedRandomId));
	}

	private IEnumerator ResetDataAndLoadSaveCor(string json, string newGuid, int expectedRandomId)
	{
		// Waits for the whole reset. Its done callback replaces the data, and the inner callback
		// hides the dialog, shows the lobby at once, clears _getNewestSave and records the new
		// guid.
		yield return ResetData(false, () =>
		{
			SetUiButtonStatus(false);

			DataPersister.instance.ReplaceDataWithDownloadedSave(json, newGuid, expectedRandomId, () =>
			{
				// hide the downloading dialog after we are done replacing
				DownloadingAndErrorDialog dialog = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
				if (dialog != null) {
					dialog.HideImmediately();
				}

				ShowLobby(true);
				_getNewestSave = false;

				HelperMethods.LaunchedGameAndGuidHasBeenSet(newGuid);
			});
		});
	}

	// Wait until the game reloads the new data, then load the downloaded save
	public bool _getNewestSave = false;
	/// <summary>
	/// Waits for a settled lobby, or stops waiting early if the downloading-save dialog is already
	/// the open window. It then disables buttons, pauses 0.25 seconds and retries with autoLoadSave
	/// false.
	/// </summary>
	private IEnumerator WaitForLobbyToReloadSaveCor(string guid)
	{
		FC.Debug.Log("WaitForLobbyToReloadSaveCor start");
		while (_state != UiState.Lobby || _inStateTransition) {
			// if the uimanager is already loading the guid...
			DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
			if (_state == UiState.FullScreenWindow && dialogInst != null) {
				FC.Debug.Log("WaitForLobbyToReloadSaveCor breaking out because we're looking at the downloading stuff dialog");
				break;
			}
			yield return 1;
		}

		FC.Debug.Log("WaitForLobbyToReloadSaveCor reloading save now");
		SetUiButtonStatus(false);

		yield return new WaitForSeconds(0.25f);

		GotExistingGuidSoShowDialogAndDownloadExistingSave(guid, false);
	}

	/// <summary>
	/// Sets _getNewestSave, which blocks CanLeaveLobby. A non-auto load is deferred until the lobby
	/// settles, then the save is fetched. The result is applied directly, compared in a sync
	/// dialog, or offered through a ready-to-load dialog.
	/// </summary>
	public void GotExistingGuidSoShowDialogAndDownloadExistingSave(string guid, bool autoLoadSave)
	{
		_getNewestSave = true;

		if (autoLoadSave == false) {

			DownloadingAndErrorDialog dialog = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
			// Returns if a downloading-save dialog is already the open window, so a second
			// download does not start.
			if (_state == UiState.FullScreenWindow && dialog != null) {
				FC.Debug.Log("GotExistingGuid but Downloading save dialog already exists.  Returning!");
				return;
			}

			if (_state != UiState.Lobby || _inStateTransition) {
				_getNewestSave = true;
				StartCoroutine(WaitForLobbyToReloadSaveCor(guid));
				return;
			}
		}

		Action<int> onDataVacked = null; // if we ever need to do something when data gets vacked, put a function here

		// The downloading dialog appears only when no sync dialog is already up.
		if (CloudSyncDialog.instance == null) {
			Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingSave, "downloading save");
		}

		FC.Debug.Log("@@@@@@@@@@@@@@@@@@@@@@@@@ downloading our existing save");
		RemoteSaves.instance.GetSave(guid, onDataVacked, (json, expectedRandomId) =>
		{
			FC.Debug.Log("@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@ download save done: " + autoLoadSave);
			// Auto loads replace the data straight away without asking, then show the lobby at
			// once.
			if (autoLoadSave) {

				DataPersister.instance.ReplaceDataWithDownloadedSave(json, guid, expectedRandomId, () =>
				{
					// hide the downloading dialog after we are done replacing
					DownloadingAndErrorDialog dialog = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
					if (dialog != null) {
						dialog.HideImmediately();
					}

					ShowLobby(true);
					_getNewestSave = false;
				});
				return;
			}

			// When the static counter equals 2, both saves are shown side by side; any other value
			// shows the ready-to-load dialog.
			if (_facebookConnectedCloudSync == 2) {
				PersistedData newData = null;
				// A parse failure clears _getNewestSave and skips the comparison; the downloading
				// dialog is still hidden below.
				try {
					newData = JsonFx.Json.JsonReader.Deserialize<PersistedData>(json);
				} catch (Exception e) {
					newData = null;
					_getNewestSave = false;
					FC.Debug.LogError("LoadNewData fail! failed parsing json: JsonFx exception: " + e.Message + ", " + json);
				}

				if (newData != null) {
					// Dates use the full month name, a two-digit day and the year; coins use group
					// separators.
					string currentSaveInfo = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}",
						DataPersister.instance._data.updateDate.ToString("MMMM dd, yyyy"), DataPersister.instance._data.xpLevel, DataPersister.instance._data.numCoins.ToString("N0"));
					string newSaveInfo = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}",
						newData.updateDate.ToString("MMMM dd, yyyy"), newData.xpLevel, newData.numCoins.ToString("N0"));
					instance.ShowCloudSyncDialog(currentSaveInfo, newSaveInfo, LoadSaveCallback, json, guid, expectedRandomId, newData.versionNumber);
				}

				DownloadingAndErrorDialog dialog = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
				if (dialog != null) {
					dialog.HideImmediately();
				}
			} else {
				Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad, GetCloudSyncSaveInfoString("loading save"),
					() => ResetDataAndLoadSave(json, guid, expectedRandomId), null, null, null, false, false);
			}
			// Reset after every non-auto result, so the side-by-side path is taken only once per
			// setting of the counter.
			_facebookConnectedCloudSync = 0;
		});
	}

	/// <summary>
	/// p1 true loads the downloaded save through a data reset. Otherwise the current data stays,
	/// takes the downloaded save's version number and is written out.
	/// </summary>
	private void LoadSaveCallback(CloudSyncDialog.CloudSyncData data)
	{
		if (data.p1) {
			StartCoroutine(ResetDataAndLoadSaveCor(data.newSaveJson, data.newSaveGuid, data.newSaveRid));
		} else {
			_getNewestSave = false;
			DataPersister.instance._data.versionNumber = data.newSaveVersion;
			DataPersister.instance.WriteData(true, true);
		}
	}

    /// <summary>
    /// Read by GotExistingGuidSoShowDialogAndDownloadExistingSave and reset there to 0 after each
    /// non-auto download result.
    /// </summary>
    public static int _facebookConnectedCloudSync = 0;
	/// <summary>
	/// Same as ShowCloudSyncDialog, without hiding the downloading dialog first.
	/// </summary>
	public void ShowExternalCloudSyncDialog(string bodyText1, string bodyText2, Action<CloudSyncDialog.CloudSyncData> callback,
		string newSaveJson, string newSaveGuid, Int32 newSaveRID, int newSaveVersion)
	{
		if (CloudSyncDialog.instance == null) {
			AsyncInstantiate<CloudSyncDialog>(_footprint.cloudSync, (CloudSyncDialog cloud) => {
				cloud.SetData(bodyText1, bodyText2, callback, newSaveJson, newSaveGuid, newSaveRID, newSaveVersion);
			});
		}
	}

	/// <summary>
	/// "loading save" with 4 days gives "loading save:  daysPlayedInARow(4)", with two spaces after
	/// the colon.
	/// </summary>
	public string GetCloudSyncSaveInfoString(string txt)
	{
		StringBuilder sb = new StringBuilder();
		if (sb == null)
		{
			FC.Debug.LogError("SB is null in GetCloudSyncSaveInfoString!");
			return "Bad info";
		}
		sb.Append(txt + ": ");
		PersistedData pd = Brain.instance._pd;
		sb.AppendFormat(" daysPlayedInARow({0})", pd.daysPlayedInARow);
		return sb.ToString();
	}

	#endregion
	#region theme
	public static string GetFirstTheme()
	{
		// Throws when the settings list no themes.
		return GameSettings.instance._themes[0]._id;
	}

	/// <summary>
	/// Returns null for an unknown id. The instance must already be awake.
	/// </summary>
	public static SlotMachineLobbyConfig GetThemeLobbyConfig(string themeId)
	{
		SlotMachineLobbyConfig themeLobbyConfig = null;
		if (instance._themeConfigs.TryGetValue(themeId, out themeLobbyConfig)) {
			return themeLobbyConfig;
		}

		return null;
	}
	#endregion

	/// <summary>
	/// Called when the persist data has been downloaded, this means the game can finally launch.
	/// </summary>
	/// <param name="d"></param>
	void OnDataLoaded(PersistedData d)
	{
		FC.Debug.Log("UiManager.OnDataLoaded is called; _loaded = " + _loaded);

		// Only the first data load continues. An options reset clears _loaded, so a later call
		// passes this check and starts WaitForLoaded again.
		if (_loaded) {
			return;
		}

		// Drops any cached theme so the next machine entry loads its config again.
		_themeConfig = null;

		// Sound and music groups follow the persisted toggles before any lobby music starts.
		AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Important, d.sounds);
		AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, d.music);

		// Setup the guid since persist has been loaded
		if (string.IsNullOrEmpty(d.guid)) {
			FC.Debug.Log("guid is null so fetching a new one");
			RemoteSaves.instance.GetNewGuid();
		} else {
			HelperMethods.LaunchedGameAndGuidHasBeenSet(d.guid);
		}

        _loaded = true;

        StartCoroutine(WaitForLoaded());
	}

	private IEnumerator CheckAndShowPromoAfterDelay()
	{
		PromoManager.instance.CheckForPromos(false);
		yield return new WaitForSeconds(2f);  //Increased waiting time for TransitionScreen to be invisible before Promoscreen pops up.
		PromoManager.instance.TryShowingLobbyPopUps(false);
	}

	#region DRAG REELS

	/// <summary>
	/// Subscribes drag handlers on each reel background. C# events accept duplicates, so calling
	/// this twice without RemoveDragHandler makes each handler fire twice.
	/// </summary>
	public void SetupReelDragHandler()
	{
		tk2dButton[] reelBg = _slotMachine._uiManagerSlotMachine._reelBgButtons;
		foreach (tk2dButton bg in reelBg) {
			bg.ButtonAutoFireEvent += DraggedReel;
			bg.ButtonUpEvent += StoppedDrag;
			bg.ButtonDownEvent += StartedDrag;
		}
	}

	public void RemoveDragHandler()
	{
		tk2dButton[] reelBg = _slotMachine._uiManagerSlotMachine._reelBgButtons;
		foreach (tk2dButton bg in reelBg) {
			bg.ButtonAutoFireEvent -= DraggedReel;
			bg.ButtonUpEvent -= StoppedDrag;
			bg.ButtonDownEvent -= StartedDrag;
		}
	}

	/// <summary>
	/// parameter cannot be removed because it is passed by sender when it throws event
	/// </summary>
	/// <param name="source"></param>
	private void StartedDrag(tk2dButton source)
	{
		// Drags start only while machine buttons are enabled and no drag is running. Each start
		// adds the reel count to the spin lockout, so five reels add 5, and StoppedDrag removes it
		// on the spin and lockout paths.
		if (_slotMachineButtonsEnabled) {
			if (!_dragging) {
				_dragging = true;
				_reelDragDistance = 0f;
				_startTime = Time.time;

				// Since they are trying to drag the reels, stop any current spins
				_slotMachine.ResetSymbolsAndPaylineForSpin();

				// manual start of drag, so appropriately increase the spin lockout
				_slotMachine._spinLockout += _slotMachine._reels.Count;
            }
		}
	}

	/// <summary>
	/// parameter cannot be removed because it is passed by sender when it throws event
	/// </summary>
	/// <param name="source"></param>
	private void StoppedDrag(tk2dButton source)
	{
		// A drag of 30 units or more starts a spin with auto-spin turned off. A shorter drag stops
		// each reel when the machine is not waiting on the lockout, and otherwise just removes the
		// lockout. For example, 45 units spins and 20 stops the reels.
		if (_dragging) {
			_dragging = false;
			float deltaTime = Time.time - _startTime;
			float speed = _reelDragDistance / deltaTime;
			if (Mathf.Abs(_reelDragDistance) >= 30f && Mathf.Abs(speed) >= 0f && _slotMachineButtonsEnabled) {
				_slotMachine._spinLockout -= _slotMachine._reels.Count;

				_slotMachine.SetAutoSpin(false);
				SpinReels();
			} else if (!_slotMachine._isWaitingToSpinFromLockout) {
				foreach (SlotReelDistance reel in _slotMachine._reels) {
					reel.DragReelStop();
				}
			} else {
				_slotMachine._spinLockout -= _slotMachine._reels.Count;
			}
		}
	}

	/// <summary>
	/// parameter cannot be removed because it is passed by sender when it throws event
	/// </summary>
	/// <param name="source"></param>
	private void DraggedReel(tk2dButton source)
	{
		if (_dragging) {
			// Uses the absolute vertical delta in 768-high units, so up and down strokes both add
			// to the distance.
			float amount = Mathf.Abs(source._touch.deltaPosition.y * _screenRatio);
			_reelDragDistance += amount;
			// Reels follow the finger only until the total reaches 300; past that the distance
			// still grows and still counts toward a spin.
			if (_reelDragDistance <= _maxReelDragDistance) {
				foreach (SlotReelDistance reel in _slotMachine._reels) {
					reel.DragReel(amount);
				}
			}
		}
	}

	private float _maxReelDragDistance = 300;
	private float _reelDragDistance;
	private float _startTime;
	private bool _dragging = false;

	#endregion

	/// <summary>
	/// Passes a fixed title and message, with popNow false, to the platform rating call below.
	/// </summary>
	public void ShowReview()
	{
		string title = "Like Double Diamond Casino?";
		string msg = "Leave us a 5-star review!";
		bool popNow = false;
		EtceteraAndroid.askForReviewNow(title, msg, popNow);
	}

	private IEnumerator PopUpReviewScreenCor(float delay)
	{
		yield return new WaitForSeconds(delay);

		PopUpReviewScreenImmediately();
	}

	/// <summary>
	/// Does nothing when the rating screen says not to show. Otherwise the click may be deferred,
	/// and if a window is allowed the rating prefab is loaded and the pop-up variant marked shown.
	/// </summary>
	private void PopUpReviewScreenImmediately()
	{
		if (!ReviewScreen.ShouldShowPopUpReviewScreen()) {
			return;
		}

		if (CacheSlotMachineButtonClick(PopUpReviewScreenImmediately)) {
			return;
		}

		if (TryShowingFullscreenWindow()) {
			AsyncInstantiate(_footprint.rateUs);
			ReviewScreen.ShowPopUpReviewScreen();
		}
	}

	/// <summary>
	/// A delay of 0 shows the pop-up at once; any other value waits that many seconds first.
	/// popUpReview false opens the normal screen instead.
	/// </summary>
	public void ShowReviewScreen(bool popUpReview = true, float delay = 0f)
	{
		if (popUpReview) {
			if (delay == 0f) {
				PopUpReviewScreenImmediately();
			} else {
				StartCoroutine(PopUpReviewScreenCor(delay));
			}
		} else {
			ShowNormalReviewScreen();
		}
	}

	/// <summary>
	/// Unlike the pop-up path, this skips the deferral check.
	/// </summary>
	private void ShowNormalReviewScreen()
	{
		if (TryShowingFullscreenWindow()) {
			AsyncInstantiate(_footprint.rateUs);
			ReviewScreen.ShowNormalReviewScreen();
		}
	}


	/// <summary>
	/// Must be started with StartCoroutine by the caller. A null action is logged after the wait
	/// instead of run.
	/// </summary>
	public IEnumerator RunAfterDelay(Action cb, float secondsDelay)
	{
		yield return new WaitForSeconds(secondsDelay);
		if (cb != null) {
			cb();
		} else {
			FC.Debug.LogError("UiManager.RunAfterDelay: you are trying to run null action");
		}
	}

	// this prevents blackout
	public void EnterThemeDelayed(UITileNew tile)
	{
		// Entry waits until no full-screen window is open.
		StartCoroutine(EnterThemeDelayedCor(tile));
	}

	/// <summary>
	/// Polls every frame for the window to close, then simulates a click on the tile with null
	/// event data, if the tile still exists.
	/// </summary>
	private IEnumerator EnterThemeDelayedCor(UITileNew tile)
	{
	    while (_currentFullScreenWindow != null)
        {
			yield return 1;
		}

		if (tile != null) {
			tile.OnPointerClick(null);
		}
	}
}
