/*
 * One promotion in the lobby. It registers itself with PromoManager, places its lobby art on the
 * promo tile, and can open its full-screen window automatically under a rate limit.
 * CreateFullScreenPromo builds the window from either the old prefab or an IAPScreen, remembers
 * the referrer and allows one purchase. StartSKUBundleIAP then builds a package from _info and
 * hands it, with tracking events, to IAPManager. Starting a purchase blocks further purchases
 * until a window is created again. _lastShowTime is shared by the rate limit and the seconds
 * reported in tracking.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Promo : MonoBehaviour{
	[SerializeField] public GameObject _fullScreenPromoWindowPrefab;
	public GameObject _lobbyPromo;
	[HideInInspector] public GameObject _lobbyPromoCard;
	[HideInInspector] public GameObject _fullScreenPromoWindow;
	public PromoActionType[] _promoActions;
	public IAPPackageData[] _iapPackageDatas;
	public IAPScreen _iapScreen;
	[Tooltip("Right now this is only used for auto full screen promos"), Range(5, 1000)]
	public int _minutesBetweenShows;
	[Tooltip("Will be overwritten if loaded in externally"),HideInInspector]
	public string _id = String.Empty;
	public PromoInfo _info;
	public PromoTimer _timer;
	public IAPPackageData _createdPurchasePackage;

	protected bool _initialized;

	public string _validTheme = String.Empty;
	/// <summary>
	/// The default DateTime equals DateTime.MinValue, so the first rate-limit check passes
	/// immediately.
	/// </summary>
	public DateTime _lastShowTime = new DateTime();

	private bool _canPurchase = false;

    private string _refer;

    /// <summary>
    /// Requires a prefab, a currently valid PromoInfo, and more than _minutesBetweenShows minutes
    /// since the last show. With 5 minutes and a show at 12:00, it becomes ready just after 12:05
    /// UTC.
    /// </summary>
    public bool ReadyToShow {
		get{
            return _fullScreenPromoWindowPrefab != null
				&& _info.IsCurrentlyValidPromo()
				&& (DateTime.UtcNow - _lastShowTime).TotalMinutes > _minutesBetweenShows; 
		}
	}

    public void Awake() {
		if(_minutesBetweenShows < 5) { // Make sure promos are shown at least 5 minutes apart.
			_minutesBetweenShows = 5;
		}

		if(_lobbyPromo != null) {
			// Both start inactive. Because the prefab is deactivated here, clones made in
			// CreateFullScreenPromo start inactive until SetActive(true) is called on them.
			_lobbyPromo.SetActive(false);
		}
		if(_fullScreenPromoWindowPrefab != null) {
			_fullScreenPromoWindowPrefab.SetActive(false);
		}
	}
	
	public void Start() {
		_timer = new PromoTimer(_id , true);
		// The timer's end time comes from PromoManager, keyed by _id, so _id must already be set
		// when Start runs.
		_timer._endTIme = PromoManager.instance.GetAndSetEndTimeForPromoId(_id);
	}
	
	public void PotentiallyDeletePromo () {
		if (!_info.IsCurrentlyValidPromo ()) {
			DestroyPromo ();
		}
	}

	public void DestroyPromo() {
		ZENLANIX.Debug.Log("Destroying promo!!! " + _id);
		PromoManager.instance.ProcessDeletedPromo(this);
		Destroy (this.gameObject);
	}

	public void InitializePromo(bool resetShowPromo = false) {
		ZENLANIX.Debug.Log("Initializing promo " + gameObject.name + " id: " + _id);
		// The promo registers with PromoManager only once, however many times it is initialized.
		if ( !_initialized ) {
			PromoManager.instance.ProcessNewPromo(this);
			_initialized = true;
		}
		// While the slot machine is showing, registration still happens but no UI is created.
		if(UiManager.instance._state == UiState.SlotMachine) {
			return;
		}
		CreatePromo();
	}

	public void CreatePromo() {
		transform.localPosition = Vector3.zero;
		// Requires a GameObject named "tk2dCamera - UI" with a tk2dCamera, so the canvas renders
		// through that camera.
		GetComponent<Canvas>().worldCamera = GameObject.Find("tk2dCamera - UI").GetComponent<tk2dCamera>().ScreenCamera;

		for(int i = 0; i < _promoActions.Length;i++) {
			if(_promoActions[i] == PromoActionType.LobbyPromo && UILobby.instance._promoTile != null) {
				UILobby.instance._promoTile.ReplacePromoTileArt(_lobbyPromo);
			}
			if(_promoActions[i] == PromoActionType.OpenFullScreenPromo) {
			}
			if(_promoActions[i] == PromoActionType.AutoOpenFullScreenPromo) {
				// Auto-open is skipped while another full-screen window is showing.
				if(UiManager.instance._state != UiState.FullScreenWindow) {
					TryShowFullScreenWindow();
				}
			}
		}
	}

	public bool TryShowFullScreenWindow() {
		// The window also opens only in the lobby and after the daily bonus has been checked.
		// _lastShowTime changes only when the popup is actually requested.
		if(_fullScreenPromoWindowPrefab != null 
		   && ReadyToShow 
		   && UiManager.instance._state == UiState.Lobby
		   && DailyGiftController.instance._checkedDailyBonus) {
			_lastShowTime = DateTime.UtcNow;
			UiManager.instance.ShowPromoPopup(this, null, "auto");
			return true;
		}
		return false;
	}

    public FullScreenWindow CreateFullScreenPromo(string reference) {
        // If an IAPScreen is assigned, it is used in place of the prefab, and the view event below
        // is not sent.
        bool _useNewStyle = _iapScreen != null;
        _refer = reference;
        GameObject go = null;
		if (!_useNewStyle) {
			go = Instantiate (_fullScreenPromoWindowPrefab)as GameObject;
		} else {
			IAPScreen iapscreen = (IAPScreen)Instantiate(_iapScreen);
			go = iapscreen.gameObject;
		}
		// Allows one purchase for this window. PurchaseIAPPackage sets it back to false.
		_canPurchase = true;
		go.SetActive(true);
		_fullScreenPromoWindow = go.gameObject;

		double lastBetAmount = 0;
		if (SlotMachine.instance != null && SlotMachine.instance._model != null)
			lastBetAmount = SlotMachine.instance._model._lastBetAmount;

		if (!_useNewStyle) {
			TrackingEvent openEvent;
			openEvent = new TrackingEvent(TrackingEventCategory.dialog, _useNewStyle
				                              ? TrackingEventType.iap
				                              : TrackingEventType.promo);
			openEvent.sku = _info._sku;
			openEvent.store = _info._coinStoreName;
			openEvent.promo = _id;
			openEvent.segment = _info._segmentName;
			openEvent.interaction = "view";
            openEvent.refer = _refer;
			openEvent.val = 1;
			TrackingEngine.UploadEvent (openEvent);
		}
		
		// Returns null when the created object has no FullScreenWindow component.
		return go.GetComponent<FullScreenWindow>();
	}
	
	public void OpenFullScreenPromoWindow() {
	}
	
	public void CloseFullScreenPromoWindow() {
		if (_fullScreenPromoWindowPrefab != null && _fullScreenPromoWindow != null) {
			_fullScreenPromoWindow.GetComponent<FullScreenPromo>().Hide ();
			_fullScreenPromoWindow = null;
		}
	}
	
	public void StartSKUBundleIAP (int index = 0) {
		if (_canPurchase) {
			// A purchase needs a non-null sku and a positive coin amount. VIP points of 0 are
			// filled in later.
			if (_info != null && _info._sku != null && _info._coinAmount > 0 ) {
				_createdPurchasePackage = new IAPPackageData((float)_info._coinAmount, _info._Sku, _info._vipPoints);
				PurchaseIAPPackage(_createdPurchasePackage);
			}
		}
	}
	
	private void PurchaseIAPPackage(IAPPackageData packageToPurchase) {
		// Depends on a window created by CreateFullScreenPromo. The purchasing check stops double
		// purchases.
		FullScreenPromo promo = _fullScreenPromoWindow.GetComponent<FullScreenPromo>();
		if(promo == null) {
			ZENLANIX.Debug.LogError("Promo.PurchaseIAPPackage: FullScreenPromo window is null! not purchasing.");
			return;
		}
		if(promo.IsPurchasing()) {
			ZENLANIX.Debug.Log("ALREADY PURCHASING!");
			return;
		}
		_canPurchase = false;
		promo.SetUiToPurchasingState();
		if(packageToPurchase.vipPoints == 0) {
			packageToPurchase.vipPoints = IAPManager.instance.GetVipPointsForSku(Brain.instance, packageToPurchase.sku);
		}
		string gameKey = HelperMethods.CurrentSlotMachineName;
		ZENLANIX.Debug.Log("Promo: PurchaseIAPPackage: " + packageToPurchase.sku);

		// The cast drops the fractional part; for example, 1500.7 coins is reported as 1500.
		ulong sourceCoinAmount = ( ulong ) _info._coinAmount;
		List<TrackingEvent> trackingEvents = new List<TrackingEvent>();

		TrackingEvent packageEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo);
		packageEvent.promo = _id;
		packageEvent.segment = _info._segmentName;
		packageEvent.refer = _refer;
		packageEvent.sku = packageToPurchase.baseSku;
		packageEvent.discount = packageToPurchase.percentDiscount;
		// Computed as last show minus now, so it is negative for a past show. A show 30 seconds
		// ago gives -30, and a promo never shown through TryShowFullScreenWindow counts from
		// DateTime.MinValue.
		packageEvent.secs = ( float ) _lastShowTime.Subtract( DateTime.UtcNow ).TotalSeconds;
		packageEvent.interaction = "click";
		packageEvent.val = 1;
		TrackingEngine.UploadEvent (packageEvent);

		// The purchase event is not uploaded here; it is passed to IAPManager with the purchase.
		trackingEvents.Add( new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.promo ) {
				promo = _id,
				segment = _info._segmentName,
				refer = _refer,
				interaction = "purchase",
				sku = packageToPurchase.baseSku,
				usd = packageToPurchase.dollarPrice,
				discount = packageToPurchase.percentDiscount,
				coin_source = sourceCoinAmount,
				vip_exp_source = ( ulong ) packageToPurchase.vipPoints,
				secs = ( float ) _lastShowTime.Subtract( DateTime.UtcNow ).TotalSeconds,
				val = 1,
				mmpName = "IAP"
			} );

        IAPManager.instance.Purchase(packageToPurchase, trackingEvents);
	}
	
	public virtual void PlayMachine() {
		ZENLANIX.Debug.Log("Promo play button pressed! Playing machine " + _validTheme);
		TrackingEngine.UploadEvent (new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo)
			{
				promo = _id,
				segment = _info._segmentName,
				interaction = "click",
				refer = _refer,
				val = 1
			});

		// Closes the window before the lobby switches to this promo's theme.
		CloseFullScreenPromoWindow();
		UILobby.instance.SelectTheme(_validTheme, true, 1f);
	}
}
