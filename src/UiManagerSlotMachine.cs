using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

#region Imports
#endregion

using UnityEngine.EventSystems;

#if USE_PROTOBUF
#endif

using UnityEngine.UI;

public class UiManagerSlotMachine : MonoBehaviour
{
    #region Variables
    public const float PAYLINE_WIDTH = 30;
    public const float SIDEBAR_GAME_UI_WIDTH_WIDESCREEN = 0f;
    public const float SIDEBAR_GAME_UI_WIDTH = 146f;
    public const float WIDESCREEN_BOOST_BAR_WIDTH = 0f;
    public const float WIDESCREEN_SPIN_BAR_WIDTH = 350f;
    public bool _slotMachineButtonStatus;
    public tk2dCameraAnchor[] _anchors;
    public Transform _reels;
    
    private const float AUTO_SPIN_REQUIRED_BUTTON_TIME = 1.0f;
    
    public tk2dFcButtonWrapper _spinButton;
    public Canvas _spinButtonCanvas;
    public TextBoxProxy _spinButtonText;
    public TextBoxProxy _spinButtonSubText;
    
    public TextBoxProxy _autospinLabel;
    
    public TextBoxProxy _freeSpinAmountText;
    
    public tk2dFcButtonWrapper[] _slotMachineButtons;
    public tk2dButton[] _reelBgButtons;
    
    public TextBoxProxy _xPaysY;
    public TextBoxProxy _youWonX;
    public string _textHighlightColor;
    
    public CanvasGroup _betArea;
    public CanvasGroup _freeSpinArea;
    private bool _freeSpinAreaEnabled = false;

    public tk2dFcButtonWrapper _betPlus;
    public tk2dFcButtonWrapper _betMinus;
    public tk2dFcButtonWrapper _betCycle;
    public tk2dFcButtonWrapper _maxBet;
    public tk2dFcButtonWrapper _buyCredits;
    public tk2dFcButtonWrapper _payTable;
    
    [HideInInspector]
    public tk2dFcButtonWrapper _latestButtonPressed;

    public GameObject _betPlusFX;
    public GameObject _betMaxFX;

    public GameObject[] _reelsBackgrounds;

    public Transform _rootBet;
    public Transform _bottomBackground;
    
    public Transform[] _helpScreenHighlightedAreas;
    public tk2dButton[] _helpScreenButtons;
    
    public tk2dBaseSprite _reelsBgColored;
    
    public IEnumerator _spinButtonCor;
    public IEnumerator _maxBetButtonCor;

    public Transform[] _uiSlots;
    public MessageBoxDialog _confirmMaxBetDialogPrefab;

    public TextBoxProxy _debugText;

    private float _spinButtonDownTime=0;

    public Transform _jackpotPos;
    private JackpotCounter _counter;

    public GameObject _uiRoot;
    public RectTransform _leftSideUi;
    public RectTransform _rightSideUi;
    #endregion Variables

    #region Actions
    public static Action<string> _onSlotMachinePlayed;
    #endregion

    public void ApplySkin(SlotMachineThemeConfig theme, SlotMachine machine)
    {
        int reelNum = machine._reels.Count;
        for (int i = 0; i < reelNum; i++)
        {
            SlotReelDistance r = machine._reels[i];
                      
            if (theme._config._reelBg != null)
            {
                machine._shouldUseScrollingReelBg = true;
                r._bg.ApplySkin(theme._config._reelBg);
                r._bg.Show();
                r._bg.Create();
            }
            else
            {
                machine._shouldUseScrollingReelBg = false;
                r._bg.Hide();
            }
        }

        BigWinText.instance.SetCustomBigWinSkin(GameSettings.instance._footprint.genericBigWin);
        
        if (theme._paylineAnimationTime != 0)
            SlotMachine._paylineAnimTime = theme._paylineAnimationTime;
        else
            SlotMachine._paylineAnimTime = 1.25f;
        
        if (theme._paylineNumPulses == 0)
        {
            PaylineController.instance._NUM_PULSES = 1;
        }
        else
        {
            PaylineController.instance._NUM_PULSES = theme._paylineNumPulses;
        }
        
    }
    
    private void Awake()
    {
        for (int i = 0; i < _anchors.Length; i++)
        {
            _anchors[i].AnchorCamera = CameraLocator.instance._ui;
        }

        if (_debugText != null)
        {
            _debugText.gameObject.SetActive(false);
        }
    }
    
    private void Start()
    {
        ExpManager.instance._starSpewOrigin = _spinButton.transform;
        
        SlotMachine.instance.OnStartFreeSpins += OnStartFreeSpins;
        SlotMachine.instance.OnReelsStopped += OnReelsStopped;
        SetFreeSpinUiEnabled(false, true);
        
        if (CreditBalance.instanceFreeSpin != null)
            CreditBalance.instanceFreeSpin.Reset();

        SlotMachine.instance.OnLoad += OnMachineLoad;
        SlotMachine.instance.OnBeforeDisable += OnBeforeDisable;
    }
    
    void OnMachineLoad()
    {
        TournamentDataManager.instance.PotentiallyStartTournament();

        if (TournamentDataManager.instance.ProgressiveTournamentActive())
        {
            SetupProgressiveCounter();
        }

        if (GameSettings.instance._isClassic && GameLoadingManager._tabletSlotMachine && Brain._widescreen)
        {
            if (_leftSideUi != null)
            {
                _leftSideUi.anchoredPosition = new Vector2(36f, 0f);
            }

            if (_rightSideUi != null)
            {
                _rightSideUi.anchoredPosition = new Vector2(-36f, 0f);
            }
        }

        if(_uiRoot != null)
        {
            _uiRoot.SetActive(true);
        }

        SetFreeSpinUiEnabled(false, immediate: true);
    }

    void OnBeforeDisable()
    {
        if (_counter != null)
        {
            Destroy(_counter.gameObject);
            _counter = null;
        }

        if (_uiRoot != null)
        {
            _uiRoot.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnStartFreeSpins -= OnStartFreeSpins;
        SlotMachine.instance.OnReelsStopped -= OnReelsStopped;
        SlotMachine.instance.OnLoad -= OnMachineLoad;
        SlotMachine.instance.OnBeforeDisable -= OnBeforeDisable;
    }

    void OnStartFreeSpins(int obj)
    {
        CreditBalance.instanceFreeSpin.Reset();
        SetFreeSpinUiEnabled(true);
    }
    
    void OnReelsStopped()
    {
        var spinsLeft = SlotMachine.instance._model._numFreeSpins;
        
        if (_freeSpinAreaEnabled || spinsLeft > 0)
        {
            _spinButtonText.text = spinsLeft.ToString();
            _spinButtonSubText.text = string.Format("Free Spin{0} Left",spinsLeft==1?string.Empty:"s");

            if (_freeSpinAmountText != null)
                _freeSpinAmountText.text = string.Format("{0}", spinsLeft.ToString());
        }
    }
    
    public void SetFreeSpinUiEnabled(bool status, bool immediate = false)
    {
        _freeSpinAreaEnabled = status;

        if (!status)
        {
            if (_spinButtonText != null)
                _spinButtonText.text = "SPIN!";

            if (_spinButtonSubText != null)
                _spinButtonSubText.text = SlotMachine.instance.GetSpinButtonSubText();
        }
        
        if (_fadeCor != null)
            StopCoroutine(_fadeCor);
        _fadeCor = FadeFreeSpin(status, immediate);
        StartCoroutine(_fadeCor); 
    }

    IEnumerator _fadeCor = null;
    IEnumerator FadeFreeSpin(bool status, bool immediate)
    {
        var fadeIn = status ? _freeSpinArea : _betArea;
        var fadeOut = status ? _betArea : _freeSpinArea;

        if (immediate)
        {
            if (fadeIn != null)
                fadeIn.alpha = 1;
            
            if (fadeOut != null)
                fadeOut.alpha = 0;
        }
        else
        {
            if (fadeOut != null)
            {
                while (fadeOut.alpha > 0)
                {
                    if (fadeIn != null)
                        fadeIn.alpha += (0.03f);
                    fadeOut.alpha -= (0.03f);
                    
                    yield return 1;
                }
            }
            else if(fadeIn != null)
            {
                fadeIn.alpha = 1;
            }
        }

        _fadeCor = null;
    }
    
    public void Handle_spinButtonButtonUpEvent(BaseEventData data)
    {
        _latestButtonPressed = _spinButton;

        if (SlotMachine.instance._allowAutoSpin)
        {
            if (_spinButtonCor != null)
            {
                StopCoroutine(_spinButtonCor);
                _spinButtonCor = null;
            }

            if (_spinButtonDownTime < AUTO_SPIN_REQUIRED_BUTTON_TIME) 
                SlotMachine.instance.SetAutoSpin(false);
        }
    }

    public void Handle_spinButtonButtonDownEvent()
    {
        _latestButtonPressed = _spinButton;
        
        UiManager.instance.SpinReels();

        if (SlotMachine.instance._allowAutoSpin)
        {
            if (_spinButtonCor != null)
            {
                StopCoroutine(_spinButtonCor);
                _spinButtonCor = null;
            }
            
            _spinButtonDownTime = 0;
            
            _spinButtonCor = Handle_spinButtonButtonAutoFireEvent();
            StartCoroutine(_spinButtonCor);
        }
    }

    IEnumerator Handle_spinButtonButtonAutoFireEvent()
    {
        while (true)
        {
            _spinButtonDownTime += 0.1f;
            if (_spinButtonDownTime >= AUTO_SPIN_REQUIRED_BUTTON_TIME)
            {
                SlotMachine.instance.SetAutoSpin(true);
                break;
            }

            yield return new WaitForSeconds(0.1f);
        } //while
    }

    void ButtonSpinReels()
    {
        UiManager.instance.SpinReels();
    }

    public void ButtonBetDecrease()
    {
        _latestButtonPressed = _betMinus;
        UiManager.instance.BetDecrease();
    }

    public void ButtonBetIncrease()
    {
        _latestButtonPressed = _betPlus;
        UiManager.instance.BetIncrease();
    }

    public void ButtonBetCycle()
    {
        if (GameSettings.instance._isClassic && SlotMachine.instance._isSpinning) return;

        UiManager.instance.BetCycle();
        _latestButtonPressed = _betCycle;
    }

    public void ButtonPaytable()
    {
        _latestButtonPressed = _payTable;
        int layoutType = ((TournamentDataManager.instance.CanPlayInTournament(true)&& !TournamentDataManager.instance.ProgressiveTournamentActive())) ? 11 : 0; // tournament = 11
        UiManager.instance.ShowPaytable((PaytablePage.Layout)layoutType, 0, false);
    }
    
    public void AddCreditsButton(Transform btn)
    {
        _latestButtonPressed = _buyCredits;
        UiManager.instance.AddCreditsButton(btn, false);
    }

    public void ButtonMaxBet()
    {
        if (GameSettings.instance._isClassic && SlotMachine.instance._isSpinning) return;
        _latestButtonPressed = _maxBet;

        if(_confirmMaxBetDialogPrefab != null)
        {
            if(!SlotMachine.instance.IsSpinningOrEndOfSpin)
            {
                MessageBoxDialog messageDialog = (MessageBoxDialog)Instantiate(_confirmMaxBetDialogPrefab);
                messageDialog._expandFromPosition = _maxBet.transform;
                messageDialog.SetData(string.Empty, "Confirm Max Bet", (s) => 
                {                                   
                    if (s == "ok")
                    {
                        if(_maxBetButtonCor != null)
                        {
                            StopCoroutine(_maxBetButtonCor);
                            _maxBetButtonCor = null;
                        }

                        _maxBetButtonCor = MaxBetButtonCor();
                        StartCoroutine(_maxBetButtonCor);
                    }
                } );
            }
        }
        else
        {
            UiManager.instance.BetMax();

            UiManager.instance.SpinReels();
        }
    }

    private IEnumerator MaxBetButtonCor()
    {
        yield return new WaitForSeconds(0.5f);

        UiManager.instance.BetMax();

        UiManager.instance.SpinReels();
    }
    
    public void LoadTheme(SlotMachineThemeConfig theme)
    {
        SlotMachine machine = SlotMachine.instance;
        
        if (_onSlotMachinePlayed != null)
            _onSlotMachinePlayed(theme._id);
        
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play)
        {
            sub2 = TrackingEventSub2.enter_game,
            sub3 = theme._id.ToString(),
            cnt = 1,
        }, true);
        
        ApplySkin(theme, machine);
    }
    
    public void ShowReelsBackgrounds()
    {
        foreach (var bg in _reelsBackgrounds)
        {
            if (bg != null)
                bg.SetActive(true);
        }
    }

    public void HideReelsBackgrounds()
    {
        foreach (var bg in _reelsBackgrounds)
        {
            if (bg != null)
                bg.SetActive(false);
        }
    }

    public void HideUIForFreeSpins()
    {
        if (_rootBet != null)
            _rootBet.gameObject.SetActive(false);
        
        if (_bottomBackground != null)
            _bottomBackground.gameObject.SetActive(false);
    }
    
    public void ResetUIForFreeSpins()
    {
        if (_rootBet != null)
            _rootBet.gameObject.SetActive(true);
        
        if (_bottomBackground != null)
            _bottomBackground.gameObject.SetActive(true);
    }

    public void SetupProgressiveCounter()
    {
        if (_counter == null)
        {
            UiManager.instance.AsyncInstantiate<JackpotCounter>(GameSettings.instance._footprint.slotsProgressiveCounter, (counter) =>
            {
                if (_counter != null)
                {
                    Destroy(_counter.gameObject);
                }

                if (this == null || gameObject == null || _jackpotPos == null)
                {
                    Destroy(counter);
                    return;
                }

                _counter = counter;
                _counter.transform.SetParent(_jackpotPos,false);
                _counter.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                
                JackpotCounterManager.instance.SetCounter(TournamentDataManager._data,_counter);
            }, false);
        }
        else
        {
            JackpotCounterManager.instance.SetCounter(TournamentDataManager._data, _counter);
        }
    }
}
