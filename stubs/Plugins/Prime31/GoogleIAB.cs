// Replacement of Prime31 Google IAB plugin: GoogleIAB, a billing stand-in that answers unpaid.
using System.Collections.Generic;
using UnityEngine;

public static class GoogleIAB
{
	public const string UnpaidError = "unpaid: billing stand-in";

	static bool logging;
	static bool payAll;
	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

	// For tests only: when on, purchases succeed and are owned until consumed.
	public static void TestPayAll(bool pay)
	{
		payAll = pay;
	}

	public static void enableLogging(bool shouldEnable)
	{
		logging = shouldEnable;
	}

	/// <summary>
	/// This stub ignores the key and always reports billing as supported one frame later. The real
	/// plugin binds to Google Play billing and can answer with billingNotSupportedEvent.
	/// </summary>
	public static void init(string publicKey)
	{
		Trace("init");
		GoogleIABManager.Answer(GoogleIABManager.RaiseBillingSupported);
	}

	// Answers with every asked product, priced by no store, and with what is owned.
	public static void queryInventory(string[] skus)
	{
		Trace("queryInventory " + string.Join(",", skus));
		List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
		{
			infos.Add(new GoogleSkuInfo { productId = sku, price = string.Empty });
		}
		List<GooglePurchase> purchases = new List<GooglePurchase>(owned);
		GoogleIABManager.Answer(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, infos));
	}

	public static void purchaseProduct(string sku)
	{
		Trace("purchaseProduct " + sku);
		if (!payAll)
		{
			GoogleIABManager.Answer(() => GoogleIABManager.RaisePurchaseFailed(UnpaidError));
			return;
		}
		GooglePurchase purchase = new GooglePurchase { productId = sku, purchaseToken = System.Guid.NewGuid().ToString() };
		owned.Add(purchase);
		GoogleIABManager.Answer(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
	}

	public static void consumeProduct(string sku)
	{
		Trace("consumeProduct " + sku);
		GooglePurchase purchase = owned.Find(p => p.productId == sku);
		if (purchase == null)
		{
			GoogleIABManager.Answer(() => GoogleIABManager.RaiseConsumePurchaseFailed("item not owned: " + sku));
			return;
		}
		owned.Remove(purchase);
		GoogleIABManager.Answer(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase));
	}

	/// <summary>
	/// Here this only traces the call. The real plugin releases its connection to the billing
	/// service.
	/// </summary>
	public static void unbindService()
	{
		Trace("unbindService");
	}

	static void Trace(string call)
	{
		if (logging)
		{
			Debug.Log("GoogleIAB " + call);
		}
	}
}
