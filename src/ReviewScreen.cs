/*
 * Shows an app review prompt in one of several layouts, chosen by static flags set before the
 * screen starts, and stores the player's answer in persisted log data. ShouldShowPopUpReviewScreen
 * reads that same data later to decide when to ask again. Start turns on the chosen layout and
 * uploads a show event. Button handlers then open the store page, put the prompt off on a stepped
 * day interval, or opt out, and the first choice latches _anyButtonPressed. A pause callback
 * records the return from the store and may pay coins through a coroutine before hiding, and
 * OnDestroy clears the static flags so the next screen starts fresh.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using DG.Tweening;

public class ReviewScreen: FullScreenWindow
{
    /// <summary>
    /// Assigned in Start; while it is non-null, ShouldShowPopUpReviewScreen returns false, so a
    /// second prompt is not queued while one exists.
    /// </summary>
    public static ReviewScreen instance = null;

    public Transform _normalReviewScreen;
    public Transform _incentReviewIosScreen;
    public Transform _popUpReviewAndroidScreen;
    public Transform _popUpReviewFunAndroidScreen;
    public Transform _popUpReviewFeedbackAndroidScreen;
    public Transform _popUpReviewRateAndroidScreen;

    public RectTransform _concierge;

    public Transform  _coinSpewTransform;
    public TextBoxProxy _coinValueText;

    /// <summary>
    /// Only assigned in the incentivised branch of Start, so for other layouts it stays 0 and every
    /// tracking event sends "0" as sub3.
    /// </summary>
    private double _giftAmount;
    /// <summary>
    /// Set only by ReviewButtonPressed; BackFromPause needs it before it will pay coins.
    /// </summary>
    private bool _reviewing;
    /// <summary>
    /// True while RewardCoinsCor waits for the spew animation; CloseButtonPressed will not hide
    /// while it is set.
    /// </summary>
    private bool _spewingCoins;
    /// <summary>
    /// Set as soon as the reward coroutine starts, so ReviewButtonPressed and BackFromPause cannot
    /// start a second payout.
    /// </summary>
    private bool _givenCoins;
    /// <summary>
    /// Latches the first choice, so later presses of Later, Close or No Review do nothing more than
    /// hide.
    /// </summary>
    private bool _anyButtonPressed;

    /// <summary>
    /// Static so that the Show calls can pick a layout before the instance exists; Start checks
    /// normal, then pop-up, then incentivised, and the first flag set wins.
    /// </summary>
    private static bool _normalReview = false;
    private static bool _incentReview = false;
    private static bool _popUpReview = false;

    /// <summary>
    /// Returns true only when all of these hold: not in classic mode, tuning data is loaded with a
    /// nonzero rateAppVersion, no screen instance exists, the player's level is at least a positive
    /// incentReviewMinLevel, this version is not marked as seen, lastReviewAppVersion is below 59,
    /// and the wait since the last choice has run out.
    /// </summary>
    public static bool ShouldShowPopUpReviewScreen ()
    {
        if (GameSettings.instance._isClassic)
          return false;

        if (TuningDataManager._data == null || TuningDataManager._data.rateAppVersion == 0 || instance != null) {
            return false;
        }

        if (TuningDataManager._data.incentReviewMinLevel <= 0 || DataPersister.instance._data.xpLevel < TuningDataManager._data.incentReviewMinLevel) {
            return false;
        }

        PersistedDataLog log = DataPersister.instance._log;
        PersistedData persistedData = DataPersister.instance._data;

        if (!log.alreadySeenThisVersionReviewScreen && persistedData.lastReviewAppVersion < 59) {
            // The time is saved as UTC and converted to local time before comparing with
            // DateTime.Now. The interval is added as days, so an interval of 7 means 7 days
            // after the last choice.
            DateTime nextReviewTime = log.lastReviewAppTime.ToLocalTime().AddDays((double)log.currentReviewAppInterval);
            // DateTime.MinValue means no choice was ever recorded, so the prompt shows at once.
            // Otherwise, a Later press with interval 2 makes the screen eligible again two days
            // afterwards.
            if (log.lastReviewAppTime == DateTime.MinValue || nextReviewTime < DateTime.Now) {
                return true;
            }
        }

        return false;
    }
    
    public override void Start()
    {
        instance = this;
        _spewingCoins = false;
        _reviewing = false;
        _anyButtonPressed = false;
        
        // Sent before _giftAmount is assigned below, so sub3 carries the value the field has at
        // this point.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
        {
            sub1 = TrackingEventSub1.rate,
            sub2 = TrackingEventSub2.screen,
            sub3 = _giftAmount.ToString(),
            sub6 = TrackingEventSub6.show_begin.ToString(),
            cnt = 1
        }, true);

        if (_normalReview) {
            _normalReviewScreen.gameObject.SetActive(true);
        } else if (_popUpReview) {
            _popUpReviewAndroidScreen.gameObject.SetActive(true);
        } else if (_incentReview) {
            _incentReviewIosScreen.gameObject.SetActive(true);

            _giftAmount = TuningDataManager._data.incentReviewCoinAmount;
            // "N0" gives group separators and no decimals, so 25000 shows as "25,000" in a culture
            // that uses commas.
            _coinValueText.text = _giftAmount.ToString("N0");
        }

        base.Start();
        DoneLoading ();		// Attempt to show our popup immediately
    }

    public static void ShowNormalReviewScreen ()
    {
		_normalReview = true;
    }

    public static void ShowPopUpReviewScreen ()
    {
        _popUpReview = true;
    }

    /// <summary>
    /// Only the pop-up layout slides the concierge from wherever its anchored position starts to
    /// the anchored origin, over half a second.
    /// </summary>
    protected override void AfterShow()
    {
        if (_popUpReview) {
            _concierge.gameObject.SetActive(true);
            DOTween.To(() => {
                return this._concierge.anchoredPosition;
            }, x => {
                this._concierge.anchoredPosition = x;
            }, new Vector2(0.0f, 0.0f), 0.5f);
        }
		base.AfterShow ();
    }

    /// <summary>
    /// Order matters: the flags latch first, then credits are added at once while the spew is only
    /// visual. The loop then waits for OnCoinSpewDone to clear _spewingCoins and pauses a further
    /// half second before hiding.
    /// </summary>
    IEnumerator RewardCoinsCor ()
    {
        _spewingCoins = true;
        _givenCoins = true;
        yield return new WaitForSeconds(1f); 
        FC.Debug.Log("ReviewScreen: Rewarding coins: " + _giftAmount.ToString("N0"));
        SpewManager.instance.SpewFakeCoins(_giftAmount, 0.25f, _coinSpewTransform, Vector3.zero, CreditBalance.instanceTotalCredits, 0.3f, false, OnCoinSpewDone, CoinSpewType.Normal, null, true);
        Brain.instance._credits.AddCredits(_giftAmount, false, CreditBalanceModel.Giver.Normal);
        while (_spewingCoins) 
            yield return 1;
        yield return new WaitForSeconds(0.5f);
        Hide();
	}

    void OnCoinSpewDone ()
    {
        _spewingCoins = false;
    }
    protected override bool Advance()
    {
        return false;
    }

    /// <summary>
    /// Registers BackFromPause before leaving for the Play Store, so the return to the app triggers
    /// the bookkeeping. After coins are paid, the press is ignored.
    /// </summary>
    public void ReviewButtonPressed ()
    {
        if (_givenCoins == true)
        {
            return;
        }
        _anyButtonPressed = true;
        _reviewing = true;
        BrainForPausing.instance.AddBackFromPauseCallback(BackFromPause);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
        {
            sub1 = TrackingEventSub1.rate,
            sub2 = TrackingEventSub2.screen,    
            sub3 = _giftAmount.ToString(),
            sub6 = TrackingEventSub6.review.ToString(),
            cnt = 1
        }, true);
        FC.Debug.Log("ReviewScreen: Review button pressed");
        bool withoutReviewCapability = false;
        EtceteraAndroid.openReviewPageInPlayStore(withoutReviewCapability);
    }

    /// <summary>
    /// Unregisters itself first, so it runs once for each store visit. It then records the review
    /// as done now, stores the current version, clears the seen flag and resets the interval to 2
    /// days.
    /// </summary>
    void BackFromPause ()
    {
        BrainForPausing.instance.RemoveBackFromPauseCallback(BackFromPause);

        FC.Debug.Log("ReviewScreen: Back from pause");
        PersistedDataLog log = DataPersister.instance._log;
        PersistedData persistedData = DataPersister.instance._data;

        log.lastReviewAppTime = DateTime.UtcNow;
        log.alreadySeenThisVersionReviewScreen = false;
		persistedData.lastReviewAppVersion = AppVersion._VersionNumber;
        log.currentReviewAppInterval = 2;

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
        {
            sub1 = TrackingEventSub1.rate,
            sub2 = TrackingEventSub2.screen,
            sub3 = _giftAmount.ToString(),
            sub6 = TrackingEventSub6.coin.ToString(),
            cnt = 1
        }, true);

        // Check to see if we want to give coins
        if (_incentReview && _reviewing && !_spewingCoins && !_givenCoins) {
            // Give coins
            StartCoroutine(RewardCoinsCor());
        } else {
            Hide();
        }
    }

    /// <summary>
    /// Once a choice has been made, Close only hides, and not while coins are flying. Otherwise it
    /// logs a close and is treated exactly like Later.
    /// </summary>
    void CloseButtonPressed ()
    {
        if (_anyButtonPressed)
        {
            if (!_spewingCoins)
            {
                Hide();
            }
            return;
        }

        FC.Debug.Log ("ReviewScreen: Close button pressed");
        TrackingEngine.UploadEvent (new TrackingEvent (TrackingEventCategory.channel)
            {
                sub1 = TrackingEventSub1.rate,
                sub2 = TrackingEventSub2.screen,
                sub3 = _giftAmount.ToString (),
                sub6 = TrackingEventSub6.close.ToString (),
                cnt = 1
            }, true);

        LaterButtonPressed ();
	}

    /// <summary>
    /// Example trace: the first press while the seen flag is false sets the flag and an interval of
    /// 2. Later presses with the flag set step an interval of 0 or 2 up to 2 or 7. At 7 the current
    /// version is stored and the flag is cleared. Any other interval only updates the time.
    /// </summary>
    public void LaterButtonPressed()
    {
        if (_anyButtonPressed)
            return;

        _anyButtonPressed = true;
        PersistedDataLog log = DataPersister.instance._log;
        PersistedData persistedData = DataPersister.instance._data;

        log.lastReviewAppTime = DateTime.UtcNow;
        FC.Debug.Log("ReviewScreen: Later button pressed");

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
        {
            sub1 = TrackingEventSub1.rate,
            sub2 = TrackingEventSub2.screen,   
            sub3 = _giftAmount.ToString(),
            sub6 = TrackingEventSub6.later.ToString(),
            cnt = 1
        }, true);

        if (!log.alreadySeenThisVersionReviewScreen)
        {
            log.alreadySeenThisVersionReviewScreen = true;
            log.currentReviewAppInterval = 2;
            FC.Debug.Log("ReviewScreen: New interval: 2");
        } 
        else if (log.currentReviewAppInterval == 0)
        {
            log.currentReviewAppInterval = 2;
            FC.Debug.Log("ReviewScreen: Current interval: 0 New interval: 2");
        }
        else if (log.currentReviewAppInterval == 2)
        {
            log.currentReviewAppInterval = 7;
            FC.Debug.Log("ReviewScreen: New interval: 7");
        }
        else if (log.currentReviewAppInterval == 7)
        {
            persistedData.lastReviewAppVersion = AppVersion._VersionNumber;
            log.alreadySeenThisVersionReviewScreen = false;
            FC.Debug.Log("ReviewScreen: New interval: NEXT VERSION (or 7 days, whichever is later)");
        }

        Hide();
    }
        
	/// <summary>
	/// Hides without recording anything or latching _anyButtonPressed.
	/// </summary>
	public void NoButtonPressed()
	{
		Hide ();
    }

    /// <summary>
    /// Opting out sets lastReviewAppVersion to 59. While it stays there, the below-59 test in
    /// ShouldShowPopUpReviewScreen fails and the prompt is not offered again.
    /// </summary>
    public void NoReviewButtonPressed()
    {
        if (_anyButtonPressed)
            return;

        _anyButtonPressed = true;
        FC.Debug.Log("ReviewScreen: No button pressed");
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
        {
            sub1 = TrackingEventSub1.rate,
            sub2 = TrackingEventSub2.screen,    
            sub3 = _giftAmount.ToString(),
            sub6 = TrackingEventSub6.no.ToString(),
            cnt = 1
        }, true);

        PersistedDataLog log = DataPersister.instance._log;
        PersistedData persistedData = DataPersister.instance._data;

        persistedData.lastReviewAppVersion = 59;

        log.lastReviewAppTime = DateTime.UtcNow;
        log.alreadySeenThisVersionReviewScreen = false;
        log.currentReviewAppInterval = 7;

        FC.Debug.Log("ReviewScreen: New interval: NEXT RELEASE");
        Hide(); 
    }

    /// <summary>
    /// Moves the concierge's world position while the fun panel shrinks to zero over 0.5 seconds,
    /// and only swaps panels once the shrink completes.
    /// </summary>
    public void NoFunButtonPressed()
    {
        _concierge.DOMove(new Vector2(-500, 0), 0.5f);
        _popUpReviewFunAndroidScreen.DOScale(new Vector3(0, 0, 0), 0.5f).OnComplete(ShowFeedbackWindow);
    }

    public void YesFunButtonPressed()
    {
        _concierge.DOMove(new Vector2(-500, 0), 0.5f);
        _popUpReviewFunAndroidScreen.DOScale(new Vector3(0, 0, 0), 0.5f).OnComplete(ShowRateWindow);
    }

    void ShowFeedbackWindow()
    {
        _concierge.gameObject.SetActive(false);
        _popUpReviewFunAndroidScreen.gameObject.SetActive(false);
        // Scale is zeroed before activation, so the panel grows from nothing to full size rather
        // than popping in.
        _popUpReviewFeedbackAndroidScreen.localScale = new Vector3(0, 0, 0);
        _popUpReviewFeedbackAndroidScreen.gameObject.SetActive(true);
        _popUpReviewFeedbackAndroidScreen.DOScale(new Vector3(1, 1, 1), 0.5f);
    }

    void ShowRateWindow()
    {
        _concierge.gameObject.SetActive(false);
        _popUpReviewFunAndroidScreen.gameObject.SetActive(false);
        _popUpReviewRateAndroidScreen.localScale = new Vector3(0, 0, 0);
        _popUpReviewRateAndroidScreen.gameObject.SetActive(true);
        _popUpReviewRateAndroidScreen.DOScale(new Vector3(1, 1, 1), 0.5f);

    } 

    public void FeedbackButtonPressed()
    {
        // Records the opt-out, which also requests Hide, before the feedback mail is started.
        NoReviewButtonPressed();
        OptionsScreen.SendFeedback(null, "Review Screen Feedback");
    }

    public void NoFeedbackButtonPressed()
    {
        NoReviewButtonPressed();
    }

    /// <summary>
    /// Removes the pause callback in case the screen is destroyed while the player is at the store,
    /// and resets the layout flags so the next screen does not reuse this choice.
    /// </summary>
    void OnDestroy()
    {
        BrainForPausing.instance.RemoveBackFromPauseCallback(BackFromPause);
        _incentReview = false;
        _popUpReview = false;
        _normalReview = false;
    }
}
