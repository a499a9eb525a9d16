using UnityEngine;

/// <summary>
/// This task specifies that the goal of this level is to do a certain number of turns without running out of moves.
/// </summary>
public class GS_Turns : BaseGameState
{
    /// <summary>
    /// -1 disables the out-of-turns loss.
    /// </summary>
    private int totalTurns                  = -1;
    private int currentTurn                 = -1;

	public GS_Turns()
	{}

    public override void init(UIControlInGame newUiGameController)
    {
        base.init(newUiGameController);
        gameStateType = GameStateTypes.Turns;
    }

    private void incrementTurn(int amount,
							   bool isSandwich)
    {
        currentTurn += amount;

        if (uiGameController != null)
        {
            int remainingMoves = totalTurns - currentTurn;
            // The change is shown negated, so one turn taken appears as -1. A zero amount only
            // redraws the count.
            uiGameController.matchesUI.SetMatchNumber(remainingMoves, -1 * amount, isSandwich);
        }

        // The round is lost once the used turns reach the total. With a total of 0 and no extra
        // moves, the first redraw in setStateInfo loses at once.
        if (totalTurns != -1 &&
            currentTurn >= totalTurns)
            roundComplete(WinLoseTypes.Lose_OutOfTurns);
    }
	
    /// <summary>
    /// Sets the state specific data.
    /// </summary>
    /// <param name="newTotalTurns">New total turns.</param>
    public void setStateInfo(int newTotalTurns)
    {
		totalTurns	    = newTotalTurns;
		currentTurn	    = 0;
        uiGameController.matchesUI.setEnabled(totalTurns > 0);

        // Extra-move power-ups raise the total before the first redraw. The maximum shown is still
        // the level's base count.
        uint		moves 			= PlayerProfileData.Instance.AmountOfPowerUp(ItemType.ExtraMoves);
        
        if(moves > 0)
        {
            increaseTotalTurnCount((int)moves);
        }

        uiGameController.matchesUI.setMaxMatchNumber( newTotalTurns );
        incrementTurn(0,false);
    }

    public void increaseTotalTurnCount(int amount)
    {
		totalTurns += amount;
    }

    /// <summary>
    /// Adds the extra turns.
    /// </summary>
    /// <param name="amount">Amount.</param>
    public void addExtraTurns(int amount)
	{
		// The clamp stops any overshoot from eating into the new turns. At 22 of 20, adding 5
		// leaves 20 of 25, so 5 remain.
		if (currentTurn > totalTurns)
			currentTurn = totalTurns;
        totalTurns += amount;
        incrementTurn(0,false);
    }
	
    public override bool registerEvent(GameStateEvents gsEvent, int dataInt1, int dataInt2, string dataStr1)
    {
        if (base.registerEvent(gsEvent, dataInt1, dataInt2, dataStr1))
            return true;

        switch (gsEvent)
        {
        case GameStateEvents.TurnTaken:
            // dataInt1 is the turns used, and dataInt2 == 1 marks a sandwich.
            incrementTurn(dataInt1, dataInt2 == 1);
            return true;
        }
        return false;
    }

    // the Turns task never returns a winning condition
    public override bool requirementMet()
    {
        return false;
    }

    public override bool isUISynced()
    {
        return true;
    }
	public override SlamCompleteCallback getSlamCallback()
	{
		return null;
	}
	
	public override Transform getSlamTarget(int index=-1)
	{
		return null;
	}
	
	/// <summary>
	/// Gets the current turn.
	/// </summary>
	/// <returns>The current turn.</returns>
	public int getCurrentTurn()
	{
		return currentTurn;
	}

    /// <summary>
    /// Gets the total turns
    /// </summary>
    /// <returns>The total turns</returns>
    public int getTotalTurns()
    {
        return totalTurns;
    }

    /// <summary>
    /// Gets remaining turns
    /// </summary>
    /// <returns>The remaining turns</returns>
    public int getRemainingTurns()
    {
        // This can be negative when a multi-turn step passes the total.
        return totalTurns - currentTurn;
    }

}
