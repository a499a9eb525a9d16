using UnityEngine;

/// <summary>
/// A cell of the customized store board. Like UICoinStoreItemCustomized, with the item's
/// description, and for a permanent item the player already owns an "owned" mark in place of the
/// buy button.
/// </summary>
public class UIStoreItemCustomized : MonoBehaviour
{
	public UISprite Background;
	public UISprite iconSprite;
	public UISysFontLabel itemName;
	public UISysFontLabel description;
	public UISysFontLabel price;
	public GameObject offerTag;
	public GameObject buyButton;
	public GameObject ownedTag;

	private Vector2 size;
	private UIControlBase controller;
	StoreItemData itemData;

	static Notify notify = null;
	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
		// Background scale at Awake, x and y only, is what Size reports.
		size = Background.transform.localScale;
	}

	/// <summary>
	/// With showOwned, an item already bought is marked as owned and cannot be bought again.
	/// </summary>
	public virtual void Init(StoreItemData sd, bool showOwned)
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
		if (description != null)
		{
			description.Text = sd.Description;
		}
		if (price != null)
		{
			price.Text = AppController.GetPriceString(sd, "BUY_NOW");
		}
		if (offerTag != null)
		{
			offerTag.SetActive(sd.isOnSale);
		}

		bool owned = showOwned && sd.Category == StoreItemData.PERMANENT_CATEGORY &&
			GameData.Instance.PlayerInfo.AmountOfPowerUp(sd.Type) > 0;
		if (buyButton != null)
		{
			buyButton.SetActive(!owned);
		}
		if (ownedTag != null)
		{
			ownedTag.SetActive(owned);
		}
	}

	public void OnFailedOKPressed()
	{
	}

	public void PurchaseResult(MIGSInterface.Result status)
	{
		switch (status)
		{
			case MIGSInterface.Result.Success:
				if (itemData.Category == StoreItemData.PERMANENT_CATEGORY)
				{
					Init(itemData, true);
				}
				break;
			case MIGSInterface.Result.IAPNotAllowed:
			case MIGSInterface.Result.IAPFailed:
			case MIGSInterface.Result.IAPTimeOut:
				UIManagerMS.ShowPurchaseFailedPrompt("PURCHASE_FAILED", OnFailedOKPressed);
				break;
		}
	}

	public void OnClickPurchase()
	{
		GameData.Instance.PlayerInfo.BuyItem(itemData, new PlayerProfileData.DelegatePurchasResult(PurchaseResult));
	}

	public Vector2 Size { get { return size; } }
	public UIControlBase Controller { get { return controller; } set { controller = value; } }
}
