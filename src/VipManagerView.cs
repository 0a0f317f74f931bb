/*
 * Keeps the lobby VIP badge and its progress bar in step with the VIP model, and opens the VIP
 * main window and VIP popups. Start takes the model from Brain, subscribes to the model's level-up
 * and point-change events and to the bottom bar's hide and show events, draws the badge once and
 * publishes itself as the static instance. The _badgeShown flag is cleared when the bottom bar
 * hides and set again when it shows, and it gates badge redraws. The per-level lookups read the
 * footprint config's VIP level settings and fall back to level 0 or white on an out-of-range
 * level. Popups go through ShowVipPopUp, which either creates the popup now or queues the same
 * request until the current full-screen window closes.
 */
#region

using System;
using ZENLANIX;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = ZENLANIX.Debug;

#endregion

public class VipManagerView : MonoBehaviour
{
    public Image _vipLobbyImage;
    public Image _progressBar;
    public Image _progressBarBackground;
    public TextBoxProxy _progressBarText;
    public Canvas _canvas;

    private bool _badgeShown;
    private float _progressBarFilledLength;
    private VipManagerModel _model;
    public static VipManagerView instance;

    private void Start()
    {
        _model = Brain.instance._vipManagerModel;
        // levelDiff is forwarded as the level count shown by the level-up popup, and the lobby's
        // locked status is reset only when a lobby instance exists.
        _model._onVipLevelUp += (levelDiff) =>
        {
            ShowVipLevelUpPopUp(levelDiff);
            if (UILobby.instance != null)
            {
                UILobby.instance.ResetLockedStatus();
            }
        };

        if (_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }

        // The bar's width at Start is taken as its 100% width, and later widths are fractions of
        // it; without a bar this stays 0.
        if (_progressBar != null)
            _progressBarFilledLength = _progressBar.rectTransform.sizeDelta.x;

        // The badge counts as visible at start, so the UpdateVipStatusBadge call below draws it.
        _badgeShown = true;

        LobbyBottomBar.instance._onHideComplete += OnBottomBarHideComplete;
        LobbyBottomBar.instance._onShowComplete += OnBottomBarShowComplete;

        UpdateVipStatusBadge();

        _model._onVipPointsAmountChanged += UpdateVipStatusBadge;

        // Set at the end of Start, so VipManagerView.instance is null until this runs;
        // VipPopUpWindow reads it when it configures or handles clicks.
        instance = this;

        TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataLoaded);
    }

    private void OnTuningDataLoaded(TuningData data)
    {
        // When the model reports VIP as unsupported this only logs and returns; no other action is
        // taken in either case.
        if (!_model.IsVipSupported())
        {
            Debug.Log("VipManagerView.GotTuningData: vip is not supported, so no vip manager view for now.");
            return;
        }
    }

    public void ForceOpenVipWindow()
    {
        // Skips the full-screen state check and the expand origin that OpenVipWindow applies for
        // badge clicks.
        ShowVipMainWindow();
    }

    public void OpenVipWindow(bool fromLobbyBadge = false)
    {
        if (fromLobbyBadge)
        {
            // A badge click is ignored while a full-screen window is up; otherwise the badge
            // transform is stored in the static FullScreenWindow._sExpandFromPosition before the
            // window is requested.
            if (UiManager.instance._state == UiState.FullScreenWindow)
            {
                return;
            }
            FullScreenWindow._sExpandFromPosition = _vipLobbyImage.transform;
        }
        ShowVipMainWindow();
    }

    public void OnBottomBarHideComplete()
    {
        _badgeShown = false;
    }
    public void OnBottomBarShowComplete()
    {
        // Point changes that arrived while the bar was hidden were skipped, so the badge is
        // redrawn on show.
        _badgeShown = true;
        UpdateVipStatusBadge();
    }

    public void UpdateVipStatusBadge()
    {
        // Don't waste time updating the badge if it's not on the lobby screen
        if (!_badgeShown)
        {
            return;
        }
        int level = _model.GetCurrentLevel();

        // The badge sprite is drawn even when the bar or its text is missing.
        _vipLobbyImage.sprite = GetBigSpriteForVipLevel(level);

        // If the user is at the highest level, fill the progress bar 100%
        if (level == _model.GetMaxLevel() && _progressBar != null && _progressBarText != null)
        {
            // The bar is set to the full width captured in Start. If the bar or its text is
            // missing at max level, the else branch runs instead.
            _progressBar.rectTransform.sizeDelta = new Vector2(_progressBarFilledLength, _progressBar.rectTransform.sizeDelta.y);
            _progressBarText.text = "Max";
        }
        else
        {
            // Fraction of the current level done, e.g. 250 of 1000 points gives 0.25.
            float progress = (float)_model.GetCurrentPointsForLevel() / (float)_model.GetPointsForNextLevel();
            // With a 400-unit full width, 0.25 gives a 100-unit bar.
            float progressBarLength = progress * _progressBarFilledLength;
            if (_progressBar != null)
            {
                // The bar never drops below 5% of full width, e.g. 20 units of 400 at zero points,
                // so some fill stays visible.
                if (progressBarLength < _progressBarFilledLength * 0.05f)
                {
                    _progressBar.rectTransform.sizeDelta = new Vector2(_progressBarFilledLength * 0.05f, _progressBar.rectTransform.sizeDelta.y);
                }
                else
                {
                    _progressBar.rectTransform.sizeDelta = new Vector2(progressBarLength, _progressBar.rectTransform.sizeDelta.y);
                }
            }
            if (_progressBarText != null)
            {
                // Above 0.99 the text stays at 99% so that, for example, 0.996 does not round up
                // to 100% before the level is reached; a tiny non-zero fraction shows 1% instead
                // of 0%, while exactly zero shows 0%.
                if (progress > 0.99f)
                {
                    _progressBarText.text = "99%";
                }
                else if (progress < 0.01f && progress > 0f)
                {
                    _progressBarText.text = "1%";
                }
                else
                {
                    // For example 0.256 becomes 26 and shows "26%".
                    _progressBarText.text = Mathf.RoundToInt(progress * 100).ToString("N0") + "%";
                }
            }
        }
    }

    public Sprite GetBorderSprite(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] levelSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < levelSettings.Length)
        {
            return levelSettings[level]._border;
        }
        else
        {
            Debug.LogWarning("VipManagerView.GetBorderSprite: " + level + " is not a valid level!");
            // An invalid level gets the first entry's border after a warning.
            return levelSettings[0]._border;
        }
    }

    public Color GetColorForLevel(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] levelSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < levelSettings.Length)
        {
            return levelSettings[level]._color;
        }
        else
        {
            Debug.LogWarning("VipManagerView.GetColorForSprite: " + level + " is not a valid level!");
            // An invalid level gets white after a warning.
            return Color.white;
        }
    }

    public string GetTextColorHexForLevel(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] levelSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < levelSettings.Length)
        {
            Color textColor = levelSettings[level]._textColor;
            // Each 0–1 channel is scaled to 0–255 and written as two uppercase hex digits, e.g.
            // (1, 0.5, 0) gives "FF8000"; alpha is left out and no leading '#' is added.
            string hex = Mathf.RoundToInt(255 * textColor.r).ToString("X2") +
                        Mathf.RoundToInt(255 * textColor.g).ToString("X2") +
                        Mathf.RoundToInt(255 * textColor.b).ToString("X2");
            return hex;
        }
        else
        {
            Debug.LogWarning("VipManagerView.GetTextColorForSprite: " + level + " is not a valid level!");
            return "FFFFFF";
        }
    }

    public Sprite GetBigSpriteForVipLevel(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] levelSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < levelSettings.Length)
        {
            return levelSettings[level]._badge;
        }
        else
        {
            Debug.LogWarning("VipManagerView.GetBigSpriteForVipLevel: " + level + " is not a valid level!");
            // An invalid level gets the first entry's badge after a warning.
            return levelSettings[0]._badge;
        }
    }

    public void ShowVipMainWindow()
    {
        // Opens only when no VIP main window exists and UiManager grants a full-screen slot;
        // unlike popups, a refused request is not queued.
        if (VipMainWindow.instance == null)
        {
            if (UiManager.instance.TryShowingFullscreenWindow())
            {
                UiManager.instance.AsyncInstantiate(GameSettings.instance._footprint.vipMain);
            }
        }
    }

    public void AnimateVipPoints()
    {
        // Only plays the VIP points prize sound in the Important sound group.
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.VIPPoints), 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
    }

    public void ShowVipLevelUpPopUp(int levels)
    {
        // The method passes itself as the retry callback, so a request refused now is repeated
        // with the same level count when the current window closes.
        ShowVipPopUp(() => ShowVipLevelUpPopUp(levels), (popUp) => popUp.SetVipPopUp(VipPopUpWindow.VipPopUpType.LEVEL_UP, levels));
    }

    public void ShowGainVipPointsPopUp()
    {
        ShowVipPopUp(() => ShowGainVipPointsPopUp(), (popUp) =>
        {
            // A fixed 100 points is shown and credited with no multiplier; the credit happens
            // inside the instantiation callback, so it runs only when that callback runs.
            int amount = 100;
            popUp.SetVipPopUp(VipPopUpWindow.VipPopUpType.GAIN_POINTS, amount);
            _model.AddPointsNoMult(amount, TrackingEventSub2.level_up, ServerTimeManager.instance.GetServerTimeUtcNow());
        });
    }

    public void ShowFacebookSyncPopUp()
    {
        ShowVipPopUp(() => ShowFacebookSyncPopUp(), (popUp) => popUp.SetVipPopUp(VipPopUpWindow.VipPopUpType.FACEBOOK_CONNECT));
    }

    public void ShowDecayWarningPopup()
    {
        ShowVipPopUp(() => ShowDecayWarningPopup(), (popUp) => popUp.SetVipPopUp(VipPopUpWindow.VipPopUpType.DECAY_WARNING));
    }

    private void ShowVipPopUp(Action callBack, Action<VipPopUpWindow> onInstantiated)
    {
		// If a full-screen slot is granted, the popup is created asynchronously and configured by
		// onInstantiated; otherwise callBack is attached to the open full-screen window's close;
		// with no open window or no callback the request is dropped.
		if (UiManager.instance.TryShowingFullscreenWindow()) {
			UiManager.instance.AsyncInstantiate(GameSettings.instance._footprint.vipPopUp, onInstantiated);
		} else if (UiManager.instance._currentFullScreenWindow != null && callBack != null) {
			UiManager.instance._currentFullScreenWindow.AddOnCloseCallback(callBack);
		}

    }
}
