/*
 * Tracks a level goal of building the recipes, in order, as a run of blocks that reaches the top
 * of the player's match stack. TurnTaken and MatchCheck events call registerBlock, which measures
 * the current recipe's progress with getCurrentRecipeDepth, updates the recipe card, and on
 * completion clears those blocks and advances. A second, delayed index and height pair is advanced
 * by incrementUI through the slam callback, so the UI's active card lags the game logic.
 * setStateInfo must run first, because it resets all counters and fills the only tracked stack.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This task specifies that the goal of this level is to create specific stacks in a prescribed order.
/// </summary>
public class GS_Recipe : BaseGameState
{
	private struct RecipeInfo
	{
		private int[]	matchIndexRecipe;

		public RecipeInfo(int[] r)
		{
			matchIndexRecipe = r;
		}

		public	int[]	getRecipe()	{	return matchIndexRecipe;	}
	}
	
	private RecipeInfo[]			recipeInfoList;
	/// <summary>
	/// Holds a single stack, filled from the player in setStateInfo.
	/// </summary>
	private	MatchStack[]			matchStacks = new MatchStack[1];
    private int						currentRecipeIndex		= -1;
	private	int						currentRecipeHeight		= -1;
	private int						delayedRecipeIndex		= -1;
	private	int						delayedRecipeHeight		= -1;
	
	public GS_Recipe()
	{}

    public override void init(UIControlInGame newUiGameController)
    {
        base.init(newUiGameController);
        gameStateType = GameStateTypes.Recipe;
    }

    public override bool registerEvent(GameStateEvents gsEvent, int dataInt1, int dataInt2, string dataStr1)
    {
        if (base.registerEvent(gsEvent, dataInt1, dataInt2, dataStr1))
            return true;

        switch (gsEvent)
        {
        case GameStateEvents.TurnTaken:
        case GameStateEvents.MatchCheck:
            registerBlock();
            return true;
		}
		return false;
    }

    public override bool requirementMet()
    {
        if (recipeInfoList != null		&&
			currentRecipeIndex >= recipeInfoList.Length)
            return true;

        return false;
    }

    public override bool isUISynced()
    {
        // Only the recipe indices are compared; a height difference alone still counts as synced.
        if (delayedRecipeIndex == currentRecipeIndex)
            return true;

        return false;
    }
	
	public override SlamCompleteCallback getSlamCallback()
	{
		return new SlamCompleteCallback(incrementUI);
	}
	
	public override Transform getSlamTarget(int index)
	{
		// Uses the delayed index so slammed icons fly to the card the UI currently shows, not to
		// the logic's current recipe.
		return ((UI_RecipeCard)uiGameController.recipeUI.getCard(delayedRecipeIndex)).icons[index].transform;
	}

	/// <summary>
	/// Shimmers the grid.
	/// </summary>
	/// <returns>True if victory should be declared, false otherwise.</returns>
    /// <param name='grid'>Grid.</param>
	public override bool shimmer(Grid grid, IGridValue player)
	{
		if (recipeInfoList != null && currentRecipeIndex < recipeInfoList.Length)
		{
			int matchIndex = -1;
			int recipeCount = -1;
			this.currentRecipeHeight = this.getCurrentRecipeDepth(out matchIndex, out recipeCount);
			// The matched height indexes the next block the recipe still needs; with height 1 on
			// recipe [2,5,7], block 5 shimmers.
			grid.shimmer(recipeInfoList[currentRecipeIndex].getRecipe()[currentRecipeHeight], false, player);
			return true;
		}
		return false;
	}

    public override float getPercentComplete()
    {
        int currentProgress = 0;
        int totalProgress = 0;
        // Example: recipes of length 3 and 2, current index 1 and height 1 give (3 + 1) / 5 = 0.8;
        // with no recipes the result is -1.
        for (int i = 0; recipeInfoList != null && i < recipeInfoList.Length; ++i)
        {
            totalProgress += recipeInfoList[i].getRecipe().Length;
            if (i < currentRecipeIndex)
                currentProgress += recipeInfoList[i].getRecipe().Length;
            else if (i == currentRecipeIndex)
                currentProgress += currentRecipeHeight;
        }

        if (totalProgress > 0)
            return currentProgress / (1f * totalProgress);

        return -1;
    }
	
	private void registerBlock()
	{
		if (recipeInfoList == null)
			return;
			
		currentRecipeHeight = 0;
		if (currentRecipeIndex < recipeInfoList.Length)
		{
			int matchIndex = -1;
			int recipeCount = -1;
			this.currentRecipeHeight = this.getCurrentRecipeDepth(out matchIndex, out recipeCount);

			int count = recipeInfoList[currentRecipeIndex].getRecipe().Length;
            
            if (currentRecipeIndex < recipeInfoList.Length)
                uiGameController.recipeUI.setCardProgress(currentRecipeIndex, currentRecipeHeight, count);

			if (currentRecipeHeight >= count)
			{
				// A full height is only returned when the run reaches the stack top, so matchIndex
				// and recipeCount hold the stack and the run's starting block here.
				matchStacks[matchIndex].clearRecipe(recipeCount, count);
				currentRecipeHeight = 0;
				currentRecipeIndex++;

				// If we've cleared all the recipes, we've won the round.
				if (requirementMet()) 
                    roundComplete(WinLoseTypes.Win);
			}
		}
	}

	/// <summary>
	/// Improves the order UI. This is called by a callback that is issued as Match objects move to their slam targets.
	/// </summary>
	/// <param name="amount">Increment amount.</param>
	public void incrementUI(int amount)
	{
		// Example: with a recipe of length 3 and delayed height 2, an amount of 1 reaches 3, so
		// the delayed index advances and the height resets to 0.
		delayedRecipeHeight += amount;
		if (recipeInfoList != null && 
			delayedRecipeIndex < recipeInfoList.Length &&
			delayedRecipeHeight >= recipeInfoList[delayedRecipeIndex].getRecipe().Length)
		{
			delayedRecipeHeight = 0;
			delayedRecipeIndex++;
			uiGameController.recipeUI.setActiveIndex(delayedRecipeIndex);
	    }
	}

	/// <summary>
	/// Sets the state specific data.
	/// </summary>
    /// <param name="recipeList">Match index.</param>
	public void setStateInfo(List<List<int>> recipeList, Player player)
	{
		currentRecipeIndex 		= 0;
		currentRecipeHeight		= 0;
		delayedRecipeIndex		= 0;
		delayedRecipeHeight 	= 0;
		recipeInfoList			= null;
		matchStacks[0]			= player.matchStack;

		uiGameController.recipeUI.setEnabled(recipeList != null);
		
		if (recipeList != null)
		{
	        uiGameController.recipeUI.setCardAmount( recipeList.Count );
			
			recipeInfoList		= new GS_Recipe.RecipeInfo[recipeList.Count];
			for (int i=0; i<recipeList.Count; ++i)
			{
				// Each inner list is copied into its own array.
				int[] recipeArray		= new int[recipeList[i].Count];
				for (int j=0; j<recipeList[i].Count; ++j)
				{
					recipeArray[j] = recipeList[i][j];
				}
				RecipeInfo recipeInfo 	= new GS_Recipe.RecipeInfo(recipeArray);
				
				recipeInfoList[i] 		= recipeInfo;
                
				uiGameController.recipeUI.setCardType(i, recipeInfo.getRecipe(), recipeInfo.getRecipe().Length);
			}
			uiGameController.recipeUI.setActiveIndex(0);
		}
	}
	
	/// <summary>
	/// Gets the length of the current recipe stack.
	/// </summary>
	/// <returns>The current recipe depth.</returns>
	/// <param name="stackIndex">The stack index.</param>
	/// <param name="blockIndex">The block index.</param>
	private int getCurrentRecipeDepth(out int stackIndex, 
									  out int blockIndex)
	{
		int currentRecipeHeight = 0;
		stackIndex = -1;
		blockIndex = -1;
		
		// Tries each start j from the bottom; the first run that matches the recipe prefix all the
		// way to the stack top wins. Example: recipe [2,5,7] with stack [4,2,5] fails at j=0, then
		// matches 2 and 5 from j=1, returning 2 with blockIndex 1.
		for (int i=0; i<matchStacks.Length; ++i)
		{
			for (int j=0; j<matchStacks[i].getStackCount(); ++j)
			{
				for (int k=j; k<matchStacks[i].getStackCount(); ++k)
				{
					Matchable match = matchStacks[i].getMatchableAt(k);
					int[] recipe = currentRecipeIndex < recipeInfoList.Length ? recipeInfoList[currentRecipeIndex].getRecipe() : new int[0];
					// A run longer than the recipe falls past its end and gets -1, which fails the
					// k - j check below and resets the count.
					int recipeFoodIndex = k - j < recipe.Length ? recipe[k - j] : -1;
					if (k - j < recipe.Length && 
						match != null         &&
						match.isCleared() == false &&
						this.canMatch(match.getMatchIndex(), recipeFoodIndex))
					{
						currentRecipeHeight++;

						// A wild block is told which recipe index it stands in for.
						if (match is GP_Wild)
						{
							(match as GP_Wild).notifyMatchIndex(recipeFoodIndex);
						}

						if (k+1 >= matchStacks[i].getStackCount())
						{
							stackIndex = i;
							blockIndex = j;
							return currentRecipeHeight;
						}
					}
					else
					{
						// A mismatch discards this start and moves on to the next j.
						currentRecipeHeight = 0;
						break;
					}
				}
			}
		}
		
		// Reached only when no run touches the top, so the result is 0.
		return currentRecipeHeight;
	}

	private bool canMatch(int index1, int index2)
	{
		if(index1 == index2)
		{
			return true;
		} 
		else if(index1 == -1 || index2 == -1)
		{
			// -1 on either side acts as a wildcard.
			return true;
		}
		return false;
	}
}
