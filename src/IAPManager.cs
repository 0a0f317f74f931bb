using System;
using System.Collections.Generic;
using System.Globalization;
using Prime31;
using UnityEngine;

/// <summary>
/// The coin store's side of in-app purchases, over the platform billing plug-in.
/// - Catalog: the store's coin packages (_packageData; coin amounts tuned by the server through
///   TuningData.coinPurchaseData), the promo skus the tuning adds, and the store's price texts.
/// - Purchase: the store is asked to charge; a charged purchase is checked by the game's server
///   (IapSignatureCheck → RemoteSaves.VerifyReceipt), then saved as owed, consumed at the store,
///   and handed to the open store window, which pays the coins and VIP points and records it
///   (AddPurchasedSkuUnverified). Failures reach the window 2 seconds later (Brain's fail waiter).
/// - Owed skus (paid for, coins not yet given) stay in the save until a store window pays them;
///   unconsumed skus (charged, not yet consumed at the store) are checked and consumed when a
///   window finds them after a refresh.
/// </summary>
public class IAPManager
{
	public static IAPManager instance;

	/// <summary>
	/// One package of the store's catalog.
	/// </summary>
	public class Package
	{
		public string sku;
		public float dollarPrice;
		public double coins;
		/// <summary>The multiplier on the coins before the VIP coin package multiplier.</summary>
		public float percentBonus;
		public int vipPoints;
		public int packageType;

		public Package(string sku, float dollarPrice, double coins, float percentBonus, int vipPoints, int packageType)
		{
			this.sku = sku;
			this.dollarPrice = dollarPrice;
			this.coins = coins;
			this.percentBonus = percentBonus;
			this.vipPoints = vipPoints;
			this.packageType = packageType;
		}
	}

	/// <summary>Package type of the highlighted, most popular package.</summary>
	public const int PACKAGE_TYPE_MOST_POPULAR = 3;
	/// <summary>Package type of the high-dollar package, offered to spenders only.</summary>
	public const int PACKAGE_TYPE_HIGH_DOLLAR = 7;

	/// <summary>VIP points per US dollar for skus outside the catalog.</summary>
	private const float VIP_POINTS_PER_USD = 10f;

	/// <summary>Seconds between two store inventory queries unless forced.</summary>
	private const float REFRESH_INTERVAL = 60f;

	/// <summary>How many receipt ids the save keeps to refuse a receipt used twice.</summary>
	private const int RECEIPTS_KEPT = 100;

	/// <summary>
	/// The store's packages, cheapest first. The last one is the high-dollar package, which the store
	/// screen reads past GetPackageDataSize() and shows only to players who have bought before.
	/// </summary>
	public Package[] _packageData = new Package[]
	{
		new Package("coins_tier_1", 1.99f, 20000, 1.0f, 20, 1),
		new Package("coins_tier_2", 4.99f, 60000, 1.1f, 50, 2),
		new Package("coins_tier_3", 9.99f, 140000, 1.2f, 100, PACKAGE_TYPE_MOST_POPULAR),
		new Package("coins_tier_4", 19.99f, 320000, 1.3f, 200, 4),
		new Package("coins_tier_5", 49.99f, 900000, 1.5f, 500, 5),
		new Package("coins_tier_6", 99.99f, 2000000, 1.75f, 1000, 6),
		new Package("coins_tier_7", 199.99f, 4500000, 2.0f, 2000, PACKAGE_TYPE_HIGH_DOLLAR),
	};

	/// <summary>The store's price text by sku, as the store reports it.</summary>
	public Dictionary<string, string> _skuPrices = new Dictionary<string, string>();

	/// <summary>Skus bought at the store and not yet consumed.</summary>
	public HashSet<string> _unconsumedPurchases = new HashSet<string>();

	public bool _billingSupported;

	/// <summary>US dollars spent in purchases recorded today (UTC), this session.</summary>
	public float _USDSpendToday
	{
		get
		{
			return _usdSpendDay == DateTime.UtcNow.Date ? _usdSpend : 0f;
		}
	}

	private float _usdSpend;
	private DateTime _usdSpendDay;

	private event Action<string> _onPurchaseComplete;
	private event Action<string> _onPurchaseError;
	private event Action _onRefreshPurchaseData;

	// the store's records of the unconsumed purchases, by sku
	private readonly Dictionary<string, GooglePurchase> _ownedPurchases = new Dictionary<string, GooglePurchase>();
	// bought through PurchaseWithoutConsume: not consumed after the check
	private readonly HashSet<string> _keepUnconsumed = new HashSet<string>();

	private string _purchasingSku;
	private List<TrackingEvent> _purchaseEvents;
	private bool _queryingInventory;
	private float _lastRefreshTime = float.MinValue;

	public IAPManager()
	{
		// a game started again replaces the manager: only the new one hears the store
		if (instance != null)
		{
			instance.ListenToStore(false);
		}
		instance = this;
		ListenToStore(true);
	}

	private void ListenToStore(bool listen)
	{
		if (listen)
		{
			GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
			GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchaseFailedEvent;
		}
		else
		{
			GoogleIABManager.billingSupportedEvent -= BillingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent -= BillingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent -= QueryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent -= QueryInventoryFailedEvent;
			GoogleIABManager.purchaseSucceededEvent -= PurchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent -= PurchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent -= ConsumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent -= ConsumePurchaseFailedEvent;
		}
	}

	/// <summary>
	/// Once the game is fully loaded: the tuning may change the coin amounts, and billing starts.
	/// </summary>
	public void AfterLoaded()
	{
		TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);

		FC.Debug.Log("IAPManager: starting billing");
		GoogleIAB.init(string.Empty);
	}

	/// <summary>
	/// coinPurchaseData holds the coins of each catalog package, in catalog order.
	/// </summary>
	private void GotTuningData(TuningData data)
	{
		if (data.coinPurchaseData == null || data.coinPurchaseData.Count == 0)
		{
			return;
		}

		if (data.coinPurchaseData.Count != _packageData.Length)
		{
			FC.Debug.LogError("IAPManager: coinPurchaseData has " + data.coinPurchaseData.Count + " entries for " + _packageData.Length + " packages; keeping the catalog's coins.");
			return;
		}

		for (int i = 0; i < _packageData.Length; i++)
		{
			_packageData[i].coins = data.coinPurchaseData[i];
		}
	}

	#region Catalog
	/// <summary>
	/// The packages every player sees; the high-dollar package is read past this count.
	/// </summary>
	public int GetPackageDataSize()
	{
		int size = 0;
		for (int i = 0; i < _packageData.Length; i++)
		{
			if (_packageData[i].packageType != PACKAGE_TYPE_HIGH_DOLLAR)
			{
				size++;
			}
		}
		return size;
	}

	/// <summary>
	/// A new package record for the catalog entry (the screen changes the records it gets).
	/// </summary>
	public IAPPackageData GetPackageDataByIndex(int index)
	{
		Package package = _packageData[index];
		IAPPackageData data = new IAPPackageData();
		data.sku = package.sku;
		data.baseSku = package.sku;
		data.dollarPrice = package.dollarPrice;
		data.baseCreditAmount = package.coins;
		data.percentBonus = package.percentBonus;
		data.vipPoints = package.vipPoints;
		data.packageType = package.packageType;
		data.percentDiscount = string.Empty;
		data.noMultiplier = false;
		return data;
	}

	private Package GetPackage(string sku)
	{
		for (int i = 0; i < _packageData.Length; i++)
		{
			if (_packageData[i].sku == sku)
			{
				return _packageData[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The price in US dollars: the catalog's, else the number in the store's price text, else 0.
	/// </summary>
	public float GetUsdPriceForSku(string sku)
	{
		Package package = GetPackage(sku);
		if (package != null)
		{
			return package.dollarPrice;
		}

		string priceText;
		if (sku != null && _skuPrices.TryGetValue(sku, out priceText))
		{
			float price;
			if (float.TryParse(StripCurrency(priceText), NumberStyles.Number, CultureInfo.InvariantCulture, out price))
			{
				return price;
			}
		}
		return 0f;
	}

	private static string StripCurrency(string priceText)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		foreach (char c in priceText)
		{
			if (char.IsDigit(c) || c == '.')
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// The VIP points a sku gives with the player's VIP point multiplier: the catalog's points, or
	/// VIP_POINTS_PER_USD for each dollar of its price.
	/// </summary>
	public int GetVipPointsForSku(Brain brain, string sku)
	{
		Package package = GetPackage(sku);
		float points = package != null ? package.vipPoints : GetUsdPriceForSku(sku) * VIP_POINTS_PER_USD;
		return Mathf.RoundToInt(points * brain._vipManagerModel.GetCurrentVipPointMultiplier());
	}

	/// <summary>
	/// A sku the game sells: a catalog sku, a promo sku from the tuning, or one the store priced.
	/// </summary>
	public bool IsValidSku(string sku)
	{
		if (string.IsNullOrEmpty(sku))
		{
			return false;
		}
		if (GetPackage(sku) != null || _skuPrices.ContainsKey(sku))
		{
			return true;
		}
		return TuningDataManager._data != null && TuningDataManager._data.promoSkus != null && Array.IndexOf(TuningDataManager._data.promoSkus, sku) >= 0;
	}

	/// <summary>
	/// For the receipt check: a sku outside the catalog (a promo's) is named to the server, which
	/// would not know its package otherwise; a catalog sku gives an empty string.
	/// </summary>
	public static string GetOverrideSku(string sku)
	{
		if (instance == null || string.IsNullOrEmpty(sku) || instance.GetPackage(sku) != null)
		{
			return string.Empty;
		}
		return sku;
	}

	private string[] GetAllSkus()
	{
		List<string> skus = new List<string>();
		for (int i = 0; i < _packageData.Length; i++)
		{
			skus.Add(_packageData[i].sku);
		}
		if (TuningDataManager._data != null && TuningDataManager._data.promoSkus != null)
		{
			foreach (string sku in TuningDataManager._data.promoSkus)
			{
				if (!skus.Contains(sku))
				{
					skus.Add(sku);
				}
			}
		}
		return skus.ToArray();
	}
	#endregion

	#region Callbacks
	/// <summary>
	/// A store window listens while shown: complete gets a sku to pay, error a message, refresh is
	/// called when the store's inventory is known again.
	/// </summary>
	public void AddCallbacks(Action<string> complete, Action<string> error, Action refresh)
	{
		_onPurchaseComplete += complete;
		_onPurchaseError += error;
		_onRefreshPurchaseData += refresh;
	}

	public void RemoveCallbacks(Action<string> complete, Action<string> error, Action refresh)
	{
		_onPurchaseComplete -= complete;
		_onPurchaseError -= error;
		_onRefreshPurchaseData -= refresh;
	}

	private void FireComplete(string sku)
	{
		if (_onPurchaseComplete != null)
		{
			_onPurchaseComplete(sku);
		}
		else
		{
			FC.Debug.Log("IAPManager: no store window open; " + sku + " stays owed until one is.");
		}
	}

	private void FireError(string error)
	{
		if (_onPurchaseError != null)
		{
			_onPurchaseError(error);
		}
	}

	private void FireRefresh()
	{
		if (_onRefreshPurchaseData != null)
		{
			_onRefreshPurchaseData();
		}
	}
	#endregion

	#region Billing
	private void BillingSupportedEvent()
	{
		FC.Debug.Log("IAPManager: billing supported");
		_billingSupported = true;
		RefreshPurchaseData(null, true);
	}

	private void BillingNotSupportedEvent(string error)
	{
		FC.Debug.LogError("IAPManager: billing not supported: " + error);
		_billingSupported = false;
	}

	/// <summary>
	/// Asks the store for its prices and the purchases not yet consumed (at most once a minute
	/// unless forced); the windows' refresh callbacks run when it answers. cb is not acted on
	/// (callers pass none).
	/// </summary>
	public void RefreshPurchaseData(Action cb = null, bool force = false)
	{
		if (!_billingSupported || _queryingInventory)
		{
			return;
		}

		if (!force && Time.realtimeSinceStartup - _lastRefreshTime < REFRESH_INTERVAL)
		{
			FireRefresh();
			return;
		}

		_queryingInventory = true;
		_lastRefreshTime = Time.realtimeSinceStartup;
		Brain.instance.RunIapQueryInventoryWaiter();
		GoogleIAB.queryInventory(GetAllSkus());
	}

	/// <summary>
	/// On Android, restoring purchases is asking the store for what is owned.
	/// </summary>
	public void RestorePurchases()
	{
		RefreshPurchaseData(null, true);
	}

	private void QueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		Brain.instance.CancelIapQueryInventoryWaiter();
		_queryingInventory = false;

		foreach (GoogleSkuInfo info in skus)
		{
			if (!string.IsNullOrEmpty(info.price))
			{
				_skuPrices[info.productId] = info.price;
			}
		}

		_ownedPurchases.Clear();
		_unconsumedPurchases = new HashSet<string>();
		foreach (GooglePurchase purchase in purchases)
		{
			_ownedPurchases[purchase.productId] = purchase;
			_unconsumedPurchases.Add(purchase.productId);
		}

		FC.Debug.Log(string.Format("IAPManager: inventory: {0} prices, {1} unconsumed purchases", _skuPrices.Count, _unconsumedPurchases.Count));
		FireRefresh();
	}

	/// <summary>
	/// The store did not answer the inventory query (or Brain's 30 second waiter gave up on it): what
	/// is known stays, and the windows refresh with it.
	/// </summary>
	public void QueryInventoryFailedEvent(string error)
	{
		Brain.instance.CancelIapQueryInventoryWaiter();
		FC.Debug.LogError("IAPManager: query inventory failed: " + error);
		_queryingInventory = false;
		FireRefresh();
	}
	#endregion

	#region Purchase
	/// <summary>
	/// Buys a package. The tracking events are sent once the purchase is verified.
	/// </summary>
	public void Purchase(IAPPackageData package, List<TrackingEvent> events)
	{
		StartPurchase(package.sku, events, true);
	}

	/// <summary>
	/// Buys a sku and leaves it unconsumed at the store after the check (testing the unconsumed path).
	/// </summary>
	public void PurchaseWithoutConsume(string sku)
	{
		StartPurchase(sku, null, false);
	}

	private void StartPurchase(string sku, List<TrackingEvent> events, bool consume)
	{
		FC.Debug.Log("IAPManager: purchasing " + sku);
		_purchasingSku = sku;
		_purchaseEvents = events;
		if (consume)
		{
			_keepUnconsumed.Remove(sku);
		}
		else
		{
			_keepUnconsumed.Add(sku);
		}

		if (!_billingSupported)
		{
			PurchaseFailedEvent("The store is not available.", 0);
			return;
		}

		Brain.instance.RunIapStoreWaiter();
		GoogleIAB.purchaseProduct(sku);
	}

	private void PurchaseSucceededEvent(GooglePurchase purchase)
	{
		Brain.instance.CancelIapStoreWaiter();
		FC.Debug.Log("IAPManager: purchase succeeded at the store: " + purchase);

		_ownedPurchases[purchase.productId] = purchase;
		_unconsumedPurchases.Add(purchase.productId);

		List<TrackingEvent> events = purchase.productId == _purchasingSku ? _purchaseEvents : null;
		_purchasingSku = null;
		_purchaseEvents = null;
		Verify(purchase, events);
	}

	/// <summary>
	/// The purchase failed at the store, timed out (Brain's store waiter), or its receipt was refused.
	/// The windows hear of it after Brain's 2 second fail waiter.
	/// </summary>
	public void PurchaseFailedEvent(string error, int response)
	{
		Brain.instance.CancelIapStoreWaiter();
		FC.Debug.Log(string.Format("IAPManager: purchase failed ({0}): {1}", response, error));

		if (_purchaseEvents != null)
		{
			SendEvents(false, _purchaseEvents);
		}
		_purchasingSku = null;
		_purchaseEvents = null;

		Brain.instance.RunIapFailWaiter(error);
	}

	public void AfterFailWait(string error)
	{
		FireError(error);
	}

	/// <summary>
	/// Sends the purchase's tracking events when it was verified; a purchase that failed is not
	/// tracked as one.
	/// </summary>
	public void SendEvents(bool success, List<TrackingEvent> events)
	{
		if (events == null)
		{
			return;
		}

		if (!success)
		{
			FC.Debug.Log("IAPManager: purchase not completed; " + events.Count + " purchase events not sent.");
			return;
		}

		foreach (TrackingEvent trackingEvent in events)
		{
			TrackingEngine.UploadEvent(trackingEvent, true);
		}
	}

	/// <summary>
	/// Has the game's server check the store's receipt.
	/// </summary>
	private void Verify(GooglePurchase purchase, List<TrackingEvent> events)
	{
		IapSignatureCheck check = new IapSignatureCheck();
		check.Verify(purchase.originalJson, purchase.signature);
		if (!check.Verify(purchase, PurchaseVerified, PurchaseFailedEvent, events))
		{
			PurchaseFailedEvent("The purchase has no receipt to check.", 0);
		}
	}

	/// <summary>
	/// The server accepted the receipt: the sku is owed (saved, so a crash cannot lose it), then
	/// consumed at the store, and the open window pays it.
	/// </summary>
	private void PurchaseVerified(GooglePurchase purchase)
	{
		string sku = purchase.productId;
		FC.Debug.Log("IAPManager: purchase verified: " + sku);

		PersistedData pd = DataPersister.instance._data;
		AddOwedSku(sku);
		pd.numPurchasesVerified++;
		pd.lifetimeUsdSpendVerified += GetUsdPriceForSku(sku);
		DataPersister.instance.SaveData(true);

		if (_keepUnconsumed.Remove(sku))
		{
			FireComplete(sku);
		}
		else
		{
			GoogleIAB.consumeProduct(sku);
		}
	}

	/// <summary>
	/// Consumes a sku at the store. One bought but whose receipt was never checked is checked first
	/// (and then consumed and paid as a new purchase).
	/// </summary>
	public void ConsumeSku(string sku)
	{
		GooglePurchase purchase;
		if (!HasOwedSku(sku) && _ownedPurchases.TryGetValue(sku, out purchase) && IsUniqueReceipt(purchase.orderId))
		{
			Verify(purchase, null);
			return;
		}

		GoogleIAB.consumeProduct(sku);
	}

	private void ConsumePurchaseSucceededEvent(GooglePurchase purchase)
	{
		string sku = purchase.productId;
		FC.Debug.Log("IAPManager: consumed " + sku);
		_ownedPurchases.Remove(sku);
		_unconsumedPurchases.Remove(sku);

		if (HasOwedSku(sku))
		{
			FireComplete(sku);
		}
		else
		{
			// its receipt was used before, so it was paid then
			FireError("This purchase has already been added to your coins.");
		}
	}

	private void ConsumePurchaseFailedEvent(string error)
	{
		FC.Debug.LogError("IAPManager: consume failed: " + error);
		FireError(error);
	}
	#endregion

	#region Owed and unconsumed skus
	/// <summary>Paid for and checked, coins not given yet.</summary>
	public bool HasOwedSku(string sku)
	{
		PersistedData pd = DataPersister.instance._data;
		return pd.owedSkus != null && pd.owedSkus.Contains(sku);
	}

	/// <summary>Bought at the store and not consumed yet.</summary>
	public bool HasUnconsumedSku(string sku)
	{
		return _unconsumedPurchases.Contains(sku);
	}

	/// <summary>
	/// A window has paid the coins for the sku: the purchase is recorded and no longer owed.
	/// </summary>
	public void AddPurchasedSkuUnverified(string sku)
	{
		PersistedData pd = DataPersister.instance._data;
		if (pd.purchasedSkus == null)
		{
			pd.purchasedSkus = new Dictionary<string, int>();
		}
		int count;
		pd.purchasedSkus.TryGetValue(sku, out count);
		pd.purchasedSkus[sku] = count + 1;
		pd.numPurchases++;
		if (pd.owedSkus != null)
		{
			pd.owedSkus.Remove(sku);
		}

		DateTime today = DateTime.UtcNow.Date;
		if (_usdSpendDay != today)
		{
			_usdSpendDay = today;
			_usdSpend = 0f;
		}
		_usdSpend += GetUsdPriceForSku(sku);
	}

	/// <summary>
	/// A purchase went through but the window that made it is gone: the player is told the coins
	/// are kept for them, and the sku is saved as owed. saveAsOwed and showRetry are not acted on
	/// (callers pass true and false).
	/// </summary>
	public void ShowPendingSkuDialog(string sku, bool saveAsOwed, bool showRetry)
	{
		AddOwedSku(sku);
		DataPersister.instance.SaveData(true);

		Brain.instance.ShowGenericInfoMessage("Your purchase went through. The coins are kept for you and are added the next time you open the coin store.");
	}

	/// <summary>Marks the sku paid for and checked, coins not given yet (not saved here).</summary>
	private void AddOwedSku(string sku)
	{
		PersistedData pd = DataPersister.instance._data;
		if (pd.owedSkus == null)
		{
			pd.owedSkus = new HashSet<string>();
		}
		pd.owedSkus.Add(sku);
	}
	#endregion

	#region Receipts
	/// <summary>A receipt id not used before on this save.</summary>
	public bool IsUniqueReceipt(string orderId)
	{
		List<string> receipts = DataPersister.instance._data.iapReceipts;
		return receipts == null || !receipts.Contains(orderId);
	}

	/// <summary>
	/// Keeps the receipt id; the save keeps the last RECEIPTS_KEPT, overwriting the oldest.
	/// </summary>
	public void AddReceipt(string orderId)
	{
		PersistedData pd = DataPersister.instance._data;
		if (pd.iapReceipts == null)
		{
			pd.iapReceipts = new List<string>(RECEIPTS_KEPT);
		}

		if (pd.iapReceipts.Count < RECEIPTS_KEPT)
		{
			pd.iapReceipts.Add(orderId);
		}
		else
		{
			pd.iapReceipts[pd.iapRIdx] = orderId;
			pd.iapRIdx = (pd.iapRIdx + 1) % RECEIPTS_KEPT;
		}
	}
	#endregion
}
