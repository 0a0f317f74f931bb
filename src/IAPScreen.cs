 /*
  * Builds the coin store window and runs a purchase from click to payout. Awake picks either the
  * active promo's packages or the regular catalogue, sorts them by price and creates one
  * IAPPackage tile per package, then shows the player's VIP crown and level name. BeforeShow
  * registers purchase callbacks with IAPManager and BeforeClose removes them. DoPurchase locks the
  * UI through _doingPurchase and hands the selected package and tracking events to IAPManager.
  * Results come back as PurchaseComplete or PurchaseError; a success grants coins and VIP points,
  * saves and hides the window, and the close callback may then offer the chest window.
  */
 using UnityEngine;
using Prime31;
using System;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using UnityEngine.UI;


/// <summary>
/// Describes a replacement for a sku. The first constructor fills the price-swap fields, and the
/// second sets only the coin and VIP increases, leaving the string fields null. Both constructors
/// default percentVipPointIncrease to 1.
/// </summary>
public class IAPReplacementData
{
    public string skuToReplace;

    public string originalPrice;
    public string newSku;
    public string newPrice;
    public string percentDiscount;
    public float percentCoinIncrease;
    public float percentVipPointIncrease;

    public IAPReplacementData(string SkuToReplace, string OriginalPrice, string NewSku, string NewPrice, string PercentDiscount, float PercentVipPointIncrease = 1f)
    {
        skuToReplace = SkuToReplace;
        originalPrice = OriginalPrice;
        newSku = NewSku;
        newPrice = NewPrice;
        percentDiscount = PercentDiscount;
        percentVipPointIncrease = PercentVipPointIncrease;
    }

    public IAPReplacementData(string SkuToReplace, float PercentCoinIncrease, float PercentVipPointIncrease = 1f)
    {
        skuToReplace = SkuToReplace;
        percentCoinIncrease = PercentCoinIncrease;
        percentVipPointIncrease = PercentVipPointIncrease;
    }
}

/// <summary>
/// In app purchase Screen.  Handles the IAP packages and the IAPPackageDisplay
/// Includes the IAPPackage gameobjects to show all the different IAP information
/// </summary>
public class IAPScreen : FullScreenWindow 
{
	public GameObject[] _goAds;
	public GameObject[] _goNoAds;
	public GameObject _watchVideoAdsButton;
	public GameObject _offersButton;
	public IAPPackage[] _packages;
	public Transform _mostPopular;
    public IAPPackage _packagePrefab;
	public IAPPackage _packagePrefabHighlighted;
	public IAPPackageData _selectedPackage;
    /// <summary>
    /// Blocks a second purchase while one is in progress. SetUiToPurchasingState sets it, and
    /// AfterShow, PurchaseError and PurchaseComplete clear it.
    /// </summary>
    private bool _doingPurchase;
	public RectTransform _packageView;
	public RectTransform _background;
	
	public float _storeSaleWidth;
	public TextBoxProxy _errorText;
	public TextBoxProxy _appStoreText;
	public Image _vipBorder;
    public Image _vipCrown;
	public TextBoxProxy _vipLevelName;
	public TextBoxProxy _timerText;
    public Transform _timer;

    public Transform _saleBanner;
    public Transform _progSaleTimerPos;
    public Transform _discountSaleTimePos;

    public static bool _fromOutOfCoins = false;

    public static string _refer;

	static public IAPScreen instance = null;

    /// <summary>
    /// The coin store promo fetched in Awake. Null means the regular store, and then every tracking
    /// event reports store "default" with an empty promo and segment.
    /// </summary>
    private Promo _promo;

	public override void Awake()
	{
		// Assigned first so that IAPPackage buttons and the static ClearError can reach this
		// window.
		instance = this;
		base.Awake();

        if(_appStoreText != null)
        {
			_appStoreText.text = "Secure Transactions through the Google Play Store";
        }

		int packages = IAPManager.instance.GetPackageDataSize();
		_packages = new IAPPackage[packages];

        _promo = PromoManager.instance.GetCoinStorePromo();
        // A user counts as spending only with at least one recorded purchase and the tuning flag
        // highDollarSku set. Users who are not spending never see packageType 7 in the regular
        // store.
        bool spendingUser = DataPersister.instance._data.numPurchases > 0 && TuningDataManager._data.highDollarSku;

        List<IAPPackageData> packageList = new List<IAPPackageData>();
        bool isPromoCoinStore = _promo != null;

        if (isPromoCoinStore)
        {
            packageList = _promo._info._iapPackageData.ToList();
            //add a special suffix to these skus for itunes so that they can be used seperately 
            for (int i = 0; i < packageList.Count; i++)
            {
                // The loop writes back into the promo's own package objects. Checking for an
                // existing prefix keeps a sku from being prefixed twice if this runs again on
                // them. The USD price is then looked up with the prefixed sku, and baseSku ends up
                // equal to it.
                if (!String.IsNullOrEmpty(PlatformChecker.Instance._specialItunesSuffix)
                    && !packageList[i].sku.Contains(PlatformChecker.Instance._specialItunesSuffix))
                {
                    packageList[i].sku = PlatformChecker.Instance._specialItunesSuffix + packageList[i].sku;
                }
                packageList[i].dollarPrice = IAPManager.instance.GetUsdPriceForSku(packageList[i].sku);
                packageList[i].noMultiplier = true; //don't apply vip multiplier to promo packages
                packageList[i].baseSku = packageList[i].sku;
            }
        }
        else
        {
            for (int i = 0; i < packages+1; ++i)
            {
                IAPPackageData package = IAPManager.instance.GetPackageDataByIndex(i);
                if (!spendingUser && package.packageType == 7)
                    continue;
                packageList.Add(package);
            }
        }

        packageList.Sort(SortPackages);

		// Only GetPackageDataSize tiles are created, so any extra cheaper entries after the sort
		// get no tile. Tiles are parented in list order, most expensive first, while _packages is
		// filled from the end, so _packages[0] holds the cheapest tile.
		for (int i = 0; i < packages; ++i)
		{
			IAPPackage package = (IAPPackage)Instantiate(_packagePrefab);
			IAPPackageData packageData = packageList[i];

            if(spendingUser && packageData.packageType == 6)
            {
                packageData = packageList[0];
                spendingUser = true;
            }

			_packages[packages - 1 - i] = package;

			package._t.SetParent(_packageView.transform, false);

			package.SetPackageData(packageData);

            // Tiles of packageType 3 get the highlighted sprites and the hot tag.
            if(packageData.packageType == 3)
			{
				package.SetHighlight(true);
			}
		}

		// If we have a new victims vip status change the bg and text
		int currentLevel = Brain.instance._vipManagerModel.GetCurrentLevel();
        _vipCrown.sprite = VipManagerView.instance.GetBigSpriteForVipLevel(currentLevel);
		_vipLevelName.text = Brain.instance._vipManagerModel.GetNameForVipLevel(currentLevel);

		if(_vipBorder != null)
		{
			_vipLevelName.text = string.Format("<#{0}DC>{1}</color>", VipManagerView.instance.GetTextColorHexForLevel(currentLevel), _vipLevelName.text.ToUpper());
			_vipBorder.sprite = VipManagerView.instance.GetBorderSprite(currentLevel);
		}

        // Runs when the window closes; see ShowCollectChestWindow.
        AddOnCloseCallback(ShowCollectChestWindow);
	}

    /// <summary>
    /// Orders by dollarPrice, highest first, so a 9.99 package sorts before a 4.99 one. Equal
    /// prices return 0, and List.Sort is not stable, so their relative order is not fixed.
    /// </summary>
    int SortPackages(IAPPackageData a, IAPPackageData b)
    {
        if(a.dollarPrice > b.dollarPrice)
        {
            return -1;
        }
        else if(a.dollarPrice < b.dollarPrice)
        {
            return 1;
        }
        return 0;
    }


    public override void Start()
    {
        base.Start();
		DoneLoading();
    }
    protected override void BeforeClose()
    {
        // Removes the same three callbacks that BeforeShow added, so a closed window no longer
        // gets purchase results.
        IAPManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
    }

	/// <summary>
	/// Packages and Display
	/// </summary>
	public void SelectPackage(IAPPackage package)
	{
		// Only records the package's data. Nothing is bought until DoPurchase runs.
		_selectedPackage = package._data;
	}

    public void SelectPackage(IAPPackageData package)
    {
        _selectedPackage = package;
    }

	public void SelectPackageAndPurchase(IAPPackage package)
	{
		SelectPackage(package);
		DoPurchase();
	}

    public void SelectPackageAndPurchase(IAPPackageData package)
    {
        SelectPackage(package);
        DoPurchase();
    }
	/// <summary>
	/// Buttons
	/// </summary>
	void BuyButtonOnClick()
	{
		DoPurchase();
	}

	public virtual void VIPButtonOnClick()
	{
		_transitionOut = TransitionType.flip;
		Hide();
		UiManager.instance.ShowVIPMainWindow(null, TransitionType.flip);
	}

	void WatchVideosOnClick()
	{
        // no error messages
        ClearError ();
	}

	void CompleteOffersOnClick()
	{
        // no error messages
        ClearError ();
	}
	/// <summary>
	/// Sequencing
	/// </summary>
	protected override void BeforeShow()
	{
		// Paired with RemoveCallbacks in BeforeClose, so purchase results reach this window only
		// between the two calls.
		IAPManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);

		// Default loading cached package
		IAPPackage package = null;
		if (package != null)
		{
			SelectPackage(package);
		}
	}

	protected override void AfterShow()
	{
		base.AfterShow();
		// Re-enables purchasing each time the window finishes showing.
		_doingPurchase = false;

        Tracking.CompleteObjective(TrackingObjective.SawScreenCoins);

		// HACK: sidestepping a very rare bug where a race condition was 
		// happening with the refresh call and unity freze time
		if (Time.realtimeSinceStartup >= 60f)
			IAPManager.instance.RefreshPurchaseData(null, true);
        
        // View event for analytics. The promo fields fall back to defaults when no promo is
        // active.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.coin_store)
        {
            promo = _promo == null ? String.Empty : _promo._id,
            store = _promo == null ? "default" : _promo._info._coinStoreName,
            segment = _promo == null ? String.Empty : _promo._info._segmentName,
            interaction = "view",
            val = 1,
            refer = _refer
        }, true);
	}

#region iap_callbacks
    /// <summary>
    /// Runs after IAPManager refreshes purchase data and handles at most one of this store's skus
    /// per call. The first owed sku is paid out through PurchaseComplete, or else the first
    /// unconsumed sku locks the UI and is sent for consumption.
    /// </summary>
    void RefreshPurchaseDataCallback()
    {
        foreach(IAPPackage package in _packages)
        {
            var sku = package._data.sku;
            if (IAPManager.instance.HasOwedSku(sku))
            {
                FC.Debug.Log("IAPScreen: found owed sku: " + sku);

                PurchaseComplete(sku);
                break;
            }
            else if (IAPManager.instance.HasUnconsumedSku(sku))
            {
                FC.Debug.Log("IAPScreen: found unconsumed sku: " + sku);
                SetUiToPurchasingState();
                IAPManager.instance.ConsumeSku(sku);
                break;
            }
        }
    }

    /// <summary>
    /// Searches only the tiles shown in this store, so a sku without a tile returns null, and
    /// PurchaseComplete treats that as an error.
    /// </summary>
    public IAPPackageData GetPackageForSku(string sku) {
        foreach(IAPPackage package in _packages)
        {
            if(package._data.sku == sku) {
                return package._data;
            }
        }

        return null; 
    }

#endregion


	void Update()
	{
	}

    /// <summary>
    /// Locks purchasing, disables the buttons and clears any old error text. PurchaseError turns
    /// the buttons back on.
    /// </summary>
    void SetUiToPurchasingState()
    {
        _doingPurchase = true;
        
        SetButtonStatus(false);

        ClearError();
    }

	/// <summary>
	/// IAP
	/// </summary>
    void DoPurchase()
    {
        // A click while _doingPurchase is true is ignored, so this window has at most one Purchase
        // call in progress.
        if(_doingPurchase)
        {
            return;
        }

        SetUiToPurchasingState();

        // The click event is uploaded at once; secs is how long the window has been open.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.coin_store)
        {
            interaction = "click",
            promo = _promo == null ? String.Empty : _promo._id,
            store = _promo == null ? "default" : _promo._info._coinStoreName,
            segment = _promo == null ? String.Empty : _promo._info._segmentName,
            val = 1,
            sku = _selectedPackage.baseSku,
            discount = _selectedPackage.percentDiscount,
            refer = _refer,
            secs = Time.time - _windowOpenTime
        }, true);

        List<TrackingEvent> events;
        // The purchase event is not uploaded here. It goes into IAPManager.Purchase together with
        // the package.
        events = new List<TrackingEvent>{
            new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.coin_store)
            {
                store = _promo == null ? "default" : _promo._info._coinStoreName,
                promo = _promo == null ? String.Empty : _promo._id,
                segment = _promo == null ? String.Empty : _promo._info._segmentName,
                interaction = "purchase",
                sku = _selectedPackage.baseSku,
                usd = _selectedPackage.dollarPrice,
                discount = _selectedPackage.percentDiscount,
                vip_exp_source = (ulong)_selectedPackage.GetFinalVIPPointsAmount(),
                secs = Time.time - _windowOpenTime,
                refer = _refer,
                mmpName = "IAP",
            },
        };

        IAPManager.instance.Purchase(_selectedPackage, events);
    }

    void PurchaseError(string msg)
    {
        //This can be called after this object has already been destroyed so lets make sure we still exist first
        if(this == null)
        {
            return;
        }

        // Cleared before the visibility check, so the player can buy again even when the error
        // arrives while the window is hidden or changing state.
        _doingPurchase = false;

        //We want to give error messages slightly different from our usual error state
        //so we don't want to use SetErrorState.
        if (gameObject == null || !_shown || _inStateTransition)
        {
            return;
        }

        if (ConsoleLog.instance != null)
        {
            FC.Debug.Log("PurchaseError");
            FC.Debug.Log(msg);
        }

        StopAllCoroutines();

        if (_errorText != null)
        {
            _errorText.text = msg;
        }

		SetButtonStatus(true);
    }

    void PurchaseComplete(string sku)
    {
        // A success that arrives while the window is hidden or changing state grants no coins
        // here. The player is shown the pending sku dialog instead.
        if(!_shown || _inStateTransition)
        {
            string error = "IAPScreen: purchase success but our window is closed.";
            RemoteSaves.instance.UploadUserError("IAP", error, true);

            _doingPurchase = false;
            //we should tell people that they don't have to worry, their won't go anywhere.  This token will still be in the pending sku's
            //from the manager.  We will ask absolutely no questions if they ask to recover it from the currency settings window
            IAPManager.instance.ShowPendingSkuDialog(sku, true, false);
            return;
        }
        StopAllCoroutines();
        // The sku must match one of this window's tiles. If it does not, the flow goes to
        // PurchaseError, which clears the lock and shows the message.
        IAPPackageData package = GetPackageForSku(sku);
        if(package == null) 
        {
            string err = "purchase complete but we cant find a package for this sku. " + sku;
            FC.Debug.Log(err);
            PurchaseError(err);
            return;
        }
        FC.Debug.Log("IAPScreen.PurchaseComplete: Adding unverified sku and giving credits: " + sku);
        // The sku is recorded as purchased but unverified before the coins are granted, and then
        // the window hides.
        IAPManager.instance.AddPurchasedSkuUnverified(sku);
        GiveCreditsForPurchase(package);
        _doingPurchase = false;
        Hide();
    }

    void GiveCreditsForPurchase(IAPPackageData package)
    {
        if (GameSettings.instance._isClassic)
        {
            SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH * 19f);
        }
        else
        {
            FCSoundClip coinSound;
            coinSound = AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount);
            if (coinSound._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(
                        AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount),
                        0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
            }
        }


        // Credits are truncated to int. In classic mode the overload amount uses integer division,
        // so 1,700 credits give 100 and 16 credits give 0; in other modes it is 0.
        int totalCredits = (int)package.FinalCoinAmount(Brain.instance._vipManagerModel);
        int overloadConvert = GameSettings.instance._isClassic ? totalCredits / 17 : 0;
        Brain.instance._credits.AddCredits(totalCredits, true, CreditBalanceModel.Giver.IAP, overloadConvert);

        if (RegularWinMessages.instance != null) {
            RegularWinMessages.instance.ShowWinAmount((double)totalCredits, 1.6f, 1f);
        }

        // VIP points are added without a multiplier, using the package's final amount and the
        // server's current UTC time. The save that follows stores both balances.
        Brain.instance._vipManagerModel.AddPointsNoMult(package.GetFinalVIPPointsAmount(), TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(false), true);

        //now save all of their stuff
        DataPersister.instance.SaveData(true);
    }

    /// <summary>
    /// Advance through the screen
    /// </summary>
    protected override bool Advance()
    {
        // Returns true while a state change or a purchase is in progress, and false otherwise.
        if (_inStateTransition)
			return true;

        return _doingPurchase;
    }

    /// <summary>
    /// Chests
    /// </summary>
    void ShowCollectChestWindow()
    {
		// The chest offer appears only when a slot machine is loaded and the player is still out
		// of coins after the store closes. In addition, either the bonus chest timer must have run
		// out or the daily gift must be ready.
		if (SlotMachine.instance._loaded) 
		{
			// this is called after this window has closed, so if we aren't still out of coins, don't show any chest logic.
            if (SlotMachine.instance.CheckForOutOfCoins(false))
			{
                if(!Bonus.instance._BonusChestTimerStillHasTimeLeft ||
                    DailyGiftController.instance._IsGiftReady)
                {
                    UiManager.instance.ShowCollectChestWindow();
                }
			}
			//otherwise we aren't out of coins anymore and can keep playing the game.
		}
    }

    /// <summary>
    /// Static, so it can be called without a window reference. It does nothing when there is no
    /// window instance or no error text box.
    /// </summary>
    internal static void ClearError()
    {
        // no error messages
        if (instance != null && instance._errorText != null) {
            instance._errorText.text = string.Empty;
        }
    }
}
