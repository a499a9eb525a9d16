// Replacement of Prime31 Amazon IAP plugin: AmazonItem and AmazonReceipt, an item and a purchase receipt as the store reports them.
public class AmazonItem
{
	public string sku;
	public string price;
}

public class AmazonReceipt
{
	public string sku;
	public string token;
}
