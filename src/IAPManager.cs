/*
 * Base class for the per-store purchase managers, which also simulates a store when a subclass
 * does not override it. Awake keeps one enabled instance whose IsCurrentPlatform returns true,
 * keeps it alive across scenes and has it subscribe to its store's events. Each purchase stores
 * one callback, which a result method calls and then clears. The base DoPurchase and
 * DoPurchaseTest only start a timer, and Update turns it into a scripted result.
 */
using UnityEngine;


public class IAPManager : MonoBehaviour
{
	public delegate void MigsCallbackForOneRestoredPurchase( string internalMidsId );
	
	public static IAPManager Instance;
	new private static Notify notify = null;
	
	/// <summary>
	/// Shared by all managers; subclasses set it when their store is usable, and purchases check
	/// it.
	/// </summary>
	public static bool _IsReady = false;
	public static GameObject _MsgObject;
	float mPurchaseTimer= 0;
	public string mTestCode;
	public static bool isPurchaseCalled = false;

	protected IAPEventHandler purchaseCallback = null;

	/// <summary>
	/// Holds the store token only while the success callback runs; empty otherwise.
	/// </summary>
	static public string purchaseToken = "";

	public virtual bool IsCurrentPlatform()
	{
		return false;
	}

	public virtual string GetFormattedPrice( string id )
	{
		return string.Empty;
	}

	public virtual void DoRegEventHandlers() {}
	public virtual void DoUnRegEventHandlers() {}
	
	public virtual bool Init()
	{
		_IsReady = true;
		return true;
	}
	
	public virtual void Start()
	{
	}

	public virtual void Awake()
	{
		if ( notify  == null) {
			// Make a notification with our type name
			notify = new Notify( this.GetType().Name );
		}

		// A manager for another platform disables itself and never becomes Instance.
		if (!IsCurrentPlatform())
		{
			enabled = false;
			return;
		}

		// Later managers destroy their whole GameObject, so the first one kept stays the only
		// Instance.
		if ( Instance != null )
		{
			Destroy( gameObject );
			return;
		}

		Instance = this;
		DontDestroyOnLoad( gameObject );

		DoRegEventHandlers();
	}
	
	public static void DoPurchaseStatic( string code, IAPEventHandler callback )
	{
		// Requires Instance to be set; the bool result is discarded.
		Instance.DoPurchase( code, callback );
	}
	
	public static void DoPurchaseTestStatic( string code, IAPEventHandler callback )
	{
		Instance.DoPurchaseTest( code, callback );
	}
	
	public virtual bool DoPurchase( string code, IAPEventHandler callback )
	{
		purchaseCallback = callback;
		mTestCode = code;
		// Half a second until Update delivers the simulated result; test purchases wait three
		// seconds.
		mPurchaseTimer = 0.5f;

		return true;
	}

	public virtual void DoRestorePurchases( MigsCallbackForOneRestoredPurchase delg )
	{
	}
	
	public virtual bool DoPurchaseTest (string code, IAPEventHandler callback)
	{
		purchaseCallback = callback;
		mTestCode = code;
		mPurchaseTimer = 3;

		return true;		
	}
	
	public virtual void OnPurchaseSuccess(string result, string token)
	{
		if (purchaseCallback != null)
		{
			// The callback can read the token from purchaseToken, which is reset afterwards.
			purchaseToken = token;
			purchaseCallback(result, IAPReturnCode.SUCCESSFUL);
		}

		purchaseToken = "";
		purchaseCallback = null;
	}
	
	public virtual void OnPurchaseFailed(string result)
	{
		if (purchaseCallback != null)
			purchaseCallback(result, IAPReturnCode.FAILED);
		
		purchaseCallback = null;
	}

	public virtual void OnPurchaseAlreadyPurchased(string result)
	{
		if (purchaseCallback != null)
			purchaseCallback(result, IAPReturnCode.ALREADYPURCHASED);
		
		purchaseCallback = null;
	}
	
	public virtual void OnPurchaseCanceled(string result)
	{
		if (purchaseCallback != null)
			purchaseCallback(result, IAPReturnCode.CANCELED);

		purchaseCallback = null;
	}
	
	public virtual void StopService()
	{
	}

	/// <summary>
	/// Cycles through 0 to 3, so successive simulated purchases succeed, fail, cancel, report
	/// already purchased, and then succeed again.
	/// </summary>
	int mpresult = 0;
	void Update()
	{
		if (mPurchaseTimer > 0)
		{
			mPurchaseTimer -= Time.deltaTime;
			// Fires once per purchase, because the timer stops counting once it is no longer
			// positive.
			if (mPurchaseTimer <= 0)
			{

				switch (mpresult)
				{
				case 0:
					OnPurchaseSuccess(mTestCode, "token1");
					break;
				case 1:
					OnPurchaseFailed(mTestCode);
					break;
				case 2:
					OnPurchaseCanceled(mTestCode);
					break;
				case 3:
					OnPurchaseAlreadyPurchased(mTestCode);
					break;
				}
				mpresult++;
				if (mpresult == 4)
					mpresult = 0;


			}
		}

	}
}
