using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This task specifies that the goal of this level is to make a certain amount of matches
/// </summary>
public class GS_Order : BaseGameState
{
    /// <summary>
    /// Filled by setStateInfo and null until then. While null, requirementMet stays false and
    /// incrementOrder ignores every event.
    /// </summary>
    private GS_Order.OrderInfo[] orderInfoList;
    /// <summary>
    /// Two counters track the same progress. The current pair moves when the game logic counts a
    /// match. The delayed pair moves only when the slam callback lands, and isUISynced compares the
    /// two.
    /// </summary>
    private int currentMatchAmount;
	private int delayedMatchAmount;
    private int currentOrderIndex			= -1;
	private int delayedOrderIndex 		= -1;
	
	private struct OrderInfo
	{
		private int	matchIndex;
		private int matchAmount;

		public OrderInfo(int	mi,
						 int	ma)
		{
			matchIndex 		= mi;
			matchAmount 	= ma;
		}

		public	int	getMatchIndex()		{	return matchIndex;	}
		public	int getMatchAmount()	{	return matchAmount;	}
	}


    
    /// <summary>
    /// Shared by every instance and created only by the first Awake.
    /// </summary>
    private static Notify notify = null;
    private void Awake()
    {
        if (notify == null)
            notify = new Notify(GetType().Name);
    }
	
	public GS_Order()
	{}

    public override void init(UIControlInGame newUiGameController)
    {
        base.init(newUiGameController);
        gameStateType = GameStateTypes.Order;
    }

    public override bool registerEvent(GameStateEvents gsEvent, int dataInt1, int dataInt2, string dataStr1)
    {
        if (base.registerEvent(gsEvent, dataInt1, dataInt2, dataStr1))
            return true;

		switch(gsEvent)
		{
		case GameStateEvents.MatchIndex:
	        // dataInt1 is the match index and dataInt2 the amount. The event counts only if it
	        // names the current order's index.
	        return incrementOrder(ref currentOrderIndex, ref currentMatchAmount, dataInt1, dataInt2, true);
		}
		return false;
    }

    public override bool requirementMet()
    {
        // With an empty order list, setStateInfo leaves the index at 0 and the length at 0, so the
        // goal already counts as met.
        if (orderInfoList != null		&&
			currentOrderIndex >= orderInfoList.Length)
            return true;

        return false;
    }

    public override bool isUISynced()
    {
        if (currentOrderIndex == delayedOrderIndex    		&&
			currentMatchAmount == delayedMatchAmount)
            return true;

        return false;
    }

	public override SlamCompleteCallback getSlamCallback()
	{
		return new SlamCompleteCallback(incrementUI);
	}
	
	public override Transform getSlamTarget(int index=-1)
	{
		// The target uses the game-side index, so slams aim at the card the logic has reached,
		// even if the UI has not yet switched to it.
		return uiGameController.orderUI.getCard(currentOrderIndex).icons[0].transform;
	}

	/// <summary>
	/// Shimmers the grid.
	/// </summary>
	/// <returns>True if victory should be declared, false otherwise.</returns>
    /// <param name='grid'>Grid.</param>
	public override bool shimmer(Grid grid, IGridValue player)
	{
		if (orderInfoList != null && currentOrderIndex < orderInfoList.Length)
		{
			grid.shimmer(orderInfoList[currentOrderIndex].getMatchIndex(), false, player);
		}
		return true;
	}

    /// <summary>
    /// With quotas 5 and 10, index 1 and 4 matched, this gives (5 + 4) / 15 = 0.6. It returns -1
    /// when the quotas add up to 0.
    /// </summary>
    public override float getPercentComplete()
    {
        int currentMatches = 0;
        int totalMatches = 0;
        for (int i = 0; orderInfoList != null && i < orderInfoList.Length; ++i)
        {
            totalMatches += orderInfoList[i].getMatchAmount();
            if (i < currentOrderIndex)
                currentMatches += orderInfoList[i].getMatchAmount();
            else if (i == currentOrderIndex)
                currentMatches += currentMatchAmount;
        }

        if (totalMatches > 0)
            return currentMatches / (1f * totalMatches);

        return -1;
    }
	
	/// <summary>
	/// Improves the order UI. This is called by a callback that is issued as Match objects move to their slam targets.
	/// </summary>
	/// <param name="amount">Increment amount.</param>
	public void incrementUI(int amount)
	{
		if (orderInfoList != null	&&
			delayedOrderIndex < orderInfoList.Length)
		{
			// The match index comes from the delayed order itself, so the check in incrementOrder
			// always passes for UI increments.
			int matchIndex = orderInfoList[delayedOrderIndex].getMatchIndex();
			incrementOrder(ref delayedOrderIndex, ref delayedMatchAmount, matchIndex, amount, false);
		}
	}

	/// <summary>
	/// Increment the order sub-state.
	/// </summary>
    /// <param name="orderIndex">Order index.</param>
	/// <param name="orderAmount">Order amount.</param>
	/// <param name="matchIndex">Match index..</param>
    /// <param name="amount">Amount.</param>
    /// <param name="isInternal">True if being incremented by platform game logic, false if incremented by the UI.</param>
    private bool incrementOrder(ref int orderIndex, ref int orderAmount, int matchIndex, int amount, bool isInternal)
	{
		// Any surplus past a quota is dropped, not carried forward. With a quota of 3, a count of
		// 2 plus 3 moves to the next order at 0.
		if (orderInfoList != null &&
			orderIndex < orderInfoList.Length &&
			orderInfoList[orderIndex].getMatchIndex() == matchIndex)
		{
			orderAmount += amount;
			
			// For UI calls the ref parameters are the delayed fields, so this shows the count
			// after the addition. A zero amount skips the redraw.
			if (!isInternal &&
				amount != 0)
			{
				uiGameController.orderUI.setCardProgress(delayedOrderIndex, delayedMatchAmount, orderInfoList[delayedOrderIndex].getMatchAmount());
			}

			if (orderAmount >= orderInfoList[orderIndex].getMatchAmount())
			{
				orderIndex++;
				orderAmount = 0;
				
				// if this is the internal counter, check if we've won the round
				if (isInternal)
				{
					// Only the game-side counter can win the round, so victory does not wait for
					// the UI to catch up.
					if (requirementMet())
						roundComplete(BaseGameState.WinLoseTypes.Win);
				}
				// otherwise update the UI
				else
					uiGameController.orderUI.setActiveIndex(orderIndex);
			}
			
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets the state specific data.
	/// </summary>
    /// <param name="matchOrderList">Match index.</param>
	public void setStateInfo(List<KeyValuePair<int, int>> matchOrderList)
	{
		currentOrderIndex 		= 0;
	    currentMatchAmount		= 0;
		delayedOrderIndex		= 0;
		delayedMatchAmount		= 0;
		// A null list disables the order UI and leaves orderInfoList null.
		orderInfoList			= null;

		uiGameController.orderUI.setEnabled(matchOrderList != null);
		
		if (matchOrderList != null)
		{
	        uiGameController.orderUI.setCardAmount( matchOrderList.Count );
			
			orderInfoList		= new GS_Order.OrderInfo[matchOrderList.Count];
			for (int i=0; i<matchOrderList.Count; ++i)
			{
				// Key is the match index and Value the number of matches needed.
				GS_Order.OrderInfo orderInfo 	= new GS_Order.OrderInfo(matchOrderList[i].Key, matchOrderList[i].Value);
				orderInfoList[i] 				= orderInfo;
				uiGameController.orderUI.setCardType(i, orderInfo.getMatchIndex(), orderInfo.getMatchAmount());
			}
			uiGameController.orderUI.setActiveIndex(0);
		}
	}
	
	public int getRemainingMatches(int matchIndex)
	{
		if (orderInfoList != null &&
			currentOrderIndex < orderInfoList.Length &&
			orderInfoList[currentOrderIndex].getMatchIndex() == matchIndex)
		{
			// With a quota of 8 and 3 counted, 5 remain. It returns 0 when matchIndex is not the
			// current order's.
			return orderInfoList[currentOrderIndex].getMatchAmount() - currentMatchAmount;
		}
		return 0;
	}
}
