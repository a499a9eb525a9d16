using UnityEngine;

/// <summary>
/// Score is 500 per item, plus a length bonus from index n-1 clamped to 0..6. For example, 5 items
/// give 2500+500 = 3000 and 7 items give 3500+2500 = 6000. A sandwich adds 1000.
/// </summary>
public static class Scoring 
{
	// Constants
	const int POINTS_PER_ITEM = 500;
	const int SANDWICH_BONUS = 1000;
	public const int MAX_SCORE = 6500;

	// Table to find out the bonus associated with length of a match
	static int[] amountBonus = new int[] {0,0,0,0,500,1000,2500}; // 1,2,3,4,5,6,7+

	// Returns the score after this match
	public static int getScore(int numMatchables, bool isSandwich)
	{
		// The base points we award for each item
		int score = numMatchables * POINTS_PER_ITEM;

		// The points we award if we did more of the same
		score += amountBonus[Mathf.Clamp(numMatchables-1,0,amountBonus.Length-1)];
		
		// Additional - do a sandwich (may do more of the same at same time)
		if (isSandwich)
		{
			score += SANDWICH_BONUS;
		}
		
		return score;
	}
	
	// Returns the score string to display once string
	public static string getScoreString(string matchableName, int numMatchables, bool isSandwich)
	{
		string scoreDisplay = string.Empty;
		
		// Set text
		scoreDisplay = numMatchables + " " + matchableName + "!";	
		// Sandwich text wins. The "of a kind" text appears only when the length bonus is nonzero,
		// which means 5 or more items.
		if (isSandwich)
		{
			scoreDisplay = "SANDWICH!";
		}
		else if (amountBonus[Mathf.Clamp(numMatchables-1,0,amountBonus.Length-1)] != 0)
		{
			scoreDisplay = numMatchables + " of a kind!";
		}
		
		return scoreDisplay;
	}
}
