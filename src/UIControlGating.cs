/*
 * Shows the apples the player holds against the number a gate needs, then opens the gate either by
 * spending those apples or by buying the gate ticket in the store. EnableUI locks the buttons and
 * gateDisplayFinished unlocks them, spending the apples when enough are held. Both paths end in
 * ticketCollected, which records the ticket, pops this screen and, when the player's current map
 * node has a gate, blocks map touches and opens it.
 */
using System.Collections.Generic;
using UnityEngine;

// Gating screen, opened by a gate on the player's current node with the gate's ticket ("gateTicketIAPID").
public class UIControlGating : UIControlBase, IGatingDisplayInterface
{
	private static Notify notify = null;

	private UIElementGatingDisplay gatingDisplay;
	private string gateTicketStoreID = string.Empty;
	private int applesInTotal = 0;
	private int applesHeld = 0;

	protected override void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		base.Awake();
	}

	public override void LoadUI(Dictionary<string, string> propertyList = null)
	{
		base.LoadUI(propertyList);
		gatingDisplay = (UIElementGatingDisplay)FindElement("PanelGatingDisplay", false);
	}

	public override void EnableUI(Dictionary<string, string> propertyList = null)
	{
		base.EnableUI(propertyList);
		gateTicketStoreID = string.Empty;
		if (propertyList != null && propertyList.ContainsKey("gateTicketIAPID"))
		{
			gateTicketStoreID = propertyList["gateTicketIAPID"];
		}
		applesInTotal = GameData.GetGameParameterInt(GameParameters.INBOX_GIFT_APPLE_SIZE, 3);
		// Held is capped at the total: with a total of 3, a player with 5 apples shows 3 and one
		// with 2 shows 2.
		applesHeld = Mathf.Min(GameData.Instance.PlayerInfo.NumTickets, applesInTotal);

		// Buttons wait until the apples have been counted out.
		isInTransition = true;
		if (gatingDisplay != null)
		{
			gatingDisplay.SetApplesAmountInTotal(applesInTotal);
			gatingDisplay.SetAppleNum(applesHeld);
		}
		else
		{
			// Without a display the wait ends at once.
			gateDisplayFinished();
		}
	}

	public void gateDisplayFinished()
	{
		isInTransition = false;
		// With a total of 3 and 5 apples, held is 3, so 3 are spent, leaving 2, and the ticket is
		// collected; with 2 apples nothing is spent and the player can buy instead. A total of 0
		// never spends.
		if (applesInTotal > 0 && applesHeld >= applesInTotal)
		{
			GameData.Instance.PlayerInfo.NumTickets = GameData.Instance.PlayerInfo.NumTickets - applesInTotal;
			ticketCollected();
		}
	}

	public void OnBtnBuy()
	{
		if (isInTransition)
		{
			return;
		}
		// The ticket id read in EnableUI names the store item; an id with no item ends in the
		// failed-purchase prompt.
		StoreItemData item = StoreItemData.GetItemByType(StoreItemData.FindTypeByString(gateTicketStoreID));
		if (item == null)
		{
			notify.Error("No store item for gate ticket " + gateTicketStoreID);
			UIManagerMS.ShowPurchaseFailedPrompt("PURCHASE_FAILED", null);
			return;
		}
		// Input stays locked until OnPurchaseResult answers.
		isInTransition = true;
		GameData.Instance.PlayerInfo.BuyItem(item, OnPurchaseResult);
	}

	public void OnPurchaseResult(MIGSInterface.Result status)
	{
		isInTransition = false;
		if (status == MIGSInterface.Result.Success)
		{
			ticketCollected();
		}
		else
		{
			UIManagerMS.ShowPurchaseFailedPrompt("PURCHASE_FAILED", null);
		}
	}

	private void ticketCollected()
	{
		GameData.Instance.PlayerInfo.collectPigGateTicket(gateTicketStoreID);
		// Keeps input locked while the screen is popped.
		isInTransition = true;
		UIManagerMS.Instance.PopScreen();
		if (MapManager.Instance != null)
		{
			MapNode node = MapManager.Instance.GetLevelIcon(GameData.Instance.PlayerInfo.Progress);
			if (node != null && node.HasGate)
			{
				// Map touches are turned off before the gate starts opening.
				MapManager.Instance.CanAcceptTouch = false;
				node.OpenGate();
			}
		}
	}

	public override bool OnBtnClose()
	{
		if (!base.OnBtnClose())
		{
			return false;
		}
		// Locks input before the pop so no other button acts on the way out.
		isInTransition = true;
		UIManagerMS.Instance.PopScreen();
		return true;
	}

	public override void OnEscapeButtonClickedHigh()
	{
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled)
		{
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}

	public override void OnEscapeButtonClickedLow()
	{
	}
}
