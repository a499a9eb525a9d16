using UnityEngine;

/// <summary>
/// This task specifies that the goal of this level is to achieve a certain score.
/// </summary>
public class GS_Score : BaseGameState
{
    /// <summary>
    /// -1 means no goal, and requirementMet is never true while it stays -1.
    /// </summary>
    private int minScore                    = -1;
    private int currentScore                = -1;

    private ObjectMaker objectMaker;
	
	public GUIText scoreDescriptionText;
	
	public GS_Score()
	{}

    public override void init(UIControlInGame newUiGameController)
    {
        base.init(newUiGameController);
        gameStateType = GameStateTypes.Score;

        objectMaker = FindObjectOfType(typeof(ObjectMaker)) as ObjectMaker;
    }

    private void incrementScore(int amount, string description, Color matchColor)
    {
        // The score and description are shown before the win check, so the final increment is
        // drawn before the round ends.
        currentScore += amount;

        if (uiGameController != null)
            uiGameController.scoreUI.SetScore(currentScore, amount, matchColor, false);

        if (scoreDescriptionText)
            scoreDescriptionText.text = description;

        if (requirementMet())
        {
            uiGameController.scoreGoalUI.setComplete(true);
            roundComplete(WinLoseTypes.Win);
        }
    }


	/// <summary>
	/// Sets the state specific data.
	/// </summary>
	/// <param name="newMinScore">New minimum score.</param>
	public void setStateInfo(int newMinScore)
	{
		minScore = newMinScore;
		currentScore = 0;
	    // The goal UI shows only for positive targets. Any other value except -1 is met by the
	    // zero increment below and wins at once.
	    uiGameController.scoreGoalUI.setEnabled(newMinScore > 0);
		
		// Draws the starting score of 0 and clears the description text before the goal score is
		// set.
		incrementScore(0,string.Empty,Color.white);

		if (minScore != -1)
		{
            uiGameController.scoreGoalUI.setGoalScore(minScore);
		}
	}

    public override bool registerEvent(GameStateEvents gsEvent, int dataInt1, int dataInt2, string dataStr1)
    {
        if (base.registerEvent(gsEvent, dataInt1, dataInt2, dataStr1))
            return true;

        switch (gsEvent)
		{
		case GameStateEvents.MatchScore:
            // dataInt1 is the points, dataStr1 the description and dataInt2 the block index used
            // for the colour.
            incrementScore(dataInt1, dataStr1, objectMaker.getBlockData(dataInt2).blockColor);
            return true;
		}
		return false;
    }

    public override bool requirementMet()
    {
        if (currentScore >= minScore && minScore != -1)
            return true;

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
	/// Used to determine if the current score has surpassed one of the "star" thresholds.
    /// This function will return 0, 1, 2, or 3 depending on how many stars have been surpassed.
	/// </summary>
    /// <param name="extraScore">Score to include in the calculation.</param>
    /// <param name="allowGCS">whether to check for the GS version of the parScore</param>
	public int starsAchieved(int extraScore, bool allowGCS=true)
	{
        // Thresholds are checked from highest to lowest. With par scores 1000, 2000 and 3000, a
        // total of 2100 earns 2.
        int   TotalScore   = currentScore + extraScore;

        if(TotalScore >= LevelReader.Instance.getParScore3(allowGCS))
            return 3;
        else if(TotalScore >= LevelReader.Instance.getParScore2(allowGCS))
            return 2;
        else if(TotalScore >= LevelReader.Instance.getParScore(allowGCS))
            return 1;

		return 0;
	}
	
    public int CurrentScore
    {
        get { return currentScore; }
    }
}
