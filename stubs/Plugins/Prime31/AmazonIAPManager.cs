// Replacement of Prime31 Amazon IAP plugin: AmazonIAPManager, the object whose events bring the store's answers, one frame after the call.
#pragma warning disable CS0067
using System;
using System.Collections.Generic;
using UnityEngine;

public class AmazonIAPManager : MonoBehaviour
{
	public static event Action itemDataRequestFailedEvent;
	public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action purchaseUpdatesRequestFailedEvent;
	public static event Action<List<string>, List<AmazonReceipt>> purchaseUpdatesRequestSuccessfulEvent;
	public static event Action<bool> onSdkAvailableEvent;
	public static event Action<string> onGetUserIdResponseEvent;

	static AmazonIAPManager instance;
	static readonly List<Action> pending = new List<Action>();

	// Queues an answer for the next frame, as the store's reply arrives after the call.
	internal static void Answer(Action answer)
	{
		if (instance == null)
		{
			instance = new GameObject("AmazonIAPManager").AddComponent<AmazonIAPManager>();
		}
		pending.Add(answer);
	}

	internal static void RaiseItemDataRequestFinished(List<string> unavailableSkus, List<AmazonItem> availableItems)
	{
		if (itemDataRequestFinishedEvent != null) itemDataRequestFinishedEvent(unavailableSkus, availableItems);
	}

	internal static void RaisePurchaseFailed(string error)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(error);
	}

	internal static void RaisePurchaseSuccessful(AmazonReceipt receipt)
	{
		if (purchaseSuccessfulEvent != null) purchaseSuccessfulEvent(receipt);
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		// The SDK tells it is there once it starts; not in test mode.
		pending.Add(() => { if (onSdkAvailableEvent != null) onSdkAvailableEvent(false); });
	}

	void Update()
	{
		Action[] due = pending.ToArray();
		pending.Clear();
		foreach (Action answer in due)
		{
			answer();
		}
	}
}
