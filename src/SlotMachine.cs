using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Awake reads UiManagerSlotMachine with GetComponent, and this attribute makes that component
/// present. The active machine is published through the static instance,
/// Brain.instance._slotMachine and UiManager.instance.
/// </summary>
[RequireComponent(typeof(UiManagerSlotMachine))]
public class SlotMachine : MonoBehaviour
{
	/// <summary>
	/// Symbol sizes used when the theme has no custom icon size. A 4x5 layout keeps this width but
	/// SetupReels replaces the height with 125.
	/// </summary>
	public const float _DEFAULT_SYMBOL_WIDTH = 170;
	public const float _DEFAULT_SYMBOL_HEIGHT = 160;
	/// <summary>
	/// Gap added to each reel's width by GetReelWidth unless the theme supplies a custom padding.
	/// </summary>
	public const float _DEFAULT_REEL_PADDING = 11;
	public const float DEFAULT_PAYLINE_ANIM_TIME = 1.25f;
	/// <summary>
	/// Static, so it is shared by all machines. After a paying spin the auto-spin delay is
	/// PaylineController's pulse count times this value.
	/// </summary>
	public static float _paylineAnimTime = DEFAULT_PAYLINE_ANIM_TIME;

	public const float _noWinAutoSpinDelay = 0.5f;
	public const float _defaultSpinDelay = 0.5f;
	public const float _winAutoSpinDelay = 2.5f;
	public const float _bigWinSpinDelay = 2.5f;

	[System.Serializable] public class ReelsPosition { public SlotReelModel.ReelConfigId _reelConfigId; public Transform[] _positions; }

	/// <summary>
	/// _state becomes Idle once loading finishes, HandlingResults while ReelsHaveStoppedCor runs,
	/// MinigGame while a bonus game is open and FreeSpinsSummary while the free-spins payout is
	/// moved; _inBonusGame tests for MinigGame.
	/// </summary>
	public enum State
	{
		Idle = 0,
		HandlingResults,
		MinigGame,
		FreeSpinsSummary, //in case we have free spins
	}

	/// <summary>
	/// Instantiated five times by CreateReelsAndSymbols, each copy parented under _reelsHolder and
	/// given symbols built from _symbolPrefab.
	/// </summary>
	public SlotReelDistance _reelPrefab;
	public SlotReelSymbol _symbolPrefab;
	public Transform _reelsHolder;

	[Header("Spin tuning")]
	public SlotMachineSpinConfigAsset _defaultSpinConfig;

	[Header("Components")]
	public SymbolCollectionManager _symbolCollectionManagerPrefab;
	public Transform _freeSpinEffectPrefab;
	public SymbolLandAnimation _symbolLandAnimationPrefab;
	public RegularWinMessages _regularWinMessagesPrefab;

	public State _state { get; private set; }
	public SlotMachineThemeConfig _themeConfig { get { return _model._themeConfig; } }
	public string _id { get { return _model._id; } }

	[HideInInspector]
	public Transform _t;
	[HideInInspector]
	public GameObject _go;
	public SlotMachineModel _model { get; set; }
	[HideInInspector]
	public UiManagerSlotMachine _uiManagerSlotMachine;
	[HideInInspector]
	public SlotMachineSpinResolverModel _spinResolver;
	[HideInInspector]
	public SlotMachineSpinConfig _spinConfig = new SlotMachineSpinConfig();
	[HideInInspector]
	public SymbolCollectionManager _symbolCollectionManager;
	/// <summary>
	/// Set inside SpinReelsRoutine once a reel leaves a trigger symbol count one below its winning
	/// threshold; from then on, later reels get longer spin times.
	/// </summary>
	public bool _addSuspense { get; private set; }
	/// <summary>
	/// All reels ever created, including the inactive ones. _reels below holds only the first
	/// _model._numReels of them, in reel order, for the current theme.
	/// </summary>
	List<SlotReelDistance> _reelsPool = new List<SlotReelDistance>();
	[HideInInspector]
	public List<SlotReelDistance> _reels = new List<SlotReelDistance>();
	[HideInInspector]
	public GameObject _themeSpecificUIObject;
	public int _scatterWinCount { get { return _model._scatterWinCount; } }
	[HideInInspector]
	public FCMusicClip _music;
	[HideInInspector]
	public AudioSource _reelSpinSound;
	[HideInInspector]
	public float _symbolWidth = _DEFAULT_SYMBOL_WIDTH;
	[HideInInspector]
	public float _symbolHeight = _DEFAULT_SYMBOL_HEIGHT;
	[HideInInspector]
	public float _reelPadding = _DEFAULT_REEL_PADDING;
	/// <summary>
	/// Pause after the reels stop when the summary contains any win; _delayNoWin is used instead
	/// when there is none and it is above zero.
	/// </summary>
	public float _delayBeforeAnyWin = .25f;
	public SpinTracking _spinTracking = new SpinTracking();
	[HideInInspector]
	public ReelMask _reelMask;
	/// <summary>
	/// One-shot pause. ReelsHaveStoppedCor waits for it once, after publishing results, and then
	/// sets it back to zero.
	/// </summary>
	[HideInInspector]
	public float _processingDelay;
	/// <summary>
	/// Replaces the normal auto-spin delay when the finished spin awarded free spins.
	/// </summary>
	[HideInInspector]
	public float _freeSpinsDelay;
	public float _delayNoWin;
	[HideInInspector]
	public bool _shouldUseScrollingReelBg;
	[HideInInspector]
	public float _reelSymbolPadding;
	[HideInInspector]
	public bool _doThousandSpinSimulations;
	[HideInInspector]
	public int _numberOfSimulations;
	/// <summary>
	/// Static z values taken from reel 0, symbol 0 on the first load and written back into the
	/// position tables on every later load.
	/// </summary>
	public static int _numSymbols;
	public static float _symbolZ1;
	public static float _symbolZ2;
	/// <summary>
	/// Starts as "Lobby", so the first entry into a machine whose id differs sends a change_machine
	/// tracking event with "Lobby" as the previous machine.
	/// </summary>
	string _lastThemeId = "Lobby";
	[HideInInspector]
	public bool _didSpin;
	/// <summary>
	/// True while SpinReelsRoutine waits for _spinLockout to reach zero. SpinReels refuses new
	/// spins during that wait.
	/// </summary>
	[HideInInspector]
	public bool _isWaitingToSpinFromLockout;
	[HideInInspector]
	public bool _isSpinning;
	[HideInInspector]
	public bool _isHandlingEndOfSpin;
	[HideInInspector]
	public bool _isStopping;
	[HideInInspector]
	public bool _isStarting;
	/// <summary>
	/// A stop request that arrives while the reels are still being launched is parked here.
	/// SpinReelsRoutine applies it after its launch loop ends, if _allowForceStop is set.
	/// </summary>
	[HideInInspector]
	public bool _shouldStopAfterStart;
	/// <summary>
	/// Set to the reel count at spin start and decremented by each reel's stop callback; reaching
	/// zero starts end-of-spin handling.
	/// </summary>
	[HideInInspector]
	public int _numReelsSpinning;
	[HideInInspector]
	public bool _isAutoSpinning;
	/// <summary>
	/// A quick stop blocks the next automatic spin unless _forcedQuickStop is also set. Both are
	/// cleared when a new spin starts.
	/// </summary>
	[HideInInspector]
	public bool _didQuickStop;
	[HideInInspector]
	public bool _forcedQuickStop;
	[HideInInspector]
	public bool _editReelMode;
	[HideInInspector]
	public int _bonusGameNumFreeSpins;
	[HideInInspector]
	public int _bonusGameFreeSpins;
	[HideInInspector]
	public int _bonusGameFreeSpinsDone;
	[HideInInspector]
	public bool _doneFreeSpinning;
	[HideInInspector]
	public int _totalFreeSpins;
	[HideInInspector]
	public bool _wasAutoSpinning;
	[HideInInspector]
	public SymbolValue _suspenseSymbol;
	[HideInInspector]
	public bool _suspenseWin;
	/// <summary>
	/// Index of the first reel whose cumulative scatter, bonus or extra count reaches its winning
	/// threshold, or -1. Reels after it are not marked as suspense reels.
	/// </summary>
	[HideInInspector]
	public int _finalSuspenseSymbolReel;
	[HideInInspector]
	public float _spinStartTime;
	[HideInInspector]
	public double _lastFreeSpinPayout;
	/// <summary>
	/// HandleFreeSpins compares this with the model's current free-spin count to detect the start
	/// of free spins (from 0 to more) and a retrigger (the count grows).
	/// </summary>
	[HideInInspector]
	public int _prevNumFreeSpins;
	Transform _currentFreeSpinEffect;
	public SpinResultSummary _lastSpinResultSummary;
	/// <summary>
	/// Updated only when a spin's total payout is above zero, so it keeps the most recent paying
	/// spin while _lastSpinResultSummary follows every spin.
	/// </summary>
	public SpinResultSummary _lastWinResultSummary;
	public List<PaylineResult> _lastPaylineResults;
	[HideInInspector]
	public double _bonusGameWinnings;
	[HideInInspector]
	public bool _stoppedAnimatingSymbols;
	[HideInInspector]
	public SliderOutOfBoosts _sliderFreeSpin;

	/// <summary>
	/// Indexed [reel, visible row] in world space and [reel, every symbol] in local space.
	/// SetupReels sizes both from reel 0, and LoadSlotMachine fills them.
	/// </summary>
	public Vector3[,] _symbolPositions;
	public Vector3[,] _allSymbolPositions;

	[HideInInspector]
	public float _baseUiZ;
	private int _symbolLayer;
	/// <summary>
	/// Set when a spin produced payline results. The next reset before a spin, or BeforeDisable,
	/// restores symbol layers and then clears it.
	/// </summary>
	bool _symbolTagChanged;
	int _symbolHighlightCounter;
	/// <summary>
	/// Counter of outstanding blocks on spinning. SpinReelsRoutine waits frame by frame while it is
	/// above zero, and LoadSlotMachine resets it to zero.
	/// </summary>
	[HideInInspector]
	public int _spinLockout;
	[HideInInspector]
	public bool _loaded;
	[HideInInspector]
	public bool _themeLoaded;
	[HideInInspector]
	public bool _gotBigWin;
	[HideInInspector]
	public AudioSource _suspenseAudioSource;
	/// <summary>
	/// The spin button's transform, taken in Start and used as the origin of coin and tournament
	/// point spews.
	/// </summary>
	Transform _spewCoinsTransform;
	[HideInInspector]
	public TripleJackpotSymbolEffect _tripleJackpotEffect;
	int _bonusSymbolNumber;
	[HideInInspector]
	public bool _simulatorRunning;
	[HideInInspector]
	public bool _simulatorAllRunning;
	public bool _allowAutoSpin = true;
	public bool _allowForceStop = true;
	/// <summary>
	/// True while the end of a spin waits for the coin loop to finish. A spin press in that window
	/// clears it, which ends the wait at once and stops the coin loop.
	/// </summary>
	public bool _waitingForUserInput { get; private set; }

	#region Callbacks
	public event System.Action<int> OnBonusFreeSpinsGiven;
	public event System.Action OnBonusFreeSpinsExit;

	public event System.Action<List<PaylineResult>> OnBeforeSpinResultCalculation;
	public event System.Action<List<PaylineResult>, SpinResultSummary> OnPostProcessSpinResults;
	public event System.Action<List<PaylineResult>, SpinResultSummary> OnAfterSpinResultCalculation;

	/// <summary>
	/// When set, its result can veto a mini-game the spin qualified for.
	/// </summary>
	public event System.Func<bool> ShouldStartMinigame;
	public event System.Action<int> OnStartFreeSpins;
	public event System.Action<int> OnRetriggerFreeSpins;
	/// <summary>
	/// Its coroutine is awaited before free-spin credits are shown, so a handler can hold the flow
	/// while it plays an intro.
	/// </summary>
	public event System.Func<int, IEnumerator> OnStartFreeSpinsBlocking;
	/// <summary>
	/// Each of these is treated as true when unassigned, so the default accent sounds play unless a
	/// handler returns false.
	/// </summary>
	public System.Func<bool> 
		ShouldPlayWinAccents,
		ShouldPlayFreeSpinsWinAccent,
		ShouldPlayBonusGameWinAccent;
	public event System.Action<double> OnEndFreeSpins;
	public event System.Action<double> OnBeforeFreeSpinsSummary;
	public event System.Action<double> OnAfterFreeSpinsSummary;
	public System.Func<SymbolValue, bool> ShouldPlayDefaultSymbolStopSounds;

	public event System.Action OnResetForSpin;
	public event System.Action OnBeforeSpinReels;
	public event System.Action OnSpinStart;
	public event System.Action OnSpinStarted;

	public event System.Action<int> OnReelBounceBack;
	public event System.Action<int> OnReelStop;
	public event System.Action<int> OnReelStopLate;
	public event System.Action OnReelsStopped;
	/// <summary>
	/// Awaited in ReelsHaveStoppedCor before any result processing. Invoking a multicast Func runs
	/// every handler but returns only the last one's IEnumerator, so only that one is started and
	/// awaited.
	/// </summary>
	public event System.Func<IEnumerator> OnReelsStopBlocking;
	public event System.Action OnPayout;
	public System.Func<bool> ShouldPlayWinLineWhooshSound;
	public System.Func<bool> ShouldUseDefaultFreeSpinsEffect;

	public event System.Action OnBeforeDisable;
	public event System.Action OnEarlyLoad;
	public event System.Action OnLoad;
	public event System.Action OnBeforeShowPaylineResults;
	/// <summary>
	/// Awaited right after the payline results are shown, with the same single-awaited-handler
	/// behaviour as OnReelsStopBlocking.
	/// </summary>
	public event System.Func<IEnumerator> OnAfterShowPaylineResultsBlocking;
	public System.Action<MiniGameBase, TreasurePrize> OnEndMinigame;
	public System.Action<int> OnReelSuspense;
	#endregion


	/// <summary>
	/// Set and cleared by BigWinText's sound events. While it is true, ShouldSpinAgain returns
	/// false, and when it clears an automatic spin is tried.
	/// </summary>
	bool _isBigWinSoundActive;

	/// <summary>
	/// Reassigned in Awake and OnEnable, so it points at the machine that was most recently woken
	/// or enabled.
	/// </summary>
	public static SlotMachine instance;

	public RegularWinMessages _regularWinMessages { get; private set; }

	/// <summary>
	/// A null callback is ignored. Removing before adding keeps a repeated registration from firing
	/// twice.
	/// </summary>
	public void AddStartFreeSpinsCallback(System.Action<int> callback)
	{
		if (callback == null) return;

		//remove the callback in case it was already added
		OnStartFreeSpins -= callback;
		// A caller that registers while free spins are already pending is told the current count
		// at once instead of waiting for the next start.
		OnStartFreeSpins += callback;

		//if we are already in free spins, get the info
		if (_model._numFreeSpins > 0) 
			callback(_model._numFreeSpins);
	}

	#region INITIALIZATION
	void Awake()
	{
		// Wiring order matters: the symbol collection manager and the model must exist before
		// CreateReelsAndSymbols, because every reel is given the manager and _model._reelsPool[i].
		instance = this;
		_go = gameObject;
		_t = transform;
		_uiManagerSlotMachine = GetComponent<UiManagerSlotMachine>();
		_symbolCollectionManager = GetComponent<SymbolCollectionManager>();

		// These managers are added at runtime on the same object, so the prefab does not need to
		// carry them.
		_go.AddComponent<BetAmountManager>();
		_go.AddComponent<InformationMessages>();

		// The prefab instance replaces whatever GetComponent returned and is the manager every
		// reel and the model are bound to.
		_symbolCollectionManager = Instantiate(_symbolCollectionManagerPrefab) as SymbolCollectionManager;
		_symbolCollectionManager.transform.parent = _t;
		_symbolCollectionManager.InitModel(this);
		
		if (_symbolLandAnimationPrefab != null)
		{
			SymbolLandAnimation symbolLandAnimation = Instantiate(_symbolLandAnimationPrefab) as SymbolLandAnimation;
			symbolLandAnimation.transform.parent = _t;
		}

		// Gives _spinConfig usable values before any theme is loaded; ApplySpinConfig later
		// overwrites each field with theme or game-wide overrides.
		_spinConfig._spinSpeed = _defaultSpinConfig._config._spinSpeed;
		_spinConfig._spinSpeed4x5 = _defaultSpinConfig._config._spinSpeed4x5;
		_spinConfig._spinSpeed3x3 = _defaultSpinConfig._config._spinSpeed3x3;
		_spinConfig._firstReelSpinTime = _defaultSpinConfig._config._firstReelSpinTime;
		_spinConfig._delayBetweenReelsToStartSpin = _defaultSpinConfig._config._delayBetweenReelsToStartSpin;
		_spinConfig._spinTimeDelta = _defaultSpinConfig._config._spinTimeDelta;
		_spinConfig._suspenseTimeDelta = _defaultSpinConfig._config._suspenseTimeDelta;
		_spinConfig._reelSpeedSuddenStopTuner = _defaultSpinConfig._config._reelSpeedSuddenStopTuner;
		_spinConfig._timeForSuddenStop = _defaultSpinConfig._config._timeForSuddenStop;
		_spinConfig._breathUp = _defaultSpinConfig._config._breathUp;
		_spinConfig._acceleration = _defaultSpinConfig._config._acceleration;
		_spinConfig._midSpin = _defaultSpinConfig._config._midSpin;
		_spinConfig._deceleration = _defaultSpinConfig._config._deceleration;
		_spinConfig._bounceBack = _defaultSpinConfig._config._bounceBack;

		// Brain points at this machine before the model is constructed, and the model constructor
		// receives both Brain and this machine.
		Brain.instance._slotMachine = this;
		_model = new SlotMachineModel(Brain.instance, this);

		_symbolCollectionManager._model._slotMachineModel = _model;

		_spinResolver = _model._spinResolver;

		_loaded = false;
		_themeLoaded = false;
		_isHandlingEndOfSpin = false;
		_isSpinning = false;
		_waitingForUserInput = false;
		_state = State.Idle;
		// Remembered so layers changed for win display can be restored to this layer by
		// ResetSymbolsZ.
		_symbolLayer = Layers.symbolsLayerMask;
		_sliderFreeSpin = SliderOutOfBoosts.instanceFreeSpin;

		UiManager.instance._slotMachine = this;
		UiManager.instance._slotMachineModel = _model;
		UiManager.instance._slotMachineUi = _uiManagerSlotMachine;

		// The reels are built once here; each theme load only activates and positions them.
		CreateReelsAndSymbols();

		// Subscribed only in Awake, so the BigWinText handlers are added once per object.
		BigWinText.instance.OnBigWinSoundStarted += EvtBigWinSoundStarted;
		BigWinText.instance.OnBigWinSoundFinished += EvtBigWinSoundFinished;
	}

	void Start()
	{
		// The machine starts hidden and is activated later when a machine is entered. The
		// resulting OnDisable does nothing because _loaded is still false.
		enabled = false;
		gameObject.SetActive(false);

		_spewCoinsTransform = _uiManagerSlotMachine._spinButton.transform;

		// Optional; without a prefab _regularWinMessages stays null, and the results code checks
		// for that before each use.
		CreateRegularWinMessages();
		LobbyTopBar.instance.AddSlotMachineCallbacks();
	}

#region Create reels and symbols
	void CreateReelsAndSymbols()
	{
		// Creates five reels, the most any layout uses, and binds each to _model._reelsPool[i], so
		// the model must supply at least five reel models. A missing prefab logs an error for each
		// iteration and leaves the pool short.
		ZENLANIX.Debug.Log("Creating reels & Symbols");
		for (int i = 0; i < 5; i++)
		{
			if (_reelPrefab != null)
			{
				var reel = Instantiate(_reelPrefab) as SlotReelDistance;
				_reelsPool.Add(reel);
				reel._t.parent = _reelsHolder;
				reel.gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
				reel._machine = this;
				reel._symbolCollection = _symbolCollectionManager;
				reel._symbolCollectionModel = _symbolCollectionManager._model;
				reel._model = _model._reelsPool[i];
				reel._model._view = reel;
				reel.CreateSymbols(_symbolPrefab);
			}
			else
				ZENLANIX.Debug.LogError("Reel prefab is not set");
		}
	}
#endregion Create reels and symbols

	/// <summary>
	/// This method is called when a new slot machine theme is loaded
	/// </summary>
	public void SetupReels()
	{
		// Runs per theme: it chooses the symbol size, activates the needed reels, sizes the
		// position tables and builds masks. A custom icon size wins; otherwise 3x5 uses 170x160
		// and 4x5 uses 170x125. Any other layout keeps the size from the previous theme.
		ZENLANIX.Debug.Log("Positioning reels and symbols: " + _themeConfig._name);
		if (!_themeConfig._useCustomIconsSize)
		{
			if (_model._reelConfigId == SlotReelModel.ReelConfigId.Config3x5)
			{
				_symbolWidth = _DEFAULT_SYMBOL_WIDTH;
				_symbolHeight = _DEFAULT_SYMBOL_HEIGHT;
			}
			else if (_model._reelConfigId == SlotReelModel.ReelConfigId.Config4x5)
			{
				_symbolWidth = _DEFAULT_SYMBOL_WIDTH;
				_symbolHeight = 500 / 4.0f;// = 125f
			}
		}
		else
		{
			_symbolWidth = _themeConfig._customIconSize.x;
			_symbolHeight = _themeConfig._customIconSize.y;
		}

		// One background button slot per active reel, filled by code outside this method.
		_uiManagerSlotMachine._reelBgButtons = new tk2dButton[_model._numReels];

		// The first _model._numReels pool entries become the active reels and the rest are hidden.
		// For example, a three-reel theme uses pool entries 0 to 2 and deactivates 3 and 4.
		_reels.Clear();
		for (int i = 0; i < _reelsPool.Count; i++)
		{
			SlotReelDistance reel = _reelsPool[i];
			if (i < _model._numReels)
			{
				SlotReelModel reelModel = _model._reels[i];
				_reels.Add(reel);
				reel.gameObject.SetActive(true);
				reel.PositionReelAndSymbols(reelModel);
			}
			else
				reel.gameObject.SetActive(false);
		}

		// Both tables take their second dimension from reel 0, so every active reel is assumed to
		// have the same symbol counts, and at least one reel must be active.
		_symbolPositions = new Vector3[_model._numReels, _reels[0]._model._numSymbolsVisible];
		_allSymbolPositions = new Vector3[_model._numReels, _reels[0]._model._numSymbols];

		CreateReelMasks();
	}

	void CreateReelMasks()
	{
		// Each mask defaults to the unpadded symbol width by the height of the visible rows. A
		// theme with a custom mask size replaces both values together.
		for (int i = 0; i < _reels.Count; i++)
		{
			float maskWidth = GetReelWidthNoPadding();
			float maskHeight = GetReelHeight();

			if (_themeConfig && _themeConfig._useCustomReelMaskSize)
			{
				maskWidth = _themeConfig._customReelMaskSize.x;
				maskHeight = _themeConfig._customReelMaskSize.y;
			}

			_reels[i].CreateReelMask(maskWidth, maskHeight);
		}
	}
	
	void CreateRegularWinMessages()
	{
		if (_regularWinMessagesPrefab != null)
			_regularWinMessages = Instantiate(_regularWinMessagesPrefab);
	}

	/// <summary>
	/// Loads the slot machine.
	/// This method is called when the slot machine first loads up. 
	/// </summary>
	public void LoadSlotMachine()
	{
		// _themeLoaded stays false until WaitForLoaded finishes one frame later.
		_themeLoaded = false;
		float screenWidth = Brain._screenWidth;
		// Four padded reels plus one unpadded reel plus 4; with the defaults that is 181*4 + 170 +
		// 4 = 898.
		float slotMachineReelsWidth = GetReelWidth() * 4 + GetReelWidthNoPadding() + 4;

		//check for tournament and offset reels
		bool isTournamentEvent = TournamentDataManager.instance.TournamentForThemeExists(_id);
		bool isProgressiveTournament = TournamentDataManager.instance.TryGetProgressiveTournament(_id) != null;

		// Tournament layout applies only to non-progressive tournaments: the tournament container
		// is shown and the reels moved to the tournament position when a tournament exists for
		// this id, otherwise the normal position is used.
		if (TournamentGameUiFCE.instance != null && !isProgressiveTournament)
		{
			var dragContainer = TournamentGameUiFCE.instance._tournamentParent;
			if (dragContainer != null)
			{
				dragContainer.gameObject.SetActive(isTournamentEvent);
				_reelsHolder.localPosition = isTournamentEvent ? TournamentGameUiFCE.instance._tournamentReelsPos : TournamentGameUiFCE.instance._normalReelPos;
			}
		}

		for (int iReel = 0; iReel < _reels.Count; iReel++)
		{
			SlotReelDistance reel = _reels[iReel];
			SlotReelSymbol[] symbolsArray = reel.GetVisibleSymbolHolders();

			for (int iSymbol = 0; iSymbol < symbolsArray.Length; iSymbol++)
			{
				if (symbolsArray[iSymbol] == null)
					ZENLANIX.Debug.LogError("Symbol is null " + iSymbol + " reel " + iReel);
				_symbolPositions[iReel, iSymbol] = symbolsArray[iSymbol]._t.position;
				// On reloads, the z value captured on the first load replaces the live one.
				if (_loaded)
					_symbolPositions[iReel, iSymbol].z = _symbolZ1;
			}

			for (int iSymbol = 0; iSymbol < reel._symbolsList.Length; iSymbol++)
			{
				_allSymbolPositions[iReel, iSymbol] = reel._symbolsList[iSymbol]._t.localPosition;
				if (_loaded)
					_allSymbolPositions[iReel, iSymbol].z = _symbolZ2;
				_allSymbolPositions[iReel, iSymbol].z = 0;
			}
		}

		// First load only: capture the reference z values and subscribe to every pooled reel's
		// events. Doing this again would add duplicate handlers and count each reel stop twice.
		// OnDisable leaves _loaded true, so reloads skip this block.
		if (!_loaded)
		{
			_symbolZ1 = _symbolPositions[0, 0].z;
			_symbolZ2 = _allSymbolPositions[0, 0].z;

			for (int i = 0; i < _reelsPool.Count; i++)
			{
				SlotReelDistance r = _reelsPool[i];
				// Inactive pooled reels are subscribed too, so a later theme that activates more
				// reels still gets their stop and bounce callbacks.
				r._reelHasStopped += ReelHasStopped;
				r._reelBounceBack += ReelBounceBack;
			}
		}
		// Tuning is re-resolved per theme because each theme can carry its own overrides.
		ApplySpinConfig(_themeConfig);
		_spinLockout = 0;
		_didSpin = false;


		// Fires before the theme-specific UI object is created and one frame before OnLoad.
		if (OnEarlyLoad != null)
			OnEarlyLoad();

		if (_themeConfig._themeSpecificUIObjectPrefab != null)
		{
			_themeSpecificUIObject = Instantiate(_themeConfig._themeSpecificUIObjectPrefab) as GameObject;
			_themeSpecificUIObject.transform.parent = this.transform;
		}

		var uiSlot = UiManager.instance._slotMachineUi;
		// Deactivating and reactivating the spin button makes Unity run its OnDisable and OnEnable
		// again.
		if (uiSlot._spinButton != null)
 		{
 			uiSlot._spinButton.gameObject.SetActive(false);
 			uiSlot._spinButton.gameObject.SetActive(true);
 		}

 		if (uiSlot._spinButtonCanvas != null)
		{
			uiSlot._spinButtonCanvas.overrideSorting = true;
			uiSlot._spinButtonCanvas.sortingLayerName = "Default";
			uiSlot._spinButtonCanvas.sortingOrder = 1;
		}

		// Tablet layout in a non-progressive tournament squashes the reels to 94% height and
		// raises them 13 units; OnDisable resets the scale to one.
		if (GameLoadingManager._tabletSlotMachine && isTournamentEvent && !isProgressiveTournament)
		{
			_reelsHolder.localScale = new Vector3(1, .94f, 1);
			_reelsHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 13);
		}

		// The rest of loading waits for the end of the frame.
		StartCoroutine(WaitForLoaded());
	}

	public void ShowNoBetSlider()
	{
		SliderOutOfBoosts.instanceNoBetChange.Show();
	}

	private IEnumerator WaitForLoaded()
	{
		// Waits for the end of the current frame before the machine is marked loaded and set to
		// Idle.
		yield return new WaitForEndOfFrame();

		_loaded = true;
		_state = State.Idle;

		// Records the machine's z position at load time as the base z for UI.
		_baseUiZ = _t.position.z;

		UiManager.instance.SetSlotMachineButtonStatus(false, true);

		// Paired with the removal in OnDisable, so the payline controller calls back only while a
		// loaded machine is enabled.
		PaylineController.instance.AddDoneShowingResultsCallback(PaylineResultsDone, false);

		// Removing before adding keeps repeated loads from registering the handler twice.
		DataPersister.instance.RemoveOnDataLoadedCallback(DataPersisterOnDataLoaded);
		DataPersister.instance.AddOnDataLoadedCallback(DataPersisterOnDataLoaded);

		// No drag handler in edit mode or in classic mode.
		if (!_editReelMode && !GameSettings.instance._isClassic)
			UiManager.instance.SetupReelDragHandler();

		if (OnLoad != null)
			OnLoad();
		
		UILobby.instance._startPlayingAfterJump = false;

		ZENLANIX.Debug.Log("SlotMachine.LoadSlotMachine: done! " + _id);
		_themeLoaded = true;
	}

	void ApplySpinConfig(SlotMachineThemeConfig themeConfig)
	{
		// Every field is resolved the same way: the theme's value if its override flag is set,
		// else the game-wide value if its flag is set, else the default asset. For example, if the
		// theme does not override spin speed but game settings do, the game setting wins. Null
		// theme or game-wide configs are skipped; themeConfig itself must be non-null.
		var themeSpec = themeConfig._spinConfig;
		var gameSettings = GameSettings.instance._spinConfig;
		var defSc = _defaultSpinConfig;


		float spinSpeed = defSc._config._spinSpeed;
		if(themeSpec != null && themeSpec._overrides._spinSpeed)
			spinSpeed = themeSpec._config._spinSpeed;
		else if(gameSettings != null && gameSettings._overrides._spinSpeed)
			spinSpeed = gameSettings._config._spinSpeed;
		_spinConfig._spinSpeed = spinSpeed;

		float spinSpeed4x5 = defSc._config._spinSpeed4x5;
		if(themeSpec != null && themeSpec._overrides._spinSpeed4x5)
			spinSpeed4x5 = themeSpec._config._spinSpeed4x5;
		else if(gameSettings != null && gameSettings._overrides._spinSpeed4x5)
			spinSpeed4x5 = gameSettings._config._spinSpeed4x5;
		_spinConfig._spinSpeed4x5 = spinSpeed4x5;
		
		float spinSpeed3x3 = defSc._config._spinSpeed3x3;
		if(themeSpec != null && themeSpec._overrides._spinSpeed3x3)
			spinSpeed3x3 = themeSpec._config._spinSpeed3x3;
		else if(gameSettings != null && gameSettings._overrides._spinSpeed3x3)
			spinSpeed3x3 = gameSettings._config._spinSpeed3x3;
		_spinConfig._spinSpeed3x3 = spinSpeed3x3;

		float firstReelSpinTime = defSc._config._firstReelSpinTime;
		if(themeSpec != null && themeSpec._overrides._firstReelSpinTime)
			firstReelSpinTime = themeSpec._config._firstReelSpinTime;
		else if(gameSettings != null && gameSettings._overrides._firstReelSpinTime)
			firstReelSpinTime = gameSettings._config._firstReelSpinTime;
		_spinConfig._firstReelSpinTime = firstReelSpinTime;
		
		float delayBeforeFirstReelsStartSpin = defSc._config._delayBeforeFirstReelStartSpin;
		if(themeSpec != null && themeSpec._overrides._delayBeforeFirstReelStartSpin)
			delayBeforeFirstReelsStartSpin = themeSpec._config._delayBeforeFirstReelStartSpin;
		else if(gameSettings != null && gameSettings._overrides._delayBeforeFirstReelStartSpin)
			delayBeforeFirstReelsStartSpin = gameSettings._config._delayBeforeFirstReelStartSpin;
		_spinConfig._delayBeforeFirstReelStartSpin = delayBeforeFirstReelsStartSpin;

		float delayBetweenReelsToStartSpin = defSc._config._delayBetweenReelsToStartSpin;
		if(themeSpec != null && themeSpec._overrides._delayBetweenReelsToStartSpin)
			delayBetweenReelsToStartSpin = themeSpec._config._delayBetweenReelsToStartSpin;
		else if(gameSettings != null && gameSettings._overrides._delayBetweenReelsToStartSpin)
			delayBetweenReelsToStartSpin = gameSettings._config._delayBetweenReelsToStartSpin;
		_spinConfig._delayBetweenReelsToStartSpin = delayBetweenReelsToStartSpin;

		float spinTimeDelta = defSc._config._spinTimeDelta;
		if(themeSpec != null && themeSpec._overrides._spinTimeDelta)
			spinTimeDelta = themeSpec._config._spinTimeDelta;
		else if(gameSettings != null && gameSettings._overrides._spinTimeDelta)
			spinTimeDelta = gameSettings._config._spinTimeDelta;
		_spinConfig._spinTimeDelta = spinTimeDelta;

		float suspenseTimeDelta = defSc._config._suspenseTimeDelta;
		if(themeSpec != null && themeSpec._overrides._suspenseTimeDelta)
			suspenseTimeDelta = themeSpec._config._suspenseTimeDelta;
		else if(gameSettings != null && gameSettings._overrides._suspenseTimeDelta)
			suspenseTimeDelta = gameSettings._config._suspenseTimeDelta;
		_spinConfig._suspenseTimeDelta = suspenseTimeDelta;

		// Arrays and the curve config objects are reference types, so _spinConfig shares them with
		// the source asset and any runtime edit to them changes the asset's data as well.
		float[] suspenseReelMultiplier = defSc._config._suspenseReelMultiplier;
		if(themeSpec != null && themeSpec._overrides._suspenseReelMultiplier)
			suspenseReelMultiplier = themeSpec._config._suspenseReelMultiplier;
		else if(gameSettings != null && gameSettings._overrides._suspenseReelMultiplier)
			suspenseReelMultiplier = gameSettings._config._suspenseReelMultiplier;
		_spinConfig._suspenseReelMultiplier = suspenseReelMultiplier;

		int reelSpeedSuddenStopTuner = defSc._config._reelSpeedSuddenStopTuner;
		if(themeSpec != null && themeSpec._overrides._reelSpeedSuddenStopTuner)
			reelSpeedSuddenStopTuner = themeSpec._config._reelSpeedSuddenStopTuner;
		else if(gameSettings != null && gameSettings._overrides._reelSpeedSuddenStopTuner)
			reelSpeedSuddenStopTuner = gameSettings._config._reelSpeedSuddenStopTuner;
		_spinConfig._reelSpeedSuddenStopTuner = reelSpeedSuddenStopTuner;

		float timeForSuddenStop = defSc._config._timeForSuddenStop;
		if(themeSpec != null && themeSpec._overrides._timeForSuddenStop)
			timeForSuddenStop = themeSpec._config._timeForSuddenStop;
		else if(gameSettings != null && gameSettings._overrides._timeForSuddenStop)
			timeForSuddenStop = gameSettings._config._timeForSuddenStop;
		_spinConfig._timeForSuddenStop = timeForSuddenStop;

		BreathUpConfig breathUp = defSc._config._breathUp;
		if(themeSpec != null && themeSpec._overrides._breathUp)
			breathUp = themeSpec._config._breathUp;
		else if(gameSettings != null && gameSettings._overrides._breathUp)
			breathUp = gameSettings._config._breathUp;
		_spinConfig._breathUp = breathUp;

		AccelerationConfig acceleration = defSc._config._acceleration;
		if(themeSpec != null && themeSpec._overrides._acceleration)
			acceleration = themeSpec._config._acceleration;
		else if(gameSettings != null && gameSettings._overrides._acceleration)
			acceleration = gameSettings._config._acceleration;
		_spinConfig._acceleration = acceleration;

		MidSpinConfig midSpin = defSc._config._midSpin;
		if(themeSpec != null && themeSpec._overrides._midSpin)
			midSpin = themeSpec._config._midSpin;
		else if(gameSettings != null && gameSettings._overrides._midSpin)
			midSpin = gameSettings._config._midSpin;
		_spinConfig._midSpin = midSpin;

		DecelerationConfig deceleration = defSc._config._deceleration;
		if(themeSpec != null && themeSpec._overrides._deceleration)
			deceleration = themeSpec._config._deceleration;
		else if(gameSettings != null && gameSettings._overrides._deceleration)
			deceleration = gameSettings._config._deceleration;
		_spinConfig._deceleration = deceleration;

		BounceBackConfig bounceBack = defSc._config._bounceBack;
		if(themeSpec != null && themeSpec._overrides._bounceBack)
			bounceBack = themeSpec._config._bounceBack;
		else if(gameSettings != null && gameSettings._overrides._bounceBack)
			bounceBack = gameSettings._config._bounceBack;
		_spinConfig._bounceBack = bounceBack;
	}

	void DataPersisterOnDataLoaded(PersistedData data)
	{
		// On first use the bet table is created with a "0" entry of 2. A machine without an entry
		// starts at bet index 0.
		if (DataPersister.instance._log.betAmounts == null)
		{
			DataPersister.instance._log.betAmounts = new Dictionary<string, int>();
			DataPersister.instance._log.betAmounts.Add("0", 2);
		}

		if (!DataPersister.instance._log.betAmounts.ContainsKey(_id))
			DataPersister.instance._log.betAmounts.Add(_id, 0);

		_model._currentBetAmountIndex = DataPersister.instance._log.betAmounts[_id];

		// ChangeBetIndex(0) keeps the index and re-snaps the displayed bet to that index's amount,
		// but only while the machine is active.
		if (gameObject.activeInHierarchy)
			ChangeBetIndex(0);
	}

	#endregion INITIALIZATION
	#region CLASSES

	[System.Serializable]
	public class BreathUpConfig
	{
		/// <summary>
		/// Default: a linear curve from 0 down to -1, 0.2 seconds, 0.5 symbols.
		/// </summary>
		public AnimationCurve _curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, -1.0f);
		public float _time = 0.2f;
		public float _symbolsCount = 0.5f;
	}

	[System.Serializable] 
	public class AccelerationConfig
	{
		/// <summary>
		/// Default: a linear curve from 0 to 1, 0.1 seconds, 2 symbols.
		/// </summary>
		public AnimationCurve _curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
		public float _time = 0.1f;
		public float _symbolsCount = 2;
	}

	[System.Serializable]
	public class DecelerationConfig
	{
		/// <summary>
		/// Same defaults as AccelerationConfig.
		/// </summary>
		public AnimationCurve _curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
		public float _time = 0.1f;
		public float _symbolsCount = 2;
	}

	[System.Serializable]
	public class MidSpinConfig
	{
		public AnimationCurve _curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	}

	[System.Serializable]
	public class BounceBackConfig
	{
		/// <summary>
		/// Default curve is flat at 0, with 1 second for a normal stop and 0.1 seconds for a sudden
		/// stop.
		/// </summary>
		public AnimationCurve _curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 0.0f);
		public float _time = 1.0f;
		public float _timeSuddenStop = 0.1f;
		public float _symbolsCount = 2;

	}
	#endregion CLASSES
	#region ENABLE / DISABLE

	void OnEnable()
	{
		// Re-claims the static instance, since another machine may have taken it while this one
		// was disabled.
		instance = this;
		_t = transform;

		//these should not be needed but sometimes you hit these buttons and disable the machine and they stay as you left them
		_isHandlingEndOfSpin = false;
		_isSpinning = false;

		// SetAutoSpin(false) also restores the screen sleep timeout and the auto-spin label.
		SetAutoSpin(false);

		// On the first activation OnEnable runs after Awake, so _model already exists here.
		_model.DisableFreeSpinMode();
	}


	/// <summary>
	/// This method is called when the players selects a machine. 
	/// </summary>
	public void SlotMachineIsEntered()
	{
		// Spin tracking restarts on each entry. The change_machine event is sent only when the id
		// differs from the last machine entered.
		_spinTracking.Reset();

		if (_id != _lastThemeId)
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.change_machine) 
			{
				previous_machine = _lastThemeId
			});
		}

		_lastThemeId = _id;

		UiManager.instance.TryShowEnteringHelp();
	}

	void OnDisable()
	{
		// Nothing is torn down before the first successful load, including the deactivation in
		// Start. _loaded is not cleared here, so the next LoadSlotMachine takes the reload path.
		if (_loaded)
		{
			if (ConsoleLog.instance != null)
			{
				ZENLANIX.Debug.Log("OnDisable: " + _id + " => " + _model._currentBetAmountIndex);
				// The bet index is saved only when ConsoleLog.instance exists.
				SaveData();
			}

			//not sure why we should have to do this...
			if(PaylineController.instance != null)
				PaylineController.instance.RemoveDoneShowingResultsCallback(PaylineResultsDone);

			if (_tripleJackpotEffect != null)
			{
				Destroy(_tripleJackpotEffect.gameObject);
				_tripleJackpotEffect = null;
			}

			// Symbol pools are destroyed on every disable, so they must be rebuilt by whatever
			// loads the next machine.
			SymbolPoolManager.DestroyPools();

			_reelsHolder.localScale = Vector3.one;
			_model.UnloadSlotMachine();
		}
	}

	/// <summary>
	/// Game literally exits to lobby
	/// <para> This is the only relative place that should be called from that has any sense  </para>
	/// </summary>
	public void SaveData()
	{
		// Writes the current bet index under this machine's id, adding the key if missing. If any
		// link in the chain is null or the machine is not loaded, it only logs.
		if (_loaded && DataPersister.instance != null && DataPersister.instance._log != null && DataPersister.instance._log.betAmounts != null)
		{
			if (!DataPersister.instance._log.betAmounts.ContainsKey(_id))
				DataPersister.instance._log.betAmounts.Add(_id, 0);

			DataPersister.instance._log.betAmounts[_id] = _model._currentBetAmountIndex;
		}
		else
		{
			ZENLANIX.Debug.Log("SlotMachine: not saving because something is null");
		}
	}

	/// <summary>
	/// This method is called when we export to tournament
	/// </summary>
	public void BeforeDisable()
	{
		// Returns early when the object is already inactive, so repeated calls do nothing.
		if (!gameObject.activeInHierarchy)
		{
			//some error case, there seems to be a scenario wheren this method is called multiple times.
			return;
		}

		// Passing z 0 restores only the symbol layers, since the z translation is relative.
		if (_symbolTagChanged)
		{
			_symbolTagChanged = false;
			SetSymbolsTagAndZ(_symbolLayer, 0);
		}

		// Sends the pending spin tracking with the reason "slot machine disabled" and starts a new
		// record.
		_spinTracking.SendAndReset("slot machine disabled");

		//stop the cospew
		SpewManager.instance.StopCoinsLoop();

		if (OffScreenCameras.instance != null)
			OffScreenCameras.instance.CleanAnimations();

		if (OnBeforeDisable != null)
			OnBeforeDisable();
	}
	#endregion ENABLE / DISABLE
	#region GENERIC

	public void OnPause()
	{
		if (_spinTracking != null)
			_spinTracking.SendAndReset("game paused");
	}

	/// <summary>
	/// Padded width of one reel, for example 170 + 11 = 181 with the defaults.
	/// </summary>
	public float GetReelWidth()
	{
		return _symbolWidth + GetReelPadding();
	}

	public float GetReelHeight()
	{
		// Height of the visible window, taken from reel 0: with 160 high symbols, no symbol
		// padding and 3 visible rows this gives 480.
		return (_symbolHeight + _reelSymbolPadding) * _reels[0]._model._numSymbolsVisible;
	}

	public float GetReelWidthNoPadding()
	{
		return _symbolWidth;
	}

	public float GetReelPadding()
	{
		// A theme's custom padding replaces _reelPadding entirely instead of adding to it.
		if (_themeConfig != null && _themeConfig._useCustomReelPadding)
		{
			return _themeConfig._customReelPadding;
		}
		return _reelPadding;
	}

	#endregion GENERIC
	#region BUTTON INPUTS

	/// <summary>
	/// This method is closely tired with SetAutoSpinButtonText
	/// </summary>
	/// <param name="status"></param>
	public void SetAutoSpin(bool status)
	{
		if (_isAutoSpinning != status)
			ZENLANIX.Debug.Log("auto spin: " + status);

		// Other code sets _isAutoSpinning directly, bypassing the sleep and label updates below.
		_isAutoSpinning = status;

		// if we set auto-spin when already handling the end of spin, automatically start spinning again
		if (_isHandlingEndOfSpin && status)
			_didQuickStop = false;

		// The screen stays awake while auto-spinning or free spinning.
		Screen.sleepTimeout = _isAutoSpinning || _model._isFreeSpinning ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;

		// During free spins the label keeps whatever the free-spin UI set.
		if (_uiManagerSlotMachine._autospinLabel != null && !_model._isFreeSpinning)
		{
			_uiManagerSlotMachine._autospinLabel.text = GetSpinButtonSubText();
		}
	}

	public string GetSpinButtonSubText()
	{
		return _isAutoSpinning ? "Push to Stop" : "Hold for Auto Spin";
	}

	public void SpinReels(bool alsoStopReels = true)
	{
		// Set before any checks, so it is true even when the request is refused.
		_didSpin = true;
		// Checks run in priority order: missing tuning data, a lockout wait or end-of-spin
		// handling, a pending newer save, idle (start spinning), then already spinning (quick
		// stop, unless alsoStopReels is false).
		bool isTuningDataDownlaoding = !TuningDataManager.instance._tuningDataDownloaded;
		if (isTuningDataDownlaoding)
		{
			ZENLANIX.Debug.Log("not spinning: waiting for tuning data");
			Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "trying to spin without tuning data");
		}
		else if (_isWaitingToSpinFromLockout || _isHandlingEndOfSpin)
		{
			// A press during end-of-spin does not start a spin, but it cancels the wait for the
			// coin loop in ReelsHaveStoppedCor and stops that loop.
			if (_waitingForUserInput)
			{
				_waitingForUserInput = false;
				if (SpewManager.instance._coinsLoopRunning)
					SpewManager.instance.StopCoinsLoop();
			}

			ZENLANIX.Debug.Log("not spinning: _isWaitingToSpinFromLockout(" + _isWaitingToSpinFromLockout + ") _isHandlingEndOfSpin(" + _isHandlingEndOfSpin + ")");
		}
		else if (UiManager.instance._getNewestSave)
		{
			ZENLANIX.Debug.Log("not spinning: get newest save");
			UiManager.instance.ShowLobby();
		}
		else if (!_isSpinning)
		{
			StartCoroutine(SpinReelsRoutine());
		}
		else if (alsoStopReels)
		{
			ZENLANIX.Debug.Log("not spinning: stopping reels instead because we're already spinning.");
			StopReels(true);
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		}
		else
			ZENLANIX.Debug.Log("not spinning: everything failed");

		// Runs on every path, including refused spins.
		SpewManager.instance.StopCoinLoopAudio();
	}
	public void BetMax()
	{
		ChangeBetIndexToMaxAffordable();
	}

	public void BetIncrease()
	{
		ChangeBetIndex(1);
	}

	public void BetDecrease()
	{
		ChangeBetIndex(-1);
	}

	public void BetCycle()
	{
		// Passes dropToLowestIfOutOfRange, so the model can wrap to the lowest bet instead of
		// stopping at the top.
		ChangeBetIndex(1, true);
	}

    #endregion BUTTON INPUTS
    #region ADMIN TOOLS
	
	public static void SetSlotMachineDebugText(string text)
	{
		// Writes only when a machine exists and its debug text object is active.
		if (instance != null && instance._uiManagerSlotMachine._debugText != null && instance._uiManagerSlotMachine._debugText.gameObject.activeInHierarchy)
		{
			instance._uiManagerSlotMachine._debugText.text = text;
		}
	}

	public bool SetReelEditMode()
	{
		// Toggles the mode and adds or removes the edit button events on each active reel.
		// Entering removes the drag handler; leaving does not add it back here.
		_editReelMode = !_editReelMode;
		foreach (var reel in _reels)
		{
			if (_editReelMode)
			{
				reel.AddButtonEvents();
			}
			else
			{
				reel.RemoveButtonEvents();
			}
		}
		if (_editReelMode)
			UiManager.instance.RemoveDragHandler();

		return _editReelMode;
	}

	#endregion ADMIN TOOLS
	#region SET BET AMOUNT
	
	private void SetBetButtonsNormal()
	{
		// All three buttons are un-greyed first, then plus is greyed at the highest index and
		// minus at index 0. Max bet is not greyed here.
		UiManager.instance.SetBetPlusGrey(false);
		UiManager.instance.SetBetMinusGrey(false);
		UiManager.instance.SetMaxBetGrey(false);
		if (_model.IsMaxBetIndex())
			UiManager.instance.SetBetPlusGrey(true);
		if (_model._currentBetAmountIndex == 0)
			UiManager.instance.SetBetMinusGrey(true);
	}

	public void ChangeBetIndex(int amt, bool dropToLowestIfOutOfRange = false)
	{
		//do not change bet if free spinning
		if (_model._numFreeSpins > 0)
			return;

		// THIS MAY LOOK STRANGE BUT THIS WAY IT ALWAYS SNAPS TO THE AVAILABLE BET AMOUNT ON PRESSING + OR -
		double credits = CreditBalance.instanceBetAmount.GetCredits();

		// Ignored during free spins. The bet display is corrected by the difference between the
		// new amount and the credits it currently shows, so it lands exactly on the new bet; for
		// example a display of 100 and a new bet of 250 adds 150.
		_model._currentBetAmountIndex += amt;
		// The model resolves the amount after the index moves; with dropToLowestIfOutOfRange set
		// it may fall back to the lowest bet.
		double betAmount = _model.GetBetAmount(dropToLowestIfOutOfRange);

		CreditBalance.instanceBetAmount.AddCredits(betAmount - credits, true, false, CreditBalanceModel.Giver.Normal);

		// Check
		CheckForOutOfCoins();

		SetBetButtonsNormal();
	}

	public void ChangeBetIndexToMaxAffordable()
	{
		//do not change bet if free spinning
		if (_model._numFreeSpins > 0)
			return;

		// THIS MAY LOOK STRANGE BUT THIS WAY IT ALWAYS SNAPS TO THE AVAILABLE BET AMOUNT ON PRESSING + OR -
		double credits = CreditBalance.instanceBetAmount.GetCredits();
		// Scans from the highest bet down and keeps the first index the coin balance covers. For
		// bets 10, 50 and 100 with 75 coins it picks index 1. If nothing is affordable, nothing
		// changes.
		int betIndex = -1;
		for (int i = _model._betAmounts.Length - 1; i >= 0; i--)
		{
			var targetBet = _model.GetBetAmountForIndex(i);
			if (_model._data.numCoins >= targetBet)
			{
				betIndex = i;
				break;
			}		
		}

		if (betIndex != -1)
		{
			_model._currentBetAmountIndex = betIndex;
			double betAmount = _model.GetBetAmount();
			CreditBalance.instanceBetAmount.AddCredits(betAmount - credits, true, false, CreditBalanceModel.Giver.Normal);

			CheckForOutOfCoins();
			SetBetButtonsNormal();
		}
	}

	public void AdjustCurrentBetIndex()
	{
		// Targets a bet just below a tenth of total credits, but only moves when that tenth is
		// larger than the current bet.
		double currentBetAmount = _model.GetBetAmount();
		double tenPercentCoin = CreditBalance.instanceTotalCredits.GetCredits() / 10;

		if(tenPercentCoin > currentBetAmount)
		{
			int newBetIndex = -1;
			// The loop stops at the first raw _betAmounts entry that is not below the tenth and
			// takes the index before it; if every entry is below, the last index is used. With
			// 4000 credits the tenth is 400, and bets 10, 50, 100, 500 give index 2.
			for(int i = 0; i < _model._betAmounts.Length; i++)
			{
				if(tenPercentCoin > _model._betAmounts[i])
				{
					if(i == _model._betAmounts.Length - 1 )
					{
						newBetIndex = i;
					}
				}
				else
				{
					newBetIndex = i - 1;
					break;
				}
			}
			
			// The target index becomes a relative step for ChangeBetIndex. When even the first
			// entry is not below the tenth, ChangeBetIndex(0) only re-snaps the display.
			if(newBetIndex != -1)
			{
				int diffIndex = newBetIndex - _model._currentBetAmountIndex;
				ChangeBetIndex(diffIndex);
			}
			else
			{
				ChangeBetIndex(0);
			}
		}
		else
		{
			ChangeBetIndex(0);
		}
	}

    #endregion SET BET AMOUNT
    #region REELS SPINNING
	void StopReels(bool isSuddenStop)
	{
		// A second stop while one is in progress is ignored.
		if (_isStopping)
		{
			return;
		}

		// While reels are still launching, the stop is deferred to the end of the launch loop.
		if (_isStarting)
		{
			_shouldStopAfterStart = true;
			return;
		}

		_isStopping = true;

		ZENLANIX.Debug.Log("stopping all slot machine coroutines");
		// Stops every coroutine on this component, including pending spin-again, save and spin
		// routines, before the stop routine starts.
		StopAllCoroutines();
		StartCoroutine(StopReelsRoutine(isSuddenStop));

		if (_reelSpinSound != null)
		{
			// The spin loop sound fades over half a second, and the reference is dropped so
			// ReelsHaveStoppedCor does not fade it again.
			AudioPlayer.instance.FadeAudioSource(_reelSpinSound, 0.5f, 0, 0, false);
			_reelSpinSound = null;
		}
	}
	
	IEnumerator StopReelsRoutine(bool isSuddenStop)
	{
		// A sudden stop marks the quick stop, turns off auto-spin and stops every reel at once.
		if (isSuddenStop)
		{
			_didQuickStop = true;
			SetAutoSpin(false);
			foreach (var reel in _reels)
				reel.StopSpin(isSuddenStop);
			yield break;
		}

		// A normal stop waits the first reel's time and then stops reels one delta apart; with 1.0
		// and 0.2, five reels stop at 1.0, 1.2, 1.4, 1.6 and 1.8 seconds, with no wait after the
		// last.
		float reelStopDelay = _spinConfig._spinTimeDelta;
		yield return new WaitForSeconds(_spinConfig._firstReelSpinTime);

		for (int i = 0; i < _reels.Count; i++)
		{
			SlotReelDistance reel = _reels[i];
			reel.StopSpin(isSuddenStop);
			if (i < _reels.Count - 1)
				yield return new WaitForSeconds(reelStopDelay);
		}
	}
	#endregion REELS SPINNING

	public void SetSymbolsTagAndZ(int layer, float z)
	{
		for (int x = 0; x < _model._numReels; x++)
		{
			// Visible rows are 1-based in GetSymbolForPosition, hence i + 1.
			int count = _reels[x]._model._numSymbolsVisible;
			for (int i = 0; i < count; i++)
			{
				SlotReelSymbol symbol = GetSymbolForPosition(x, i + 1);
				SetSymbolLayerAndZ(symbol, layer, z);
			}
		}
	}
	
	public void SetSymbolLayerAndZ(SlotReelSymbol symbol, int layer, float z)
	{
		symbol._sprite.gameObject.layer = layer;
		symbol._text.gameObject.layer = layer;
		// Translate is relative, so repeated calls keep moving the symbol. ResetSymbolLayerAndZ
		// restores z from _finalPos instead of undoing the offset.
		symbol._t.Translate(0, 0, z, Space.Self);
		symbol._symbolTagChanged = true;
		symbol._animationSprite.gameObject.layer = layer;
	}
	
	void ResetSymbolsZ(int layer)
	{
		for (int x = 0; x < _model._numReels; x++)
		{
			SlotReelDistance reel = _reels[x];
			// Covers every symbol on the reel, not just the visible ones, and re-enables their
			// animations.
			int count = reel._model._numSymbols;
			for (int i = 0; i < count; i++)
			{
				SlotReelSymbol symbol = reel._symbolsList[i];
				ResetSymbolLayerAndZ(symbol, layer);
				symbol._playSymbolAnimations = true;
			}
		}
	}

	public void ResetSymbolLayerAndZ(SlotReelSymbol symbol, int layer)
	{
		symbol._sprite.gameObject.layer = layer;
		symbol._text.gameObject.layer = layer;
		symbol._symbolTagChanged = false;
		Vector3 v = symbol._t.localPosition;
		// Puts the holder back on its resting z and the sprite back at local z 0, undoing any
		// highlight offset.
		v.z = symbol._finalPos.z;
		symbol._t.localPosition = v;
		v = symbol._sprite.transform.localPosition;
		v.z = 0;
		symbol._sprite.transform.localPosition = v;
		symbol._animationSprite.gameObject.layer = layer;
	}

	public void HideExpandedAnimations()
	{
		for (int x = 0; x < _model._numReels; x++)
		{
			SlotReelDistance reel = _reels[x];
			int count = reel._model._numSymbols;
			for (int i = 0; i < count; i++)
			{
				SlotReelSymbol symbol = reel._symbolsList[i];
				// A null entry is logged and skipped so the rest of the reel is still reset.
				if (symbol == null)
				{
					ZENLANIX.Debug.LogError("Null reference in reel symbols list");
					continue;
				}
				symbol.HideCustomAnim();
				symbol.ShowSymbol();
			}
		}
		OffScreenCameras.instance.ResetForSpin();
	}

	private void ReelBounceBack(int reelId)
	{
		if (OnReelBounceBack != null)
		{
			OnReelBounceBack(reelId);
		}
	}

	private void ReelHasStopped(int reelId)
	{
		// Relies on each active reel reporting its stop exactly once per spin; the counter was set
		// to the reel count at spin start.
		_numReelsSpinning--;
		PlayStopAnimations( reelId);

		// OnReelStop runs before OnReelStopLate, so late handlers see what the earlier ones
		// changed.
		if (OnReelStop != null)
			OnReelStop(reelId);

		if (OnReelStopLate != null)
			OnReelStopLate(reelId);

		if (_suspenseAudioSource != null && _suspenseAudioSource.isPlaying)
		{
			// If the next reel is also a suspense reel, the suspense clip restarts from the
			// beginning; otherwise it fades out over a quarter second.
			if (reelId != _reels.Count - 1 && _reels[reelId + 1]._isSuspense)
			{
				_suspenseAudioSource.time = 0;
			}
			else
				StopSuspenseSound(0.25f);
		}

		// The last reel to stop starts end-of-spin handling.
		if (_numReelsSpinning == 0)
		{
			_symbolHighlightCounter = 0;
			StartCoroutine(ReelsHaveStoppedCor());
		}
	}

	void PlayBounceBackSounds(int reelId)
	{
	}

	void PlayStopAnimations(int reelId)
	{
		SlotReelDistance reel = _reels[reelId];

		bool shouldCancelBonusAnimation = false;

		// Expanding scatter and wild symbols on the final board cancel the bonus animation for
		// this reel, and the error is logged.
		for (int j = 0; j < reel._model._numSymbolsVisible; j++)
		{
			SymbolValue symbol = GetFinalBoardSymbolData(reelId, j)._symbolValue;
			if (symbol == SymbolValue.Hi_Expanding_Scatter || symbol == SymbolValue.Hi_Expanding_Wild)
			{
				ZENLANIX.Debug.LogError("Expanding symbols of this type are not supported.");
				shouldCancelBonusAnimation = true;
				break;
			}
		}

		bool hasBonusSymbol = false;
		for (int j = 0; j < reel._model._numSymbolsVisible; j++)
		{
			// Holder index j + 1 matches final-board row j, the same offset GetSymbolForPosition
			// uses.
			var symbol = reel._symbolsFromTopToBottom[j + 1];
			if (GetFinalBoardSymbolData(reelId, j)._symbolValue == SymbolValue.Hi_Bonus && !shouldCancelBonusAnimation)
			{
				reel.AnimateBonusSymbol(symbol);
				reel.AnimateBonusSymbolIdle(symbol);
				hasBonusSymbol = true;
			}
		}

		// A reel with no bonus symbol stops any bonus animation still running on it.
		if (!hasBonusSymbol)
		{
			reel.StopBonusAnimations();
		}
	}

	/// <summary>
	/// Sometimes we want to know that the symbols have stopped animation only when the "Tournament Points" are already given.
	/// This just means that we want to initiate the minigame 
	/// </summary>
	public bool _inBonusGame { get { return _state == State.MinigGame; } }

	IEnumerator ReelsHaveStoppedCor()
	{
		// From here until near the end, SpinReels and ShouldSpinAgain refuse to start a new spin.
		_isHandlingEndOfSpin = true;
		_isSpinning = false;
		_gotBigWin = false;
		
		if (_model._currentSpinResultSummary._containsAnyWin)
			yield return new WaitForSeconds(_delayBeforeAnyWin);
		else if (_delayNoWin > 0)
			yield return new WaitForSeconds(_delayNoWin);

        if (OnReelsStopped != null)
            OnReelsStopped();

        if (OnReelsStopBlocking != null)
            yield return StartCoroutine(OnReelsStopBlocking());

        // The spin loop is killed immediately, since a sudden stop may have left it playing.
        if (_reelSpinSound != null)
		{
			AudioPlayer.instance.FadeAudioSource(
				_reelSpinSound, 
				duration: 0, 
				forcedCurentVolumeDecibells: 0, 
				delay: 0, 
				killOnComplete: true);
			_reelSpinSound = null;
		}
		
		if(UiManager.instance._pendingExpManagerStars != null)
		{
			UiManager.instance._pendingExpManagerStars();
		}

		StopSuspenseSound(.25f);

		_state = State.HandlingResults;

		_lastPaylineResults = null;
		_lastSpinResultSummary = null;

		// Marks the symbols so the next reset before a spin restores their layers and z values.
		if (_model._currentPaylineResults.Count > 0)
			_symbolTagChanged = true;

		// Handlers run before _lastPaylineResults and _lastSpinResultSummary are published, so
		// they still see the cleared values.
		if (OnBeforeSpinResultCalculation != null)
			OnBeforeSpinResultCalculation.Invoke(_model._currentPaylineResults);

		_lastPaylineResults = _model._currentPaylineResults;
		_lastSpinResultSummary = _model._currentSpinResultSummary;
		
		if (_lastSpinResultSummary != null && _lastSpinResultSummary._totalPayout > 0)
			_lastWinResultSummary = _lastSpinResultSummary;

		if (_processingDelay > 0)
		{
			yield return new WaitForSeconds(_processingDelay);
			_processingDelay = 0;
		}

		if (OnPostProcessSpinResults != null)
			OnPostProcessSpinResults.Invoke(_model._currentPaylineResults, _model._currentSpinResultSummary);

		if (OnAfterSpinResultCalculation != null)
			OnAfterSpinResultCalculation.Invoke(_model._currentPaylineResults, _model._currentSpinResultSummary);

		//add xp now
		AddBonusExperience(_model._currentSpinResultSummary, _spinTracking);

		// The mini-game runs fully before free spins are examined, and both finish before payout
		// handlers run.
		yield return StartCoroutine(MiniGameLoop(_model._currentSpinResultSummary));
		yield return StartCoroutine(HandleFreeSpins(_model._currentSpinResultSummary));

		if (OnPayout != null)
			OnPayout();

		// Sets _doneFreeSpinning when this spin used the last free spin, which switches on the
		// summary block further down.
		CheckFreeSpinningDone();

		if (OnBeforeShowPaylineResults != null)
			OnBeforeShowPaylineResults();

		// The last flag is true only when this spin awarded no free spins.
		PaylineController.instance.ShowPaylineResults(_model._currentPaylineResults, false, true, _model._currentSpinResultSummary._freeSpins == 0);

		//those are for progressive spins included in _model._currentSpinResultSummary._paylineSymbols
		if (!_model._isFreeSpinning && TournamentDataManager.instance.HandleProgressiveWin())
			UiManager.instance.AsyncInstantiate<JackpotWinnerDialog>(GameSettings.instance._footprint.progressiveWinDialog, (JackpotWinnerDialog dialog) => dialog._tournamentKey = TournamentDataManager._data.key);

		//allow this method to be blocked at this location
		if (OnAfterShowPaylineResultsBlocking != null)
			yield return StartCoroutine(OnAfterShowPaylineResultsBlocking());

		//Wait for the suspense frenzy to end before proceeding
		while (BigWinText.instance._isBlockingFlow)
		{
			yield return 1;
		}


		// Waits here until BigWinText stops blocking the flow. Points go to the tournament only
		// when its key is still valid; bonus-game winnings are converted by the tournament point
		// ratio and added.
		if (_model._currentSpinResultSummary._tournamentPoints > 0 || _bonusGameWinnings > 0)
		{
			if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
			{
				string tourneyKey = _model._currentSpinResultSummary._tournamentKey;
				if (!string.IsNullOrEmpty(tourneyKey) && TournamentDataManager.instance.IsTournamentKeyStillValid(tourneyKey))
				{
					double points = _model._currentSpinResultSummary._tournamentPoints;
					float delay = 0;
					if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
					{
						delay = 0.4f;
						double bonusGameTournamentPoints = _bonusGameWinnings * TournamentDataManager.instance.GetTournamentPointRatio();
						TournamentDataManager.instance.AddPointsToModel(bonusGameTournamentPoints, false);
						points += bonusGameTournamentPoints;
					}

					// The spew size is the points relative to ten bets; for example 500 points on
					// a 50 bet gives 1.0.
					float amount = (float)(points / (_model._lastBetAmount * 10));
					if (points > 0 && TournamentDataManager.instance.IsTournamentKeyStillValid(tourneyKey))
						SpewManager.instance.SpewTournamentPoints(points, amount, CreditBalance.instanceTotalCredits._coinTarget, delay: delay);
				}
			}
		}

		// WIN STUFF: First of all we want to spew coins and do some big win stuff and such
		var showWinTotal = _model._currentSpinResultSummary._totalPayout > 0 || _bonusGameWinnings > 0;
		// A win is shown when the spin paid or a bonus game paid.
		if (showWinTotal)
		{
			if (_regularWinMessages != null && GameSettings.instance._animationSettings._hasCoinsTextAnimations)
			{
				// During free spins the win text sits 100 units above the free-spin counter, and
				// the amount includes bonus-game winnings.
				if (_model._isFreeSpinning)
					_regularWinMessages.ShowWinAmount(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings, CreditBalance.instanceFreeSpin._coinTarget.position + new Vector3(0, 100, 0), 1.6f);
				else
					_regularWinMessages.ShowWinAmount(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings, 1.6f);
			}

			if (shouldShowBigTextAnimation)
			{
				// The big win banner appears only when this spin awarded no free spins and the
				// model flagged a big win. _gotBigWin then suppresses the regular messages and,
				// unless the theme says otherwise, the coin spew.
				if (_model._currentSpinResultSummary._freeSpins <= 0 && _model._gotBigWin)
				{
					_gotBigWin = true;
					ShowBigWin();
				}
			}

			if (!_gotBigWin && _themeConfig._showRegularMessages)
			{
				if (_regularWinMessages != null)
					_regularWinMessages.ShowRandom();
			}

			// The last-win display is reset only outside free spins, so free-spin wins keep adding
			// to it.
			if (!_model._isFreeSpinning)
				CreditBalance.instanceLastWin.Reset();

			double winAmount = _model._currentSpinResultSummary._totalPayout;
			bool addCreditsImmediately = false;
			CreditBalance creditBalance = CreditBalance.instanceLastWin;
			bool lastFreeSpinWin = false;
			// The last free spin without a big win credits the free-spin balance at once; the spew
			// and the direct credit below are skipped, and the summary later moves the whole
			// amount.
			if (_model._isFreeSpinning && _model._numFreeSpins <= 0 && !_gotBigWin)
			{
				addCreditsImmediately = true;
				creditBalance = CreditBalance.instanceFreeSpin;
				lastFreeSpinWin = true;
			}
			if (GameSettings.instance._isClassic && _doneFreeSpinning)
			{
				addCreditsImmediately = true;
			}

			creditBalance.AddCredits(_model._currentSpinResultSummary._totalPayout, addCreditsImmediately, false, CreditBalanceModel.Giver.Normal);

			// During free spins or in classic mode the win goes to the free-spin balance;
			// otherwise it goes to total credits.
			CreditBalance credits = _model._isFreeSpinning || GameSettings.instance._isClassic ? CreditBalance.instanceFreeSpin : CreditBalance.instanceTotalCredits;
			float animationTime = CreditBalance.AnimationTimeForWinAmountSpew(winAmount);
			bool spewedCoins = false;
			if (winAmount > 0)
			{
				// In tournament point mode during free spins, points are spewed into the free-spin
				// balance; classic mode only loops the coin sound; otherwise coins spew into the
				// chosen balance and credit it.
				if (!_gotBigWin || _themeConfig._alwaysSpewCoinsOnWin)
				{
					Vector3 customOffset = Vector3.zero;
					Vector3 startOffset = Vector3.zero;
					if (_model._isFreeSpinning)
					{
						float reelsWidth = 512;
						float reelsHeigth = 300;
						Vector3 p = _spewCoinsTransform.position;
						customOffset = new Vector3(reelsWidth, reelsHeigth, p.z);
						startOffset = new Vector3(-95, 58, 0);
					}
					if (TournamentDataManager.instance.GuamStyleTournamentPoints() && _model._isFreeSpinning)
						SpewManager.instance.SpewTournamentPoints(winAmount, 0.3f, start: _spewCoinsTransform, end: CreditBalance.instanceFreeSpin._coinTarget, creditBalance: credits, preText: "<sprite=0>");
					else if (GameSettings.instance._isClassic)
						SpewManager.instance.LoopCoinAudio(animationTime);
					else if (!lastFreeSpinWin)
					{
						spewedCoins = true;
						SpewManager.instance.SpewCoinsLoop(animationTime, _spewCoinsTransform, startOffset, credits, customOffset, winAmount);
					}
				}
			}
			// When nothing was spewed, the win is credited directly, except for tournament point
			// free spins, whose points were already spewed in.
			if (!spewedCoins && !lastFreeSpinWin)
			{
				if (!TournamentDataManager.instance.GuamStyleTournamentPoints() || !_model._isFreeSpinning)
					credits.AddCredits(winAmount, false, false, CreditBalanceModel.Giver.Normal);
			}

			//Wait for the suspense frenzy to end before proceeding
			while (BigWinText.instance._isBlockingFlow)
			{
				// Interrupting the big win banner also stops the coin loop.
				if (BigWinText.instance._interrupted)
					SpewManager.instance.StopCoinsLoop();

				yield return 1;
			}

			if (_model._gotBigWin && !_model._isFreeSpinning)
				if (ReviewScreen.ShouldShowPopUpReviewScreen())
				   UiManager.instance.ShowReviewScreen();
		}
		//if no win amount but bonus game win, show only bonus game win
		else if (_model._currentSpinResultSummary._freeSpins <= 0 && _bonusGameWinnings > 0)
		{
			CreditBalance.instanceLastWin.Reset();
			CreditBalance.instanceLastWin.AddCredits(_bonusGameWinnings, false, false, CreditBalanceModel.Giver.Normal);
		}

		// Summary of a finished free-spins round. With a payout it waits for banners and the coin
		// loop, plus 0.75 seconds after the loop, then another 0.5 seconds and extra time in
		// tournament point mode.
		if (_doneFreeSpinning)
		{
			if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
				TrackFreeSpinResults();

			if (OnBeforeFreeSpinsSummary != null)
				OnBeforeFreeSpinsSummary(_model._freeSpinPayout);

			if (_model._freeSpinPayout > 0)
			{
				//Wait for the suspense frenzy to end before proceeding
				while (BigWinText.instance._isBlockingFlow || BigWinText.instance._currentBigWin != null)
				{
					if (BigWinText.instance._interrupted)
						SpewManager.instance.StopCoinsLoop();

					yield return 1;
				}

				//Wait for the coins to spew
				if (SpewManager.instance._coinsLoopRunning)
				{
					while (SpewManager.instance._coinsLoopRunning)
						yield return 1;
					yield return new WaitForSeconds(0.75f);
				}

				yield return new WaitForSeconds(0.5f);
				if (TournamentDataManager.instance.GuamStyleTournamentPoints())
				{
					yield return new WaitForSeconds(0.75f);
					if (_model._currentSpinResultSummary._totalPayout > 0)
						yield return new WaitForSeconds(0.75f);
				}

				// The state changes only after those waits end.
				_state = State.FreeSpinsSummary;

				double fsPayout = _model._freeSpinPayout;
				if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
				{
					// The payout counts up into total credits and down from the free-spin balance
					// over the same time, so the amount visibly moves between the two. Classic
					// mode uses the spew timing and restarts the coin sound.
					float countUpTime = CreditBalance.AnimationTimeForWinAmountCountUp(fsPayout);
					if (GameSettings.instance._isClassic)
						countUpTime = CreditBalance.AnimationTimeForWinAmountSpew(fsPayout);

					CreditBalance.instanceTotalCredits.AddCredits(fsPayout, false, false, CreditBalanceModel.Giver.Normal, timeOverride: countUpTime);

					if (GameSettings.instance._isClassic)
					{
						SpewManager.instance.StopCoinsLoop();
						yield return 1;
						SpewManager.instance.LoopCoinAudio(countUpTime);
					}

					SpewManager.instance.SpewCoinsLoop(CreditBalance.AnimationTimeForWinAmountCountUp(fsPayout), CreditBalance.instanceFreeSpin._coinTarget, Vector3.zero, CreditBalance.instanceTotalCredits);

					CreditBalance.instanceFreeSpin.AddCredits(-fsPayout, false, false, CreditBalanceModel.Giver.Normal, timeOverride: CreditBalance.AnimationTimeForWinAmountCountUp(fsPayout));
				}
				else
				{
					// In tournament point mode the free-spin balance holds points; all of it goes
					// to the tournament model and the balance is emptied.
					TrackFreeSpinResults();
					CreditBalance temp = CreditBalance.instanceFreeSpin;
					fsPayout = temp._actualCredits;
					TournamentDataManager.instance.AddPointsToModel(fsPayout, false);
					SpewManager.instance.SpewTournamentPoints(fsPayout, .6f, CreditBalance.instanceFreeSpin._coinTarget, oppositeCurve: GameLoadingManager._tabletSlotMachine);
					CreditBalance.instanceFreeSpin.AddCredits(-fsPayout, false, false, CreditBalanceModel.Giver.Normal, preText: "<sprite=0>");
				}

				SpinResultSummary summary = new SpinResultSummary(fsPayout);

				if (OnEndFreeSpins != null)
					OnEndFreeSpins(_model._freeSpinPayout);

				// The summary banner needs a custom big win skin and a theme that does not skip
				// banners; the flow waits until it finishes.
				if (BigWinText.instance._customBigWinSkin != null && !_themeConfig._skipBigWinBanners)
				{
					BigWinText.instance.ShowFreeSpinsSummary(summary);

					while (BigWinText.instance._isBlockingFlow)
					{
						if (BigWinText.instance._interrupted)
							SpewManager.instance.StopCoinsLoop();

						yield return 1;
					}

					if (_model._freeSpinPayout >= _model.bigWinAmount)
						if (ReviewScreen.ShouldShowPopUpReviewScreen())
							UiManager.instance.ShowReviewScreen();
				}
			}

			// Classic mode passes an extra flag when hiding the free-spin UI.
			if (!GameSettings.instance._isClassic)
				_uiManagerSlotMachine.SetFreeSpinUiEnabled(false);
			else
				_uiManagerSlotMachine.SetFreeSpinUiEnabled(false, true);

			if (GameSettings.instance._isClassic)
			{
				CreditBalance.instanceLastWin.Reset();
				CreditBalance.instanceLastWin.AddCredits(_model._freeSpinPayout, true, false, CreditBalanceModel.Giver.Normal);
			}

			// The free-spin balance is cleared on every finished round, whatever the payout.
			CreditBalance.instanceFreeSpin.Reset();

			if (OnAfterFreeSpinsSummary != null)
				OnAfterFreeSpinsSummary(_model._freeSpinPayout);
		}

		_state = State.HandlingResults;
		bool gotLevelUp = false;
		if (!_model._isFreeSpinning)
		{
			// Outside free spins the flow waits for the coin loop to finish; a spin press clears
			// _waitingForUserInput and ends the wait early.
			_waitingForUserInput = true;
			//Wait for the coins loop to stop.
			while (SpewManager.instance._coinsLoopRunning && _waitingForUserInput)
				yield return 1;
			_waitingForUserInput = false;

			// When a level-up is due, the flow waits for full-screen windows to close and then
			// polls the level-up check every two frames; otherwise data is saved a quarter second
			// later.
			_model._readyForLevelUp = true;
			if (_model._xp.WillLevelUp())
			{
				gotLevelUp = true;

				//Video Levelup bug got fixed by moving this block
				//because a full screen was opening for an instant during a successive slots session
				while (UiManager.instance._state == UiState.FullScreenWindow)
					yield return 1;
				while (!_model._xp.CheckForLevelUp())
				{
					yield return 1;
					yield return 1;
				}
			}
			else
			{
				StartCoroutine(SaveAfterDelay(.25f));
			}
		}

		// New spins are accepted again from here.
		_isHandlingEndOfSpin = false;

		// After a level-up the buttons are not re-enabled here and keep their current state.
		if (!gotLevelUp)
		{
			UiManager.instance.SetSlotMachineButtonStatusForSpin(true);

			UiManager.instance.SetUiButtonStatus(true);
		}

		// With showDialog true, the out-of-coins dialog appears if the player can no longer cover
		// the bet.
		CheckForOutOfCoins(true);

		// A losing spin waits 0.5 seconds; a paying one waits one pulse per payline animation, for
		// example 3 pulses × 1.25 = 3.75 seconds.
		float spinDelay = ((_model._currentSpinResultSummary._totalPayout <= 0) ? 0.5f : PaylineController.instance._NUM_PULSES * _paylineAnimTime);

		// A spin that awarded free spins uses _freeSpinsDelay instead.
		if (_model._currentSpinResultSummary._freeSpins > 0)
			spinDelay = _freeSpinsDelay;

		// The spin-again routine checks ShouldSpinAgain only after the delay, so state changes
		// during the wait are respected.
		StartCoroutine(SpinAgainWithDelayCor(spinDelay));

		// If we got the event to fetch newest save, make sure we go the lobby after spin is complete
		if (UiManager.instance._getNewestSave)
		{
			// A spin request during a pending newer save is refused, so the lobby is shown here
			// once the spin is complete.
			ZENLANIX.Debug.Log("end of spin: we need to fetch a newer save");
			UiManager.instance.ShowLobby();
		}
	}

	void CheckFreeSpinningDone()
	{
		// Runs the end-of-round handling once free spinning is on and no free spins remain.
		if (_model._isFreeSpinning && _model._numFreeSpins <= 0)
			OnFreeSpinningDone();
	}

	void TrackFreeSpinResults()
	{
		// Sends the round's free-spin count, retriggers, coins, tournament gems and experience. In
		// tournament point mode the gems come from the free-spin balance; otherwise from the
		// model's free-spin points.
		_spinTracking.AddFeatureWin(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.feature_win)
		{
			feature = TrackingEventType.free_spins.ToString(),
			val = _model._freeSpinCnt,
			val2 = _model._freeSpinReTriggers,

			coin_source = (ulong)_model._freeSpinPayout,
			tournament_gems_source = (ulong)(TournamentDataManager.instance.GuamStyleTournamentPoints() ? CreditBalance.instanceFreeSpin._actualCredits : _model._freeSpinTournamentPoints),
			exp_source = (ulong)_model._freeSpinXp
		});
	}

	public bool shouldShowBigTextAnimation
	{
		get 
		{
			// The big win banner is shown unless the theme skips big win banners.
			if (_themeConfig._skipBigWinBanners)
				return false;

			return true;
		}
	}


	void ShowBigWin()
	{
		// Without a custom big win skin no banner is shown.
		if (BigWinText.instance._customBigWinSkin != null)
			BigWinText.instance.ShowBigWinBigWinCustom(_model._currentSpinResultSummary);
	}

	/// <summary>
	/// Add the experience right after the spin.
	/// </summary>
	void AddBonusExperience(SpinResultSummary summary, SpinTracking spinTracking)
	{
		// Each entry pairs _reelPositions[i] with _symbolPositions[i]; the count comes from
		// _symbolPositions, so _reelPositions must be at least as long. Rows are converted to the
		// 1-based holder index, and stars spew from that symbol.
		if (summary._bonusXp != null)
		{
			var boyxpcount = summary._bonusXp._symbolPositions.Length;
			for (int i = 0; i < boyxpcount; i++)
			{
				var rep = summary._bonusXp._reelPositions[i];
				var rsp = summary._bonusXp._symbolPositions[i];
				var symbol = GetSymbolForPosition(rep, rsp + 1);
				var fromTransform = symbol._t;

				_model._xp._view.AddFakeExperienceWithSpewingStars(
					betXp: _model._lastBetAmountXp,
					fromTarget: fromTransform,
					stars: _model.GetExpStarAmount(),
					spread: 70,
					radius: 250
					);
			}
		}
	}

	public void StopSuspenseSound(float fadeTime)
	{
		// The source reference is dropped after fading, so a second call does nothing.
		if (_suspenseAudioSource != null && _suspenseAudioSource.isPlaying)
		{
			AudioPlayer.instance.FadeAudioSource(_suspenseAudioSource, fadeTime, 0, 0, false);
			_suspenseAudioSource = null;
		}
	}

	IEnumerator MiniGameLoop(SpinResultSummary summary)
	{
		// The payline preview is skipped when the mini-game play came from the mid-reel bar
		// instead of from the board.
		bool showBonusPaylineAnimation = true;

		// The mid-reel check runs first and can grant one mini-game play when its bar filled and
		// the spin had none; the flow then waits while it blocks.
		if (MidReelAnimation.instance != null)
		{
			yield return StartCoroutine(MidReelAnimation.instance.CheckBoard(this));

			//Achievement: Can trigger a mini-game play
			if (_model._currentSpinResultSummary._minigamePlays == 0 && MidReelAnimation.instance._barFilled)
			{
				_model._currentSpinResultSummary._minigamePlays = 1;
				showBonusPaylineAnimation = false;
			}

			//Achievement: Waits for completion before flow
			while (MidReelAnimation.instance._blockFlow)
				yield return 1;
		}

		// A mini-game needs at least one play and a theme prefab, and ShouldStartMinigame can
		// still veto it.
		bool minigameCheckResult = summary._minigamePlays > 0 && _themeConfig._genericMiniGamePrefab != null;
		bool startBonusGame = false;
		if (minigameCheckResult)
		{
			startBonusGame = true;
			//Some exciting logic might have to be checked first so we can proceed to the mini-game or not
			if (ShouldStartMinigame != null)
				startBonusGame = ShouldStartMinigame();
		}

		// Without a mini-game, bonus idle animations stop on every reel and the routine ends.
		if (startBonusGame == false)
		{
			for (int i = 0; i < _reels.Count; i++)
			{
				_reels[i].StopBonusIdleAnimations(false);
			}

			yield break;
		}

		// All buttons are disabled while the mini-game is introduced and played.
		UiManager.instance.SetUiButtonStatus(false);
		UiManager.instance.SetSlotMachineButtonStatus(false, true);

		if (showBonusPaylineAnimation)
		{
			if (summary._minigamePaylines.Count > 0)
				PaylineController.instance.ShowPaylineResults(summary._minigamePaylines, false, false, false);
		}

		//Wait for this time and repeat sound for a bit till a tap happens. So tap and everything starts in centralized way.
		//After this time even if it is no tapped we start the bonus game
		float timer = 0;
		// For up to 1.5 seconds the flow pauses, playing the bonus accent on the first frame. A
		// touch after at least 0.3 seconds cuts the pause short.
		bool shouldPlaySound  = ShouldPlayBonusGameWinAccent != null ? ShouldPlayBonusGameWinAccent() : true;
		while (timer < 1.5f)
		{
			yield return 1;
			timer += Time.deltaTime;

			if (shouldPlaySound)
			{
				shouldPlaySound = false;
				if (AudioPlayer.instance._globalAudio._defaultToBonusSound._audioClip != null)
					AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultToBonusSound);
			}

			if (Input.touchCount > 0 && timer >= 0.3f)
				break;
		}
		_state = State.MinigGame;

		if (startBonusGame) 
		{
            ZENLANIX.Debug.Log("Starting bonus game " + _themeConfig._bonusGameType);

			MiniGameBase bonusGameInstance = null;

			if (_themeConfig._genericMiniGamePrefab != null)
			{
				// The bonus game is created from the theme prefab; a prefab without a MiniGameBase
				// component is logged.
				GameObject gameGO = Instantiate(_themeConfig._genericMiniGamePrefab);
				bonusGameInstance = gameGO.GetComponent<MiniGameBase>();
				if (bonusGameInstance == null)
					ZENLANIX.Debug.LogError("Bonus game component not found in Bonus Game " + _themeConfig._genericMiniGamePrefab);
			}
			else
				ZENLANIX.Debug.LogError("Bonus game not assigned for theme");

			// Unity's null check on a destroyed object returns true, so the flow waits until the
			// mini-game destroys itself. A missing component ends the wait at once.
			while (bonusGameInstance != null)
			{
				yield return 1;
			}
		}

		// A bonus-game win of big win size outside free spins may prompt the review screen.
		if (_bonusGameWinnings >= _model.bigWinAmount && !_model._isFreeSpinning)
			if (ReviewScreen.ShouldShowPopUpReviewScreen())
				UiManager.instance.ShowReviewScreen();

		// Buttons come back and the state returns to HandlingResults for the rest of the results
		// flow.
		UiManager.instance.SetUiButtonStatus(true);
		UiManager.instance.SetSlotMachineButtonStatus(true, true);
		
		_state = State.HandlingResults;
		ZENLANIX.Debug.Log("Showing bonus game done");
		if (SliderFreeSpins.instance != null)
		{
			SliderFreeSpins.instance.Hide();
		}
	}


	IEnumerator HandleFreeSpins(SpinResultSummary summary)
	{
		// Compares the model's count with _prevNumFreeSpins: from zero to more starts the round,
		// and growth during the round is a retrigger.
		int numFreeSpins = _model._numFreeSpins;		

		//starting free spins
		if (_model._isFreeSpinning && _prevNumFreeSpins == 0 && numFreeSpins > 0)
		{
			// Start order: event, accent sound, default effect, blocking intro, then the free-spin
			// balance receives the round's current payout.
			if (OnStartFreeSpins != null)
				OnStartFreeSpins(numFreeSpins);

			bool shouldPlaySound = ShouldPlayFreeSpinsWinAccent == null || ShouldPlayFreeSpinsWinAccent();

			if (shouldPlaySound)
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultToScatterSound);

			bool shouldMakeFreeSpinsEffect = ShouldUseDefaultFreeSpinsEffect != null ? ShouldUseDefaultFreeSpinsEffect() : true;
			if (shouldMakeFreeSpinsEffect)
				TryCreateFreeSpinsEffect();

			if (OnStartFreeSpinsBlocking != null)
				yield return StartCoroutine(OnStartFreeSpinsBlocking(numFreeSpins));

			// In tournament point mode the free-spin balance shows points, with the sprite prefix.
			if (TournamentDataManager.instance.GuamStyleTournamentPoints())
				CreditBalance.instanceFreeSpin.AddCredits(_model._freeSpinPayout, false, false, CreditBalanceModel.Giver.Normal, preText: "<sprite=0>");
			else
				CreditBalance.instanceFreeSpin.AddCredits(_model._freeSpinPayout, false, false, CreditBalanceModel.Giver.Normal);

			// The bet buttons are greyed for the round; ChangeBetIndex also ignores bet changes
			// while free spins remain.
			if (numFreeSpins > 0)
			{
				UiManager.instance.SetBetMinusGrey(true);
				UiManager.instance.SetBetPlusGrey(true);
				UiManager.instance.SetMaxBetGrey(true);
			}
			else
				SetBetButtonsNormal();
		}
		else if (_model._isFreeSpinning && _prevNumFreeSpins > 0 && numFreeSpins > _prevNumFreeSpins)
		{
			// A retrigger reports only the added spins; for example going from 3 to 8 raises
			// OnRetriggerFreeSpins with 5.
			bool shouldPlaySound = ShouldPlayFreeSpinsWinAccent == null || ShouldPlayFreeSpinsWinAccent();

			if (shouldPlaySound)
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultToScatterSound); ;

			if (OnRetriggerFreeSpins != null)
				OnRetriggerFreeSpins(numFreeSpins - _prevNumFreeSpins);
		}
	}

	void TryCreateFreeSpinsEffect()
	{
		// At most one effect exists at a time. It is placed at the reels and destroyed in
		// OnFreeSpinningDone.
		if (_freeSpinEffectPrefab != null && _currentFreeSpinEffect == null)
		{
			_currentFreeSpinEffect = Instantiate(_freeSpinEffectPrefab) as Transform;
			_currentFreeSpinEffect.parent = this.transform;
			_currentFreeSpinEffect.position = _uiManagerSlotMachine._reels.position;
		}
	}


	private void CoinHitCallback(double amount)
	{
	}

	IEnumerator SaveAfterDelay(float delay)
	{
		// Saves after a short delay once a spin's results are settled.
		yield return new WaitForSeconds(delay);
		DataPersister.instance.SaveData();
	}

    #region Winning methods
	public bool CheckForOutOfCoins(bool showDialog = true)
	{
		// Returns whether the model reports the player is out of coins, and shows the dialog when
		// asked.
		if (_model.CheckForOutOfCoins())
		{
			if (showDialog)
				InformationMessages.instance.ShowOutOfCoins();

			return true;
		}
		return false;
	}
	
	public void OnFreeSpinningDone()
	{
		// Read by ReelsHaveStoppedCor to run the free-spins summary. The auto-spin state saved in
		// ActivateFreeSpinMode is restored directly, without SetAutoSpin, so the label and sleep
		// timeout are not updated here.
		_doneFreeSpinning = true;

		// The simulator skips all UI cleanup.
		if (!_simulatorRunning)
		{
			_isAutoSpinning = _wasAutoSpinning;

			if (SliderFreeSpins.instance != null)
			{
				SliderFreeSpins.instance.Hide();
			}

			if (_currentFreeSpinEffect != null)
			{
				Destroy(_currentFreeSpinEffect.gameObject);
				_currentFreeSpinEffect = null;
			}

			SetBetButtonsNormal();
		}
	}

	public string GetFreeSpinsText(int cnt)
	{
		return string.Format("{0} free spins", cnt);
	}

	public string GetFreeSpinResultsText(int numFreeSpins, double payout)
	{
		// With the current culture's grouping, a payout of 12345 and 10 spins gives "12,345] with
		// [10] free spins[".
		return string.Format("{0:N0}] with [{1}] free spins[", payout, numFreeSpins);
	}

	public string GetMinigamePlaysText(int cnt)
	{
		// A single play uses the singular wording.
		if (cnt == 1)
		{
			return "a free mini-game play";
		}
		return string.Format("{0} free mini-game plays", cnt);
	}
	#endregion
	#region SPIN AGAIN

	private void PaylineResultsDone()
	{
		if (ShouldSpinAgain())
		{
			SpinAgainWithDelayCor(0.1f);
		}
	}

	public void SpinAgain()
	{
		// A coroutine cannot start on an inactive object, so the call is ignored then.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		StartCoroutine(SpinAgainWithDelayCor(0.5f));
	}

	public void EvtBigWinSoundStarted(float length)
	{
		_isBigWinSoundActive = true;
	}

	public void EvtBigWinSoundFinished()
	{
		// When the big win sound ends, an automatic spin is tried immediately if the conditions
		// allow it.
		_isBigWinSoundActive = false;
		if (ShouldSpinAgain())
			TrySpinAgain();
	}

	IEnumerator SpinAgainWithDelayCor(float delay)
	{
		// A zero delay tries on the same frame.
		if (delay > 0)
			yield return new WaitForSeconds(delay);

		TrySpinAgain();
	}

	public void TrySpinAgain()
	{
		// Passes false, so an automatic attempt that finds the reels spinning does not stop them.
		if (ShouldSpinAgain())
			SpinReels(false);
	}

    /// <summary>
    /// Should the slot machine spin autmaticallyThis method is called at the end of each spin and decides if we should spin again
    /// </summary>
    /// <returns><c>true</c>, if we should spin again, <c>false</c> otherwise.</returns>
    private bool ShouldSpinAgain()
	{
		// Checks run in order, and any blocker wins. Free spins still remaining then override the
		// quick-stop and auto-spin checks, so a free-spin round continues after a manual stop.
		// Outside free spins a quick stop blocks unless forced, and only auto-spin allows the
		// spin.
		if (!enabled || !gameObject.activeInHierarchy)
		{
			return false;
		}

		if (UiManager.instance._inStateTransition)
		{
			return false;
		}

		if (_isHandlingEndOfSpin)
		{
			return false;
		}

		if (_isBigWinSoundActive)
		{
			return false;
		}

		if (OptionsScreen._nonAutoFreeSpin)
		{
			return false;
		}

		if (_editReelMode)
		{
			return false;
		}

		//let autospin work independently of quick stop
		if (_model._isFreeSpinning && _model._numFreeSpins > 0)
			return true;

		if (_didQuickStop && !_forcedQuickStop)
		{
			return false;
		}
		if (_isAutoSpinning)
		{
			return true;
		}
		return false;
	}
	#endregion SPIN AGAIN

	public void ResetSymbolsAndPaylineForSpin()
	{
		// Layers and z are reset only when the last spin changed them.
		if (_symbolTagChanged)
		{
			_symbolTagChanged = false;
			ResetSymbolsZ(_symbolLayer);
		}

		// Hides the last spin's paylines before the reset handlers run.
		PaylineController.instance.Hide();

		if (OnResetForSpin != null)
			OnResetForSpin();

		// Any remaining count-ups are cut short, so balances jump to their targets, and expanded
		// animations are hidden.
		StopCountUp();
		HideExpandedAnimations();
	}

	public void StopCountUp()
	{
		CreditBalance.instanceLastWin.StopCreditsAnimation();
		CreditBalance.instanceTotalCredits.StopCreditsAnimation();
		CreditBalance.instanceFreeSpin.StopCreditsAnimation();

		SpewManager.instance.StopCoinsLoop();
	}

	public bool IsCountingUp()
	{
		// True while any of the three balance displays is still counting.
		if (CreditBalance.instanceLastWin._uiIsUpdating)
			return true;

		if (CreditBalance.instanceTotalCredits._uiIsUpdating)
			return true;
		
		if (CreditBalance.instanceFreeSpin._uiIsUpdating)
			return true;
		
		return false;
	}

    #region Spining Routine
	/// <summary>
    /// The spin sequence
    /// This method is called by the SpinReels method. This method is the main method for spinning reels .
    /// </summary>
    /// <returns>The reels routine.</returns>
	private IEnumerator SpinReelsRoutine()
	{
		// Early exits happen before _isSpinning is set, so a refused spin leaves the machine idle.
		if (!_uiManagerSlotMachine._spinButton.enabled)
		{
			ZENLANIX.Debug.Log("not spinning: spin button is not enabled");
			yield break;
		}

		if (ExpManager.instance.IsLevelingUp())
		{
			ZENLANIX.Debug.Log("not spinning: we are leveling up");
			yield break;
		}

		if (_tripleJackpotEffect != null)
			_tripleJackpotEffect.StopAnimation();

		_stoppedAnimatingSymbols = false;
		// When the player cannot afford the spin, auto-spin stops and the credits purchase screen
		// opens, expanding from the spin button.
		if (!_model.CanSpin())
		{
			CheckForOutOfCoins();
		  	SetAutoSpin(false);
		  	UiManager.instance.AddCreditsButton(null, true);
			if (IAPScreen.instance != null)
				IAPScreen.instance._expandFromPosition = _uiManagerSlotMachine._spinButton.transform;

			ZENLANIX.Debug.Log("not spinning: out of coins");
			yield break;
		}
		// The model prepares the spin before the free-spin count is read to grey the bet buttons.
		_model.InitSpin();

		if (_model._numFreeSpins > 0)
		{
			UiManager.instance.SetBetMinusGrey(true);
			UiManager.instance.SetBetPlusGrey(true);
			UiManager.instance.SetMaxBetGrey(true);
		}
		else
			SetBetButtonsNormal();

		_doneFreeSpinning = false;
		ResetSymbolsAndPaylineForSpin();

		// Free-spin mode is switched off here and re-enabled by EnableFreeSpinMode after the final
		// board exists, so this spin's board decides it.
		_model.DisableFreeSpinMode();

		//we want to diable the slot machine buttons after everything else done
		UiManager.instance.SetSlotMachineButtonStatusForSpin(false);

		// Counts free spins played since ActivateFreeSpinMode reset the counter; tournament point
		// spews use it below.
		if (_model._isFreeSpinning)
			_totalFreeSpins++;

		//Subtract -if not in freespin- credits & Log the information
		if(_model.PayCreditsToSpin())
        { 
			// PayCreditsToSpin returns true when credits were paid; false means a free spin, which
			// counts toward _bonusGameFreeSpinsDone.
			ZENLANIX.Debug.Log(string.Format("SpinReelsRoutine: Spinning slot machine for {0}. Current balance before spin: {1}" +
                            " Autospin: {2} Theme: {3} ",
                         	_model._lastBetAmount.ToString("N0"), 
                         	DataPersister.instance._data.numCoins.ToString("N0"),
							_isAutoSpinning,
							_themeConfig == null ? "null" : _themeConfig._id));
        }
		else
		{
			_bonusGameFreeSpinsDone++;
			ZENLANIX.Debug.Log(string.Format("SpinReelsRoutine: FREE Spinning slot machine for {0}. Free spins remaining: {1}" +
                            " Theme: {2} ",
                         	_model._lastBetAmount.ToString("N0"),
						 	_model._numFreeSpins.ToString(),
							_themeConfig == null ? "null" : _themeConfig._id.ToString()));
		}
		
		_model.IncrementSpinCounter();
		_model.TryForceWins();

		_spinStartTime = Time.time;
		// Marked spinning before the lockout wait, and _isStarting defers any stop request until
		// every reel has launched.
		_isSpinning = true;

		_isStopping = false;
		_isStarting = true;
		_didQuickStop = false;
		_forcedQuickStop = false;
		_shouldStopAfterStart = false;
		_bonusGameWinnings = 0;

		// Waits frame by frame until the lockout clears; SpinReels refuses new spins meanwhile.
		while (_spinLockout > 0)
		{
			ZENLANIX.Debug.Log("spin lockout: " + _spinLockout);
			_isWaitingToSpinFromLockout = true;
			yield return 1;
		}

		_isWaitingToSpinFromLockout = false;

		// The final board is fixed before any reel moves, so the suspense counting below reads the
		// actual result.
		_model.GenerateAndApplyFinalBoard();

		EnableFreeSpinMode();

		//Experience
		AddSpinResult();

		// Experience and spin tracking are recorded before the reels launch.
		int reelsCount = _reels.Count;

		// Number of stop callbacks expected before end-of-spin handling starts.
		_numReelsSpinning = _model._numReels;

		_addSuspense = false;
		_suspenseWin = false;

		int numberOfScatters = 0;
		int numberOfBonus = 0;
		int numberOfExtra = 0;
		float lastSpinTime = 0;
		_finalSuspenseSymbolReel = -1;

		// Scatters need at least 3 to count as a win; for example _scatterWinCount 5 stays 5 and 2
		// becomes 3.
		int scatterWinCount = Mathf.Max(_scatterWinCount, 3);
		int bonusWinCount = 3;
		int extraSymbolWinCount = 3;

		if (OnBeforeSpinReels != null)
			OnBeforeSpinReels();

		if (_spinConfig._delayBeforeFirstReelStartSpin > 0)
			yield return new WaitForSeconds(_spinConfig._delayBeforeFirstReelStartSpin);

		TryPlaySpinLoopSound();

		for (int reelId = 0; reelId < reelsCount; reelId++)
		{
			SlotReelDistance reel = _reels[reelId];
			reel._isSuspense = false;

			float thisReelSpinTime = 0;
			// Without suspense, reel n spins firstReelSpinTime + n × spinTimeDelta, for example
			// 1.0 + 2 × 0.2 = 1.4 for reel 2. Once suspense is on, a reel still short of every
			// threshold adds suspenseTimeDelta to the previous reel's time, and a reel after a
			// threshold was reached adds 0.2.
			if (_addSuspense)
			{
				bool doAddSuspense = numberOfScatters < scatterWinCount && numberOfBonus < bonusWinCount;
				bool winTriggered = numberOfScatters >= scatterWinCount || numberOfBonus >= bonusWinCount;
				if (_model._themeConfig._extraSuspenseSymbol != default(SymbolValue))
				{
					doAddSuspense = doAddSuspense && numberOfExtra < extraSymbolWinCount;
					winTriggered = winTriggered || numberOfExtra >= extraSymbolWinCount;
				}

				if (doAddSuspense)
					thisReelSpinTime = lastSpinTime + _spinConfig._suspenseTimeDelta;
				else if (winTriggered)
					thisReelSpinTime = lastSpinTime + 0.2f;
			}
			else
				thisReelSpinTime = _spinConfig._firstReelSpinTime + reelId * _spinConfig._spinTimeDelta;

			// Speed depends on the layout: 4x5 and 3x3 themes have their own speeds.
			float spinSpeed = _spinConfig._spinSpeed;
			if (_themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config4x5)
				spinSpeed = _spinConfig._spinSpeed4x5;
			else if (_themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x3)
				spinSpeed = _spinConfig._spinSpeed3x3;

			// The distance is truncated to whole symbols; for example 1.4 seconds at 20 symbols
			// per second gives 28.
			int symbolsToPass = (int)(thisReelSpinTime * spinSpeed);
			reel.Spin(thisReelSpinTime, symbolsToPass, false);
			lastSpinTime = thisReelSpinTime;

			if (_spinConfig._delayBetweenReelsToStartSpin > 0)
				yield return new WaitForSeconds(_spinConfig._delayBetweenReelsToStartSpin);

			// Symbols are counted after this reel launches, so a reel's own symbols only lengthen
			// later reels.
			bool prevAddSuspense = _addSuspense;
			for (int iSymbol = 0; iSymbol < reel._model._numSymbolsVisible; iSymbol++)
			{
				SymbolValue symbol = GetFinalBoardSymbolData(reelId, iSymbol)._symbolValue;
				if (symbol == SymbolValue.Hi_Scatter)
					numberOfScatters++;
				else if (symbol == SymbolValue.Hi_Bonus)
					numberOfBonus++;
				else if (_model._themeConfig._extraSuspenseSymbol != default(SymbolValue) && symbol == _model._themeConfig._extraSuspenseSymbol)
					numberOfExtra++;
			}

			// Records the first reel at which any count reaches its threshold.
			if (numberOfScatters >= scatterWinCount || numberOfBonus >= bonusWinCount || numberOfExtra >= extraSymbolWinCount)
			{
				if (_finalSuspenseSymbolReel == -1)
					_finalSuspenseSymbolReel = reelId;
			}

			// One short of a threshold turns suspense on for the remaining reels, unless this is
			// the last reel, and records which symbol caused it (scatter first, then bonus, then
			// the extra symbol).
			if (numberOfScatters == scatterWinCount - 1 || numberOfBonus == bonusWinCount - 1 || numberOfExtra == extraSymbolWinCount - 1)
			{
				if (reelId != _model._numReels - 1)
				{
					_addSuspense = true;
					if (numberOfScatters == scatterWinCount - 1)
						_suspenseSymbol = SymbolValue.Hi_Scatter;
					else if (numberOfBonus == bonusWinCount - 1)
						_suspenseSymbol = SymbolValue.Hi_Bonus;
					else if (numberOfExtra == extraSymbolWinCount - 1)
						_suspenseSymbol = _model._themeConfig._extraSuspenseSymbol;
				}
			}

			// Marks the reel at which suspense switched on. The reels after it, up to
			// _finalSuspenseSymbolReel, become suspense reels, which ReelHasStopped uses to
			// restart the suspense sound.
			reel._firstSuspense = prevAddSuspense != _addSuspense;
			if (_addSuspense && prevAddSuspense == _addSuspense)
			{
				if (_finalSuspenseSymbolReel == -1 || reel._reelId <= _finalSuspenseSymbolReel)
					reel._isSuspense = true;
			}

			// Tells the symbol collection how far this reel travels, minus its ending dummy
			// symbols.
			if (_themeConfig._useSlotDesignerTuning)
				_symbolCollectionManager._model.SetOrderedReelPos(reelId, reel._model.symbolsToPass - reel._endingDummySymbolsToPass);

			if (OnSpinStart != null)
				OnSpinStart();
		}

		if (OnSpinStarted != null)
			OnSpinStarted();

		// With suspense on, the board-wide counts decide whether the suspense ends in a scatter or
		// bonus win.
		if (_addSuspense)
		{
			var boardSymbols = _symbolCollectionManager._model._boardSymbols;
			if (boardSymbols.ContainsKey(SymbolValue.Hi_Scatter) && boardSymbols[SymbolValue.Hi_Scatter] >= scatterWinCount)
				_suspenseWin = true;
			if (boardSymbols.ContainsKey(SymbolValue.Hi_Bonus) && boardSymbols[SymbolValue.Hi_Bonus] >= bonusWinCount)
				_suspenseWin = true;
		}

		// Launching is done; a stop parked during it is applied now as a sudden stop.
		_isStarting = false;
		if (_shouldStopAfterStart && _allowForceStop)
			StopReels(true);

		// In tournament point mode every spin spews its base points; during free spins after the
		// first counted spin they go to the free-spin balance.
		if (TournamentDataManager.instance.GuamStyleTournamentPoints())
		{
			double points = TournamentDataManagerModel.GetNormalPointsForBet(_model._lastBetAmount);
			if (_model._isFreeSpinning && _totalFreeSpins != 0)
				SpewManager.instance.SpewTournamentPoints(points, 0.1f, start: _spewCoinsTransform, end: CreditBalance.instanceFreeSpin._coinTarget, creditBalance: CreditBalance.instanceFreeSpin, preText: "<sprite=0>");
			else
				SpewManager.instance.SpewTournamentPoints(points, 0.1f, _spewCoinsTransform, oppositeCurve: !GameLoadingManager._tabletSlotMachine);
		}
	}
    #endregion Spining Routine

    #region Start function
	void AddSpinResult()
	{
		// Paid spins record the full summary; free spins record only the win frequency.
		if (!_model._isFreeSpinning)
		{
			_spinTracking.AddSpinResult((float)_model._lastBetAmount, _model._currentSpinResultSummary);
		}
		else
		{
			_spinTracking.AddWinFrequency((float)_model._lastBetAmount, _model._currentSpinResultSummary._totalPayout);
		}
	}
    #endregion Start function
    #region Minigame according function
	bool EnableFreeSpinMode()
	{

		// When the model enters free-spin mode on this spin, the machine switches to auto-spin and
		// this spin's result is recorded as well.
		if(_model.EnableFreeSpinMode())
		{
			ActivateFreeSpinMode();

			_spinTracking.AddSpinResult((float)_model._lastBetAmount, _model._currentSpinResultSummary);			

			return true;
		}
		else
			return false;
	}

	public void ActivateFreeSpinMode()
	{
		// Remembers the payout and the player's auto-spin choice, then forces auto-spin on so the
		// round plays itself unless the simulator is running.
		_lastFreeSpinPayout = _model._freeSpinPayout;
		_totalFreeSpins = 0;
		_wasAutoSpinning = _isAutoSpinning;
		
		if (!_simulatorRunning)
		{
			SetAutoSpin(true);
		}
	}
	#endregion Minigame according function

	public bool IsSpinningOrEndOfSpin
	{
		// True from the start of a spin until end-of-spin handling finishes.
		get { return _isSpinning || _isHandlingEndOfSpin; }
	}

	/// <summary>
	/// This method is called just before the reels start spinning
	/// </summary>
	void TryPlaySpinLoopSound()
	{
		// Picks one of the global reel spin loops at random; Unity's integer Random.Range excludes
		// the upper bound, so every index is valid.
		FCSoundClip sound = null;

		//Fallback to Global audio config
		if (sound == null)
		{
			FCSoundClip[] sounds = null;
			if (AudioPlayer.instance._globalAudio != null)
				sounds =AudioPlayer.instance._globalAudio._defaultReelSpinLoops;
			if (sounds != null && sounds.Length > 0)
				sound = sounds[Random.Range(0, sounds.Length)];
		}

		if (sound != null && sound._audioClip!= null)
		{
			float delay = 0;
			// The callback stores the playing source so StopReels and ReelsHaveStoppedCor can fade
			// or kill it.
			AudioPlayer.instance.PlaySoundEffect(sound, delay, 1, (AudioSource src) => { _reelSpinSound = src; }, null, 0, 1, 0);
		}
	}

	public SlotReelSymbol GetSymbolForPosition(int col, int row)
	{
		// Rows are 1-based: row r reads holder r and final-board row r - 1, so (2, 1) maps to
		// board [2, 0]. The holder's symbol value and tall height are overwritten from the board
		// as a side effect.
		SlotReelSymbol symbol = _reels[col]._symbolsFromTopToBottom[row];

		SymbolSpriteData data = _symbolCollectionManager._model._finalBoard[col, row - 1];

		symbol._symbolValue = data._symbolValue;
		symbol._tallSymbolHeight = data._tallSymbolHeight;
		return symbol;
	}

	public SymbolPosition GetPositionForSymbol(SlotReelSymbol symbol)
	{
		//slow - used in test cases only
		for (int x = 0; x < _model._numReels; x++)
		{
			SlotReelDistance reel = _reels[x];
			for (int y = 0; y < reel._model._numSymbolsVisible; y++)
			{
				SlotReelSymbol mySymbol = reel._symbolsFromTopToBottom[y + 1];
				if (mySymbol == symbol)
					return new SymbolPosition(x, y);
			}
		}
		return new SymbolPosition(-1, -1);
	}

	public SymbolSpriteData GetFinalBoardSymbolData(int reelId, int index)
	{
		// Index is 0-based, unlike GetSymbolForPosition's row.
		return _symbolCollectionManager._model._finalBoard[reelId, index];
	}


	private IEnumerator DoSpinSimulations()
	{
		yield return new WaitForSeconds(1f);
		ZENLANIX.Debug.Log("Doing " + _numberOfSimulations + " 1000 spin simulations.");
		// Resolves the same current final board _numberOfSimulations × 1000 times; for example 3
		// gives 3000 calls.
		for (int x = 0; x < _numberOfSimulations; x++)
		{
			for (int y = 0; y < 1000; y++)
				_model._spinResolver.ProcessSpinResult(_symbolCollectionManager._model._finalBoard);
		}

	}

	public bool _simulatorAnyRunning { get { return _simulatorRunning || _simulatorAllRunning; } }

	private void ShowPaytable()
	{
		// Clearing the expand origin makes the paytable open without expanding from a button.
		FullScreenWindow._sExpandFromPosition = null;
		UiManager.instance.ShowPaytable();
	}

	public void StopTest()
	{
		// Runs once per spin, since _stoppedAnimatingSymbols is cleared at spin start. It resets
		// the symbols and stops every coroutine on this component, including end-of-spin handling.
		if (!_stoppedAnimatingSymbols)
		{
			_stoppedAnimatingSymbols = true;
			HideExpandedAnimations();
			ResetSymbolsAndPaylineForSpin();
			_isHandlingEndOfSpin = false;
			_waitingForUserInput = false;
			StopAllCoroutines();
		}
	}

	private void ButtonSpinReels()
	{
		// Routes through UiManager instead of calling this machine directly.
		UiManager.instance.SpinReels();
	}

	private void ButtonBetDecrease()
	{
		UiManager.instance.BetDecrease();
	}

	private void ButtonBetIncrease()
	{
		UiManager.instance.BetIncrease();
	}

    internal void UnloadSlotMachine()
    {
	    // Destroys the theme UI object created in LoadSlotMachine and marks the theme as no longer
	    // loaded.
	    if (_themeSpecificUIObject != null)
	    {
		    Destroy(_themeSpecificUIObject);
		    _themeSpecificUIObject = null;
	    }

	    _themeLoaded = false;
    }
}
