/*
 * Store tile for a purchasable item. Init copies a StoreItemData into the icon and labels that are
 * assigned and switches the sale tag on or off. OnClickPurchase passes the stored item to the
 * player's BuyItem with PurchsaeResult as the callback. Only the not-allowed, failed and timed-out
 * results show a failure prompt.
 */
using UnityEngine;

public class UICoinStoreItemCustomized : MonoBehaviour
{
    public UISprite Background;
    public UISprite iconSprite;
	public UISysFontLabel itemName;
	public UILabel coinNumber;
	public UISysFontLabel	price;
    public GameObject offerTag;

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
        // Size reports the background's x and y scale as it was at Awake.
        size = Background.transform.localScale;
    }

   
    public virtual void Init(StoreItemData sd)
    {
		itemData = sd;
        // The icon and labels may be left unassigned and are checked, but offerTag must always be
        // set.
        if (iconSprite != null)
        {
            iconSprite.spriteName = sd.IconSpriteName;
        }

        if (itemName != null)
        {
            itemName.Text = sd.Name;
        }
        if (coinNumber != null)
        {
            coinNumber.text = sd.Quantity.ToString();
        }
        if(price!=null)
        {
            price.Text = AppController.GetPriceString(sd, "BUY_NOW");
        }
        if (sd.isOnSale)
        {
            offerTag.SetActive(true);
        }
        else
        {
            offerTag.SetActive(false);
        }
    }
	
	/// <summary>
	/// Does nothing; it is the callback for the failure prompt's OK button.
	/// </summary>
	public void OnFailedOKPressed()
	{
	}
	
    public void PurchsaeResult(MIGSInterface.Result status)
    {
      switch(status)
      {
            case MIGSInterface.Result.Success:
                break;
            // Cancel and already-in-progress results are deliberately ignored, just like success.
            case MIGSInterface.Result.IAPCanceled:
            case MIGSInterface.Result.RequestAlreadyInProgress:
                break;
            case MIGSInterface.Result.IAPNotAllowed:
            case MIGSInterface.Result.IAPFailed:
            case MIGSInterface.Result.IAPTimeOut:
                UIManagerMS.ShowPurchaseFailedPrompt("PURCHASE_FAILED", OnFailedOKPressed );
                break;
      }
    }

    public void OnClickPurchase()
    {
        // itemData stays null until Init has run.
        GameData.Instance.PlayerInfo.BuyItem(itemData, new PlayerProfileData.DelegatePurchasResult(PurchsaeResult));
    }

    public Vector2 Size{ get {return size;}}
    public UIControlBase Controller {get{return controller;} set{controller = value;}}
}
