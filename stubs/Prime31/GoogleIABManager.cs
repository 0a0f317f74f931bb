// Stand-in for the store billing plug-in's events (Prime31.GoogleIABManager): the store's answers,
// raised on the main thread a frame after the question (see GoogleIAB).
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleIABManager
	{
#pragma warning disable 0067
		public static event Action billingSupportedEvent;
		/// <summary>
		/// Nothing in this stub raises this event or queryInventoryFailedEvent, but the plug-in
		/// raises them on failure.
		/// </summary>
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;
#pragma warning restore 0067

		internal static void RaiseBillingSupported()
		{
			billingSupportedEvent?.Invoke();
		}

		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			queryInventorySucceededEvent?.Invoke(purchases, skus);
		}

		internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
		{
			purchaseSucceededEvent?.Invoke(purchase);
		}

		internal static void RaisePurchaseFailed(string error, int response)
		{
			purchaseFailedEvent?.Invoke(error, response);
		}

		internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			consumePurchaseSucceededEvent?.Invoke(purchase);
		}

		internal static void RaiseConsumePurchaseFailed(string error)
		{
			consumePurchaseFailedEvent?.Invoke(error);
		}
	}
}
