/*
 * Shows a target score with a completion checkmark and can hide the whole panel.
 */
using UnityEngine;

public class UI_InGameScoreGoal : UIElementBase
{
	#region Inspector Properties
	public UILabel goalScoreUI;
	public UISprite checkMarkUI;
	public Transform panelTransform;
	#endregion

	#region Public Methods
	public void setGoalScore(int goalScore)
	{
		// A new goal always clears the checkmark.
		setComplete(false);
		goalScoreUI.text = goalScore + string.Empty;
	}

	public void setComplete(bool isComplete)
	{
		checkMarkUI.enabled = isComplete;
	}

	public void setEnabled(bool val)
	{
		NGUITools.SetActive(panelTransform.gameObject, val);
	}
	#endregion
}
