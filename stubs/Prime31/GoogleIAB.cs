// Stand-in for the store billing plug-in (Prime31.GoogleIAB): a store that takes no payment. Billing is
// reported supported; an inventory query answers with the products asked about and the purchases
// still owned; a purchase fails as not paid, unless a test's own call sets TestPurchaseSucceeds (the
// test runs the game in its own process); no setting or start sets it. Every answer comes through
// GoogleIABManager's events one frame later.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Prime31
{
	public static class GoogleIAB
	{
		/// <summary>The response code a failed purchase reports (the store's general error).</summary>
		const int ResponseError = 6;
		/// <summary>The response code for a product bought and not yet consumed.</summary>
		const int ResponseItemAlreadyOwned = 7;

		/// <summary>
		/// Test switch: false (the default) makes every purchase fail as not paid. Only a test's own call
		/// sets it to true, and then a purchase succeeds and is owned until consumed. Tests set it back.
		/// </summary>
		public static bool TestPurchaseSucceeds;

		// Bought and not yet consumed, by product id.
		static readonly Dictionary<string, GooglePurchase> s_owned = new Dictionary<string, GooglePurchase>();

		/// <summary>Connects to the store (the key would check its signatures); billing is supported.</summary>
		public static void init(string publicKey)
		{
			UnityEngine.Debug.Log("GoogleIAB.init");
			UnityEngine.StandIn.Player.RunNextFrame(GoogleIABManager.RaiseBillingSupported);
		}

		/// <summary>Answers with a product record for each id asked about, and the purchases still owned.</summary>
		public static void queryInventory(string[] skus)
		{
			var infos = skus.Select(sku => new GoogleSkuInfo { productId = sku, price = string.Empty }).ToList();
			List<GooglePurchase> owned;
			lock (s_owned)
			{
				owned = s_owned.Values.ToList();
			}
			UnityEngine.Debug.Log(string.Format("GoogleIAB.queryInventory: {0} skus, {1} owned", infos.Count, owned.Count));
			UnityEngine.StandIn.Player.RunNextFrame(() => GoogleIABManager.RaiseQueryInventorySucceeded(owned, infos));
		}

		/// <summary>Fails as not paid, unless a test set TestPurchaseSucceeds.</summary>
		public static void purchaseProduct(string sku)
		{
			UnityEngine.Debug.Log("GoogleIAB.purchaseProduct: " + sku);
			lock (s_owned)
			{
				if (s_owned.ContainsKey(sku))
				{
					UnityEngine.StandIn.Player.RunNextFrame(() => GoogleIABManager.RaisePurchaseFailed("Item already owned: " + sku, ResponseItemAlreadyOwned));
					return;
				}
				if (!TestPurchaseSucceeds)
				{
					UnityEngine.StandIn.Player.RunNextFrame(() => GoogleIABManager.RaisePurchaseFailed("Purchase not paid: the stand-in store takes no payment.", ResponseError));
					return;
				}
				GooglePurchase purchase = MakePurchase(sku);
				s_owned[sku] = purchase;
				UnityEngine.StandIn.Player.RunNextFrame(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
			}
		}

		/// <summary>Uses up an owned product so it can be bought again.</summary>
		public static void consumeProduct(string sku)
		{
			UnityEngine.Debug.Log("GoogleIAB.consumeProduct: " + sku);
			GooglePurchase purchase;
			lock (s_owned)
			{
				if (s_owned.TryGetValue(sku, out purchase))
				{
					s_owned.Remove(sku);
				}
			}
			if (purchase != null)
			{
				UnityEngine.StandIn.Player.RunNextFrame(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase));
			}
			else
			{
				UnityEngine.StandIn.Player.RunNextFrame(() => GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku));
			}
		}

		/// <summary>
		/// A purchase record as the store makes one: its JSON, and as signature the Base64 SHA-256 of
		/// that JSON (the stand-in store has no private key to sign with).
		/// </summary>
		static GooglePurchase MakePurchase(string sku)
		{
			var purchase = new GooglePurchase
			{
				orderId = Guid.NewGuid().ToString("N"),
				productId = sku,
				purchaseToken = Guid.NewGuid().ToString("N"),
			};
			purchase.originalJson = JsonConvert.SerializeObject(new Dictionary<string, object>
			{
				{ "orderId", purchase.orderId },
				{ "productId", purchase.productId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 },
				{ "purchaseToken", purchase.purchaseToken },
			});
			using (SHA256 sha = SHA256.Create())
			{
				purchase.signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(purchase.originalJson)));
			}
			return purchase;
		}
	}
}
