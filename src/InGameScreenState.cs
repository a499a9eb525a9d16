using System;
using UnityEngine;

// On a level-screen widget: the screen states in which its presenters are shown.
public class InGameScreenState : MonoBehaviour
{
	public enum InGameScreenStates
	{
		Uninitialized,
		PreObjective,
		Normal,
		Results,
		Overstack,
		PowerupAnimation,
		Win,
		Lose
	}

	public InGameScreenStates[] visibleStates = new InGameScreenStates[0];
	public bool allowInIntroCinematic = false;
	public bool allowDuringTutorial = false;
	public Widget_Presenter[] widgetPresenters = new Widget_Presenter[0];

	// Uninitialized resets the screen for a new level, so it is not animated.
	public static bool isInstant(InGameScreenStates state)
	{
		return state == InGameScreenStates.Uninitialized;
	}

	public bool isVisible(InGameScreenStates state)
	{
		return Array.IndexOf(visibleStates, state) >= 0;
	}
}
