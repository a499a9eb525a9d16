/*
 * Offers extra moves for purchase when a level runs out of moves. EnableUI loads the ExtraMatches
 * store item, shows its price on the buy button and keeps the property list. End Game wipes to the
 * lose-results screen, passing that list on. Buy starts a purchase, and PurchsaeResult either
 * resumes play with extra moves or shows a failure prompt. isInTransition is the shared guard that
 * blocks repeated input during transitions and prompts.
 */
#define DISABLE_COIN_BUY

using UnityEngine;
using System.Collections.Generic;

public class UIControlOuttaMoves : UIControlBase
{
	public static UIControlOuttaMoves Instance;
	
	/// <summary>
	/// Kept from EnableUI so that OnIrisFinishedConceal can hand the same properties to the
	/// lose-results screen.
	/// </summary>
	private Dictionary<string, string> propertyList;
	
	public UIElementText buyButton;
	/// <summary>
	/// Disabled while a purchase is pending so End Game cannot be tapped; PurchsaeResult enables it
	/// again.
	/// </summary>
	private UnityEngine.BoxCollider endButtonCollider = null;
	private StoreItemData purchasingItem ;
		
	private static Notify notify = null;
	 
    public override void LoadUI(Dictionary<string, string> propertyList)
    {
        base.LoadUI(propertyList);
        buyButton = (UIElementText) FindElement("PanelGetMoreMatchesBuy", true);
    }
    
    public override void EnableUI(Dictionary<string, string> propertyList)
    {
        base.EnableUI(propertyList);
        
        MIGSInterface.Instance.UnlockPurchaseInProgress();
        
    	purchasingItem = new StoreItemData();
        string data = string.Empty;
        MIGSInterface.Result result = MIGSInterface.Instance.GetStoreItemsWithInternalID(ItemType.ExtraMatches.ToString(), out data);
        // On a failed lookup or empty data, the error is logged and purchasingItem stays a fresh
        // StoreItemData; it is still priced and can still be bought.
        if (result != MIGSInterface.Result.Success || string.IsNullOrEmpty(data)) {
            notify.Error (result.ToString());
        } else {
            purchasingItem.LoadData(data);
        }
        UIElementBase endButton = FindElement ("PanelOuttaMovesEndGame", true);
        if (endButton != null) {
            endButtonCollider = endButton.GetComponentInChildren<BoxCollider> ();
        }
        
        // A templated button gets the price through setText; otherwise it falls back to the plain
        // text element.
        UITemplatedButton ub = buyButton.GetComponent<UITemplatedButton>();
        string priceString = AppController.GetPriceString(purchasingItem, "BUY_NOW");
        if (ub) {
            ub.setText( priceString );
        } else if (buyButton) {
            buyButton.SetText( priceString );
        }
        
        this.propertyList = propertyList;
        playScreenTransition(true, string.Empty);
        ShowLoadingIcon(false);
    }
    	    
    public void OnEndGameClicked ()
    {
        if (isInTransition) {
            return;
        }
        isInTransition = true;
        
        // The run-out analytics event is logged only when lives are zero or below.
        if( GameData.Instance.PlayerInfo.Lives <= 0 ) {
            AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(),"carrot","run_out",
                GameData.Instance.getCurrentLevelType(),GameData.Instance.getCurrentLevelForAnalytics());        
        }
        
        StackRabbitIris.GoWipe(IrisEffect.IrisDirection.Conceal, this.gameObject, "OnIrisFinishedConceal");
    }
    
    public void OnFailedOKPressed()
    {
    }
    
    /// <summary>
    /// Wipe callback: if a GameManager exists its results start, then this screen is popped and the
    /// lose-results screen is opened.
    /// </summary>
    void OnIrisFinishedConceal(object b)
    {
        GameManager gameManager = FindObjectOfType(typeof(GameManager)) as GameManager;
        if (gameManager) {
            gameManager.resultsStart();
        }
        UIManagerMS.Instance.PopScreen();
        UIManagerMS.Instance.GoToScreen(ScreenType.ST_LevelResultsLose, false, propertyList, "OutOfMoveEnd");
    }
	
	public void PurchsaeResult( MIGSInterface.Result status ) {
        // For every status the guard is cleared, the dark mask is shown and the end button is
        // enabled again before the outcome is handled.
        isInTransition = false;
		UIManagerMS.Instance.ShowDarkMask(this);		
		if( endButtonCollider != null ) {
			endButtonCollider.enabled = true;
		}
		switch( status ) {
		case MIGSInterface.Result.IAPAlreadyPurchased:
		case MIGSInterface.Result.Success:
			UIManagerMS.Instance.PopScreen();
			// 5 is the default passed in when the parameter is not set; the game resumes with that
			// many extra moves after this screen is popped.
			int extraMatchesNumber = GameData.GetGameParameterInt( GameParameters.EXTRA_MATCHES_NUMBER, 5 );
			GameStateManager.Instance.ResumeGameWithMoreMoves( extraMatchesNumber );
			break;
		// Cancelled or duplicate requests leave the screen open with no further action.
		case MIGSInterface.Result.IAPCanceled:
		case MIGSInterface.Result.RequestAlreadyInProgress:
			break;
		case MIGSInterface.Result.IAPNotAllowed:
        case MIGSInterface.Result.IAPFailed:
        case MIGSInterface.Result.IAPTimeOut: 
            // Input stays locked until the stacked transition calls OnStackedTransitionFinished,
            // while the failure prompt is shown.
            isInTransition = true;
            playStackedScreenTransition(true, "OnStackedTransitionFinished");                        
            UIManagerMS.ShowPurchaseFailedPrompt("PURCHASE_FAILED", new UIPromptButtonCallback(OnFailedOKPressed));
			break;
		}
	}
	
	public void OnBuyClicked ()
    {
        if (isInTransition) {
            return;
        }
        // With no network the screen is stacked behind the no-internet prompt and no purchase
        // starts; the end button collider is left enabled.
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            isInTransition = true;
            playStackedScreenTransition(true, "OnStackedTransitionFinished");                        
            UIManagerMS.ShowNoInternetPrompt();
            return;
        }
		if (endButtonCollider != null) {
			endButtonCollider.enabled = false;
		}	
		GameData.Instance.PlayerInfo.BuyItem( purchasingItem, PurchsaeResult );
	}	    
    
	public void OnPoppedToTopTransitionFinished()
	{
		isInTransition = false;
	}
		
	public void OnStackedTransitionFinished()
	{
		isInTransition = false;
	}
	
    /// <summary>
    /// Pops this screen and removes the dark mask shown behind it.
    /// </summary>
    public void OnTransitionOutEnd ()
    {
        isInTransition = false;
        UIManagerMS.Instance.PopScreen();
		UIManagerMS.Instance.HideDarkMask();
    }
	
    protected override void Awake ()
    {
    	if(notify==null){
        	notify = new Notify(this.GetType().Name);
        }
        base.Awake ();
		Instance = this;
    }
	
	public override void OnStacked (ScreenType newTopType)
	{
	}

	
	public override void OnEscapeButtonClickedHigh ()
	{
		// Escape on this screen behaves like pressing End Game.
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled) {
			OnEndGameClicked ();
			UIManagerMS.escapeHandled = true;
		}
	}

	public override void OnEscapeButtonClickedLow ()
	{
	}
	
}
