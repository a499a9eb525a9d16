using UnityEngine;

// One row of a store list: icon, name and price of a store item, bought with a tap on its button.
public class UIStoreItem : MonoBehaviour
{
	public UISprite iconSprite;
	public UISysFontLabel itemName;
	public UILabel price;
	public GameObject offerTag;
	public UIControlStore uiControl;

	protected StoreItemData itemData;

	static Notify notify = null;
	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
	}

	public virtual void Init(StoreItemData sd)
	{
		itemData = sd;
		if (iconSprite != null)
		{
			iconSprite.spriteName = sd.IconSpriteName;
		}
		if (itemName != null)
		{
			itemName.Text = sd.Name;
		}
		if (price != null)
		{
			price.text = AppController.GetPriceString(sd, "BUY_NOW");
		}
		if (offerTag != null)
		{
			offerTag.SetActive(sd.isOnSale);
		}
	}

	public void OnFailedOKPressed()
	{
	}

	// Refused, failed and timed-out purchases show the failed prompt.
	public void PurchaseResult(MIGSInterface.Result status)
	{
		switch (status)
		{
			case MIGSInterface.Result.IAPNotAllowed:
			case MIGSInterface.Result.IAPFailed:
			case MIGSInterface.Result.IAPTimeOut:
				UIManagerMS.ShowPurchaseFailedPrompt("PURCHASE_FAILED", OnFailedOKPressed);
				break;
		}
	}

	public void OnClickPurchase()
	{
		notify.Info("Buying " + itemData.ID);
		GameData.Instance.PlayerInfo.BuyItem(itemData, new PlayerProfileData.DelegatePurchasResult(PurchaseResult));
	}
}
