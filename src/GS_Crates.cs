/*
 * Tracks the crates-cleared objective. registerEvent adds cleared crates to the logical count and
 * declares a win once the total is reached. incrementUI, handed out as the slam callback, advances
 * a separate display count and updates the crate card, so isUISynced holds once both counts agree.
 * setStateInfo must run after init to set the total and zero both counts, which start at -1.
 */
using UnityEngine;

public class GS_Crates : BaseGameState
{
	/// <summary>
	/// Stays -1 until setStateInfo runs; a total of zero or less means requirementMet stays false.
	/// </summary>
	private int totalCrates = -1;
	private int cratesCleared = -1;
	
	private int delayedCrates = -1;
	
	public GS_Crates()
	{

	}
	
	public override void init(UIControlInGame newUiGameController)
	{
		base.init(newUiGameController);
		gameStateType = GameStateTypes.Crates;
	}
	
	public override bool registerEvent(GameStateEvents gsEvent, int dataInt1, int dataInt2, string dataStr1)
	{
		if(base.registerEvent(gsEvent, dataInt1, dataInt2, dataStr1))
			return true;
		
		switch(gsEvent)
		{
		case GameStateEvents.CratesCleared:
			incrementCratesCleared(dataInt1);
			// True only when crates were actually cleared: 3 gives true, while 0 adds nothing and
			// gives false.
			return dataInt1 > 0;
		}
		
		return false;
	}
	
	public override bool requirementMet()
	{
		return (cratesCleared >= totalCrates && totalCrates > 0);
	}
	
	public override bool isUISynced()
	{
		return cratesCleared == delayedCrates;
	}
	
	public override SlamCompleteCallback getSlamCallback()
	{
		return incrementUI;
	}
	
	public override Transform getSlamTarget(int index=-1)
	{
		return uiGameController.crateUI.getCard(0).transform;
	}
	
	public override bool shimmer(Grid grid, IGridValue player)
	{
		grid.shimmer(-1, true, player);
		return true;
	}

	public override float getPercentComplete()
	{
		if(totalCrates > 0)
		{
			// Example: 3 of 12 cleared gives 0.25. The result can pass 1 if more crates are
			// cleared than the total.
			return cratesCleared / (1.0f * (float)totalCrates);
		}
		return -1.0f;
	}

	private void incrementCratesCleared(int amount)
	{
		cratesCleared += amount;
		
		// Once the total is reached, every later increment reports Win again.
		if(requirementMet())
		{
			roundComplete(WinLoseTypes.Win);
		}
	}
	
	public void incrementUI(int amount)
	{
		delayedCrates += amount;
		
		if(totalCrates != -1)
			uiGameController.crateUI.setCardProgress(0, delayedCrates, totalCrates);
	}
	
	public void setStateInfo(int newTotalCrates)
	{
		totalCrates = newTotalCrates;
		cratesCleared = 0;
		delayedCrates = 0;
		// The crate UI is hidden when the level has no crates, and a single card at index 0 shows
		// the progress.
		uiGameController.crateUI.setEnabled(newTotalCrates > 0);
		uiGameController.crateUI.setCardAmount(1);
		uiGameController.crateUI.setCardType(0, -1, totalCrates);
		uiGameController.crateUI.setActiveIndex(0);
	}
}
