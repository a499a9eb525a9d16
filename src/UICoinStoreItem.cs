using UnityEngine;

public class UICoinStoreItem : UIStoreItem
{
	public UILabel amount;
	/// <summary>
	/// After base setup, shows the quantity and the price.
	/// </summary>
	public override void Init(StoreItemData sd)
	{
		base.Init(sd);
		amount.text = sd.Quantity.ToString();
		price.text = AppController.GetPriceString(sd, "BUY_NOW");
	}
	
}
