// Replacement of Prime31 Amazon IAP plugin: AmazonIAP, a billing stand-in that answers unpaid.
using System.Collections.Generic;

public static class AmazonIAP
{
	public const string UnpaidError = "unpaid: billing stand-in";

	static bool payAll;

	// For tests only: when on, purchases succeed.
	public static void TestPayAll(bool pay)
	{
		payAll = pay;
	}

	// Answers with every asked item as available, priced by no store.
	public static void initiateItemDataRequest(string[] items)
	{
		List<AmazonItem> available = new List<AmazonItem>();
		foreach (string sku in items)
		{
			available.Add(new AmazonItem { sku = sku, price = string.Empty });
		}
		AmazonIAPManager.Answer(() => AmazonIAPManager.RaiseItemDataRequestFinished(new List<string>(), available));
	}

	public static void initiatePurchaseRequest(string sku)
	{
		if (!payAll)
		{
			AmazonIAPManager.Answer(() => AmazonIAPManager.RaisePurchaseFailed(UnpaidError));
			return;
		}
		AmazonReceipt receipt = new AmazonReceipt { sku = sku, token = System.Guid.NewGuid().ToString() };
		AmazonIAPManager.Answer(() => AmazonIAPManager.RaisePurchaseSuccessful(receipt));
	}
}
