/*
 * Counts leftover matches into the score on a timer, then hands off once. controllerInit stores
 * the owner, the score and match displays and the lite flag, and clears the run flags. Enable
 * reads MatchesLeft and BaseScore from the property list and shows the match count. Nothing ticks
 * until setDoUpdate(true). Update then spends one match per tileInterval, adding Scoring.getScore
 * for the running tile count. Once no matches are left and finishPause has passed, it calls the
 * stars' ShowTaskBoards, or the owner when there are no stars.
 */
using UnityEngine;
using System.Collections.Generic;

// On the full win screen, turns the matches left into bonus points one tile at a time.
public class UI_ResultsTileAnimator : UIElementBase
{
	public UIElementStars stars;
	public float tileInterval = 0.25f;
	public float finishPause = 0.5f;

	private UIControlLevelResultsWin owner;
	private UI_InGameScore scoreUI;
	private UI_InGameMatches matchesUI;
	private bool resultsLite;
	private bool doUpdate = false;
	private bool finished = false;

	private int matchesLeft = 0;
	private int tilesCounted = 0;
	private int score = 0;
	private float timer = 0f;

	public void controllerInit(UIControlLevelResultsWin nOwner, UI_InGameScore nScoreUI, UI_InGameMatches nMatchesUI, bool nResultsLite)
	{
		owner = nOwner;
		scoreUI = nScoreUI;
		matchesUI = nMatchesUI;
		resultsLite = nResultsLite;
		doUpdate = false;
		finished = false;
	}

	public override void Enable(Dictionary<string, string> propertyList)
	{
		base.Enable(propertyList);
		matchesLeft = 0;
		score = 0;
		tilesCounted = 0;
		timer = 0f;
		if (propertyList != null)
		{
			if (propertyList.ContainsKey("MatchesLeft"))
			{
				// A missing or unparsable value leaves 0, because TryParse zeroes its out value on
				// failure.
				int.TryParse(propertyList["MatchesLeft"], out matchesLeft);
			}
			if (propertyList.ContainsKey("BaseScore"))
			{
				int.TryParse(propertyList["BaseScore"], out score);
			}
		}
		if (matchesUI)
		{
			matchesUI.SetMatchNumber(matchesLeft, 0, false);
		}
	}

	public void setDoUpdate(bool val)
	{
		doUpdate = val;
	}

	void Update()
	{
		// The lite results show no count-up.
		if (!doUpdate || resultsLite || finished)
		{
			return;
		}
		timer += Time.deltaTime;
		if (matchesLeft > 0)
		{
			if (timer >= tileInterval)
			{
				// Subtracting keeps the leftover time, but at most one tile is counted per frame.
				timer -= tileInterval;
				matchesLeft--;
				tilesCounted++;
				int bonus = Scoring.getScore(tilesCounted, false);
				score += bonus;
				matchesUI.SetMatchNumber(matchesLeft, -1, false);
				// Without a notice to count the points in, the new total is shown at once.
				scoreUI.SetScore(score, bonus, Color.white, scoreUI.scoreNotice == null);
			}
		}
		else if (timer >= finishPause)
		{
			finished = true;
			if (stars)
			{
				stars.ShowTaskBoards();
			}
			else if (owner)
			{
				owner.StarAnimationsFinished();
			}
		}
	}
}
