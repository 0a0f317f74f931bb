/*
 * Tracks when the daily gift can next be collected and drives the lobby collect button. Start
 * registers the instance and, once persisted data loads, sets the next collection time from
 * lastDayPlayed. BUpdate is called from outside and refreshes the button and countdown about once
 * a second. GetGift computes base, returning-player and VIP amounts, saves the new day, credits
 * the player, and after a delay calls GetBonus_Complete. That call raises OnGiftCollected and
 * clears the collecting flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DailyGiftController : MonoBehaviour
{
    public Button _displayButton;
    public TextMeshProUGUI _displayText;
    public GameObject _displayDecoration;

    public Button _offButton;
    public GameObject _coinSource;

    /// <summary>
    /// Assigned in Start, and read by the bonus windows to claim the gift.
    /// </summary>
    public static DailyGiftController instance = null;
    public event Action OnGiftCollected = null;

    public bool _checkedDailyBonus = false;
    /// <summary>
    /// Midnight after the last collection day. It is set when data loads and again by GetGift.
    /// </summary>
    public DateTime _nextCollectionTime = DateTime.MinValue;
    public string _displayTextValue = "COLLECT!";

    /// <summary>
    /// True from a successful GetGift until GetBonus_Complete runs. While it is set, further
    /// GetGift calls return false and the collect button stays shown.
    /// </summary>
    protected bool _isCollectingGift = false;
    public bool _CollectingGift { get { return _isCollectingGift; } }

    public DateTime _NextCollectionTime
    {
        get
        {
            return _nextCollectionTime.ToUniversalTime();
        }
    }

    /// <summary>
    /// Returns false without server time or persisted data. In the first session it also stays
    /// false until a slot machine has been logged. Otherwise the gift is ready once server time
    /// reaches _NextCollectionTime.
    /// </summary>
    public bool _IsGiftReady
    {
        get
        {
            if( !ServerTimeManager.instance._hasServerTime )
            {
                return false;
            }
            
            PersistedData pd = DataPersister.instance._data;
            if( pd == null )
            {
                return false;
            }

            // Only records that readiness has been asked at least once; it does not change the
            // result.
            if( !_checkedDailyBonus )
            {
                _checkedDailyBonus = true;
            }

            if(pd.numSessions == 1)
            {
                string lastSlotMachine = DataPersister.instance._log.lastSlotMachine;
                if (string.IsNullOrEmpty(lastSlotMachine))
                {
                    return false;
                }
            }
            
            return (ServerTimeManager.instance.GetServerTimeLocal(false) >= _NextCollectionTime);
        }
    }
    
    void Start()
    {
        if (_displayButton == null)
        {
            FC.Debug.LogError("[DailyGiftController] Must have a display button reference");
        }
        
        if (_offButton == null)
        {
            FC.Debug.LogError("[DailyGiftController] Must have an off button reference");
        }

        instance = this;

        // For example, lastDayPlayed on day D at 00:00 gives a next collection at D+1 00:00,
        // converted to UTC.
        DataPersister.instance.AddOnDataLoadedCallback( (pd) => { this._nextCollectionTime = pd.lastDayPlayed.AddDays(1).ToUniversalTime(); } );

        // Once tuning data arrives, the configured label is restored and lobby pop-ups get their
        // chance to show.
        TuningDataManager.instance.AddOnGotTuningDataCallback( (td) => 
        {
            _displayText.text = _displayTextValue;
            PromoManager.instance.TryShowingLobbyPopUps(false);
        });
    }

    protected float _prevUpdateSec = 0;
    public void BUpdate()
    {
        // it can spam in editor with null errors, so simplify
        if ( _prevUpdateSec >= (uint)Time.unscaledTime || !TuningDataManager.instance._tuningDataDownloaded )
        {
            return;
        }
        // Truncating to whole seconds throttles the refresh. At 3.4s the stored value becomes 3,
        // so later calls return early until unscaled time reaches 4.0. Nothing runs before tuning
        // data is downloaded.
        _prevUpdateSec = (uint)Time.unscaledTime;

        // The collect state stays visible while a collection is in progress, even though readiness
        // has already turned false.
        if (_IsGiftReady || _isCollectingGift)
        {
            _displayButton.gameObject.SetActive(true);
            _displayButton.interactable = true;
            if (_displayDecoration != null)
            {
                _displayDecoration.SetActive(true);
            }
            _offButton.targetGraphic.enabled = false;
            _offButton.gameObject.SetActive(false);

            _displayText.text = _displayTextValue;
        }
        else
        {
            _displayButton.interactable = false;
            if (_displayDecoration != null)
            {
                _displayDecoration.SetActive(false);
            }
            _offButton.gameObject.SetActive(true);
            _offButton.targetGraphic.enabled = true;

            // The countdown shows days only when needed. 1 day 2h 3m 4s reads "01:02:03:04", and
            // 2h 3m 4s reads "02:03:04".
            TimeSpan diff = TimeToNextGift();
            if (diff.Days > 0)
            {
                _displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", diff.Days, diff.Hours, diff.Minutes, diff.Seconds);
            }
            else
            {
                _displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", diff.Hours, diff.Minutes, diff.Seconds);
            }
        }
    }

    public void ButtonClicked_On()
    {
        GetGift();
    }

    public void ButtonClicked_Off()
    { 
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick, 0, 1, null, null, 0, 1, 0, null,
            AudioPlayer.SoundGroup.Important);
        UiManager.instance.ShowIAPScreen(transform, false);
        // The referral tag is set right after the purchase screen is requested.
        IAPScreen._refer = "collect_daily_bonus";
    }

    /// <summary>
    /// The result is negative once the gift is ready.
    /// </summary>
    public TimeSpan TimeToNextGift()
    {
        return _NextCollectionTime - ServerTimeManager.instance.GetServerTimeLocal(false);
    }
    
    public bool GetGift()
    {
        // Defaults to the controller's own coin source with a reversed spew.
        return GetGift(_coinSource.transform, CoinSpewType.NormalReversed);
    }
    
    // give credits first, show effects second
    public bool GetGift(Transform _effectSpawnLoc, CoinSpewType _spewType, Action onSpewFinish = null)
    {
        // Returns false if the gift is not ready, a collection is running, or tuning data is
        // missing. Otherwise it credits first and returns true at once, while completion arrives
        // later through GetBonus_Complete and onSpewFinish.
        if (_IsGiftReady && !_isCollectingGift)
        {
            if (!TuningDataManager.instance._tuningDataDownloaded)
            {
                FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
                return false;
            }
            FC.Debug.Log("GetGift - opening chest!");

            _isCollectingGift = true;

            // keeping the daily bonus on the server time
            ServerTimeManager stm = ServerTimeManager.instance;
            // Both the streak check and the next collection time use the server's calendar day.
            DateTime today = stm.GetServerTimeLocal(false).Date;

            float amtToAdd = 0;
            float baseAmt = TuningDataManager._data.dailyBase;

            float returningUserAmt = 0;
            // Playing yesterday earns the returning bonus and extends the streak; any other gap
            // resets the streak to 0. Example: base 1000 and multiplier 2 give a returningUserAmt
            // of 1000.
            if (DataPersister.instance._data.lastDayPlayed.Date == today.AddDays(-1).Date)
            {
                returningUserAmt = baseAmt * (TuningDataManager._data.dailyReturningMultiplier - 1);

                DataPersister.instance._data.daysPlayedInARow++;
            }
            else
            {
                DataPersister.instance._data.daysPlayedInARow = 0;
            }


            float vipBonusAmt = 0;
            if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
            {
                // The VIP multiplier applies to base plus returning, and only the extra is kept.
                // With 1000 + 1000 and a multiplier of 1.5, (2000 × 1.5) − 2000 = 1000.
                vipBonusAmt = ((baseAmt + returningUserAmt) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier()) - baseAmt - returningUserAmt;
            }

            // Continuing the example: 1000 + 1000 + 1000 = 3000, which equals (base + returning) ×
            // VIP multiplier.
            amtToAdd = baseAmt + vipBonusAmt + returningUserAmt;

            DataPersister.instance._data.lastDayPlayed = today;
            // Collection is blocked until midnight of the next server day.
            _nextCollectionTime = today.AddDays(1);

            // The coin amount is truncated to ulong for tracking, and val carries the current
            // streak.
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.daily_bonus) { coin_source = (ulong)amtToAdd, val = DataPersister.instance._data.daysPlayedInARow }, true);
            if (GameSettings.instance._isClassic) {
                
                // In classic mode no coin spew plays: the balance animates using a tenth of the
                // amount, the coin loop is timed to match, and completion is scheduled with no
                // delay.
                Brain.instance._credits.AddCredits(amtToAdd, true, CreditBalanceModel.Giver.Normal, amtToAdd / 10);
            
                SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(amtToAdd, (amtToAdd / 10)));

                HelperMethods.CallAfterDelay(() => {
                        GetBonus_Complete();
                        onSpewFinish?.Invoke();
                    },
                0);
            } else {
                Brain.instance._credits.AddCredits(amtToAdd, false, CreditBalanceModel.Giver.Normal);
                // In the other mode, coins fly from the spawn point to the total credits display,
                // and completion waits 2.
                SpewManager.instance.SpewCoinsLoop(2, _effectSpawnLoc, Vector3.zero, CreditBalance.instanceTotalCredits, default(Vector3), amtToAdd);

                HelperMethods.CallAfterDelay(() => {
                        GetBonus_Complete();
                        onSpewFinish?.Invoke();
                    }, 
                2);
            }

            // Persists the new lastDayPlayed and streak before returning.
            DataPersister.instance.SaveData(true);
            return true;
        }

        return false;
    }

    protected void GetBonus_Complete()
    {
        // The event fires before the flag clears, so listeners still see _CollectingGift as true.
        OnGiftCollected?.Invoke();

        _isCollectingGift = false;
    }
}
