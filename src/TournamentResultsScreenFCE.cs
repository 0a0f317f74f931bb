/*
 * Full-screen window that shows a player's tournament result and pays out its coin and XP prizes.
 * After showing, it uses a score passed to SetData or polls TournamentDataManager until a final
 * score arrives; Initialize then fills the result view or, for a non-final score, shows the
 * check-later text and allows closing. Claiming reads coin and XP gifts from the score, grants
 * them through the credit and experience systems when they are claimable, then hides the window.
 * Closing sends a tournament tracking event, can open the ranking screen, and removes the
 * tournament from the manager's checking list. _data is static and is not cleared here, so it
 * outlives the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class TournamentResultsScreenFCE : FullScreenWindow
{
    public static TournamentResultsScreenFCE instance = null;

    public RawImage _fbImage;
    public TextBoxProxy _playerName;
    public TextBoxProxy _coinWinnings;
    public TextBoxProxy _expWinnings;
    public TextBoxProxy _pointsText;
    public TextBoxProxy _rankText;
    public TextBoxProxy _debugText;
    public TreasurePrizeAnimator _coinAnimator;
    public TreasurePrizeAnimator _expAnimator;

    public GameObject _calculatingResultsText;
    public GameObject _highRankText;
    public GameObject _checkLaterText;

    public Transform _coinTransform;
    public Transform _xpTransform;

    public GameObject _dataLoadedSection;
    public GameObject _dataLoadingSection;

    public TextBoxProxy _continueButtonText;
    public TextBoxProxy _rankingButtonText;
    public GameObject _closeButton;

    public RawImage _themeImage;
    public TextBoxProxy _themeName;
    public RectTransform _guestContainer;
    public Image _guestImage;

    private static TournamentUserScore _data;

    public bool _coinsSpewing;
    private bool _showResults;
    public bool _xpSpewing;

    /// <summary>
    /// _canClose lets Advance and Close dismiss the window without claiming; _buttonsActive stops a
    /// second claim from starting while one is running.
    /// </summary>
    private bool _canClose, _claimedGifts, _buttonsActive, _seenResult;

    // Gift structures
    private FreeGifts _coinGift;
    private FreeGifts _xpGift;

    public override void Start()
    {
        instance = this;

        _debugText.gameObject.SetActive(false);

        _dataLoadedSection.gameObject.SetActive(false);
        _dataLoadingSection.gameObject.SetActive(true);
        _closeButton.gameObject.SetActive(false);

        _buttonsActive = true;
        _seenResult = false;

        // Need this so animations show.
        base.Start();
        DoneLoading();
    }

    protected override void AfterShow()
    {
        // A score set before showing is used directly; otherwise the coroutine waits for one.
        if (_data == null)
        {
            StartCoroutine(SetDataCor());
        }
        else
        {
            Initialize();
        }
    }

    public void SetData(TournamentUserScore data)
    {
        _data = data;
    }

    public void Initialize()
    {
        _seenResult = true;
        if (_data == null)
        {
            FC.Debug.LogError("BIG PROBLEM! DATA IS NULL!");
            return;
        }
        // A non-final score only reveals the close button and the check-later text; the loading
        // section stays active and no prizes are filled in.
        if (!_data.final)
        {
            _canClose = true;
            _closeButton.gameObject.SetActive(true);

            _checkLaterText.gameObject.SetActive(true);
            _calculatingResultsText.gameObject.SetActive(false);
        }
        else
        {
            _canClose = false;
            _closeButton.gameObject.SetActive(false);

            _dataLoadedSection.gameObject.SetActive(true);
            _dataLoadingSection.gameObject.SetActive(false);

            // The downloader on the theme image is added once and reused on later calls.
            FCQuadSpriteDownload autoDownload = _themeImage.GetComponent<FCQuadSpriteDownload>();
            if (autoDownload == null)
            {
                autoDownload = _themeImage.gameObject.AddComponent<FCQuadSpriteDownload>();
                autoDownload._image = _themeImage;
            }
            if (!string.IsNullOrEmpty(_data.machine))
            {
                autoDownload.DownloadAndReplaceInternalTextureCacheToDisk(TournamentDataManagerModel.IconFilenameForTheme(_data.machine), DownloadRequestSource.TournamentsResults);
                // A non-empty display name is preferred over the name looked up from the machine
                // id.
                _themeName.text = string.IsNullOrEmpty(_data.displayName) ? SlotMachineThemeConfig.GetThemeNameFromId(_data.machine) : _data.displayName;
            }
            else
            {
                FC.Debug.LogError("TournamentResultsScreenFCE Error: _data.machine is null");
            }

            _coinWinnings.text = _data.coinPrize.ToString("N0");
            _expWinnings.text = _data.xpPrize.ToString("N0");

            // With neither a coin nor an XP prize, the two button labels change to closing and
            // viewing results.
            if (_data.coinPrize == 0 && _data.xpPrize == 0)
            {
                _continueButtonText.text = "Close Dialog";
                _rankingButtonText.text = "See Results";
            }

            // Starts from a guest name built from the stored guid; a stored Facebook user id below
            // replaces it with the stored first name.
            _playerName.text = TournamentDataManagerModel.GetGuestName(DataPersister.instance._data.guid);

            _pointsText.text = _data.score.ToString("N0");
            // The stored rank is passed plus one, so a rank of 0 reaches GetEndedRank as 1.
            _rankText.text = string.Format("RANK {0}", TournamentDataManagerModel.GetEndedRank(_data.rank + 1, true));

            // Handle our picture/profile shenanigangs
            string fbId = DataPersister.instance._FacebookUserId;
            // With a Facebook id the guest container is hidden and the picture is downloaded into
            // _fbImage; without one only the guest sprite from _data.guid is set.
            if (!string.IsNullOrEmpty(fbId))
            {
                _guestContainer.gameObject.SetActive(false);
                _fbImage.gameObject.SetActive(true);
                FCQuadSpriteDownload downloader = _fbImage.GetComponent<FCQuadSpriteDownload>();
                if (downloader == null)
                {
                    downloader = _fbImage.gameObject.AddComponent<FCQuadSpriteDownload>();
                    downloader._image = _fbImage;
                }
                downloader.DownloadAndReplaceExternalTextureCacheToMemory(TournamentGameUiFCE.GetFacebookPicFilename(fbId, true));

                _playerName.text = DataPersister.instance._FirstName;
            }
            else
            {
                _guestImage.sprite = TournamentDataManagerModel.GetGuestSprite(_data.guid);
            }
        }
    }

    private IEnumerator SetDataCor()
    {
        System.DateTime startTime = System.DateTime.Now;
        bool changedText = false;

        // Waits while there is no manager, a final request is still pending, or no final score
        // exists.
        while (
                TournamentDataManager.instance == null ||
                TournamentDataManager.instance._awaitingFinalResponse ||
                TournamentDataManager.instance._finalUserScore == null
              )
        {
            yield return 1;

            // Once the wait time passes, the check-later text and close button are shown once so
            // the player can leave; polling still continues until a score arrives.
            if (!changedText 
                && (startTime.AddSeconds(TournamentDataManager.NUM_SECONDS_WAIT_FOR_DATA) < System.DateTime.Now))
            {
                _checkLaterText.gameObject.SetActive(false);
                _calculatingResultsText.gameObject.SetActive(false);
                _checkLaterText.SetActive(true);
                changedText = true;

                _canClose = true;
                _closeButton.gameObject.SetActive(true);
            }
        }

        SetData(TournamentDataManager.instance._finalUserScore);
        Initialize();
    }

    // Advance claims the rewards unless the screen can simply close.
    protected override bool Advance()
    {
        // During a state transition this returns true without claiming anything.
        if (_inStateTransition)
        {
            return true;
        }

        // A closable screen skips claiming and returns false.
        if (_canClose)
        {
            return false;
        }

        ClaimRewards();

        return true;
    }

    void Close()
    {
        if (_canClose)
        {
            Hide();
        }
    }

    public void ClaimRewards()
    {
        // Only one claim coroutine can start; _buttonsActive is restored only when the coroutine
        // finds _data null.
        if (_buttonsActive)
        {
            _buttonsActive = false;
            StartCoroutine(ClaimRewardsCor());
        }
    }

    public void ClaimRewardsSeeResults()
    {
        if (_buttonsActive)
        {
            _buttonsActive = false;
            // Same as ClaimRewards, but also sets _showResults so BeforeClose opens the ranking
            // screen.
            _showResults = true;
            StartCoroutine(ClaimRewardsCor());
        }
    }

    IEnumerator ClaimRewardsCor()
    {
        FC.Debug.Log("TournamentResultsScreen.ClaimRewardsCor: start");
        if (_data == null)
        {
            FC.Debug.LogWarning("TournamentResultsScreen.ClaimRewardsCor: error, _data is null");
            _buttonsActive = true;
            yield break;
        }

        // The tournament is removed from the checking list before gifts are read, whatever the
        // claim outcome.
        TournamentDataManager.instance.RemoveTournamentFromCheckingList(_data.key, _data.final);
        // Gifts come from giftList matched by prize id, where a later entry with the same id
        // replaces an earlier one, or, when the gifts string is set, from ParseGifts with index 0
        // taken as coins and index 1 as XP.
        if (string.IsNullOrEmpty(_data.gifts))
        {
            if(_data.giftList != null && _data.giftList.Count > 0)
            {
                for(int i = 0; i < _data.giftList.Count; i++)
                {
                    if(_data.giftList[i].prizeId == (int)FreeGiftPrize.Coins)
                    {
                        _coinGift = _data.giftList[i];
                    }
                    else if(_data.giftList[i].prizeId == (int)FreeGiftPrize.Xp)
                    {
                        _xpGift = _data.giftList[i];
                    }
                }
            }
            else
            {
                FC.Debug.Log("TournamentResultsScreen: No gifts in list!");
            }
        }
        else
        {
            FreeGiftResponse gifts = _data.ParseGifts();
            _coinGift = gifts.freeGifts[0];
            _xpGift = gifts.freeGifts[1];
        }

        if (_coinGift != null || _xpGift != null)
        {
            // Prizes are granted only when every present gift is claimable; a missing gift counts
            // as passing, so a single claimable gift is enough.
            if ((_coinGift == null || FreeGiftManager.instance.IsGiftClaimable(_coinGift, true))
                && (_xpGift == null || FreeGiftManager.instance.IsGiftClaimable(_xpGift, true)))
            {
                _claimedGifts = true;
                // XP needs both a positive xpPrize and an XP gift; the amount added is the gift's
                // quantity, not xpPrize.
                if (_data.xpPrize > 0ul && _xpGift != null)
                {
                    _xpSpewing = true;
                    FlowControl starFlowControl = new FlowControl();
                    starFlowControl._enabled = true;

                    Brain.instance._xp.AddExperienceRaw(_xpGift.quantity, true);

                    // The XP sound plays only when no coin prize follows, so a combined prize
                    // plays just the coin sound.
                    if (_data.coinPrize == 0ul || _coinGift == null)
                    {
                        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.ExperienceVariableAmount),
                                                 0,
                                                 1,
                                                 null,
                                                 null,
                                                 0,
                                                 1,
                                                 0,
                                                 null,
                                                 AudioPlayer.SoundGroup.Important);
                    }

                    // Called directly, so _xpSpewing is cleared and the XP gift completed before
                    // the coin step runs.
                    OnStarSpewDone();
                }

                if (_data.coinPrize > 0ul && _coinGift != null)
                {
                    _coinsSpewing = true;
                    Brain.instance._credits.AddCredits(_coinGift.quantity, true, CreditBalanceModel.Giver.Normal);
                    // Also called directly, so the coin flag is cleared and the gift completed
                    // right after the credits are added.
                    OnCoinSpewDone();
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount),
                                             0,
                                             1,
                                             null,
                                             null,
                                             0,
                                             1,
                                             0,
                                             null,
                                             AudioPlayer.SoundGroup.Important);
                    // Show the "County fair, WIN! win! thats my WIN"
                    if (RegularWinMessages.instance != null)
                    {
                        RegularWinMessages.instance.ShowWinAmount(_coinGift.quantity, 1.6f, 1f);
                    }
                }
            }
            else
            {
                FC.Debug.LogError("GIFTS ARE NOT CLAIMABLE!");
            }
        }

        // Hides only once both spew flags are false; the spew-done methods are what clear them.
        while (_coinsSpewing || _xpSpewing)
        {
            yield return 1;
        }

        Hide(true);
    }

    /// <summary>
    /// Reports the prizes and rank stored in _data, not the gift quantities that were granted.
    /// </summary>
    void SendTracking()
    {
        if (_data == null)
        {
            return;
        }
        TrackingEvent trackingEvent = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.tournament);
        trackingEvent.tournament = "tournament";
        trackingEvent.coin_source = _data.coinPrize;
        trackingEvent.exp_source = _data.xpPrize;
        trackingEvent.tournament_rank = (ulong)_data.rank;
        trackingEvent.machine = _data.machine;
        TrackingEngine.UploadEvent(trackingEvent, true);
    }

    protected override void BeforeClose()
    {
        if (_data != null)
        {
            // _showResults is true only after ClaimRewardsSeeResults, which then opens the ranking
            // screen for this key and rank.
            if (_showResults)
            {
                TournamentDataManager.instance.ShowRankingScreen(_data.key, true, (int)_data.rank);
            }

            SendTracking();

            TournamentDataManager.instance.RemoveTournamentFromCheckingList(_data.key, _data.final);
        }

        base.BeforeClose();
    }

    /// <summary>
    /// Clears the coin flag that ClaimRewardsCor waits on and marks the coin gift claim complete.
    /// </summary>
    private void OnCoinSpewDone()
    {
        _coinsSpewing = false;

        if (_coinGift != null)
        {
            _coinGift.ClaimGiftComplete(true);
        }
    }

    /// <summary>
    /// Clears the XP flag that ClaimRewardsCor waits on and marks the XP gift claim complete.
    /// </summary>
    private void OnStarSpewDone()
    {
        _xpSpewing = false;

        if (_xpGift != null)
        {
            _xpGift.ClaimGiftComplete(true);
        }
    }
}
