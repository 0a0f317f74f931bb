/*
 * Runs a full-screen promo window that sells an in-app purchase and pays out its reward. Showing
 * the window registers three IAPManager callbacks, and closing it removes them.
 * SetUiToPurchasingState raises _doingPurchase and disables the buttons. A success result goes
 * through PurchaseComplete and GiveCreditsForPurchase and then hides the window, while an error
 * clears the flag and re-enables the buttons. RefreshPurchaseDataCallback sends an owed sku down
 * the same success path.
 */
using UnityEngine;
using Debug = FC.Debug;

[RequireComponent(typeof(UnityEngine.UI.GraphicRaycaster))]
[RequireComponent(typeof(UnityEngine.Canvas))]
[RequireComponent(typeof(uGUICanvasAutoScaler))]
public class FullScreenPromo : FullScreenWindow
{
    public Promo _promo;
    public UnityEngine.Canvas _canvas;

    public override void Awake()
    {
        _canvas = GetComponent<UnityEngine.Canvas>();
        base.Awake();
    }

    public override void Start()
    {
        // Initialize places the window before base.Start runs, and DoneLoading is only called
        // after base.Start.
        Initialize();
        base.Start();
        DoneLoading();

        if (_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }
    }

    public void Initialize()
    {
        transform.localScale = Vector3.one;
        // Integer division centres the window in pixels: a 1080x1920 screen gives (540, 960, 0),
        // and an odd width such as 1081 truncates to 540.
        transform.localPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
    }

    protected override void BeforeShow()
    {
        // Paired with BeforeClose, so the purchase callbacks only reach this window between
        // showing and closing.
        IAPManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
    }

    protected override void BeforeClose()
    {
        IAPManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
    }

    #region Purchase

    /// <summary>
    /// Set by SetUiToPurchasingState and cleared on every success or error path; Advance and
    /// IsPurchasing report it.
    /// </summary>
    bool _doingPurchase = false;

    void PurchaseComplete(string sku)
    {
        //hardware results may not just throw if the results come in late. It may crash, so check to see if we are the ones who are on screen.
        if (!_shown || _inStateTransition)
        {
            string msg = "IAPScreen: purchase success but our window is closed.";
            RemoteSaves.instance.UploadUserError("IAP", msg, true);
            _doingPurchase = false;
            IAPManager.instance.ShowPendingSkuDialog(sku, true, false);
            return;
        }

        StopAllCoroutines();

        // The package is taken from the promo's created package rather than looked up by sku; a
        // null package goes to PurchaseError, which re-enables the buttons.
        IAPPackageData package = _promo._createdPurchasePackage;
        if (package == null)
        {
            string msg = "FullScreenPromo: purchase complete but we cant find a package for this sku. " + sku;
            Debug.Log(msg);
            PurchaseError(msg);
            return;
        }

        Debug.Log("FullScreenPromo.PurchaseComplete: Adding unverified sku and giving credits: " + sku);

        // The sku is recorded as unverified before the credits are granted.
        IAPManager.instance.AddPurchasedSkuUnverified(sku);
        GiveCreditsForPurchase(package);

        _doingPurchase = false;

        Hide();
    }

    void PurchaseError(string msg)
    {
        //in some circumstances, this can even get die
        if (this == null) return;

        // Cleared before the window checks, so a closed window doesn't stay in the purchasing
        // state.
        _doingPurchase = false;

        if (gameObject == null || !_shown || _inStateTransition)    //window got closed before getting the results
            return;

        if (ConsoleLog.instance != null)
        {
            Debug.Log("PurchaseError");
            Debug.Log(msg);
        }

        // Re-enables the buttons so the player can try again.
        SetButtonStatus(true);
    }

    void RefreshPurchaseDataCallback()
    {
        if (_promo._iapPackageDatas == null) return; //no iap mapped to this window

        foreach (IAPPackageData package in _promo._iapPackageDatas)
        {
            string sku = package.sku;

            // For each package, owed is checked before unconsumed, and the first match returns, so
            // at most one sku is handled per refresh.
            if (IAPManager.instance.HasOwedSku(sku))
            {
                Debug.Log("IAPScreen: found owed sku: " + sku);
                PurchaseComplete(sku);
                return;
            }

            if (IAPManager.instance.HasUnconsumedSku(sku))
            {
                Debug.Log("IAPScreen: found unconsumed sku: " + sku);
                IAPManager.instance.ConsumeSku(sku);
                return;
            }
        }
    }

    public IAPPackageData GetPackageForSku(string sku)
    {
        if (_promo._iapPackageDatas == null || _promo._iapPackageDatas.Length <= 0) return null;

        foreach (IAPPackageData package in _promo._iapPackageDatas)
        {
            if (package.sku == sku)
            {
                return package;
            }
        }

        return null;
    }

    #endregion

    protected override bool Advance()
    {
        // Reports true while a transition or a purchase is in progress.
        if (_inStateTransition || _doingPurchase)
        {
            return true;
        }

        return false;
    }

    void GiveCreditsForPurchase(IAPPackageData package)
    {
        if (GameSettings.instance._isClassic)
        {
            // Classic mode loops the coin sound for 19 clip lengths instead of playing it once.
            SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH * 19);
        }
        else
        {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount), 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
        }
        // The cast drops any fraction from the VIP-adjusted amount.
        int coinAmount = (int)package.FinalCoinAmount(Brain.instance._vipManagerModel);
        // In classic mode the last argument is coinAmount / 17 in integer division, so 1700 coins
        // gives 100; otherwise it is 0.
        Brain.instance._credits.AddCredits(coinAmount, true, CreditBalanceModel.Giver.IAP, GameSettings.instance._isClassic ? coinAmount / 17 : 0); //attribute as third party source for classic

        if (RegularWinMessages.instance != null)
        {
            RegularWinMessages.instance.ShowWinAmount(coinAmount, 1.6f, 1);
        }


        //give vip points, too!
        Brain.instance._vipManagerModel.AddPointsNoMult(package.GetFinalVIPPointsAmount(), TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(false), true);
        // Saved only after both the coins and the VIP points have been added.
        DataPersister.instance.SaveData(true);
    }

    public bool IsPurchasing()
    {
        // A destroyed window reports true, so the caller treats it as busy and stops.
        if (this == null || gameObject == null || this.transform == null)
        {
            Debug.LogError("FullScreenPromo.IsPurchasing: we are null? returning true to stop the purchase.");
            return true;
        }
        return _doingPurchase;
    }

    ///<summary>Just call this when doing the purchase, disables the buttons.</summary>
    public void SetUiToPurchasingState()
    {
        _doingPurchase = true;
        SetButtonStatus(false);
    }
}
