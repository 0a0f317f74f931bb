/*
 * Drives a timed coin bonus button. Readiness compares server UTC time against a next-collection
 * time stored in persisted data. BUpdate is invoked externally and acts at most once per elapsed
 * whole second, refreshing the button, countdown text, coin sprite and a Facebook-connect prompt.
 * While the bonus is waiting, a per-second counter alternates the countdown with the connect
 * prompt. GetBonus computes the payout from tuning data and returning-player and VIP multipliers,
 * credits it, schedules and saves the next collection time, and blocks repeat collection until a
 * completion callback two seconds later.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Bonus : MonoBehaviour
{
    /// <summary>
    /// Assigned only by the data-loaded callback registered in Awake, so _NextCollectionTime and
    /// everything built on it need that load to have happened first.
    /// </summary>
    private PersistedData _pd;

    public Button _displayButton;
    public GameObject _displayDecoration;
    public Button       _offButton;
    public GameObject   _fbConnectObject;
    public TextMeshProUGUI _displayText;
    public TextMeshProUGUI _timerText;
    public GameObject _coinSource;

    public bool          _hideButtonBackground;
    public GameObject    _coinSprite;
    public static Bonus   instance                  = null;

    protected BonusModel _bonusModel;

    
    public bool _CollectingBonus => _isCollectingBonus;

    protected bool _isCollectingBonus;
    /// <summary>
    /// Readiness seen on the previous processed BUpdate tick; used to detect the edge into
    /// readiness and to hold the toggle clock still on the first waiting tick.
    /// </summary>
    protected bool _wasBonusReady;
    /// <summary>
    /// Whole seconds of unscaled time at the last processed BUpdate; BUpdate returns early until
    /// this integer advances.
    /// </summary>
    protected uint _prevUpdateSec;
    /// <summary>
    /// Counts processed waiting ticks and wraps after 10; values at or above _fbToggleTime (5)
    /// select the Facebook prompt over the countdown.
    /// </summary>
    protected uint _fbToggleClock;
    /// <summary>
    /// The getter applies ToUniversalTime, which leaves a Utc-kind value unchanged and shifts a
    /// Local or Unspecified one; GetBonus stores server UTC time through the setter.
    /// </summary>
    public DateTime _NextCollectionTime {
        get { return _pd.bct.ToUniversalTime(); }

        set { _pd.bct = value; }
    }
    public bool _IsBonusReady
    {
        get
        {
            // Without a synced server clock the bonus is never ready, so collection stays locked
            // until ServerTimeManager has time.
            if (!ServerTimeManager.instance._hasServerTime)
            {
                return false;
            }
            return ServerTimeManager.instance.GetServerTimeUtcNow(false) >= _NextCollectionTime;
        }
    }
    public bool _ShowingFBConnect {
        get {
            if (!_IsBonusReady) {
                return false;
            }
            if (!_IsFBToggleState) {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// True only when the player is not logged in to Facebook, more than _fbToggleTime seconds have
    /// passed since the level loaded, and the toggle clock has reached _fbToggleTime.
    /// </summary>
    public bool _IsFBToggleState {
        get {
            if (FB.IsLoggedIn) {
                return false;
            }
            if (Time.timeSinceLevelLoad <= _fbToggleTime) {
                return false;
            }
            if (_fbToggleClock < _fbToggleTime) {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Returns the exact negation of _IsFBToggleState for every combination of its three checks.
    /// </summary>
    public bool _IsOffToggleState {
        get {
            if (FB.IsLoggedIn) {
                return true;
            }
            if (Time.timeSinceLevelLoad <= _fbToggleTime) {
                return true;
            }
            if (_fbToggleClock >= _fbToggleTime) {
                return false;
            }
            return true;
        }
    }
    public bool _BonusChestTimerStillHasTimeLeft {
        get {
            return !_IsBonusReady;
        }
    }

    private void Awake()
    {
        // Missing references are only logged; execution continues and later BUpdate calls
        // dereference these fields.
        if (_displayButton == null)
        {
            global::FC.Debug.LogError("[TimedBonusController] Must have a display button reference");
        }

        if (_offButton == null)
        {
            global::FC.Debug.LogError("[TimedBonusController] Must have an off button reference");
        }      

        if (_displayText == null)
        {
            global::FC.Debug.LogError("[TimedBonusController] Must have a text reference");
        }

        // The model is published on Brain so other code reaches the same instance.
        _bonusModel = new BonusModel(Brain.instance);
        Brain.instance._bonusModel = _bonusModel;

        instance = this;

        DataPersister.instance.AddOnDataLoadedCallback((PersistedData pd) => {
            _pd = pd;
        });
    }


    public event Action _onBonusCollected;
    public event Action _onBonusReady;
    public string _bonusReadyText = "READY!";
    private float _fbToggleTime = 5f;
    public void BUpdate() {
        // Throttle: at unscaledTime 12.7 the cast gives 12, so after a tick in second 12 nothing
        // runs again until unscaledTime reaches 13.
        if (_prevUpdateSec >= (uint)Time.unscaledTime) {
            return;
        }
        if (!TuningDataManager.instance._tuningDataDownloaded) {
            return;
        }

        // Stored after the tuning-data check, so the first tick after the download runs
        // immediately.
        _prevUpdateSec = (uint)Time.unscaledTime;

        if (_IsBonusReady) {
            // Fires only on the transition into readiness and only when a listener exists; the
            // toggle clock resets in the same case.
            if (!_wasBonusReady &&
                _onBonusReady != null) {
                _onBonusReady();
                _fbToggleClock = 0;
            }

            _displayButton.gameObject.SetActive(true);
            _displayButton.interactable = true;
            _displayButton.targetGraphic.gameObject.SetActive(true);
            _offButton.gameObject.SetActive(false);
            _offButton.targetGraphic.gameObject.SetActive(false);
            if (_fbConnectObject != null) {
                _fbConnectObject.gameObject.SetActive(false);
            }
            // While ShowBonusCor is flashing the collected amount, the timer text's visibility is
            // left to the coroutine.
            if (!_showingBonus) {
                _timerText.gameObject.SetActive(false);
            }
            _displayText.gameObject.SetActive(true);
            _displayText.text = _bonusReadyText;
            _wasBonusReady = true;
            if (_displayDecoration != null) {
                _displayDecoration.SetActive(true);
            }
            if (_coinSprite != null) {
                _coinSprite.SetActive(false);
            }
        } else {
            _displayButton.interactable = false;
            _offButton.gameObject.SetActive(true);
            _offButton.targetGraphic.gameObject.SetActive(true);
            if (_displayDecoration != null) {
                _displayDecoration.SetActive(false);
            }
            if (_coinSprite != null) {
                _coinSprite.SetActive(true);
            }

            // Advances only when the previous tick was also waiting. Trace: it steps 1 to 10, the
            // next increment gives 11, which exceeds 10 and wraps to 0. Values 0–4 therefore show
            // the countdown for five ticks and 5–10 show the prompt for six, an eleven-tick cycle.
            if (!_wasBonusReady) {
                if (++_fbToggleClock > _fbToggleTime * 2f) {
                        _fbToggleClock = 0;
                }
            }

            _wasBonusReady = false;
            UpdateOffToggleState();
        }
    }
        
    /// <summary>
    /// Chooses between the Facebook prompt and the countdown view; with no _fbConnectObject
    /// assigned, the countdown is always chosen.
    /// </summary>
    protected void UpdateOffToggleState() {
        var _fbConnectToggleState   = _IsFBToggleState;

        if (_fbConnectObject == null) {
            _fbConnectToggleState = false;
        }
        if (!_fbConnectToggleState) {
            UpdateOffTimeFormat();
        }
        if (_fbConnectObject != null) {
            _fbConnectObject.SetActive(_fbConnectToggleState);
        }
        if (_offButton != null) {
            _offButton.gameObject.SetActive(!_fbConnectToggleState);
            _offButton.targetGraphic.gameObject.SetActive(!_fbConnectToggleState);
        }
        if (_displayButton != null) {
            _displayButton.gameObject.SetActive(!_fbConnectToggleState);
        }
        if (_coinSprite != null) {
            _coinSprite.SetActive(!_fbConnectToggleState);
        }
    }

    protected void UpdateOffTimeFormat() {
        _displayText.gameObject.SetActive(false);
        if (!_showingBonus) {
            _timerText.gameObject.SetActive(true);
        }
        if (_hideButtonBackground && _displayButton != null) {
            _displayButton.targetGraphic.gameObject.SetActive(false);
        }
        // Example: 1 day 2 h 3 min 4 s formats as 01:02:03:04, while 2 h 3 min 4 s formats as
        // 02:03:04.
        if (!_showingBonus) {
            var timeToNextBonus = TimeToNextBonus();
            if (timeToNextBonus.Days > 0) {
                _timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", timeToNextBonus.Days, timeToNextBonus.Hours, timeToNextBonus.Minutes, timeToNextBonus.Seconds);
            } else {
                _timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeToNextBonus.Hours, timeToNextBonus.Minutes, timeToNextBonus.Seconds);
            }
        }
    }

    public void ButtonClicked_On()
    {
        GetBonus();
    }

    public void ClickedFacebookButton() {
        LobbyBottomBar.instance.ConnectToFB("bottom bar");
    }

    public void ButtonClicked_Off() {
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);

        // During the Facebook-prompt phase the off button does nothing beyond the click sound.
        if (_IsFBToggleState) {
            return;
        }
        UiManager.instance.ShowIAPScreen(this.transform);
        IAPScreen._refer = "collect_hourly_bonus";
    }

    public int SecondsUntilNextBonus() {
        // Rounded to the nearest second; negative once the collection time has passed.
        return Mathf.RoundToInt((float)_NextCollectionTime.Subtract(ServerTimeManager.instance.GetServerTimeUtcNow(false)).TotalSeconds);
    }

    public TimeSpan TimeToNextBonus()
    {
        return _NextCollectionTime - ServerTimeManager.instance.GetServerTimeUtcNow(false);
    }

    public bool GetBonus()
    {
        return GetBonus(_coinSource.transform, CoinSpewType.Normal);
    }

    public bool GetBonus(Transform _effectSpawnLoc, CoinSpewType _spewType, Action onSpewFinish = null)
    {
        // _isCollectingBonus blocks re-entry until GetBonus_Complete runs after the two-second
        // delay below.
        if (_IsBonusReady && !_isCollectingBonus)
        {
            global::FC.Debug.Log("GetBonus - opening chest!");
            _isCollectingBonus = true;


            
            float bonusAmt = 0;
            
            float bonusBaseAmt = TuningDataManager._data.hourlyBase;

            float returningPlayerBonus = 0;
            // Example: hourlyBase 1000 with hourlyReturningMultiplier 1.5 gives a returning bonus
            // of 500 when daysPlayedInARow is above 0.
            if (DataPersister.instance._data.daysPlayedInARow > 0) {
                returningPlayerBonus = bonusBaseAmt * (TuningDataManager._data.hourlyReturningMultiplier - 1);
            }


            float vipBonus = 0;
            if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0) {
                // The VIP share is what the multiplier adds on top of base plus returning bonus.
                // With 1000 + 500 and a multiplier of 2 it is 3000 − 1500 = 1500, so the total
                // equals (base + returning) × multiplier.
                vipBonus = (bonusBaseAmt + returningPlayerBonus) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
                vipBonus -= bonusBaseAmt;
                vipBonus -= returningPlayerBonus;
            }

            bonusAmt = bonusBaseAmt + vipBonus + returningPlayerBonus;

            // Unity cannot start a coroutine on an inactive GameObject, so the flash is skipped
            // when the object is inactive.
            if (GameSettings.instance._isClassic && (gameObject != null) && gameObject.activeInHierarchy) {
                StartCoroutine(ShowBonusCor(bonusAmt));
            }


            DateTime _serverTimeUtcNow = ServerTimeManager.instance.GetServerTimeUtcNow(false);
            // This writes the persisted field, which SaveData below stores.
            _NextCollectionTime = _serverTimeUtcNow.AddSeconds(BonusModel.GetBonusTime(Brain.instance));
            
            // The tracked amount is cast to ulong, dropping any fractional part of the payout.
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hourly_bonus) {
                coin_source = (ulong)bonusAmt
            });
            
            if (GameSettings.instance._isClassic) {
                Brain.instance._credits.AddCredits(bonusAmt, true, CreditBalanceModel.Giver.Normal, ( bonusAmt / 5f ));
                // The coin audio loop lasts as long as the credit animation computed from the same
                // amount and bonusAmt/5 argument passed to AddCredits.
                SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(bonusAmt, (bonusAmt / 5f)));
            }else{
                Brain.instance._credits.AddCredits(bonusAmt, false);
                SpewManager.instance.SpewCoinsLoop(2.0f, _effectSpawnLoc, new Vector3(0, 0, -500f), CreditBalance.instanceTotalCredits, new Vector3(), bonusAmt);
            }
            
            // Combining with a null onSpewFinish leaves just GetBonus_Complete; the two-second
            // delay matches the 2.0 passed to SpewCoinsLoop.
            HelperMethods.CallAfterDelay((GetBonus_Complete + onSpewFinish), 2f);

            if (RegularWinMessages.instance != null) {
                RegularWinMessages.instance.ShowWinAmount(bonusAmt, _effectSpawnLoc.position + new Vector3(0, 160f, 0), 1.15f, 1.0f);
            }
            
            DataPersister.instance.SaveData();

            return true;
        }

        return false;
    }

    public bool _showingBonus;
    /// <summary>
    /// Shows the amount, then runs five cycles of 0.5 s hidden and 0.5 s shown, about five seconds
    /// in all. _showingBonus keeps BUpdate and UpdateOffTimeFormat off the timer text meanwhile.
    /// </summary>
    IEnumerator ShowBonusCor(float amount) {
        _showingBonus = true;
        _displayButton.gameObject.SetActive(false);
        _timerText.text = amount.ToString("N0");
        _timerText.gameObject.SetActive(true);
        for (int i = 0; i < 5; i += 1) {
            yield return new WaitForSeconds(0.5f);
            _timerText.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            _timerText.gameObject.SetActive(true);
        }
        _showingBonus = false;
    }

    protected void GetBonus_Complete()
    {
        // Listeners run before the re-entry lock is released.
        if (_onBonusCollected != null) {
            _onBonusCollected();
        }
        _isCollectingBonus = false;
    }

}
