/*
 * Acts as the game's central hub, one MonoBehaviour whose static instance holds shared models,
 * random generators, screen metrics and shader handles for the other systems. Awake seeds the
 * general random generator, and Init sets render scale, tweening defaults and core managers. Start
 * reads the screen size and hooks Android alert and review events. Polling FullyLoaded, usually
 * through CheckFullyLoaded, latches the one-time post-load work, which includes seeding the secure
 * generator from tuning data. The class also runs the Escape and Space key handling,
 * memory-warning throttling, dialog gating and the IAP timeout coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class Brain : MonoBehaviour
{
	public const float ASPECT_RATIO_FOR_WIDESCREEN = 1.5f;
	public const float ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE = 1.6f;
	public const float ASPECT_RATIO_FOR_IPHONE5 = 1.775f;

	public event Action<SlotMachineModel> OnCreatedSlotMachineModel;

	//editor variables
	public Transform _offscreenCoinSpewLoc;
	public BrainPrefab _brainPrefab;
	[NonSerialized] public int _scaleFactor;
	[NonSerialized] public float _normalizeFactor;
	[NonSerialized] public UnityRandom _rnd;

	private UnityRandom m_secureRnd;
	[NonSerialized] public bool _debugSecureRnd = false;
	[NonSerialized] public bool _lockSecureRndUsage = false;
	/// <summary>
	/// Guarded access to the secure generator: while _lockSecureRndUsage is set, both reading and
	/// assigning throw, so any code that touches it during a locked window fails loudly instead of
	/// drawing numbers; _debugSecureRnd only adds a log line per access.
	/// </summary>
	public UnityRandom _secureRnd {
		get {
			if (_debugSecureRnd)
				FC.Debug.Log("_secureRnd: someone gets me");
			if (_lockSecureRndUsage)
				throw new Exception("_secureRnd is locked, but someone tries to get it!");
			return m_secureRnd;
		}
		set {
			if (_debugSecureRnd)
				FC.Debug.Log("_secureRnd: someone sets me");
			if (_lockSecureRndUsage)
				throw new Exception("_secureRnd is locked, but someone tries to set it!");
			m_secureRnd = value;
		}
	}
	[NonSerialized] public SlotMachineModel _slotMachineModel;
	[NonSerialized] public SlotMachineSpinResolverModel _slotMachineSpinResolverModel;
	[NonSerialized] public PersistedData _pd;
	[NonSerialized] public ExpManagerModel _xp;
	[NonSerialized] public TuningData _tuningData;
	[NonSerialized] public CreditBalanceModel _credits;
	[NonSerialized] public BonusModel _bonusModel;
	[NonSerialized] public VipManagerModel _vipManagerModel;
	[NonSerialized] public TournamentDataManager _tdm;
	[NonSerialized] public DynamicTuningManager _dtm;
	[NonSerialized] public GameSettings _gameSettings;
	[NonSerialized] public GameConsts _gameConsts;
	[NonSerialized] public KeyManager _keyManager;
	[NonSerialized] public SlotMachine _slotMachine;

	//readonly
	public static bool _widescreen;
	public static float _aspectRatio;
	public static float _screenWidth;
	public static float _aspectRatioMultiplierToWidescreen;
	public static float _realScreenHeight;
	public static float _realScreenWidth;
	public static Vector2 _normalizePixelFactor;
	public static float _slotMachineMiddle;
	public static bool _loaded;
	private bool _awake;
	[NonSerialized] public bool _fakeBrain = false;	//This Brain is the one screenshots use instead of the original,
													//we need that because original likes to do things and we want a clean copy.

	/// <summary>
	/// Shaders
	/// </summary>
	public static Shader _blendShader;
	public static Shader _premulShader;
	public static bool _slowDevice = false;
	static Shader _premulHueShiftShader;
	static Shader _blendHueShiftShader;

	/// <summary>
	/// Level Up stuff
	/// </summary>
	public LevelUpModel _levelUpModel;

	/// <summary>
	/// Misc
	/// </summary>
	public static Brain instance;

	/// <summary>
	/// Alert button
	/// </summary>
	public Action<string> _alertButtonClicked;
	public Action _alertCancelled;

	/// <summary>
	/// Loading
	/// </summary>
	public static bool _fullyLoaded = false;
	public static float _fullyLoadedTime = 0;
	public static float _gameStartLoadingTime = 0;

	/// <summary>
	/// Key Overrides
	/// </summary>
	public Action _escapeKeyOverrideCb;

	/// <summary>
	/// Memory
	/// </summary>
	private float[] _startMemory = new float[3];
	private float[] _currentMemory = new float[3];
	private bool _memoryReset = false;
	private float _nextMemoryWarning = 0;
	private float _resetMemoryWarningTime = 0;

	/// <summary>
	/// Iap
	/// </summary>
	Coroutine _iapStoreWaiter;
	Coroutine _iapQueryInvWaiter;
	Coroutine _iapFailWaiter;

	public static Shader _PremulHueShiftShader {
		get { return _premulHueShiftShader; }
	}

	public static Shader _BlendHueShiftShader {
		get { return _blendHueShiftShader; }
	}

	/// <summary>
	/// Looks up the four tk2d vertex-color shaders by name; only the hue-shift pair stays private
	/// and is read through the static getters above.
	/// </summary>
	private static void FindShaders()
	{
		_blendShader = Shader.Find("tk2d/BlendVertexColor");
		_premulShader = Shader.Find("tk2d/PremulVertexColor");
		_premulHueShiftShader = Shader.Find("tk2d/PremulVertexColorHueShift");
		_blendHueShiftShader = Shader.Find("tk2d/BlendVertexColorHueShift");
	}

	/// <summary>
	/// Fires OnCreatedSlotMachineModel if anyone has subscribed; with no subscribers the call does
	/// nothing.
	/// </summary>
	public void CreatedSlotMachineModel(SlotMachineModel obj)
	{
		if (OnCreatedSlotMachineModel != null)
			OnCreatedSlotMachineModel(obj);
	}

	#region CUDLR

	/// <summary>
	/// Waits one frame before adding the CUDLR server component.
	/// </summary>
	IEnumerator SetupCudlrInternal()
	{
		yield return 1;
		gameObject.AddComponent<CUDLR.Server>();
	}
	/// <summary>
	/// Tries to bring up the CUDLR server after the given delay, skipped for the screenshot brain
	/// and outside play mode, then logs the address to reach it, whether or not startup succeeded.
	/// </summary>
	public IEnumerator SetupCudlr(float delay)
	{
		if (!CUDLR.Server.Enabled)
		{
			yield return new WaitForSeconds(delay);
			if (!_fakeBrain && Application.isPlaying)
			{
				int retries = 0;
				// Up to 10 attempts, one second apart; each failed attempt moves to a random port
				// from 55000 to 55999, since the integer Range excludes its upper bound.
				while(retries < 10 && !CUDLR.Server.Enabled)
				{
					retries++;
					StartCoroutine(SetupCudlrInternal());
					yield return new WaitForSeconds(1);
					if(CUDLR.Server.Enabled)
					{
						break;
					}
					
					FC.Debug.LogWarning(string.Format("Error: CUDLR couldn't start on port {0}, so trying a new random port.", CUDLR.Server.Port));
					CUDLR.Server.Port = UnityEngine.Random.Range(55000, 56000);
				}
				if(CUDLR.Server.Enabled)
				{
					// Replays the logs collected before the server existed, so the remote console
					// also shows early startup output.
					foreach(string log in ConsoleLog.instance._logs)
					{
						CUDLR.Console.Log(log);
					}
					FC.Debug.Log("CUDLR: Started!");
				}
				else
				{
					FC.Debug.LogWarning("Error: CUDLR couldn't start!");
				}
			}
		}
		FC.Debug.Log(string.Format("CUDLR IP: {0}:{1}", Network.player.ipAddress, CUDLR.Server.Port));
		yield return 1;
	}

	#endregion

	private void Awake()
	{
		instance = this;
		int iDeviceIdHash = HelperMethods.DeviceId.GetHashCode();
		int iTime = (int)System.DateTime.UtcNow.Ticks;
		// The seed mixes the device id hash with the low 32 bits of the current tick count, so two
		// launches on one device rarely share a seed; the int additions wrap silently on overflow
		// rather than throwing.
		int iSeed = iDeviceIdHash + iTime + 59 + 1;
		_rnd = new UnityRandom(iSeed);
		Application.targetFrameRate = 60;
		Screen.autorotateToLandscapeLeft  = true;
		Screen.autorotateToLandscapeRight = true;
	}

	public void Init()
	{
		FindShaders();

		CollectMemoryStats(true);
		new IAPManager();
		new VipManagerModel(this);
		new LevelUpModel(this);
		GameObject tdmGameObject = new GameObject("Tournament Manager");
		_tdm = tdmGameObject.AddComponent<TournamentDataManager>();

		// Ratio of a 1024x768 reference space to the real screen; for example, a 2048x1536 screen
		// gives (0.5, 0.5).
		_normalizePixelFactor = new Vector2(1024f / Screen.width, 768f / Screen.height);

		PlatformResolutionPlatform platformResolution = _brainPrefab._platformResolution;
		platformResolution = PlatformResolutionPlatform.AutoDetect;
		FC.Debug.Log("platform resolution setting: " + platformResolution.ToString() + ", " + Screen.width + "x" + Screen.height);
		if (platformResolution == PlatformResolutionPlatform.AutoDetect)
		{
			// The smaller screen side picks the asset tier: 400 or less gives 1x, anything larger
			// gives 2x; for example, 1136x640 gives dim 640 and so TwoX.
			float dim = Mathf.Min(Screen.height, Screen.width);
			if (dim <= 400)
				platformResolution = PlatformResolutionPlatform.OneX;
			else if (dim <= 900)
				platformResolution = PlatformResolutionPlatform.TwoX;
			else
				platformResolution = PlatformResolutionPlatform.TwoX;
			FC.Debug.Log("platform resolution setting changed to: " + platformResolution.ToString());
		}

		// 2x assets also need a speed score of at least 10, which GetDeviceSpeedScore grants only
		// when startup loading took under 30 seconds; otherwise the device is marked slow and uses
		// 1x assets with a normalize factor of 2.
		if (platformResolution == PlatformResolutionPlatform.TwoX && GetDeviceSpeedScore() >= 10)
		{
			Brain._slowDevice = false;
			_scaleFactor = 2;
			_normalizeFactor = 1;
		}
		else
		{
			Brain._slowDevice = true;
			_scaleFactor = 1;
			_normalizeFactor = 2;
		}

		// Selects the tk2d asset platform as "1x" or "2x" from the scale factor.
		tk2dSystem.CurrentPlatform = _scaleFactor.ToString() + "x";

		// Everything above runs on each Init call, but the HOTween setup below runs only once and
		// is skipped entirely after Start has set _loaded.
		if (_awake || _loaded) return;

		_awake = true;
		HOTween.Init(false, false, true);
		HOTween.defEaseType = EaseType.EaseInOutCubic;
		HOTween.defUpdateType = UpdateType.Update;
		HOTween.EnableOverwriteManager (true);
	}

	private void Start()
	{
		if (!_fakeBrain)
		{
			GetScreenSize();

			EtceteraAndroidManager.askForReviewWillOpenMarketEvent += AskForReviewYes;
			EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
			EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
		}

		// Update and the FullyLoaded checks wait for this flag, so input handling stays off until
		// Start has run.
		_loaded = true;
	}

	/// <summary>
	/// Returns 0 when the recorded startup loading time is 30 seconds or more, otherwise 10.
	/// </summary>
	public int GetDeviceSpeedScore()
	{
		if (_gameStartLoadingTime >= 30) return 0;
		return 10;
	}

	/// <summary>
	/// Makes the metrics independent of orientation by always dividing the longer side by the
	/// shorter, so _aspectRatio is at least 1 and the real width and height are swapped in
	/// portrait.
	/// </summary>
	public void GetScreenSize()
	{
		Rect screenExtents = CameraLocator.instance._uiTk2d.ScreenExtents;

		if (screenExtents.width > screenExtents.height)
		{
			_aspectRatio = screenExtents.width / screenExtents.height;
			_screenWidth = screenExtents.width;
			_realScreenHeight = Screen.height;
			_realScreenWidth = Screen.width;
		}
		else
		{
			_aspectRatio = screenExtents.height / screenExtents.width;
			_screenWidth = screenExtents.height;
			_realScreenHeight = Screen.width;
			_realScreenWidth = Screen.height;
		}

		// For example, extents of 1136x640 give 1.775, which counts as widescreen with a middle of
		// 420 and a multiplier of 1, while 1024x768 gives 1.333, which is not widescreen, with a
		// middle of 512 and a multiplier of 1.333 / 1.5, about 0.889.
		if (_aspectRatio >= ASPECT_RATIO_FOR_WIDESCREEN)
		{
			_widescreen = true;
			_slotMachineMiddle = 420;
			_aspectRatioMultiplierToWidescreen = 1;
		}
		else
		{
			_widescreen = false;
			_slotMachineMiddle = 512;
			_aspectRatioMultiplierToWidescreen = _aspectRatio / ASPECT_RATIO_FOR_WIDESCREEN;
		}

		FC.Debug.Log("realScreenSize(" + Screen.width + "x" + Screen.height + ") tk2dScreenSize(" + screenExtents.width + "x" + screenExtents.height + ") platform(" + tk2dSystem.CurrentPlatform + ") aspectRatio(" + _aspectRatio + ") widescreen(" + _widescreen + ") tk2dScreenWidth(" + _screenWidth + ")");
	}

	/// <summary>
	/// Forwards the native alert's button text to whichever callback is currently assigned to
	/// _alertButtonClicked.
	/// </summary>
	private void AlertButtonClickedEvent(string buttonText)
	{
		FC.Debug.Log("Alert button clicked: " + buttonText);

		if (_alertButtonClicked != null)
			_alertButtonClicked(buttonText);
	}

	private void AlertCancelledEvent()
	{
		FC.Debug.Log("Alert button cancelled");

		if (_alertCancelled != null)
			_alertCancelled();
	}

	/// <summary>
	/// Polls FullyLoaded once per frame; the poll itself is what triggers the one-time load
	/// completion, after which any custom objects from GameSettings are instantiated.
	/// </summary>
	public IEnumerator CheckFullyLoaded()
	{
		while (FullyLoaded == false)
		{
			yield return 1;
		}

		if (GameSettings.instance._customGameObjects != null)
		{
			foreach (GameObject go in GameSettings.instance._customGameObjects)
			{
				Instantiate(go);
			}
		}

		FC.Debug.Log(string.Format("FULLY LOADED: time({0:N2}) realTime({1:N2}) frame({2:N0})", Time.time, Time.realtimeSinceStartup, Time.frameCount));
	}

	/// <summary>
	/// Before loading completes _fullyLoadedTime is 0, so this returns the plain Time.time.
	/// </summary>
	public static float TimeSinceFullyLoaded
	{
		get { return Time.time - _fullyLoadedTime; }
	}

	/// <summary>
	/// A getter with side effects: it returns false as soon as any required singleton or loaded
	/// flag is missing, and the first call that finds all of them present latches _fullyLoaded and
	/// runs the post-load work below; every later call returns true at once, so that work happens
	/// only once.
	/// </summary>
	public static bool FullyLoaded
	{
		get
		{
			if (_fullyLoaded)
			{
				return true;
			}
			
			if (instance == null)
			{
				return false;
			}

			if (UILobby.instance == null || !UILobby.instance._loaded)
			{
			    return false;
			}
			
			if (UiManager.instance == null || !UiManager.instance._loaded)
			{
				return false;
			}
			
			if (LobbyTopBar.instance == null)
			{
				return false;
			}
			
			if (!GameLoadingManager._loaded)
			{
				return false;
			}
		
			if (ConsoleLog.instance == null)
			{
				return false;
			}
		
			if (DataPersister.instance == null || !DataPersister.instance._loadedData || DataPersister.instance._data == null)
			{
				return false;
			}
			
			if (Bonus.instance == null)
			{
				return false;
			}
			
			if (AudioPlayer.instance == null)
			{
				return false;
			}
			
			if (IAPManager.instance == null)
			{
				return false;
			}
			
			if (SpewManager.instance == null)
			{
				return false;
			}
			
			if (FreeGiftManager.instance == null)
			{
				return false;
			}
			
			if (CreditBalance.instanceTotalCredits == null)
			{
				return false;
			}
		
			if (instance._xp == null)
			{
				return false;
			}
		
			if (!_loaded)
			{
				return false;
			}

			_fullyLoaded = true;
			_fullyLoadedTime = Time.time;

			// When tuning data arrives, GotTuningData seeds the secure generator; that assignment
			// throws if _lockSecureRndUsage is set at that moment.
			TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);

			BrainForPausing.instance.AfterLoaded();
			IAPManager.instance.AfterLoaded();

			// log stats
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
			{
				sub1 = TrackingEventSub1.startup_time,
				val = _gameStartLoadingTime,
				val2 = _fullyLoadedTime,
				cnt = 1,
				AdjustDeviceId = AdjustExtension.AdvertisingId,
				AndroidId = AdjustExtension.AndroidId
			}, true);

			FlexibleUICamera.ForceUpdateAll();

			DataPersister.instance.SaveData();

			return true;
		}
	}

	/// <summary>
	/// Seeds _secureRnd from the rng value in the tuning data, replacing any earlier generator.
	/// </summary>
	private static void GotTuningData(TuningData tuningData)
	{
		instance._secureRnd = new UnityRandom(tuningData.rng);
	}

	/// <summary>
	/// Counts a player as paying when at least one purchased SKU is recorded; missing persisted
	/// data or a missing SKU list counts as not paying.
	/// </summary>
	public bool IsPayer()
	{
		if (_pd == null || _pd.purchasedSkus == null)
		{
			return false;
		}
		return _pd.purchasedSkus.Count > 0;
	}

	/// <summary>
	/// Creates the collection on first request so callers never get null while persisted data
	/// exists; without persisted data the result is null.
	/// </summary>
	public GenericKeyValueCollection GetGenericKeyValueCollection()
	{
		if(_pd == null) return null;
		if (_pd.genericKeyValueCollection == null)
		{
			_pd.genericKeyValueCollection = new GenericKeyValueCollection();
		}
		return _pd.genericKeyValueCollection;
	}

	/// <summary>
	/// The centre of the 1024x768 reference space, not of the real screen.
	/// </summary>
	public static Vector3 GetMiddleScreenPosition()
	{
		return new Vector3(512f, 384f, 0);
	}

	private void LateUpdate()
	{
	}

	private void Update()
	{
		if (!_loaded) return;
		
		// Escape follows a priority chain: it is ignored during a UI state transition, then an
		// assigned override callback wins, otherwise the UI manager goes back one step.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (UiManager.instance != null && UiManager.instance._inStateTransition)
			{
				FC.Debug.Log("Brain.Update: UiManager._inStateTransition");
			}
			else if (_escapeKeyOverrideCb != null)
			{
				FC.Debug.Log("Brain.Update: _escapeKeyOverrideCb");
				_escapeKeyOverrideCb();
			}
			else if (UiManager.instance != null)
			{
				FC.Debug.Log("Brain.Update: UiManager.GoBack");
				UiManager.instance.GoBack();
			}
			else
			{
				FC.Debug.Log("Brain.Update: UiManager is null");
			}
		}

		// Space spins only when the UI is in the slot machine state and that machine's object is
		// active in the hierarchy.
		if (Input.GetKeyUp(KeyCode.Space) &&
		    UiManager.instance != null
		    && UiManager.instance._state == UiState.SlotMachine
		    && SlotMachine.instance != null && SlotMachine.instance.gameObject != null && SlotMachine.instance.gameObject.activeInHierarchy)
		{
			UiManager.instance.SpinReels();
		}
	}

	public void CollectMemoryStats(bool startup = false)
	{
		FC.Debug.Log(string.Format("Memory startup stats: {0}", GetMemoryDebugMessage()));
	}

	public string GetMemoryDebugMessage()
	{
		return string.Format("warnings={0:N0}, secondsSinceGameStart={1:N0}, systemMemorySize={2:N0}",
			(DataPersister.instance != null) ? DataPersister.instance._log.memoryWarnings : 0,
			Time.realtimeSinceStartup,
			SystemInfo.systemMemorySize);
	}

	/// <summary>
	/// Resets the persisted warning count once 30 seconds pass with no new warning. The loop
	/// rechecks because each new warning moves the deadline forward; for example, warnings at t=100
	/// and t=110 set the deadline to 140, so the first wait ends at 130 and a second wait runs to
	/// 140.
	/// </summary>
	private IEnumerator ResetMemoryWarning()
	{
		_memoryReset = true;

		while (_resetMemoryWarningTime > 0 && _resetMemoryWarningTime > Time.time)
		{
			yield return new WaitForSeconds(_resetMemoryWarningTime - Time.time);
		}

		if (Time.time >= _resetMemoryWarningTime)
		{
			FC.Debug.Log("ResetMemoryWarning: reset.");
			DataPersister.instance._log.memoryWarnings = 0;
		}

		_memoryReset = false;
	}

    /// <summary>
    /// Ignored until loading is complete. Every warning raises the count, pushes the reset deadline
    /// 30 seconds ahead and unloads assets, and _memoryReset ensures only one reset coroutine runs.
    /// </summary>
    public void ReceivedMemoryWarning(string message)
    {
		if (!Brain.FullyLoaded)
		{
			return;
		}

		DataPersister.instance._log.memoryWarnings++;
		_resetMemoryWarningTime = Time.time + 30f;

		if (!_memoryReset)
		{
			StartCoroutine(ResetMemoryWarning());
		}

		UiManager.instance.UnloadAssets(0, false);

		// Logging, tracking and the console clear are limited to one every 30 seconds, while asset
		// unloading above still runs on every warning.
		if (Time.time < _nextMemoryWarning)
		{
			FC.Debug.Log("ReceivedMemoryWarning: need to wait");
			return;
		}
		_nextMemoryWarning = Time.time + 30f;

		CollectMemoryStats();

		string msg = null;
		string stats = GetMemoryDebugMessage();
		msg = string.Format("ReceivedMemoryWarning !!!!!!!!!!!!!!!: {0}", stats);
		FC.Debug.LogError(msg);

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
		{
			sub1 = TrackingEventSub1.memory_warning,
			cnt = DataPersister.instance._log.memoryWarnings,
			txt_val = stats,
			val = _currentMemory[1] - _startMemory[1]
		}, true);	

		ConsoleLog.instance.Clear(); // clean up between resets
    }

	/// <summary>
	/// Counts the acceptance in the persisted log and uploads a "rate: yes" tracking event.
	/// </summary>
	private void AskForReviewYes()
	{
		DataPersister.instance._log.ratedApp++;

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
		{
			sub1 = TrackingEventSub1.rate,
			sub6 = TrackingEventSub6.yes.ToString(),
			cnt = 1
		}, true);
	}

	/// <summary>
	/// The dialog is suppressed only while a full-screen window is open and, at the same time,
	/// either the coin spew is showing or the slot machine is spinning or finishing a spin; in all
	/// other cases it is shown.
	/// </summary>
	public void ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState dialogState, string internalError,
		Action onOneButtonCb = null, string oneButtonText = null, string genericError = null, string customTitle = null,
		bool stillShowTopBar = false, bool closeFromBlack = false)
	{
		FC.Debug.Log("ShowDownloadingAndErrorDialog: " + dialogState + ", " + internalError);
		if (UiManager.instance != null
			&& UiManager.instance._currentFullScreenWindow != null)
		{
			if (SpewManager.instance != null && SpewManager.instance.Shown())
			{
				return;
			}
			else if (SlotMachine.instance != null && SlotMachine.instance.IsSpinningOrEndOfSpin)
			{
				// spinning
				return;
			}
		}

		DownloadingAndErrorDialog.ShowDialog(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, closeFromBlack);
	}

	/// <summary>
	/// Shows a generic error that uses the same text for the internal and the generic message, with
	/// a single button that defaults to "Retry".
	/// </summary>
	public void ShowGenericErrorMessage(string txt, Action cb = null, string buttonText = "Retry")
	{
		ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.GenericError,
			txt, cb, buttonText, txt);
	}

	/// <summary>
	/// Like the error variant, but in the Info state and with closeFromBlack set to true.
	/// </summary>
	public void ShowGenericInfoMessage(string txt, Action cb = null, string buttonText = "OK",
		string customTitle = "Double Diamond Casino", bool stillShowTopBar=false)
	{
		ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.Info,
			txt, cb, buttonText, txt, customTitle, stillShowTopBar, true);
	}

	#region Iap RELATED
	
	/// <summary>
	/// Each IAP waiter is a single Coroutine handle: its Run method cancels the previous one before
	/// starting a new one, so at most one timeout of each kind is pending.
	/// </summary>
	public void CancelIapFailWaiter()
	{
		if (_iapFailWaiter != null)
		{
			StopCoroutine(_iapFailWaiter);
		}
	}

	public void RunIapFailWaiter(string error)
	{
		CancelIapFailWaiter();
		_iapFailWaiter = StartCoroutine(IapFailWaiter(error));
	}

	/// <summary>
	/// At this point, we've already actually consumed (if a consumable) the iap so we can proceed.
	/// </summary>
	private IEnumerator IapFailWaiter(string error)
	{
		// Waits two seconds before handing the error back to the IAP manager.
		yield return new WaitForSeconds(2);
		IAPManager.instance.AfterFailWait(error);
	}

	public void CancelIapQueryInventoryWaiter()
	{
		if (_iapQueryInvWaiter != null)
		{
			StopCoroutine(_iapQueryInvWaiter);
		}
	}

	public void RunIapQueryInventoryWaiter()
	{
		CancelIapQueryInventoryWaiter();
		_iapQueryInvWaiter = StartCoroutine(IapQueryInventoryWaiter());
	}

	/// <summary>
	/// If not cancelled within 30 seconds, reports the inventory query as failed with a timeout
	/// message.
	/// </summary>
	private IEnumerator IapQueryInventoryWaiter()
	{
		yield return new WaitForSeconds(30f);
		IAPManager.instance.QueryInventoryFailedEvent("Query Inventory timeout.");
	}

	public void CancelIapStoreWaiter()
	{
		if (_iapStoreWaiter != null)
		{
			StopCoroutine(_iapStoreWaiter);
		}
	}

	public void RunIapStoreWaiter()
	{
		CancelIapStoreWaiter();
		_iapStoreWaiter = StartCoroutine(IapStoreWaiter());
	}

	/// <summary>
	/// If not cancelled within 30 seconds, reports the purchase as failed with a store timeout and
	/// code 0.
	/// </summary>
	private IEnumerator IapStoreWaiter()
	{
		yield return new WaitForSeconds(30f);
		IAPManager.instance.PurchaseFailedEvent("Store timeout.", 0);
	}
	#endregion

	/// <summary>
	/// Starts the coroutine by name because StopCoroutine with a string can only stop coroutines
	/// started with that same string, so this restart replaces any pending run.
	/// </summary>
	public void RunSetPromoWaitForBilling(PromoResponse promo)
	{
		StopCoroutine("SetPromoWaitForBilling");
		StartCoroutine("SetPromoWaitForBilling", promo);
	}

	private IEnumerator SetPromoWaitForBilling(PromoResponse promo)
	{
		yield return 0;
	}

	/// <summary>
	/// Only an iterator; the caller must pass it to StartCoroutine, and a null action just ends
	/// after the delay.
	/// </summary>
	public IEnumerator CallWithDelay(Action function, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (function != null)
		{
			function();
		}
	}
}
/// <summary>
/// A System.Random whose base generator and Mersenne Twister receive the same seed, or are both
/// left unseeded by the parameterless constructor.
/// </summary>
public class UnityRandom : System.Random
{
	// The generator the shuffle bags draw from; seeded like this one.
	public NPack.MersenneTwister _rand;

	public UnityRandom() : base()
	{
		_rand = new NPack.MersenneTwister();
	}

	public UnityRandom(int Seed) : base(Seed)
	{
		_rand = new NPack.MersenneTwister(Seed);
	}

	/// <summary>A whole number from min to max, both included (callers pass count - 1 as max).</summary>
	public int Range(int min, int max)
	{
		// Adds 1 to max so the upper bound can itself be drawn; for example, Range(0, 5) yields
		// any value from 0 to 5.
		return _rand.Next(min, max + 1);
	}
}
