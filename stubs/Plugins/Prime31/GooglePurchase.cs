// Replacement of Prime31 Google IAB plugin: GooglePurchase and GoogleSkuInfo, a purchase and a product as the store reports them.
public class GooglePurchase
{
	public string productId;
	public string purchaseToken;

	public override string ToString()
	{
		return "<GooglePurchase> productId: " + productId + ", purchaseToken: " + purchaseToken;
	}
}

public class GoogleSkuInfo
{
	public string productId;
	public string price;

	public override string ToString()
	{
		return "<GoogleSkuInfo> productId: " + productId + ", price: " + price;
	}
}
