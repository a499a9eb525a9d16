/*
 * Power-up preview and purchase dialog. EnableUI takes the item type and fetches two store items
 * from categories 0 and 1, along with an icon name and an optional start position for the
 * slide-and-scale transition. It then fills the description and one or two buy buttons according
 * to POWERUP_PURCHASE_OPTIONS. The buy buttons call PlayerProfileData.BuyItem. A successful result
 * is reported to the handler set through CallBackDelegate, and the dialog closes. When the
 * slide-out ends, control is handed back to the pre-level screen if it is in the stack; otherwise
 * the dialog pops itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIControlPUpPreview : UIControlBase
{
	private StoreItemData purchasingItem;
	private StoreItemData purchasingItem2;
	public static UIControlPUpPreview Instance;
	/// <summary>
	/// Must be set through CallBackDelegate before a purchase succeeds, because PurchsaeResult
	/// calls it directly.
	/// </summary>
	private IPurchaseHandler callBackDelegate;
	private UIElementPUpPreviewBuy buyButton;
	private UIElementPUpPreviewBuy buyButton2;
	private UIElementPUpPreviewDesc description;
	public ItemType powerUpType;
	/// <summary>
	/// True when only the category 1 item is offered; in that case it is shown and sold on the
	/// first button.
	/// </summary>
	private bool isHIGHOnly;
	private string iconSpriteName = string.Empty;
	
	private static Notify notify = null;
	
	public override void LoadUI (Dictionary<string, string> propertyList)
	{
		base.LoadUI (propertyList);
		description = (UIElementPUpPreviewDesc)FindElement ("PanelPUpPreviewDesc", true);
		buyButton = (UIElementPUpPreviewBuy)FindElement ("PanelPUpPreviewBuy", true);
		buyButton2 = (UIElementPUpPreviewBuy)FindElement ("PanelPUpPreviewBuy2", true);
	}

	public override void EnableUI (Dictionary<string, string> propertyList)
	{
		base.EnableUI (propertyList);
		// Reset on each opening; when the "icon" key is missing it becomes "N/A".
		iconSpriteName = string.Empty;
		if (propertyList != null) {
			if (propertyList.ContainsKey ("itemType") == true) {
				// Without an "itemType" key the type and both items keep their values from the
				// previous opening.
				powerUpType = StoreItemData.FindTypeByString (propertyList ["itemType"]);
				
				purchasingItem = GameData.Instance.GetPowerUpStoreItemForTypeInCategory (powerUpType, 0);
				purchasingItem2 = GameData.Instance.GetPowerUpStoreItemForTypeInCategory (powerUpType, 1);
			}
			iconSpriteName = DMUtils.GetValueFromDict (propertyList, "icon", "N/A");
			// Assumes the screen transition is a UITransitionSlideAndScale. The close button plays
			// its own slide-and-scale so that it starts from the same place.
			if (propertyList.ContainsKey ("startPos") == true && screenTransition != null) {
				((UITransitionSlideAndScale)screenTransition).StartPos = StringUtils.stringToVector3 (propertyList ["startPos"]);
				FindElement ("PanelDlgCloseBtn", true).GetComponent<UITransitionSlideAndScaleSelf> ().Play (true, null, "OnTransitionEnd");
			}
		}
		playScreenTransition (true, string.Empty);
		transform.localScale = new Vector3 (0.1f, 0.1f, 0.1f);
		if (purchasingItem == null) {
			notify.Error ("Didn't get purchase item information 1.");
			purchasingItem = GameData.Instance.GetPowerUpStoreItemForTypeInCategory (powerUpType, 0);
		}
		// A missing second item falls back to the category 0 item, so both buttons would then
		// price the same item.
		if (purchasingItem2 == null) {
			notify.Error ("Didn't get purchase item information 2.");
			purchasingItem2 = GameData.Instance.GetPowerUpStoreItemForTypeInCategory (powerUpType, 0);
		}
		description.SetTitle (purchasingItem.Name);
		description.SetIconSprite (iconSpriteName);
		description.SetDescription (purchasingItem.Description);
		isHIGHOnly = false;
		// "BOTH" prices both buttons. "LOW", which is also the default when the parameter is
		// unset, prices only the first button with the category 0 item. Any other value sets
		// isHIGHOnly and puts the category 1 item on the first button. In those two cases
		// buyButton2 is not updated.
		string purchaseOptions = GameData.GetGameParameterString(GameParameters.POWERUP_PURCHASE_OPTIONS, "LOW");
		if (purchaseOptions == "BOTH") {
			buyButton.SetPrice (AppController.GetPriceString (purchasingItem, "BUY_NOW"), purchasingItem.Quantity, true);
			buyButton2.SetPrice (AppController.GetPriceString (purchasingItem2, "BUY_NOW"), purchasingItem2.Quantity, true);
		} else if (purchaseOptions == "LOW") {
			buyButton.SetPrice (AppController.GetPriceString (purchasingItem, "BUY_NOW"), purchasingItem.Quantity, true);
		} else {
			isHIGHOnly = true;
			buyButton.SetPrice (AppController.GetPriceString (purchasingItem2, "BUY_NOW"), purchasingItem2.Quantity, true);
		}
	}
	
	public override bool OnBtnClose ()
    {
        if (!base.OnBtnClose ())
        {
            return false;
        }
        isInTransition = true;
        playScreenTransition (false, "OnTransitionOutEnd");
        return true;
    }
	
	public void OnFailedOKPressed()
	{
	}
    
    public void PurchsaeResult( MIGSInterface.Result status ) {
        // Success or an earlier purchase clears the guard, reports true to the delegate and closes
        // the dialog. Failures show a prompt and keep the dialog open. Cancel and in-progress
        // results do nothing.
        switch( status ) {
        case MIGSInterface.Result.IAPAlreadyPurchased:
		case MIGSInterface.Result.Success:
            isInTransition = false;
			callBackDelegate.OnPurchaseFinished(true);
            OnBtnClose();
            break;
        case MIGSInterface.Result.IAPCanceled:
        case MIGSInterface.Result.RequestAlreadyInProgress:
            break;
        case MIGSInterface.Result.IAPNotAllowed:
        case MIGSInterface.Result.IAPFailed:
        case MIGSInterface.Result.IAPTimeOut:
			UIManagerMS.ShowPurchaseFailedPrompt("PURCHASE_FAILED", new UIPromptButtonCallback(OnFailedOKPressed));
            break;
        }
    }

	public void OnBuyClicked ()
	{
		if (isInTransition) {
			return;
		}
		if(Application.internetReachability == NetworkReachability.NotReachable)
        {
			UIManagerMS.Instance.ShowDarkMask(this);
			isInTransition = true;
			playStackedScreenTransition(true);
            UIManagerMS.ShowNoInternetPrompt();
            return;
        }		
		// Buys the same item whose price EnableUI put on the first button.
		if( isHIGHOnly ) {			
	        PlayerProfileData.Instance.BuyItem( purchasingItem2, PurchsaeResult );
		} else {
	        PlayerProfileData.Instance.BuyItem( purchasingItem, PurchsaeResult );
		}
    }
	
	public void OnBuy2Clicked ()
    {
		if (isInTransition) {
			return;
		}
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			UIManagerMS.Instance.ShowDarkMask (this);
			isInTransition = true;
			// isInTransition stays true until the screen returns to the top and
			// OnPoppedToTopFinished clears it.
			playStackedScreenTransition (true);
			UIManagerMS.ShowNoInternetPrompt ();
			return;
		}
        PlayerProfileData.Instance.BuyItem( purchasingItem2, PurchsaeResult );
	} 	
    
    protected override void Awake ()
    {
    	if(notify==null){
        	notify = new Notify(this.GetType().Name);
        }
        base.Awake ();
		Instance = this;
    }

    public void OnTransitionOutEnd ()
    {
		// When the pre-level screen is in the stack, it is told to run BackFromPowerUpPreview
		// instead of this dialog popping itself. RequireReceiver logs an error if no receiver
		// exists.
		if (UIManagerMS.Instance.stackContains(ScreenType.ST_PreLevel))
		{
			UIControlPreLevel.Instance.SendMessage("BackFromPowerUpPreview", SendMessageOptions.RequireReceiver);
		} else {
	    	UIManagerMS.Instance.PopScreen ();
		}
    }
    
	public IPurchaseHandler CallBackDelegate
	{
		set { callBackDelegate = value;}
	}
	
    /// <summary>
    /// Unlike a plain transition call, a missing transition still runs the callback at once through
    /// SendMessage, so chains such as OnTransitionOutEnd keep going; it then warns and returns
    /// false.
    /// </summary>
    public override bool playScreenTransition (bool isScreenSlideIn, string callbackMethod = "")
    {
        if (screenTransition != null)
        {
            screenTransition.Play (isScreenSlideIn, callbackMethod);
            return true;
        }
        if (callbackMethod != string.Empty)
        {
            transform.SendMessage (callbackMethod);
        }
        notify.Warning ("There is no screen transition object in this screen.");
        return false;
    }

    public override bool playStackedScreenTransition (bool isScreenStacked, string callbackMethod = "")
    {
        if (stackedTransition != null)
        {
            stackedTransition.Play (isScreenStacked, callbackMethod);
            return true;
        }
        if (callbackMethod != string.Empty)
        {
            transform.SendMessage (callbackMethod);
        }
        notify.Warning ("There is no screen transition object in this screen.");
        return false;
    }
	
	/// <summary>
	/// Returning to the top plays the stacked transition backward, and OnPoppedToTopFinished then
	/// releases the input guard.
	/// </summary>
	public override void OnToBePoppedToTop (ScreenType prevTopType)
	{
        playStackedScreenTransition (false, "OnPoppedToTopFinished");
    }
    
    public void OnPoppedToTopFinished()
    {
        isInTransition = false;
    }
	
	public override void OnEscapeButtonClickedHigh ()
	{
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled) {
			OnBtnClose ();
			UIManagerMS.escapeHandled = true;
		}
	}

	public override void OnEscapeButtonClickedLow ()
	{
	}
		
}
