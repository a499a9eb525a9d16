using UnityEngine;

public class UICoinStoreItem : UIStoreItem
{
	public UILabel amount;
	/// <summary>
	/// After base setup, shows the quantity and the real cost with a "$ " prefix.
	/// </summary>
	public override void Init(StoreItemData sd)
	{
		base.Init(sd);
		amount.text = sd.Quantity.ToString();
		price.text = "$ " + sd.CostReal.ToString();
	}
	
}
