/*
 * Flies pooled coin, star and tournament-symbol objects from a start point to a target, paying out
 * credits, XP or points as each one lands, and runs the level-up jackpot sequence as a full-screen
 * window. Awake fills three LinkedList pools; every flight (MoveCoin, or the tween in
 * SpewCoinsLoopCor) takes an object from the Last end and returns it to the First end when it
 * lands. The public Spew methods size each burst, and their coroutines pace the launches and split
 * the total value across the objects. The counters _spewing and _spewingStars make Advance, the
 * jackpot sequence and disabling wait for bursts to finish. Update drives the looping coin sound
 * from the _startCoinLoopTime and _endCoinLoopTime timestamps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using UnityEngine;

public class SpewManager : MonoBehaviour, iWindow
{
    /// <summary>
    /// Launch interval used when a burst has few coins. SpewFakeCoinsCor lerps from this value
    /// toward _coinSpewTimeMaxCoins as the burst grows to the full pool size, so larger bursts
    /// launch faster.
    /// </summary>
    public float _coinSpewTimeMinCoins = 0.1f;

    /// <summary>
    /// Launch interval reached when a burst uses every coin in _coins.
    /// </summary>
    public float _coinSpewTimeMaxCoins = 0.03f;

    /// <summary>
    /// Units per second used by MoveCoin. Flight time is distance / speed * 0.55 / speedMod, so
    /// 1200 units at speedMod 1 takes 0.55 s.
    /// </summary>
    public float _coinSpewMovementSpeed = 1200f;

    /// <summary>
    /// Set by ActivateJackpotModeCor and invoked at most once by OnPrizeGive, which then clears it.
    /// </summary>
    private Action _onJackpotPrizeGiven;

    public GameObject _coinPrefab;

    /// <summary>
    /// Pool contents, and also the scale for burst sizes: an amount of 1 in SpewFakeCoins or
    /// SpewTournamentPoints means one launch per element.
    /// </summary>
    public TreasureCoin[] _coins;

    public GameObject[] _starsPrefab;

    public TreasureCoin[] _stars;

    public GameObject _tournamentSymbolPrefab;

    public TreasureCoin[] _tournamentSymbols;

    public Transform _coinParent;

    public AnimationCurve _upRotateCurve;

    public AnimationCurve _upRotateCurveEarly;

    public AnimationCurve _upRotateCurveLate;

    public AnimationCurve _debugRotateCurve;

    public AnimationCurve _prizeMoveCurve;

    /// <summary>
    /// Number of SpewFakeCoinsCor coroutines still launching. Advance, the jackpot start and
    /// DisableGameObjectCor wait while it is above zero.
    /// </summary>
    public int _spewing;

    /// <summary>
    /// Number of SpewFakeStarsCor coroutines still launching, with the same gating role as
    /// _spewing.
    /// </summary>
    public int _spewingStars;

    /// <summary>
    /// Only read by DisableGameObjectCor in this class.
    /// </summary>
    public int _spewingJackpot;

    public bool _inJackpotMode;

    public bool _jackpotModeClicked;

    private LevelUpAnimationNew _levelUpAnimation;

    public CoinHitAnimation _coinHitFxPrefab;

    public CoinHitAnimation _coinHitFxPrefabTablet;

    /// <summary>
    /// Set by StopCoinsLoop. It stops SpewCoinsLoopCor from launching more coins and keeps the
    /// start-clip callback from starting the loop sound. Both coroutines reset it when they start.
    /// </summary>
    private bool _stopCoinsLoop;

    private TreasureCoin _coinLoopLastCoin;

    private float _coinsLoopAnimationTimeElapsed;

    private float _coinsLoopAnimationTimeForceStop;

    private bool _stopCoinsLoopAudio;

    private bool _stopCoinsStartAudio;

    private bool _startCoinsLoopAudio;

    private AudioSource _coinsLoopAudioSource;

    private AudioSource _coinsStartAudioSource;

    private CoinHitAnimation _coinHitFx;

    public static SpewManager instance;

    private bool _playedEndSound;

    public bool _speedUpPrize;

    /// <summary>
    /// No initializer here, so it holds the default 0 unless set elsewhere. The loop-timing
    /// formulas subtract it.
    /// </summary>
    private readonly float COIN_SOUND_OFFSET;

    /// <summary>
    /// Minimum seconds between two launches in SpewCoinsLoopCor.
    /// </summary>
    private readonly float COIN_LAUNCH_INTERVAL = 0.13f;

    /// <summary>
    /// Tween length of each loop coin. It is also the delay before the loop credits start counting
    /// up, and the offset at which the loop sound is scheduled, so the sound starts as the first
    /// coin arrives.
    /// </summary>
    private readonly float COIN_ANIMATION_TIME = 1f;

    /// <summary>
    /// Number of tournament symbols in flight. MoveCoin raises it at launch and lowers it after
    /// payout.
    /// </summary>
    private int _tournamentPointsFlying;

    public ExpManager _xpView { get; private set; }

    private float _coinsLoopAnimationTime = 1F;

    /// <summary>
    /// Coins currently tweening in SpewCoinsLoopCor. In non-classic mode, Update winds the loop
    /// sound down once this list is empty.
    /// </summary>
    private List<AnimatedCoin> _animatedCoins = new List<AnimatedCoin>();

    /// <summary>
    /// Each pool is used as a queue: the object is taken from Last and returned to First, so an
    /// object that just landed is reused only after all the others.
    /// </summary>
    private LinkedList<TreasureCoin> _coinQueue = new LinkedList<TreasureCoin>();

    private LinkedList<TreasureCoin> _starQueue = new LinkedList<TreasureCoin>();

    private LinkedList<TreasureCoin> _tournamentSymbolQueue = new LinkedList<TreasureCoin>();

    public float _diceFaceSize = -8.5f;

    private List<Tweener> _tweenersToAdvance = new List<Tweener>();

    private AudioSource _starsAudioSource;

    /// <summary>
    /// Copied from the current star burst. It makes OnStarsStart skip the star sound for bursts
    /// that came from a spin.
    /// </summary>
    private bool _currentFromSpin;

    private bool _shown;

    /// <summary>
    /// When true, MoveCoin pays out right after landing without its extra one-frame pause.
    /// StartDisabling and WantsToDisableCor set it; OnEnable and the jackpot sequence clear it.
    /// </summary>
    private bool _wantsToDisable;

    /// <summary>
    /// Pairs a loop coin with its entry in _animatedCoins. It is passed as the tween's OnComplete
    /// parameter so the callback knows which coin to return to the pool.
    /// </summary>
    private class AnimatedCoin
    {
        public TreasureCoin _coin;

        public bool _isAnimated;

        public Tweener _tweener;

        public AnimatedCoin(TreasureCoin tr)
        {
            _coin = tr;
            _isAnimated = false;
        }
    }

    public bool _coinsLoopRunning { get; private set; }

    public float _coinHitVolume { get; set; }

    /// <summary>
    /// Sets up the singleton and fills the pools. Because AddFirst is used in array order,
    /// _coins[0] ends up at Last and is launched first. Stars are shuffled beforehand so their
    /// launch order is random.
    /// </summary>
    private void Awake()
    {
        instance = this;
        _xpView = ExpManager.instance;
        _coinsLoopRunning = false;
        _coinHitVolume = 1f;
        foreach (TreasureCoin coin in _coins)
        {
            _coinQueue.AddFirst(coin);
        }
        HelperMethods.Shuffle(_stars);
        foreach (TreasureCoin star in _stars)
        {
            _starQueue.AddFirst(star);
        }
        foreach (TreasureCoin item in _tournamentSymbols)
        {
            _tournamentSymbolQueue.AddFirst(item);
        }
        // With coin animations off, each coin's child objects are deactivated.
        if (!GameSettings.instance._animationSettings._hasCoinAnimations)
        {
            TreasureCoin[] coins = _coins;
            foreach (TreasureCoin coin in coins)
            {
                Transform transform = coin.transform;
                for (int j = 0; j < transform.childCount; j++)
                {
                    Transform child = transform.GetChild(j);
                    child.gameObject.SetActive(value: false);
                }
            }
        }
        // Only one hit effect exists. It uses the tablet prefab unless the screen is widescreen,
        // and is parked at the top bar's hit position, where PlayCoinHitFxCor replays it.
        if (GameSettings.instance._animationSettings._hasCreditBalanceAnimations)
        {
            CoinHitAnimation original = ((!Brain._widescreen) ? _coinHitFxPrefabTablet : _coinHitFxPrefab);
            _coinHitFx = UnityEngine.Object.Instantiate(original);
            if (_coinHitFx != null)
            {
                _coinHitFx._t.parent = LobbyTopBar.instance._coinHitFxPos;
                _coinHitFx._t.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Re-registers the singleton and drops any pending disable request each time the object is
    /// enabled again.
    /// </summary>
    private void OnEnable()
    {
        instance = this;
        _wantsToDisable = false;
    }

    /// <summary>
    /// Raised once at the end of ActivateJackpotModeCor.
    /// </summary>
    private event Action _onClose;

    public void AddOnCloseCallback(Action cb)
    {
        _onClose += cb;
    }

    /// <summary>
    /// -1 means no start is scheduled. Update clears it back to -1 once it fires.
    /// </summary>
    private float _startCoinLoopTime = -1f;

    /// <summary>
    /// -1 means no end is scheduled. It is only checked in classic mode.
    /// </summary>
    private float _endCoinLoopTime = -1f;

    /// <summary>
    /// Polls the two timestamps each frame. Once the start time is reached, it starts the loop clip
    /// and stores its AudioSource through the callback. Classic mode stops that source at the end
    /// time and plays the end clip. Other modes wait until no loop coin is in flight, then turn off
    /// looping so the clip finishes its current pass.
    /// </summary>
    private void Update()
    {
        if (_startCoinLoopTime != -1f && Time.time >= _startCoinLoopTime)
        {
            _playedEndSound = false;
            _startCoinLoopTime = -1f;
            // Playback may not start synchronously, so the source is stored by callback. Until it
            // arrives, the other branches see null and do nothing.
            Action<AudioSource> loopStartCb = delegate(AudioSource src)
            {
                _coinsLoopAudioSource = src;
            };
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentLoop, 0f, 1f, loopStartCb, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
        }
        if (GameSettings.instance._isClassic)
        {
            if (_endCoinLoopTime != -1f && Time.time >= _endCoinLoopTime && _coinsLoopAudioSource != null)
            {
                _coinsLoopAudioSource.Stop();
                _coinsLoopAudioSource = null;
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
            }
        }
        else if (_animatedCoins.Count == 0 && _coinsLoopAudioSource != null)
        {
            _coinsLoopAudioSource.loop = false;
            // The end clip is queued 0.07 s before the loop clip runs out so the two join.
            // _playedEndSound makes it play once per loop start.
            if (_coinsLoopAudioSource.time > AudioPlayer.instance._globalAudio._coinAccentLoop._audioClip.length - 0.07f && !_playedEndSound)
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
                _playedEndSound = true;
            }
            // Once the clip has stopped, the source is released so a later burst can start a new
            // loop.
            if (!_coinsLoopAudioSource.isPlaying)
            {
                _startCoinLoopTime = -1f;
                _coinsLoopAudioSource = null;
            }
        }
    }

    /// <summary>
    /// Requests disabling, waits one frame, then runs Advance.
    /// </summary>
    private IEnumerator WantsToDisableCor()
    {
        _wantsToDisable = true;
        yield return 1;
        Advance();
    }

    /// <summary>
    /// Skips ahead in the current window, but only after all coin and star bursts have finished
    /// launching. It completes any registered tweeners still running, sets _speedUpPrize, marks a
    /// jackpot click, and presses the level-up animation's accept button if one exists.
    /// </summary>
    public void Advance()
    {
        if (_spewing > 0 || _spewingStars > 0)
        {
            return;
        }
        foreach (Tweener item in _tweenersToAdvance)
        {
            if (item != null && !item.destroyed && !item.isComplete)
            {
                item.Complete();
            }
        }
        _tweenersToAdvance.Clear();
        _speedUpPrize = true;
        if (_inJackpotMode)
        {
            _jackpotModeClicked = true;
        }
        if (_levelUpAnimation != null)
        {
            _levelUpAnimation.GUIAcceptButtonClicked();
        }
    }

    /// <summary>
    /// Both hide requests from the window system route into Advance.
    /// </summary>
    public void HideImmediately()
    {
        Hide();
    }

    public void Hide()
    {
        Advance();
    }

    /// <summary>
    /// Clears the callback after calling it so the prize is reported once.
    /// </summary>
    private void OnPrizeGive()
    {
        if (_onJackpotPrizeGiven != null)
        {
            _onJackpotPrizeGiven();
            _onJackpotPrizeGiven = null;
        }
    }

    /// <summary>
    /// amount is clamped to 0..1 and scaled by the coin pool size, with a floor of 5 and a cap of 7
    /// on slow devices. With 40 coins, 0.5 gives 20 and 0.05 gives 2, raised to 5. creditBalance
    /// must be non-null because its _coinTarget is read here. A null start falls back to
    /// _coinParent.
    /// </summary>
    public void SpewFakeCoins(double coinsToAddToBank, float amount, Transform startTransform, Vector3 startPosMod, CreditBalance creditBalance, float speedMod = 1f, bool allCoinsAtOnce = false, Action onCoinSpewDone = null, CoinSpewType spewType = CoinSpewType.Normal, Action<double> onCoinHit = null, bool playSounds = true)
    {
        amount = Mathf.Clamp01(amount);
        int numCoins = Mathf.RoundToInt(amount * (float)_coins.Length);
        numCoins = Mathf.Max(5, numCoins);
        if (Brain._slowDevice)
        {
            numCoins = Mathf.Min(7, numCoins);
        }
        if (startTransform == null)
        {
            startTransform = _coinParent;
        }
        StartCoroutine(SpewFakeCoinsCor(numCoins, startTransform, startPosMod, creditBalance._coinTarget, speedMod, allCoinsAtOnce, closeLidWhenDone: true, spewType, onCoinSpewDone, coinsToAddToBank, onCoinHit, creditBalance, playSounds));
    }

    /// <summary>
    /// Launches coins along one curved path until a whole number of loop-clip lengths has passed.
    /// This lets the looping sound end on a clip boundary.
    /// </summary>
    private IEnumerator SpewCoinsLoopCor(float animationTime, Transform startTransform, Vector3 startPosMod, CreditBalance creditBalance, Vector3 customOffset = default(Vector3), double coinsToAddToView = 0.0)
    {
        _stopCoinsLoop = false;
        float soundLength = AudioPlayer.instance._globalAudio._coinAccentLoop._audioClip.length;
        int loops = 2;
        // Rounds the duration down to whole clips. With a 1 s clip and 3.5 s requested, loops
        // climbs to 4 (4 ≥ 3.5), and the run lasts 3 s. Any request up to two clips gives one
        // clip.
        while ((float)loops * soundLength < animationTime)
        {
            loops++;
        }
        animationTime = soundLength * (float)(loops - 1);
        float endTime = Time.time + animationTime - COIN_SOUND_OFFSET;
        float nextCoinLaunchTime = Time.time;
        // The credit count-up starts when the first coin arrives and runs for the rounded
        // duration, so it ends as the coins do.
        if (coinsToAddToView > 0.0)
        {
            HelperMethods.CallAfterDelay(delegate
            {
                creditBalance.AddCredits(coinsToAddToView, false, false, CreditBalanceModel.Giver.Normal, string.Empty, 0.0, animationTime);
            }, COIN_ANIMATION_TIME);
        }
        Vector3 startPos = startTransform.position + startPosMod;
        Vector3 endPos = creditBalance._coinTarget.position;
        // Keeps the target no nearer to the camera than z -1200.
        endPos.z = Mathf.Max(endPos.z, -1200f);
        // The middle control point sits 60% of the way to the target and is pushed 120 units right
        // to bend the path. A non-zero customOffset replaces it outright.
        Vector3 offset = Vector3.Lerp(startPos, endPos, 0.6f) + new Vector3(120f, 0f, 0f);
        if (customOffset != Vector3.zero)
        {
            offset = customOffset;
        }
        Vector3[] path = new Vector3[3] { startPos, offset, endPos };
        while (nextCoinLaunchTime < endTime)
        {
            if (_stopCoinsLoop)
            {
                yield break;
            }
            // Stops quietly if the start object or the balance has been destroyed mid-run.
            if (startTransform == null || creditBalance == null)
            {
                yield break;
            }
            // Launches only when the interval has passed and a pooled coin is free. When the pool
            // is empty, it retries every frame until the end time.
            if (nextCoinLaunchTime <= Time.time && _coinQueue.Count > 0)
            {
                nextCoinLaunchTime = Time.time + COIN_LAUNCH_INTERVAL;
                TreasureCoin coin = _coinQueue.Last.Value;
                _coinQueue.RemoveLast();
                AnimatedCoin anim = new AnimatedCoin(coin);
                _animatedCoins.Add(anim);
                HelperMethods.ChangeLayer(coin.gameObject, LayerMask.NameToLayer("Treasure"), false);
                coin.gameObject.SetActive(value: true);
                coin._topT.position = startPos;
                // The first coin of a fresh loop schedules the sound for when it lands. If a loop
                // source already exists, it is set to loop again in case Update had let it run
                // out.
                if (_coinsLoopAudioSource == null)
                {
                    if (_animatedCoins.Count == 1 && _startCoinLoopTime == -1f)
                    {
                        _startCoinLoopTime = COIN_ANIMATION_TIME - COIN_SOUND_OFFSET + Time.time;
                    }
                }
                else
                {
                    _coinsLoopAudioSource.loop = true;
                }
                // When the tween completes, the coin is hidden, removed from the in-flight list
                // and returned to the front of the pool.
                HOTween.To(coin._topT, COIN_ANIMATION_TIME, new TweenParms().Prop("position", new PlugVector3Path(path, PathType.Curved)).OnComplete(delegate (TweenEvent data)
                {
                    AnimatedCoin animatedCoin = data.parms[0] as AnimatedCoin;
                    animatedCoin._coin.gameObject.SetActive(value: false);
                    _animatedCoins.Remove(animatedCoin);
                    _coinQueue.AddFirst(animatedCoin._coin);
                }, anim));
            }
            yield return 1;
        }
    }

    /// <summary>
    /// Schedules the classic-mode loop sound to run from now until the duration minus the classic
    /// clip length. Update is called directly so playback starts this frame.
    /// </summary>
    public void LoopCoinAudio(float animationTime)
    {
        animationTime -= AudioPlayer.CLASSIC_COIN_SOUND_LENGTH;
        _startCoinLoopTime = Time.time;
        _endCoinLoopTime = Time.time + animationTime;
        Update();
    }

    public void SpewCoinsLoop(float animationTime, Transform startTransform, Vector3 startPosMod, CreditBalance creditBalance, Vector3 customOffset = default(Vector3), double coinsToAddToView = 0.0)
    {
        StartCoroutine(SpewCoinsLoopCor(animationTime, startTransform, startPosMod, creditBalance, customOffset, coinsToAddToView));
    }

    /// <summary>
    /// Stops further launches; coins already tweening still land. It also sets the classic end time
    /// to now.
    /// </summary>
    public void StopCoinsLoop()
    {
        _stopCoinsLoop = true;
        _coinsLoopRunning = false;
        _endCoinLoopTime = Time.time;
    }

    /// <summary>
    /// Keeps a pending start-clip callback from starting the loop and ends the classic loop now.
    /// </summary>
    public void StopCoinLoopAudio()
    {
        _stopCoinsLoopAudio = true;
        _endCoinLoopTime = Time.time;
    }

    public bool TournamentPointsFlying()
    {
        return _tournamentPointsFlying > 0;
    }

    /// <summary>
    /// Sizes the burst like SpewFakeCoins but without the slow-device cap. If neither a balance nor
    /// a callback is given, landing points go to the tournament view when it exists.
    /// </summary>
    public void SpewTournamentPoints(double points, float amount, Transform start, Transform end = null, Action<double> onHitCb = null, CreditBalance creditBalance = null, float delay = 0f, bool oppositeCurve = false, string preText = "")
    {
        amount = Mathf.Clamp01(amount);
        int numCoins = Mathf.RoundToInt(amount * (float)_coins.Length);
        numCoins = Mathf.Max(5, numCoins);
        if (creditBalance == null && onHitCb == null && TournamentDataManager.instance != null)
        {
            onHitCb = TournamentDataManager.instance.AddPointsToView;
        }
        StartCoroutine(SpewTournamentPointsCor(TreasureCoin.Type.Tournament, points, numCoins, start, end, onHitCb, creditBalance, delay, oppositeCurve, preText));
    }

    /// <summary>
    /// Sends symbols from start to end about 0.2 s apart in total. Only the first symbol carries
    /// the points; the rest carry 0, which MoveCoin never pays out or reports.
    /// </summary>
    private IEnumerator SpewTournamentPointsCor(TreasureCoin.Type type, double points, float amount, Transform start, Transform end, Action<double> onHitCb, CreditBalance creditBalance = null, float delay = 0f, bool oppositeCurve = false, string preText = "")
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        // Waits until at least one symbol is in the pool before starting.
        LinkedList<TreasureCoin> queue = _tournamentSymbolQueue;
        while (queue.Count <= 0)
        {
            yield return 1;
        }
        // Without an explicit end, the tournament UI's points target is used.
        if (end == null && TournamentGameUiFCE.instance != null)
        {
            end = TournamentGameUiFCE.instance.GetPointsHitTransform();
        }
        if (end == null || start == null)
        {
            FC.Debug.LogError("NULL START OR END POSITION IN SPEWTOURNAMENTPOINTSCOR");
            yield break;
        }
        Vector3 endPosition = end.position;
        float starSpewTime = 0.2f / amount;
        float onHitCbDelay = -0.1f;
        for (int i = 0; (float)i < amount; i++)
        {
            if (queue.Count <= 0)
            {
                continue;
            }
            double starXp = 0.0;
            if (i == 0)
            {
                starXp = points;
            }
            Vector3 startPosition = start.position;
            // Flattens the start onto the target's depth so the flight stays in one plane.
            startPosition.z = endPosition.z;
            // StartCoroutine runs MoveCoin up to its first yield at once, so the symbol leaves the
            // pool before the next count check.
            StartCoroutine(MoveCoin(startPosition, endPosition, inJackpot: false, 0.3f, null, 70f, 250f, type, null, onHitCbDelay, end, starXp, onHitCb, creditBalance, noCurve: false, oppositeCurve, preText));
            yield return new WaitForSeconds(starSpewTime);
            // Stops launching if either end was destroyed during the wait.
            if (end == null || start == null)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Star count is round(max(3, starAmount * 8)), so 2 gives 16. Slow devices divide by 3 and
    /// clamp to 2..7, giving 5 from 16 and 2 from 3.
    /// </summary>
    public void SpewFakeStars(float starAmount, Transform startT, Transform endT, Action onFirstHitCB, Action onLastHitCB, FlowControl flowControl, bool fromBonusXpMsg, double totalXp, bool noCurve, float minUp = 70f, float maxUp = 250f, bool fromSpin = false, float zOffsetStart = 0f, float zOffsetEnd = 0f)
    {
        int numStars = Mathf.RoundToInt(Mathf.Max(3f, starAmount * 8f));
        if (Brain._slowDevice)
        {
            numStars /= 3;
            numStars = Mathf.Min(7, Mathf.Max(2, numStars));
        }
        StartCoroutine(SpewFakeStarsCor(numStars, startT, endT, onFirstHitCB, onLastHitCB, flowControl, fromBonusXpMsg, totalXp, noCurve, minUp, maxUp, fromSpin, zOffsetStart, zOffsetEnd));
    }

    /// <summary>
    /// Launches stars about 0.2 s apart in total and splits totalXp across them. The first star
    /// fires the start callbacks 0.1 s before landing; the last fires the end callbacks 0.1 s
    /// after.
    /// </summary>
    private IEnumerator SpewFakeStarsCor(int numStars, Transform startTransform, Transform endTransform, Action onFirstHitCallback, Action onLastHitCallback, FlowControl flowControl, bool fromBonusXpMsg, double totalXp, bool noCurve, float minUp, float maxUp, bool fromSpin, float zOffsetStart = 0f, float zOffsetEnd = 0f)
    {
        while (_starQueue.Count <= 0)
        {
            yield return 1;
        }
        Vector3 endPosition = endTransform.position;
        _spewingStars++;
        float starSpewTime = 0.2f / (float)numStars;
        Action onHitCb = onFirstHitCallback;
        // The first-hit callback also starts the star sound through OnStarsStart.
        onHitCb = (Action)Delegate.Combine(onHitCb, new Action(OnStarsStart));
        _currentFromSpin = fromSpin;
        float onHitCbDelay = -0.1f;
        if (numStars <= 1)
        {
            numStars = 2;
            FC.Debug.Log("ERROR!! ######### min stars is 2.");
        }
        double xpAdded = 0.0;
        // Each star gets the rounded average, and the last gets the remainder. For 100 XP over 3
        // stars, the values are 33, 33 and 34. Earlier stars are capped so the running sum never
        // exceeds the total.
        double averageXpPerStar = Math.Round(totalXp / (double)numStars);
        for (int i = 0; i < numStars; i++)
        {
            // When flow control is disabled after the first star, the index jumps to the last
            // star. That star still carries the remaining XP and the end callbacks.
            if (flowControl != null && !flowControl._enabled && i > 0)
            {
                i = numStars - 1;
            }
            // Stars skipped for a missing start or an empty pool add nothing to xpAdded. Their
            // share is covered by the shortfall step after the loop.
            if (!(startTransform != null) || _starQueue.Count <= 0)
            {
                continue;
            }
            double starXp = averageXpPerStar;
            if (i == numStars - 1)
            {
                onHitCb = onLastHitCallback;
                onHitCb = (Action)Delegate.Combine(onHitCb, new Action(OnStarsEnd));
                onHitCbDelay = 0.1f;
                starXp = totalXp - xpAdded;
            }
            else if (xpAdded + averageXpPerStar > totalXp)
            {
                starXp = totalXp - xpAdded;
            }
            Vector3 startPosition = startTransform.position;
            // Stars from the bonus XP message start at a random spot around the message. That
            // point is projected through the big-win text camera to screen space and back out
            // through the UI camera, giving the matching position in UI space.
            if (fromBonusXpMsg)
            {
                startPosition += startTransform.up * UnityEngine.Random.Range(200f, 400f);
                startPosition += startTransform.right * UnityEngine.Random.Range(-800f, 1000f);
                startPosition += startTransform.forward * zOffsetStart;
                startPosition.z = Mathf.Abs(BigWinText.instance._bigTextCamera.transform.position.z - startPosition.z);
                startPosition = BigWinText.instance._bigTextCamera.WorldToScreenPoint(startPosition);
                startPosition.z = Mathf.Abs(BigWinText.instance._bigTextCamera.transform.position.z - startPosition.z);
                startPosition = UiManager.instance._cameraUi.ScreenToWorldPoint(startPosition);
            }
            xpAdded += starXp;
            StartCoroutine(MoveCoin(startPosition, endPosition + endTransform.forward * zOffsetEnd, inJackpot: false, 0.3f, null, minUp, maxUp, TreasureCoin.Type.Star, onHitCb, onHitCbDelay, endTransform, starXp, null, null, noCurve));
            // Only the first launched star carries the start callbacks.
            onHitCb = null;
            yield return new WaitForSeconds(starSpewTime);
        }
        // Any XP not carried by a star is added to the bar directly, so the full total is always
        // credited.
        if (xpAdded < totalXp)
        {
            double toAdd = totalXp - xpAdded;
            _xpView.AddExperienceToView(toAdd);
        }
        _spewingStars--;
    }

    /// <summary>
    /// Plays one random star accent unless the burst came from a spin or one is already playing. It
    /// plays in the lobby, or in a machine whose theme enables the experience sound.
    /// </summary>
    private void OnStarsStart()
    {
        if (_currentFromSpin)
        {
            return;
        }
        SlotMachine instance = SlotMachine.instance;
        if (_starsAudioSource == null && (UiManager.instance.GetCurrentGameState() == UiManager.GameState.Lobby || (instance != null && instance._themeConfig != null && instance._themeConfig._playExperienceSound)))
        {
            AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._starAccent, 0f, 1f, delegate(AudioSource audioSource)
            {
                _starsAudioSource = audioSource;
            }, null, 0f, 1f, 0f, null);
        }
    }

    /// <summary>
    /// Fades the star sound out over 0.2 s and releases it so the next burst can start another.
    /// </summary>
    private void OnStarsEnd()
    {
        if (_starsAudioSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_starsAudioSource, 0.2f, 0f, 0f, killOnComplete: false);
            _starsAudioSource = null;
        }
    }

    /// <summary>
    /// Launches coins at a paced interval and splits the total across them. Audio is started only
    /// by the first concurrent burst. Any value left over from rounding, or from coins that never
    /// launched, is paid out at the end.
    /// </summary>
    private IEnumerator SpewFakeCoinsCor(int numCoins, Transform startTransform, Vector3 startPosMod, Transform endTransform, float speedMod, bool allCoinsAtOnce, bool closeLidWhenDone, CoinSpewType spewType, Action onCoinSpewDone, double totalCoinsToAddToBank, Action<double> onCoinHit = null, CreditBalance creditBalance = null, bool playSounds = true)
    {
        Vector3 endPosition = endTransform.position;
        // Keeps the target no nearer to the camera than z -1200.
        endPosition.z = Mathf.Max(endPosition.z, -1200f);
        _coinHitVolume = 1f;
        _stopCoinsLoop = false;
        float coinSpewTime;
        // An all-at-once burst launches every coin 1 ms apart and plays only the end clip, with no
        // loop.
        if (allCoinsAtOnce)
        {
            coinSpewTime = 0.001f;
            if (playSounds)
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
            }
        }
        else
        {
            // For example, with 40 pooled coins, 20 coins gives an interval halfway between the
            // two fields.
            coinSpewTime = Mathf.Lerp(_coinSpewTimeMinCoins, _coinSpewTimeMaxCoins, (float)numCoins / (float)_coins.Length);
            if (playSounds && _spewing == 0)
            {
                Action<AudioSource> loopStartCb = delegate(AudioSource src)
                {
                    _coinsLoopAudioSource = src;
                };
                // The loop sound starts after the start clip finishes, but not if a stop was
                // requested or a loop source already exists. With no start clip, the callback runs
                // right away.
                Action<AudioSource> finishCb = delegate(AudioSource src)
                {
                    if (!_stopCoinsLoop && !_stopCoinsLoopAudio && _coinsLoopAudioSource == null)
                    {
                        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentLoop, 0f, 1f, loopStartCb, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
                    }
                };
                _stopCoinsLoopAudio = false;
                if (AudioPlayer.instance._globalAudio._coinAccentStart._audioClip != null)
                {
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentStart, 0f, _coinHitVolume, null, finishCb, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
                }
                else
                {
                    finishCb?.Invoke(null);
                }
            }
        }
        _spewing++;
        // Floor division keeps the per-coin value whole. With 1000 over 7 coins, each coin pays
        // 142 (994 in total), and the remaining 6 are paid after the loop.
        double averageCoinValue = Math.Floor(totalCoinsToAddToBank / (double)numCoins);
        double coinsAdded = 0.0;
        // Attached to the last coin. It checks _spewing when it runs, so the end clip plays and
        // the loop sound is stopped only if no burst is still launching. It always forwards the
        // amount to onCoinHit.
        Action<double> lastCoinHitCb = delegate(double amt)
        {
            if (_spewing == 0)
            {
                if (playSounds && AudioPlayer.instance._globalAudio._coinAccentEnd._audioClip != null)
                {
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd, 0f, _coinHitVolume, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
                }
                _stopCoinsLoopAudio = true;
            }
            onCoinHit?.Invoke(amt);
        };
        for (int i = 0; i < numCoins; i++)
        {
            if (_coinQueue.Count == 0)
            {
                continue;
            }
            // A destroyed start object ends the launches; the unlaunched value is paid by the
            // remainder step.
            if (startTransform == null)
            {
                break;
            }
            Vector3 startPosition = startTransform.position + startPosMod;
            double coinsToAdd = averageCoinValue;
            if (coinsToAdd + coinsAdded > totalCoinsToAddToBank)
            {
                coinsToAdd = totalCoinsToAddToBank - coinsAdded;
            }
            coinsAdded += coinsToAdd;
            Action<double> hitCb = ((i == numCoins - 1) ? lastCoinHitCb : onCoinHit);
            // The spew type picks the arc: Normal bends one way, NormalReversed negates the range
            // to bend the other way, and any other type uses a wider 50..150 range.
            switch (spewType)
            {
                case CoinSpewType.Normal:
                    StartCoroutine(MoveCoin(startPosition, endPosition, inJackpot: false, speedMod, _upRotateCurveEarly, 200f, 10f, TreasureCoin.Type.Coin, null, 0f, null, coinsToAdd, hitCb, creditBalance));
                    break;
                case CoinSpewType.NormalReversed:
                    StartCoroutine(MoveCoin(startPosition, endPosition, inJackpot: false, speedMod, _upRotateCurveEarly, -200f, -10f, TreasureCoin.Type.Coin, null, 0f, null, coinsToAdd, hitCb, creditBalance));
                    break;
                default:
                    StartCoroutine(MoveCoin(startPosition, endPosition, inJackpot: false, speedMod, _upRotateCurveEarly, 50f, 150f, TreasureCoin.Type.Coin, null, 0f, null, coinsToAdd, hitCb, creditBalance));
                    break;
            }
            // Each paced coin replays the balance hit effect 0.2 s after launch.
            if (!allCoinsAtOnce)
            {
                StartCoroutine(PlayCoinHitFxCor(0.2f, endPosition, 5));
            }
            yield return new WaitForSeconds(coinSpewTime);
        }
        _spewing--;
        double coinsDiff = totalCoinsToAddToBank - coinsAdded;
        // The remainder is added at once to the given balance, or to the total-credits balance,
        // and reported through lastCoinHitCb.
        if (coinsDiff > 0.0)
        {
            CreditBalance targetCreditBalance = creditBalance ?? CreditBalance.instanceTotalCredits;
            targetCreditBalance.AddCredits(coinsDiff, immediately: true, playCoinSounds: false);
            lastCoinHitCb(coinsDiff);
        }
        onCoinSpewDone?.Invoke();
    }

    /// <summary>
    /// Replays the shared hit effect after the delay, with an optional random hit sound.
    /// </summary>
    private IEnumerator PlayCoinHitFxCor(float delay, Vector3 endPosition, int amount, bool playAudio = false)
    {
        yield return new WaitForSeconds(delay);
        if (_coinHitFx != null)
        {
            _coinHitFx.Play();
        }
        if (playAudio)
        {
            AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._coinHit, 0.2f, 1f, null, null, 0f, 1f, 0f, null);
        }
    }

    /// <summary>
    /// Fires the callback after the delay. MoveCoin uses it to time hit callbacks relative to
    /// landing.
    /// </summary>
    private IEnumerator RunCallbackWithDelay(float delay, Action cb)
    {
        yield return new WaitForSeconds(delay);
        cb();
    }

    /// <summary>
    /// Flies one pooled object of the given type, then returns it to its pool and pays out. The
    /// caller must make sure that pool is not empty, since Last is read without a check.
    /// </summary>
    private IEnumerator MoveCoin(Vector3 startPos, Vector3 endPos, bool inJackpot = false, float speedMod = 1f, AnimationCurve upRotateCurve = null, float minUp = -100f, float maxUp = 100f, TreasureCoin.Type type = TreasureCoin.Type.Coin, Action onHitCallback = null, float hitCbDelay = 0f, Transform endTransform = null, double credits = 0.0, Action<double> onCoinHit = null, CreditBalance creditBalance = null, bool noCurve = false, bool oppositeCurve = false, string preText = "")
    {
        LinkedList<TreasureCoin> queue;
        switch (type)
        {
            case TreasureCoin.Type.Star:
                queue = _starQueue;
                break;
            case TreasureCoin.Type.Tournament:
                queue = _tournamentSymbolQueue;
                break;
            default:
                queue = _coinQueue;
                break;
        }
        TreasureCoin coin = queue.Last.Value;
        queue.RemoveLast();
        coin._topT.position = startPos;
        coin._middleT.LookAt(endPos);
        coin.StartMoving(inJackpot);
        HelperMethods.ChangeLayer(coin.gameObject, LayerMask.NameToLayer("Treasure"), false);
        // Jitters the start by up to 5 units so coins in a burst do not share one track.
        Vector2 rndStart = UnityEngine.Random.insideUnitCircle * 5f;
        startPos.x += rndStart.x;
        startPos.y += rndStart.y;
        // For example, 1200 units at speed 1200 and speedMod 0.3 gives 0.55 / 0.3 ≈ 1.83 s.
        float totalTime = Vector3.Distance(startPos, endPos) / _coinSpewMovementSpeed * 0.55f / speedMod;
        float time = 0f;
        float t = 0f;
        if (onHitCallback != null)
        {
            // The hit callback is timed from launch. A negative hitCbDelay fires it before
            // landing.
            StartCoroutine(RunCallbackWithDelay(totalTime + hitCbDelay, onHitCallback));
        }
        Vector3 diff = (endPos - startPos).normalized;
        // The arc direction is perpendicular to the travel direction in the screen plane, scaled
        // by a random value between minUp and maxUp. oppositeCurve flips it to the other side.
        Vector3 upVec = Vector3.Cross(diff, (!oppositeCurve) ? Vector3.forward : Vector3.back) * UnityEngine.Random.Range(minUp, maxUp);
        upVec.z = 0f;
        upRotateCurve = ((!(upRotateCurve == null)) ? upRotateCurve : _upRotateCurve);
        if (type == TreasureCoin.Type.Tournament)
        {
            _tournamentPointsFlying++;
        }
        // t is computed before time advances, so the first frame draws the start point and the
        // loop ends on the frame where t reaches 1.
        while (t < 1f)
        {
            t = time / totalTime;
            // A moving target is followed each frame. Stars aim 150 units nearer the camera; other
            // types stay at the start depth.
            if (endTransform != null)
            {
                endPos = endTransform.position;
                switch (type)
                {
                    case TreasureCoin.Type.Star:
                        endPos.z -= 150f;
                        break;
                    default:
                        endPos.z = startPos.z;
                        break;
                }
            }
            // The arc is weighted by upRotateCurve, so it grows and fades along the flight while
            // _prizeMoveCurve sets the pace toward the target.
            Vector3 upMovement = ((!noCurve) ? Vector3.Lerp(Vector3.zero, upVec, upRotateCurve.Evaluate(t)) : Vector3.zero);
            coin._topT.position = Vector3.Lerp(startPos, endPos, _prizeMoveCurve.Evaluate(t)) + upMovement;
            yield return 1;
            time += Time.deltaTime;
        }
        coin.Hide();
        queue.AddFirst(coin);
        // Yielding a plain number waits one frame before payout. A pending disable skips that
        // wait.
        if (!_wantsToDisable)
        {
            yield return hitCbDelay;
        }
        // Stars feed the XP view. Coins go to the given balance, or to the total credits when none
        // is given. Tournament symbols are added only to a given balance.
        if (credits > 0.0)
        {
            if (type == TreasureCoin.Type.Star)
            {
                _xpView.AddExperienceToView(credits);
            }
            else if (type == TreasureCoin.Type.Coin)
            {
                if (creditBalance == null)
                {
                    CreditBalance.instanceTotalCredits.AddCredits(credits, immediately: true, playCoinSounds: false);
                }
                else
                {
                    creditBalance.AddCredits(credits, immediately: true, playCoinSounds: false, CreditBalanceModel.Giver.Normal, preText);
                }
            }
            else if (creditBalance != null)
            {
                creditBalance.AddCredits(credits, immediately: true, playCoinSounds: false, CreditBalanceModel.Giver.Normal, preText);
            }
        }
        if (onCoinHit != null && credits > 0.0)
        {
            onCoinHit(credits);
        }
        if (type == TreasureCoin.Type.Tournament)
        {
            _tournamentPointsFlying--;
        }
    }

    public bool Shown()
    {
        return _shown;
    }

    /// <summary>
    /// Starts the jackpot sequence as a coroutine.
    /// </summary>
    public void ActivateJackpotMode(Action onJackpotPrizeGiven, Action onJackpotStart, Action onCongratsScreenShow)
    {
        StartCoroutine(ActivateJackpotModeCor(onJackpotPrizeGiven, onJackpotStart, onCongratsScreenShow));
    }

    /// <summary>
    /// Registers as a full-screen window, then waits until no coin or star burst is launching.
    /// After that it either plays the level-up animation and assigns its prizes, or grants the
    /// model's prizes directly. It then resets the XP bar, hides the window, saves, and raises
    /// _onClose.
    /// </summary>
    private IEnumerator ActivateJackpotModeCor(Action onJackpotPrizeGiven, Action onJackpotStart, Action onCongratsScreenShow)
    {
        FullScreenWindow.WindowIsShowing(this, checkWindowLogic: false);
        _wantsToDisable = false;
        _shown = true;
        while (_spewing > 0 || _spewingStars > 0)
        {
            yield return 1;
        }
        _onJackpotPrizeGiven = onJackpotPrizeGiven;
        onJackpotStart?.Invoke();
        _inJackpotMode = true;
        _jackpotModeClicked = false;
        // With prizes on level-up, the screen is dimmed and the animation prefab is loaded from
        // Resources at 0.05 scale.
        if (!GameSettings.instance._noPrizesOnLevelUp)
        {
            SetBlackStatus(true);
            GameObject levelUpGo = UnityEngine.Object.Instantiate(Resources.Load("Level Up Animation")) as GameObject;
            _levelUpAnimation = levelUpGo.GetComponent<LevelUpAnimationNew>();
            if (_levelUpAnimation == null)
            {
                FC.Debug.LogError("Level up animation failed to load");
                yield break;
            }
            _levelUpAnimation.transform.localScale = new Vector3(0.05f, 0.05f, 1f);
            // One frame passes before the animation starts.
            yield return 1;
            _levelUpAnimation.StartAnimation();
            // Blocks until the animation reports its result; Advance can press its accept button
            // in the meantime.
            yield return StartCoroutine(_levelUpAnimation.WaitForShowingResult());
            _levelUpAnimation.AssignPrizes();
            OnPrizeGive();
            _wantsToDisable = false;
            _xpView.ResetBar(isItJackpot: false);
            _levelUpAnimation.FinalizeAnim();
            UnityEngine.Object.Destroy(_levelUpAnimation.gameObject);
        }
        else
        {
            // Without the animation, prizes are generated and given through the model, and the
            // prize callback is called directly.
            LevelUpModel levelup = Brain.instance._levelUpModel;
            levelup.GeneratePrizes();
            foreach (TreasurePrizeWeight prize in levelup._prizesToGive)
            {
                TreasurePrize treasurePrize = TreasurePrizeDefinitions.instance._prizeDict[prize._type];
                treasurePrize._quantity = prize._quantity;
                treasurePrize.GivePrize(null, SyncType.Model);
            }
            if (onJackpotPrizeGiven != null)
            {
                onJackpotPrizeGiven();
            }
            _xpView.ResetBar(isItJackpot: false);
        }
        FullScreenWindow.WindowIsHiding(this);
        FullScreenWindow.WindowIsHidden(this);
        _shown = false;
        _inJackpotMode = false;
        // Progress is saved only after the jackpot flags are cleared.
        DataPersister.instance.SaveData(true);
        if (_onClose != null)
        {
            _onClose();
        }
    }

    /// <summary>
    /// Dims or undims the screen using the same fade settings either way.
    /// </summary>
    public virtual void SetBlackStatus(bool status)
    {
        if (status)
        {
            UiManager.instance.SetBlackStatus(status: true, animated: true, 1f, 0f, 0.8f);
        }
        else
        {
            UiManager.instance.SetBlackStatus(status: false, animated: true, 1f, 0f, 0.8f);
        }
    }

    /// <summary>
    /// Window-system answers: the top bar is hidden, a black click can close the window, and the
    /// backdrop is dark.
    /// </summary>
    public bool StillShowTopBar()
    {
        return false;
    }

    public bool CanCloseFromBlackClick()
    {
        return true;
    }

    /// <summary>
    /// Makes MoveCoin skip its pause before payout.
    /// </summary>
    public void StartDisabling()
    {
        _wantsToDisable = true;
    }

    public void DisableGameObject()
    {
        StartCoroutine(DisableGameObjectCor());
    }

    /// <summary>
    /// Waits until no coin, star or jackpot spew is active, then clears the disable request.
    /// </summary>
    private IEnumerator DisableGameObjectCor()
    {
        while (_spewing > 0 || _spewingStars > 0 || _spewingJackpot > 0)
        {
            yield return 1;
        }
        _wantsToDisable = false;
    }

    public bool IsBlackEnabled()
    {
        return true;
    }

    /// <summary>
    /// Focus changes need no action here.
    /// </summary>
    public void LostFocus()
    {
    }

    public void GainedFocus()
    {
    }
}
