/*
 * Connects the shared purchase manager to the Amazon store plugin when the app runs on Android
 * with the "android-store" setting equal to "amazon". Start loads the real-money item IDs from
 * StoreItemData and asks Amazon for their item data. The finished event stores the returned items
 * and sets the shared ready flag, which DoPurchase, DoPurchaseTest and DoRestorePurchases all
 * require. Plugin results arrive as static events, which Awake subscribes to through
 * DoRegEventHandlers, and are passed to the base class's purchase callback. Restores hand each
 * entitled SKU to a per-item callback as its internal ID.
 */
using System.Collections.Generic;
using UnityEngine;

public class IAPAmazonManager : IAPManager
{
	/// <summary>
	/// Hides the base logger so this class gets its own, created once in Awake with the runtime
	/// type name.
	/// </summary>
	private new static Notify notify = null;

	public static string _PublicKey = "YOUR_STORE_PUBLIC_KEY";
	private bool _sdkAvailable = false;
	
	private List<string> _realMoneyStoreItemsFromMigs;
	private List<string> _realMoneyPermanentStoreItemsFromMigs;
	private List<AmazonItem> appStoreSkus;
	/// <summary>
	/// SKUs the user is entitled to, accumulated across every past-receipt result: receipts add,
	/// revocations remove, and duplicates collapse because it is a set.
	/// </summary>
	private HashSet<string> _entitledContent = new HashSet<string>();
	
	/// <summary>
	/// Set by DoRestorePurchases and cleared after the next past-receipt result, so only that
	/// result is reported to restoreOneItemCallback.
	/// </summary>
	private bool restoringPurchases = false;
	private MigsCallbackForOneRestoredPurchase restoreOneItemCallback = null;

	public override bool IsCurrentPlatform()
	{
		if ( Application.platform == RuntimePlatform.Android &&
			Settings.GetString( "android-store", "" )=="amazon" ) 
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Ensures one GameObject named AmazonIAPManager carries the plugin component; the name lookup
	/// keeps a second call from creating a duplicate.
	/// </summary>
	void setupAmazonIAPMAnagerGameObject()
	{
		if ( GameObject.Find( "AmazonIAPManager" ) == null )
		{
			GameObject amazonIAP = new GameObject("AmazonIAPManager");
			amazonIAP.AddComponent<AmazonIAPManager>();
		}
	}

	#region Event handlers
	
	public override void DoRegEventHandlers() {
		// The plugin object must exist before its events are subscribed below.
		setupAmazonIAPMAnagerGameObject();
		AmazonIAPManager.itemDataRequestFailedEvent += itemDataRequestFailedEvent;
		AmazonIAPManager.itemDataRequestFinishedEvent += itemDataRequestFinishedEvent;
		AmazonIAPManager.purchaseFailedEvent += purchaseFailedEvent;
		AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;
		AmazonIAPManager.purchaseUpdatesRequestFailedEvent += purchaseUpdatesRequestFailedEvent;
		AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent += purchaseUpdatesRequestSuccessfulEvent;
		AmazonIAPManager.onSdkAvailableEvent += onSdkAvailableEvent;
		AmazonIAPManager.onGetUserIdResponseEvent += onGetUserIdResponseEvent;
	}
	
	public override void DoUnRegEventHandlers() {
		AmazonIAPManager.itemDataRequestFailedEvent -= itemDataRequestFailedEvent;
		AmazonIAPManager.itemDataRequestFinishedEvent -= itemDataRequestFinishedEvent;
		AmazonIAPManager.purchaseFailedEvent -= purchaseFailedEvent;
		AmazonIAPManager.purchaseSuccessfulEvent -= purchaseSuccessfulEvent;
		AmazonIAPManager.purchaseUpdatesRequestFailedEvent -= purchaseUpdatesRequestFailedEvent;
		AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent -= purchaseUpdatesRequestSuccessfulEvent;
		AmazonIAPManager.onSdkAvailableEvent -= onSdkAvailableEvent;
		AmazonIAPManager.onGetUserIdResponseEvent -= onGetUserIdResponseEvent;
	}

	void onSdkAvailableEvent(bool isTestMode)
	{
		_sdkAvailable = true;
	}

	// called after item data request completed with no errors
	void itemDataRequestFinishedEvent( List<string> unavailableSkus, List<AmazonItem> availableItems )
	{
		// Only available items are kept, so GetFormattedPrice returns an empty string for an
		// unavailable SKU.
		appStoreSkus = availableItems;
		
		// Becoming ready here is what lets purchases and restores proceed.
		IAPManager._IsReady = true;
	}

	// called when the item data request fails
	void itemDataRequestFailedEvent()
	{
		IAPManager._IsReady = false;
	}

	// called when a purchase succeeds
	void purchaseSuccessfulEvent( AmazonReceipt receipt )
	{
		DebugConsoleMS.AddHist( "purchaseSucceededEvent: " + receipt.sku );
		OnPurchaseSuccess ( receipt.sku, receipt.token );
	}
	
	
	// called when the purchase fails
	void purchaseFailedEvent( string error )
	{
		DebugConsoleMS.AddHist( "purchaseFailedEvent: " + error );
		OnPurchaseFailed ( error );
	}
	
	// called when the query for past receipts fails
	void purchaseUpdatesRequestFailedEvent()
	{
	}


	// called with the result of the query for past receipts
	void purchaseUpdatesRequestSuccessfulEvent( List<string> revokedSkus, List<AmazonReceipt> receipts )
	{
		// Adds happen before removals, so a SKU listed both in a receipt and as revoked ends up
		// not entitled.
		foreach ( AmazonReceipt recpt in receipts )
		{
			_entitledContent.Add( recpt.sku );
		}

		foreach ( string sku in revokedSkus )
		{
			_entitledContent.Remove( sku );
		}

		// Reports every entitled SKU, including ones from earlier results, not just those in this
		// response.
		if ( restoringPurchases && restoreOneItemCallback != null )
		{
			foreach ( string appStorePurchasedProductId in _entitledContent )
			{
				string internalId = StoreItemData.GetMigsInternalIdFromAppStoreProductId(appStorePurchasedProductId);
				// Each restored item is passed to the callback as its MIGS internal ID prefixed
				// with "0::".
				string combinedPurchaseString = "0::" + internalId;
				restoreOneItemCallback(combinedPurchaseString);
			}
		}

		// Cleared even when no callback was set, so a later result does not trigger another
		// restore.
		restoringPurchases = false;
	}

	void onGetUserIdResponseEvent( string userId )
	{
	}
	
	#endregion
	
	public override void Awake ()
	{
		if ( notify  == null) {
			// Make a notification with our type name
			notify = new Notify( this.GetType().Name );
		}
		base.Awake();
	}


	public override void Start ()
	{
		base.Start ();

		// In the editor the base class simulates purchases, so no store request is made.
		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			return;
		}

		// Only the singleton kept by Awake loads items and requests item data.
		if ( Instance == this )
		{
			DebugConsoleMS.AddHist( "Checking amazon purchase available" );

			_realMoneyStoreItemsFromMigs = StoreItemData.GetRealMoneyStoreItems();
			_realMoneyPermanentStoreItemsFromMigs = StoreItemData.GetRealMoneyPermanentStoreItems();

			// Stays false until item data arrives, so purchases attempted before then are refused.
			IAPManager._IsReady = false;

			_reconcileMigsItemsWithAppStoreItems();
		}
	}


	/// <summary>
	/// Ignored when not ready, because the item data request has not completed yet.
	/// </summary>
	public override void DoRestorePurchases( IAPManager.MigsCallbackForOneRestoredPurchase delg )
	{
		if ( IAPManager._IsReady )
		{
			restoringPurchases = true;
			restoreOneItemCallback = delg;

			_reconcileMigsItemsWithAppStoreItems();
		}
	}

	
	private void _reconcileMigsItemsWithAppStoreItems()
	{
		// Null until Start has loaded the list, so earlier calls send nothing; an empty list is
		// logged as an error instead of sending an empty request.
		if ( _realMoneyStoreItemsFromMigs!=null )
		{
			if ( _realMoneyStoreItemsFromMigs.Count>0 )
			{
				AmazonIAP.initiateItemDataRequest( _realMoneyStoreItemsFromMigs.ToArray() );
			}
			else
			{
				notify.Error("IAPAmazonManager _realMoneyStoreItemsFromMigs has a count of 0");				
			}
		}
	}


	public override bool DoPurchase( string code, IAPEventHandler callback )
	{
		purchaseCallback = callback;
		// Clearing the test code keeps OnPurchaseSuccess from remapping a real purchase result to
		// an earlier test item.
		mTestCode = "";
		
		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			return base.DoPurchase( code, callback );
		}
		
		if ( !_IsReady )
		{
			notify.Error("Not supported!! _IsReady=false");
			return false;
		}

		IAPManager.isPurchaseCalled = true;

		// Example: a code found as a SKU in appStoreSkus is used as is; otherwise a matching MIGS
		// entry replaces it with that entry's IapID, and an unknown code is sent unchanged.
		string productIDToUseForPurchase = code;

		// If this is a MIGS internal/custom item ID, convert it to the Amazon SKU
		// so the purchase will occur
		AmazonItem amazonItem = appStoreSkus.Find( item => item.sku==code );
		if ( amazonItem==null )
		{
			StoreItemData storeItemData;
			if ( StoreItemData.MigsIdToRealMoneyStoreItem.TryGetValue( code, out storeItemData ) )
			{
				productIDToUseForPurchase = storeItemData.IapID;
			}
		}

		AmazonIAP.initiatePurchaseRequest( productIDToUseForPurchase );

		return true;
	}


	public override bool DoPurchaseTest (string code, IAPEventHandler callback)
	{
		// Remembered so OnPurchaseSuccess can replace the generic test SKU with this item.
		mTestCode = code;
		
		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			return base.DoPurchaseTest( code, callback );
		}
		
		if ( IAPManager._IsReady == false )
		{
			notify.Error("Not supporyed!!");
			return false;
		}
		
		DebugConsoleMS.AddHist( "Doing Android test purchase item = " + code );
		AmazonIAP.initiatePurchaseRequest( code );

		return true;
	}
	
	public override void OnPurchaseFailed (string result)
	{
		DebugConsoleMS.AddHist( "IAPAmazonManager.OnPurchaseFaileds purchase failed Res = " + result );
		
		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			base.OnPurchaseFailed( result );
			return;
		}
		
		base.OnPurchaseFailed(result);
	}
	
	public override void OnPurchaseCanceled (string result)
	{
		DebugConsoleMS.AddHist( "Android purchase canceled Res = " + result );
		
		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			base.OnPurchaseCanceled( result );
			return;
		}
		
		base.OnPurchaseCanceled(result);
	}
	
	public override void OnPurchaseSuccess (string result, string token)
	{
		string resultFixed = result;
		// The test SKU is reported under the item requested in DoPurchaseTest; after DoPurchase
		// the test code is empty, so the result becomes an empty string.
		if ( resultFixed=="android.test.purchased" )
		{
			resultFixed = mTestCode;
		}

		DebugConsoleMS.AddHist( "Android purchase successful Res = " + resultFixed );

		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			base.OnPurchaseSuccess( resultFixed, token );
			return;
		}
		
		base.OnPurchaseSuccess(resultFixed, token);
	}

	/// <summary>
	/// Only the editor path forwards to the base; on a device this does nothing.
	/// </summary>
	public override void StopService ()
	{
		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			base.StopService();
			return;
		}
	}

	/// <summary>
	/// Looks up the item among those returned by the last item data request; returns an empty
	/// string before that request finishes or for an unknown ID.
	/// </summary>
	public override string GetFormattedPrice( string appStoreProductId )
	{
		string formattedPrice = string.Empty;
		if ( appStoreSkus!=null )
		{
			AmazonItem appStoreItem = appStoreSkus.Find( item => item.sku == appStoreProductId );
			if ( appStoreItem!=null )
			{
				formattedPrice = appStoreItem.price;
			}
		}
		return formattedPrice;
	}
}
