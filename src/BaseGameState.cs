/*
 * Abstract base for a level's objective states. Each subclass receives gameplay events through
 * registerEvent, reports whether its requirement is met and whether its delayed UI counter has
 * caught up, and supplies a slam target and callback for UI animation. init must run before the UI
 * controller is used. A round end goes through roundComplete to the callback given to
 * setRoundCompleteCallback.
 */
using UnityEngine;

public abstract class BaseGameState : MonoBehaviour
{
	public enum GameStateEvents
	{
		TurnTaken = 0,
		MatchScore = 1,
		CratesCleared = 2,
		MatchIndex = 3,
		MatchCheck = 4,
		SIZE = 5,
	}

	public enum GameStateTypes
	{
		Turns = 0,
		Score = 1,
		Crates = 2,
		Order = 3,
		Recipe = 4,
		SIZE = 5,
	}

	public enum WinLoseTypes
	{
		Win = 0,
		Lose_OutOfTurns = 1,
		Lose_OverstackCrate = 2,
		Lose_OutOfBlocks = 3,
		Lose_KnockedOut = 4,
		SIZE = 5,
	}

	private RoundComplete roundCompleteCallback;
	protected UIControlInGame uiGameController;
	/// <summary>
	/// SIZE marks a state whose init has not yet set a real type.
	/// </summary>
	protected GameStateTypes gameStateType = GameStateTypes.SIZE;

	public abstract bool requirementMet();
	public abstract bool isUISynced();
	public abstract SlamCompleteCallback getSlamCallback();
	public abstract Transform getSlamTarget(int index=-1);

	protected BaseGameState()
	{

	}

	public virtual void init(UIControlInGame newUiGameController)
	{
		uiGameController = newUiGameController;
	}

	/// <summary>
	/// The base handles no event, and its false return lets a subclass tell that the event is still
	/// unclaimed.
	/// </summary>
	public virtual bool registerEvent(GameStateEvents gsEvent, int dataInt1, int dataInt2, string dataStr1)
	{
		return false;
	}

	public virtual bool shimmer(Grid grid, IGridValue player)
	{
		return false;
	}

	public virtual float getPercentComplete()
	{
		return -1.0f;
	}

	public GameStateTypes getGameStateType()
	{
		return gameStateType;
	}

	protected void roundComplete(WinLoseTypes type)
	{
		// With no callback registered, a round end is dropped.
		if(roundCompleteCallback != null)
		{
			roundCompleteCallback(type);
		}
	}

	public void setRoundCompleteCallback(RoundComplete callback)
	{
		roundCompleteCallback = callback;
	}
}
