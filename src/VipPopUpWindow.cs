/*
 * A full-screen VIP popup that SetVipPopUp turns into one of four layouts (decay warning, points
 * gained, level up, account sync), enabling the needed elements, filling the texts and wiring a
 * button. Awake records the static instance and the model, and Start marks loading done at once.
 * In the decay warning layout Update rewrites the countdown every frame. When a level-up grants
 * keys, Hide is intercepted: its first call starts the key animation instead of closing, later
 * calls are ignored while it runs, and the last key's completion closes the window through the
 * base Hide.
 */
#region

using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = ZENLANIX.Debug;

#endregion

public class VipPopUpWindow : FullScreenWindow
{
    public enum VipPopUpType
    {
        FACEBOOK_CONNECT,
        LEVEL_UP,
        GAIN_POINTS,
        DECAY_WARNING
    }

    public Canvas _canvas;
    public TextMeshProUGUI _mainText;
    public TextMeshProUGUI _subText;
    public RectTransform _panelMain;
    public Image _mainImage;
    public GameObject[] _coins;
    public GameObject _box;
    public TextBoxProxy _boxText;
    public GameObject _glowEffect;
    public Image[] _keyImages;
    public GameObject _congratsText;
    public GameObject _youWonText;
    public Button _facebookButton;
    public Button _greenButton;
    public TextBoxProxy _greenButtonText;

    /// <summary>
    /// In the revamp layout the points box shows plain text and the level-up key section is
    /// skipped.
    /// </summary>
    public bool _revampLayout = false;

    /// <summary>
    /// Set in the level-up layout only when keys are won; this makes Hide start the key animation
    /// instead of closing.
    /// </summary>
    private bool _givingKeys;
    /// <summary>
    /// Full number of keys won, which can exceed the ten key images shown.
    /// </summary>
    private int _keysToGive;
    /// <summary>
    /// While true, Hide returns without closing.
    /// </summary>
    private bool _keysAnimationRunning;
    private VipManagerModel _model;
    public static VipPopUpWindow instance;
    private VipPopUpType _type;

    public override void Awake()
    {
        base.Awake();
        instance = this;
        _model = Brain.instance._vipManagerModel;
        if (_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    public void Update()
    {
        // _type defaults to the first enum value until SetVipPopUp sets it, so only a decay
        // warning popup updates here.
        if (_type == VipPopUpType.DECAY_WARNING)
        {
            System.TimeSpan timeLeft = _model.GetTimeLeftInCurrentMonth();
            // For example, 3 days left shows "3 days ...", 1 day shows "1 day ...", and under a
            // day 5 hours 7 minutes shows "5:07 ...", with minutes padded to two digits and hours
            // not padded.
            if (timeLeft.Days > 0)
            {
                string daysString = "days";
                if (timeLeft.Days == 1)
                {
                    daysString = "day";
                }
                _subText.text = $"{timeLeft.Days} {daysString} to make a purchase and maintain your VIP status.";
            }
            else
            {
                _subText.text = $"{timeLeft.Hours}:{timeLeft.Minutes:D2} to make a purchase and maintain your VIP status.";
            }
        }
    }

    /// <summary>
    /// arg is the number of levels gained for LEVEL_UP and the points shown for GAIN_POINTS; the
    /// other layouts ignore it.
    /// </summary>
    public void SetVipPopUp(VipPopUpType type, int arg = 100)
    {

        _type = type;
        // The view's static instance must exist for the points and level-up layouts, which use it
        // for the badge sprite and the button action.
        VipManagerView view = VipManagerView.instance;
        VipManagerModel vipModel = Brain.instance._vipManagerModel;

        switch (type)
        {
            case VipPopUpType.DECAY_WARNING:
                System.TimeSpan timeLeft = _model.GetTimeLeftInCurrentMonth();
                _mainText.text = "You haven't purchased coins recently!";
                if (timeLeft.Days > 0)
                {
                    string daysString = "days";
                    if (timeLeft.Days == 1)
                    {
                        daysString = "day";
                    }
                    _subText.text = $"{timeLeft.Days} {daysString} to make a purchase and maintain your VIP status.";
                }
                else
                {
                    _subText.text = $"{timeLeft.Hours}:{timeLeft.Minutes:D2} to make a purchase and maintain your VIP status.";
                }
                _mainImage.gameObject.SetActive(false);
                _mainText.gameObject.SetActive(true);
                _subText.gameObject.SetActive(true);
                for (int i = 0, mainLen = _coins.Length; i < mainLen; i++)
                    _coins[i].gameObject.SetActive(true);
                _greenButtonText.text = "Buy Coins!";
                // Buy button opens the credits purchase flow through UiManager and records "VIP"
                // as IAPScreen._refer.
                _greenButton.onClick.AddListener(() =>
                {
                    UiManager.instance.AddCreditsButton();
                    IAPScreen._refer = "VIP";
                });
                break;
            case VipPopUpType.GAIN_POINTS:
                _congratsText.gameObject.SetActive(true);
                _youWonText.gameObject.SetActive(true);
                _box.gameObject.SetActive(true);

                // For example arg 100 gives "100 VIP POINTS" in the revamp layout, or a
                // TextMeshPro sprite tag followed by 100 otherwise.
                _boxText.text = string.Format(_revampLayout ? "{0} VIP POINTS" : "<sprite=0> {0}", arg);
                _greenButtonText.text = "Enter Vip!";
                _greenButton.onClick.AddListener(() =>
                {
                    view.ForceOpenVipWindow();
                });
                break;
            case VipPopUpType.LEVEL_UP:

                int level = Brain.instance._vipManagerModel.GetCurrentLevel();
                _congratsText.gameObject.SetActive(true);
                _mainImage.gameObject.SetActive(true);
                _mainImage.sprite = view.GetBigSpriteForVipLevel(level);
                if (_glowEffect != null)
                {
                    _glowEffect.gameObject.SetActive(true);
                }
                _box.gameObject.SetActive(true);
                _boxText.text = vipModel.GetCurrentVipLevelName();


                // Each level gained is worth 24 hours, e.g. 2 levels give 48 hours; "another " is
                // added when the persisted vipAllThemesUnlockHours exceeds that, e.g. 60 against
                // 48.
                int hours = arg * 24;
                string anotherString = string.Empty;
                if (DataPersister.instance._data.vipAllThemesUnlockHours > hours)
                {
                    anotherString = "another ";
                }
                _mainText.gameObject.SetActive(true);
                _mainText.fontSize = 28f;
                _mainText.text = string.Format("You've reached a new VIP level! \n All machines unlocked for {0}{1} hours!", anotherString, hours);
                if (!_revampLayout)
                {
                    // The key count comes from the model for the number of levels gained.
                    int keys = vipModel.GetTotalKeysForLevelUp(arg);
                    if (keys > 0)
                    {
                        _subText.gameObject.SetActive(true);
                        _subText.fontSize = 28f;
                        _subText.text = string.Format("You've won {0} free keys!", keys);

                        // Only 10 key images exist in the layout, so the shown count is capped here;
                        // the full count is still given.
                        int totalKeys = keys;
                        if (keys > 10)
                        {
                            Debug.LogError("THIS WINDOW IS WIDE ENOUGH FOR 10 KEYS!");
                            keys = 10;
                        }
                        for (int i = 0; i < keys; i++)
                        {
                            _keyImages[i].gameObject.SetActive(true);
                        }
                        _givingKeys = true;
                        _keysToGive = totalKeys;
                    }
                    // The panel grows 180 units taller in the classic layout whether or not keys
                    // were won.
                    _panelMain.sizeDelta = new Vector2(_panelMain.sizeDelta.x, _panelMain.sizeDelta.y + 180f);
                }
                else
                {
                    _subText.gameObject.SetActive(false);
                }
                _greenButtonText.text = "ENTER VIP";
                _greenButton.onClick.AddListener(() =>
                {
                    EnterVipClicked();
                });
                break;
            case VipPopUpType.FACEBOOK_CONNECT:
                _mainImage.gameObject.SetActive(true);
                _mainText.gameObject.SetActive(true);
                _mainText.text = "Sync your VIP status!";
                _subText.gameObject.SetActive(true);
                _subText.text = "Protect your game data.";
                // Only the social login button is shown here, and it starts the login with no
                // callbacks.
                _greenButton.gameObject.SetActive(false);
                _facebookButton.gameObject.SetActive(true);

                _facebookButton.onClick.AddListener(() =>
                {
                    SocialNetworkFacebook.FacebookLogin(null, null, false);
                });
                break;
            default:
                break;
        }
    }

    public override void Hide()
    {
		// First Hide with keys pending starts the animation and does not close; later calls return
		// while it runs; with no keys pending the window closes at once.
		if (_givingKeys && !_keysAnimationRunning) {
			StartCoroutine(AnimateGivingKeys());
			_keysAnimationRunning = true;
		} else {
			if (_keysAnimationRunning) {
				return;
			}

			base.Hide();
		}
    }

    public void EnterVipClicked()
    {

		if (_givingKeys) {
			// With keys pending, the VIP window opens only after this popup closes, which happens
			// once the key animation ends.
			AddOnCloseCallback(VipManagerView.instance.ForceOpenVipWindow);
		}
		else {
			VipManagerView.instance.ForceOpenVipWindow();
		}
    }

    private IEnumerator AnimateGivingKeys()
    {
        // The same 10-image cap as the layout; the extra keys go with the last image, e.g. 13 keys
        // give nine single keys plus one flight carrying 4.
        int amount = _keysToGive;
        int extra = 0;
        if (amount > 10)
        {
            extra = amount - 10;
            amount = 10;
        }

        // All keys fly to the key locator, with start and end both forced to z = -20.
        var end = KeyManagerUI.instance._keyLocator.transform.position;
        for (var i = 0; i < amount; i++)
        {
            var start = _keyImages[i].transform.position;
            start.z = -20f;
            end.z = start.z;
            if (i == amount - 1)
            {
                KeyManagerUI.instance.AnimateKeys(start, end, 1 + extra, 0f, () =>
                {
                    KeyManagerUI.instance.AddKeys(1 + extra);
                    // Closing waits for the last flight, so the window stays open until every key
                    // has been added.
                    base.Hide();
                });
            }
            else
            {
                KeyManagerUI.instance.AnimateKeys(start, end, 1, 0f, () =>
                {
                    KeyManagerUI.instance.AddKeys(1);
                });
            }
            // Waits one frame, then hides the launched key image by making it fully transparent
            // and pauses 0.3 seconds before the next key.
            yield return 1;

            _keyImages[i].color = new Color(0, 0, 0, 0);
            yield return new WaitForSeconds(0.3f);
        }
    }
}
