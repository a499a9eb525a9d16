/*
 * Connects the shared purchase manager to Google Play billing when the app runs on Android with
 * the "android-store" setting equal to "google". Awake initializes the billing plugin for the
 * singleton. The inventory query is sent only once the billing-supported event has arrived and
 * Start has loaded the real-money item lists; whichever of the two happens second sends it. The
 * inventory result stores the SKUs, records which permanent items are owned and sets the shared
 * ready flag. Permanent items report success as soon as they are bought, while other items are
 * consumed first and report success from the consume event.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class IAPGoogleManager : IAPManager
{
	/// <summary>
	/// Hides the base logger so this class gets its own, created once in Awake with the runtime
	/// type name.
	/// </summary>
	private new static Notify notify = null;

	public static string _PublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

	/// <summary>
	/// Together with _billingSupported, holds back the inventory query until the plugin has
	/// answered whether billing works.
	/// </summary>
	private bool _receivedSupportedOrNotEvent = false;
	private bool _billingSupported = false;
	
	private List<string> _realMoneyStoreItemsFromMigs;
	private List<string> _realMoneyPermanentStoreItemsFromMigs;
	/// <summary>
	/// Owned permanent product IDs, rebuilt from scratch on each inventory result; null before the
	/// first one.
	/// </summary>
	private List<string> _realMoneyPermanentStoreItemsPurchased;
	private List<GoogleSkuInfo> appStoreSkus;

	private bool restoringPurchases = false;
	private MigsCallbackForOneRestoredPurchase restoreOneItemCallback = null;

	public override bool IsCurrentPlatform()
	{
		if ( Application.platform == RuntimePlatform.Android &&
		    Settings.GetString( "android-store", "" )=="google" ) 
		{
			return true;
		}
		
		return false;
	}

	#region Event handlers

	public override void DoRegEventHandlers() {
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}
	
	public override void DoUnRegEventHandlers() {
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}

	private void billingSupportedEvent()
	{
		DebugConsoleMS.AddHist( "google purchase available = true" );
		_billingSupported = true;
		_receivedSupportedOrNotEvent = true;
		// If Start has not yet loaded the item lists this sends nothing, and Start's own call
		// sends the query later.
		_reconcileMigsItemsWithAppStoreItems();
	}
	
	private void billingNotSupportedEvent( string error )
	{
		_billingSupported = false;
		_receivedSupportedOrNotEvent = true;
		// No inventory query can be sent after this, so purchases stay refused.
		IAPManager._IsReady = false;
	}

	bool IsPurchased(string iapid)
	{
		if (_realMoneyPermanentStoreItemsPurchased == null)
		{
			return false;
		}
		else
		{
			// Exact string match; returns false before any inventory result has arrived.
			return _realMoneyPermanentStoreItemsPurchased.Find(item => item == iapid) != null;	
		}
	}
	
	// Called when the query for available store items succeeds
	private void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		appStoreSkus = skus;
		Prime31.Utils.logObject( purchases );
		Prime31.Utils.logObject( skus );

		// An empty SKU list only logs a warning; the manager still becomes ready below.
		if ( skus.Count<=0 )
		{
			notify.Warning( "IAPGoogleManager Got zero skus from queryInventorySucceededEvent" );
		}
		
		// Replaced rather than appended to, so ownership from a previous query does not linger.
		_realMoneyPermanentStoreItemsPurchased = new List<string>();
		
		// Read on each inventory result; when true, every owned product that is not in the
		// permanent list is consumed.
		bool shouldResetPermanentItems = Settings.GetBool( "reset-permanent-items-on-startup", false );
		foreach ( GooglePurchase purchase in purchases )
		{
			string p1 = purchase.productId;
			// Relies on Start having loaded the permanent list, which holds because the query is
			// only sent once the item lists are loaded.
			string foundPurchaseInStoreItemVariable = _realMoneyPermanentStoreItemsFromMigs.Find( item => item == p1 );
			if ( foundPurchaseInStoreItemVariable == null )
			{
				if ( shouldResetPermanentItems )
				{
					notify.Warning( "Removing consumable item for purchased list, id = " + purchase.productId );
					GoogleIAB.consumeProduct( purchase.productId );
				}
			}
			else
			{
				notify.Info( "Permanet purchased list added, id = " + purchase.productId );
				_realMoneyPermanentStoreItemsPurchased.Add( purchase.productId );
			}
		}
		// Unlike the ownership list above, every owned purchase is reported, permanent or not,
		// each as its MIGS internal ID prefixed with "0::".
		if ( restoringPurchases && restoreOneItemCallback != null )
		{
			// Nothing owned: one empty answer ends the restore, so MIGS releases its restore lock.
			if ( purchases.Count == 0 )
			{
				restoreOneItemCallback( "7::" );
			}
			foreach ( GooglePurchase recpt in purchases )
			{
				string appStorePurchasedProductId = recpt.productId;
				string internalId = StoreItemData.GetMigsInternalIdFromAppStoreProductId(appStorePurchasedProductId);
				string combinedPurchaseString = "0::" + internalId;
				restoreOneItemCallback(combinedPurchaseString);
			}
		}
		
		// Cleared after every inventory result, so only the query started by DoRestorePurchases
		// reports to the callback.
		restoringPurchases = false;

		// Set even when zero SKUs came back.
		IAPManager._IsReady = true;
	}
	
	// Called when the query for available store items fails
	private void queryInventoryFailedEvent( string error )
	{
		IAPManager._IsReady = false;
	}

	private void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
	}

	// Called when a purchase completes successfully
	private void purchaseSucceededEvent( GooglePurchase purchase )
	{
		DebugConsoleMS.AddHist( "purchaseSucceededEvent: " + purchase.productId );
		// Example: a permanent product ID is reported at once with its token; any other product is
		// consumed, and its success is reported only when consumePurchaseSucceededEvent fires.
		string permanentItem = _realMoneyPermanentStoreItemsFromMigs.Find( item => item == purchase.productId);
		if ( permanentItem != null )
		{
			OnPurchaseSuccess(purchase.productId,purchase.purchaseToken);
		}
		else
		{
			GoogleIAB.consumeProduct (purchase.productId);
		}
		
	}
	
	// Called when a purchase fails
	private void purchaseFailedEvent( string error )
	{
		DebugConsoleMS.AddHist( "purchaseFailedEvent: " + error );
		OnPurchaseFailed( error );
	}
	
	// Called when a consume product is completed successfully
	private void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
		// Completes a consumable purchase started in purchaseSucceededEvent; a consume failure
		// instead reports the purchase as failed.
		OnPurchaseSuccess ( purchase.productId, purchase.purchaseToken );
	}
	
	// Called when a consume product fails
	private void consumePurchaseFailedEvent( string error )
	{
		OnPurchaseFailed( error );
	}

	#endregion

	public override void Awake ()
	{
		if ( notify  == null) {
			// Make a notification with our type name
			notify = new Notify( this.GetType().Name );
		}
		base.Awake();
		// Only the singleton kept by base.Awake initializes the plugin; the amount of logging
		// follows the "iap-detailed-logging" setting.
		if ( Instance == this )
		{
			GoogleIAB.enableLogging( Settings.GetBool( "iap-detailed-logging", false ) );
			GoogleIAB.init( _PublicKey );
		}
		else
		{
			return;
		}
	}


	public override void Start ()
	{
		base.Start ();

		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			return;
		}

		if ( Instance == this )
		{
			DebugConsoleMS.AddHist( "Checking android purchase available" );
			
			_realMoneyStoreItemsFromMigs = StoreItemData.GetRealMoneyStoreItems();
			_realMoneyPermanentStoreItemsFromMigs = StoreItemData.GetRealMoneyPermanentStoreItems();

			// Stays false until the inventory result arrives.
			IAPManager._IsReady = false;
			
			// Sends the query now if the billing-supported event has already come; otherwise that
			// event sends it.
			_reconcileMigsItemsWithAppStoreItems();
			return;
		}
		else
		{
			return;
		}
	}


	/// <summary>
	/// Ignored unless ready; re-queries the inventory so the result handler can report owned items
	/// to delg.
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
		if ( _receivedSupportedOrNotEvent && _realMoneyStoreItemsFromMigs!=null && _billingSupported )
		{
			GoogleIAB.queryInventory( _realMoneyStoreItemsFromMigs.ToArray() );
		}
	}
	
	public override bool DoPurchase( string code, IAPEventHandler callback )
	{
		purchaseCallback = callback;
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

		string productIDToUseForPurchase = code;

		// If this is a MIGS internal/custom item ID, convert it to the Google SKU
		// so the purchase will occur
		GoogleSkuInfo googleSku = appStoreSkus?.Find( item => item.productId == code );
		if ( googleSku==null )
		{
			StoreItemData storeItemData;
			if ( StoreItemData.MigsIdToRealMoneyStoreItem.TryGetValue( code, out storeItemData ) )
			{
				productIDToUseForPurchase = storeItemData.IapID;
			}
		}

		// Example: an owned permanent item reports success at once with an empty token and no
		// store call, and isPurchaseCalled is reset because no store request is outstanding.
		if ( IsPurchased(productIDToUseForPurchase) )
		{
			notify.Info("IAPGoogleManager.DoPurchase restoring purchase " + productIDToUseForPurchase);
			IAPManager.isPurchaseCalled = false;
			OnPurchaseSuccess(productIDToUseForPurchase,"");
			return true;
		}

		GoogleIAB.purchaseProduct (productIDToUseForPurchase);
		return true;
	}
	
	public override bool DoPurchaseTest (string code, IAPEventHandler callback)
	{
		// Kept so OnPurchaseSuccess can map the generic test SKU back to this code.
		mTestCode = code;
		
		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			return base.DoPurchaseTest( code, callback );
		}
		
		if ( IAPManager._IsReady == false )
		{
			notify.Error("Not supported!!");
			return false;
		}
		
		DebugConsoleMS.AddHist( "Doing Android test purchase item = " + code );
		
		// Unlike DoPurchase, the code is sent unchanged, with no MIGS mapping and no ownership
		// check.
		string productIDToUseForPurchase = code;
		GoogleIAB.purchaseProduct (productIDToUseForPurchase);
		return true;
	}
	
	public override void OnPurchaseFailed (string result)
	{
		DebugConsoleMS.AddHist( "IAPGooglemanager.OnPurchaseFaileds purchase failed Res = " + result );
		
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
		// After DoPurchase the test code is empty, so a result equal to the test SKU becomes an
		// empty string.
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

	public override void StopService ()
	{
		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor )
		{
			base.StopService();
			return;
		}
		
		// Unbinds the billing service on a device; the editor path only runs the base.
		GoogleIAB.unbindService();
	}

	/// <summary>
	/// Returns the price text of a SKU from the last inventory result, or an empty string before
	/// any result or for an unknown ID.
	/// </summary>
	public override string GetFormattedPrice( string appStoreProductId )
	{
		string formattedPrice = string.Empty;
		if ( appStoreSkus!=null )
		{
			GoogleSkuInfo appStoreItem = appStoreSkus.Find( item => item.productId == appStoreProductId );
			if ( appStoreItem!=null )
			{
				formattedPrice = appStoreItem.price;
			}
		}
		return formattedPrice;
	}
}
