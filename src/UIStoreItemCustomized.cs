using UnityEngine;

// A cell of the customized store board: a coin store cell with the item's description, and for a
// permanent item the player already owns an "owned" mark in place of the buy button.
public class UIStoreItemCustomized : UICoinStoreItemCustomized
{
	public UISysFontLabel description;
	public GameObject buyButton;
	public GameObject ownedTag;

	private StoreItemData shownItem;

	// With showOwned, an item already bought is marked as owned and cannot be bought again.
	public virtual void Init(StoreItemData sd, bool showOwned)
	{
		base.Init(sd);
		shownItem = sd;
		if (description != null)
		{
			description.Text = sd.Description;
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

	public new void OnClickPurchase()
	{
		GameData.Instance.PlayerInfo.BuyItem(shownItem, new PlayerProfileData.DelegatePurchasResult(PurchaseResult));
	}

	// A permanent item just bought shows as owned at once.
	private void PurchaseResult(MIGSInterface.Result status)
	{
		if (status == MIGSInterface.Result.Success && shownItem.Category == StoreItemData.PERMANENT_CATEGORY)
		{
			Init(shownItem, true);
		}
		PurchsaeResult(status);
	}
}
