/*
 * Runs the end of a round for the level. Game states report a result through roundComplete, which
 * keeps only the first result and flags the round as ended. Update then waits until no delay
 * requests are held and every game state's UI is synced, and only then starts the _endRound
 * coroutine. That coroutine can turn a loss into a win when a requirement is met, fills
 * propertyList with the results, updates lives, score, stars and progress, and opens the results
 * screen either directly or after an iris or wipe. init must run before any round ends, because it
 * wires the callbacks and stores the level reader.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class GameStateManager : MonoBehaviour
{
	/// <summary>
	/// Awake sets this to the latest instance, so a later Awake replaces it.
	/// </summary>
	public static GameStateManager Instance = null;
    /// <summary>
    /// Shared by every instance and created only on the first Awake.
    /// </summary>
    private static Notify notify;
    private GameManager gameManager;
	private UIControlInGame uiGameController;
	private LevelReader levelReader;
	/// <summary>
	/// Every lookup, broadcast and requirement check walks this array in order, so when a type
	/// appears twice the first entry wins.
	/// </summary>
	public BaseGameState[] gameStates;
	/// <summary>
	/// The first roundComplete sets this so that later calls are ignored; only resetGameOverState
	/// clears it.
	/// </summary>
	private bool gameOver = false;
	/// <summary>
	/// Set together with gameOver and cleared as soon as Update starts _endRound, so the coroutine
	/// starts only once per round end.
	/// </summary>
	private bool triggerGameOver = false;
	/// <summary>
	/// The result reported by _endRound, which may upgrade it to Win before using it.
	/// </summary>
	private BaseGameState.WinLoseTypes roundWinLoseType = BaseGameState.WinLoseTypes.Lose_OutOfTurns;
    /// <summary>
    /// Names of callers holding the round end open; setGameDelay stores each name at most once.
    /// </summary>
    private List<string> delayGameRequests = new List<string>();
	private bool isInEndRoundCoroutine;
    /// <summary>
    /// Reused for each round end's results and cleared at the start of building them; Ordinal
    /// comparison makes the keys case-sensitive.
    /// </summary>
    private Dictionary<string, string> propertyList = 
        new Dictionary<string, string>(StringComparer.Ordinal);
	
	private void Awake()
	{
        if (notify == null)
        {
            notify = new Notify(GetType().Name);
        }
		
		// Singleton
		Instance = this;
	}
	
	/// <summary>
	/// Must run before play. Each game state gets the roundComplete callback and the UI controller,
	/// par scores go to the score UI when it exists, and then the level reader sets the
	/// requirements.
	/// </summary>
	public void init(LevelReader levelReader, UIControlInGame newUiGameController, GameManager newGameManager, Grid grid, Player player)
	{
		this.gameManager = newGameManager;
		this.uiGameController = newUiGameController;
		
		// Allow classes access to roundComplete
		for (int i = 0; i < gameStates.Length; i++)
		{
			gameStates[i].setRoundCompleteCallback(roundComplete);
			gameStates[i].init(uiGameController);
		}
		
		// Set our par scores!
		if (uiGameController.scoreUI)
		{
            // The same override flag goes to all three par score queries so that they agree.
            bool allowGCSOverrides = gameManager.AllowGCSOverrides;
			uiGameController.scoreUI.setParScores(levelReader.getParScore(allowGCSOverrides), levelReader.getParScore2(allowGCSOverrides), levelReader.getParScore3(allowGCSOverrides));
		}

		// The array is passed by ref, so the level reader can replace the gameStates array itself,
		// not only its entries.
		levelReader.setRequirements(ref gameStates, gameManager, grid, player);
		this.levelReader = levelReader;
		
		// Starts the round with no result, no pending end and no delay requests.
		resetGameOverState();
	}
	
	/// <summary>
	/// Polled every frame. The round end waits for three conditions in order: a triggered game
	/// over, no held delay requests, and every game state reporting isUISynced.
	/// </summary>
	private void Update()
	{
		// Don't end the game until we have no more animations playing on the grid...
		if (this.triggerGameOver)
		{
            // Also, don't end the game until all requests have been fulfilled
            if (delayGameRequests.Count <= 0)
            {
                bool canEndRound = true;
                // Final check, make sure there are no UI animations running
                for (int i = 0; i < gameStates.Length; i++)
                {
                    if (!gameStates[i].isUISynced())
                    {
                        // One state whose UI is still animating is enough to retry on the next
                        // frame.
                        canEndRound = false;
                        break;
                    }
                }

                if (canEndRound)
                {
                    // Cleared before the coroutine starts so that the next frame does not start it
                    // a second time.
                    this.triggerGameOver = false;
                    StartCoroutine(_endRound());
                }
            }
		}
	}
	
	/// <summary>
	/// roundWinLoseType is left unchanged here; the next accepted roundComplete overwrites it.
	/// </summary>
	private void resetGameOverState()
	{
		this.gameOver = false;
		this.triggerGameOver = false;
		this.delayGameRequests.Clear();
	}
	
	/// <summary>
	/// Asks the active game states in array order and stops at the first one that reports a
	/// shimmer, so at most one state shimmers per call.
	/// </summary>
	public void shimmer(Grid grid, IGridValue player)
	{
		for (int i = 0; i < gameStates.Length; i++)
		{
			if (gameStateTypeIsActive(gameStates[i].getGameStateType()))
			{
				// Only shimmer one gameState tile at a time
				if (gameStates[i].shimmer(grid, player))
				{
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Only the first result of a round counts until resetGameOverState runs. The game manager
	/// hears about it immediately, while the screens wait for Update to start _endRound.
	/// </summary>
	public void roundComplete(BaseGameState.WinLoseTypes winLoseType)
	{
		if (!this.gameOver)
		{
            gameManager.onRoundComplete(winLoseType);
			this.triggerGameOver = true;
			this.gameOver = true;
			this.roundWinLoseType = winLoseType;
		}
	}
	
	/// <summary>
	/// Runs once per round end: it settles the result, reports it, waits two seconds, then builds
	/// propertyList and acts on the result.
	/// </summary>
	IEnumerator _endRound()
	{
		// Exposed through IsInEndRoundCoroutine while the coroutine runs.
		this.isInEndRoundCoroutine = true;

		// Make sure all of our Requirements are met in the case of a loose condition being triggered by
		// a game overstack... this means nothing else gave us the win condition, but we've met the requirements!
		if (this.roundWinLoseType != BaseGameState.WinLoseTypes.Win)
		{
			// A single met requirement upgrades any non-win to Win, for example a loss by
			// overstack after one state's requirement was already met.
			for (int i = 0; i < gameStates.Length; i++)
			{
				if (gameStates[i].requirementMet())
				{
					this.roundWinLoseType = BaseGameState.WinLoseTypes.Win;
					break;
				}
			}
		}
		
		// The game manager gets the possibly upgraded result before the delay starts.
		gameManager.notifyRoundComplete(this.roundWinLoseType);
		
		yield return new WaitForSeconds(2.0f);
		
		this.propertyList.Clear();
		// All values are stored as strings, and enums as their integer value.
		this.propertyList.Add("type", ((int)this.roundWinLoseType)+"");
		this.propertyList.Add ("levelType", ((int)this.levelReader.getCurrentLevelType(true)) + "");
        this.propertyList.Add("isBossBattle", levelReader.getIsBossFight() ? "1" : "0");

        // The cast expects a Turns state that is a GS_Turns; getGameStateType returns null when no
        // state matches.
        GS_Turns gsTurns = (GS_Turns)getGameStateType(BaseGameState.GameStateTypes.Turns);
        int remainingTurns = gsTurns.getRemainingTurns();
        // Clamp raises a negative count to 0 and leaves any count of 0 or more unchanged, so -2
        // becomes 0 and 4 stays 4.
        remainingTurns = Mathf.Clamp(remainingTurns, 0, remainingTurns);

        Transform playerTransform = uiGameController.object3D.GetComponentInChildren<Player>().lookAtMeTransform;
        Camera cam = uiGameController.object3D.GetComponentInChildren<Camera>();


        // Centres the iris on the player as seen by the 3D camera; the tutorial win path below
        // centres it again on the dog.
        IrisEffect.Instance.setFocusUVFromWorldPoint(playerTransform.position, cam);

        switch (this.roundWinLoseType)
		{
            case BaseGameState.WinLoseTypes.Win:

                // A bonus level's win leaves the map's scores, stars and carrots as they were.
                if (!AppController.isBonusLevelMode)
                    GameData.Instance.PlayerInfo.AddLife(1);

                // Turns left after clamping, which also set the size of the turn bonus below.
                this.propertyList.Add("MatchesLeft", remainingTurns+"");

				GS_Score gsScore = (GS_Score)getGameStateType(BaseGameState.GameStateTypes.Score);
				this.propertyList.Add("BaseScore", gsScore.CurrentScore + "");
				
				// Base level par scores only
				this.propertyList.Add("ParScore1", this.levelReader.getParScore(true) + "");
				this.propertyList.Add("ParScore2", this.levelReader.getParScore2(true) + "");
				this.propertyList.Add("ParScore3", this.levelReader.getParScore3(true) + "");

				// Scoring for remaining turns
				int scoreFromTurns = 0;
				// Each remaining turn j adds Scoring.getScore(j, false), so 3 turns left add the
				// scores for 1, 2 and 3.
				for (int j = 1; j <= remainingTurns; j++)
				{				
					scoreFromTurns += Scoring.getScore(j, false);
				}
				// Stars are judged with the turn bonus included.
				int starsAchieved = gsScore.starsAchieved(scoreFromTurns, true);
				this.propertyList.Add("Stars", starsAchieved + "");
				
				// The saved score also includes the turn bonus, so a base of 1200 plus 300 from
				// turns saves 1500.
				int finalScore = gsScore.CurrentScore + scoreFromTurns;
                if (!AppController.isBonusLevelMode)
                    GameData.Instance.UpdateScoreForCurrentLevel(finalScore);

				// Kept in the range 0 to 3 before it is saved and logged.
				starsAchieved = Mathf.Clamp(starsAchieved, 0, 3);
                MapLocation currentPlayingNode = GameData.Instance.CurrentPlayingLevelLocation;
                // Levels at progress 0 and bonus levels keep their stars as they were.
                if (currentPlayingNode.GetProgress() != 0 && !AppController.isBonusLevelMode)
                {
                    GameData.Instance.UpdateStarForCurrentLevel(starsAchieved);
                }

				this.propertyList.Add("matchlist", this.gameManager.getMatchListString());

				bool skipCutscene = true;

                // unlock next level!
                MapLocation playerProgress = GameData.Instance.PlayerInfo.Progress;
                if (playerProgress.GetProgress() == 0 && skipCutscene == false)
                {
                    if (LevelReader.Instance.getCurrentLevelName().Contains("level_tut_02"))
                    {
                        GameData.Instance.PlayerInfo.Progress = new MapLocation(playerProgress.mapID, playerProgress.nodeID + 1);
                        this.propertyList.Add("unlockLevel", "1");
                    }
                }
                else if (GameData.Instance.CurrentPlayingLevelLocation.Equals(playerProgress) && !AppController.isBonusLevelMode)
                {
                    // Reached only when the won level is the player's furthest node, so replaying
                    // an earlier level or winning a bonus level unlocks nothing. At progress 0 the node is advanced
                    // directly instead of through UnlockNextLevel.
                    if (playerProgress.GetProgress() == 0)
                    {
                        MapLocation tempLoc = GameData.Instance.PlayerInfo.Progress;
                        tempLoc.nodeID++;
                        GameData.Instance.PlayerInfo.Progress = tempLoc;
                        this.propertyList.Add("unlockLevel", "1");
                    }
                    else if (GameData.Instance.UnlockNextLevel())
                    {
                        this.propertyList.Add("unlockLevel", "1");
                    }
                }

				// Return to the level editor if we are testing the level
				if (uiGameController.TestingLevel)
				{
                    UIControlLevelEditor.Instance.slideIn();
				}
				else
				{
					// Progress 0 or below counts as a tutorial level here.
					if (GameData.Instance.CurrentPlayingLevelLocation.GetProgress() <= 0)
					{
						// Tutorial levels close with an iris or a wipe
						Dog dog = uiGameController.object3D.GetComponentInChildren<Dog>();
						IntroManager introManager = uiGameController.object3D.GetComponentInChildren<IntroManager>();
						// The iris needs both the dog and the intro camera; without either one a
						// wipe is used. Both are given OnIrisFinishedGameWon by name to run
						// afterwards.
						if (dog && introManager)
						{
							Transform dogTransform = dog.lookAtMeTransform;
							Camera introCamera = introManager.introCamera;
							IrisEffect.Instance.setFocusUVFromWorldPoint(dogTransform.position, introCamera);
							StackRabbitIris.GoIris(IrisEffect.IrisDirection.Conceal, gameObject, "OnIrisFinishedGameWon");
						}
						else
						{
							StackRabbitIris.GoWipe(IrisEffect.IrisDirection.Conceal, gameObject, "OnIrisFinishedGameWon");
						}
					}
					else
					{
						// Reported only for a win with exactly 0 turns left after clamping.
						if (remainingTurns == 0)
						{
							StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.CompleteWithZeroMatchesLeft, 1);
						}
						// Wins outside the tutorial skip the iris and open the results screen
						// directly.
						OnIrisFinishedGameWon(this.gameObject);
					}
				}
				
				// Two events are logged: stars with the base score, then the remaining moves.
				AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "success", starsAchieved+"", gsScore.CurrentScore+"", GameData.Instance.getCurrentLevelForAnalytics());
				AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "remaining_moves", remainingTurns+"", GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
				break;

            // Outside a boss fight the out-of-moves screen opens here. A boss fight only sets a
            // flag and leaves the screen to the game-over iris below.
            case BaseGameState.WinLoseTypes.Lose_OutOfTurns:
				
				this.propertyList.Add("matches", gsTurns.getTotalTurns()+"");
				
				// Return to the level editor if we are testing the level
				if (uiGameController.TestingLevel)
				{
                    UIControlLevelEditor.Instance.slideIn();
				}
				else
				{
                    if (this.levelReader.getIsBossFight())
                    {
                        if (GameData.Instance.PlayerInfo.Lives <= 0)
                        {
					        AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "carrot", "run_out", GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
				        }

                        // The indexer adds the key or overwrites it, and cannot throw on a
                        // repeated key.
                        this.propertyList["OutOfTurnsInDogLevel"] = "1";
                    }
                    else
                    {
                        UIManagerMS.Instance.GoToScreen(ScreenType.ST_OuttaMoves, true, this.propertyList);
                    }
				}
                break;
            // A crate overstack only records turns and logs a run-out; its screen comes from the
            // game-over iris below.
            case BaseGameState.WinLoseTypes.Lose_OverstackCrate:
                this.propertyList.Add("matches", gsTurns.getTotalTurns() + "");
                if (GameData.Instance.PlayerInfo.Lives <= 0)
                {
                    AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "carrot", "run_out", GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
                }
                break;

			case BaseGameState.WinLoseTypes.Lose_OutOfBlocks:
			case BaseGameState.WinLoseTypes.Lose_KnockedOut:
				// Remove one life only if we didn't use any moves (aka, it was unavoidable)
				if (gsTurns.getTotalTurns() == gsTurns.getRemainingTurns())
				{
					GameData.Instance.PlayerInfo.UseLife();
				}
				
				if (GameData.Instance.PlayerInfo.Lives <= 0)
				{
					AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "carrot", "run_out", GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
				}
				break;
			default:
				break;
		        }

        // Every non-win logs fail with the first enabled state's percent complete, or -1 when no
        // state gives one.
        if (this.roundWinLoseType != BaseGameState.WinLoseTypes.Win)
        {
			AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "fail", getPercentComplete()+"", GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
        }

		// Out of turns just means the player didn't get the optimal stacks that was required... To the previous screen
		if (this.roundWinLoseType != BaseGameState.WinLoseTypes.Win && (this.roundWinLoseType != BaseGameState.WinLoseTypes.Lose_OutOfTurns || levelReader.getIsBossFight()))
		{
			// Return to the level editor if we are testing the level
			if (uiGameController.TestingLevel)
			{
                UIControlLevelEditor.Instance.slideIn();
			}
			else
			{
				// After the iris, OnIrisFinishedGameOver opens the lose results. Out of turns
				// outside a boss fight never reaches this, because the out-of-moves screen has
				// already opened.
				StackRabbitIris.GoIris(IrisEffect.IrisDirection.Conceal, levelReader.getCurrentLevelType(false), gameObject, "OnIrisFinishedGameOver");
			}
		}
		
		// Log analytics event
		string analyticKey = (GameData.Instance.getCurrentLevelType()+"_"+GameData.Instance.getCurrentLevelIndex());
		float levelTime = AnalyticsManager.GetElapsedTimeInSeconds(analyticKey, true);	// true = will remove and stop time after computing elapsed value
		// Elapsed times of zero or less are not logged.
		if (levelTime > 0)
		{
			AnalyticsManager.LogTiming(analyticKey, "" + levelTime);
		}
		
		// Logged on every round end whose level index is 0 or below, whether the round was won or
		// lost.
		if (GameData.Instance.getCurrentLevelIndex() <= 0)
		{
			AnalyticsManager.LogFirstTime("5_level_0_A");
		}

		// Cleared only after every step has run, including the two-second wait.
		this.isInEndRoundCoroutine = false;
	}
	
	/// <summary>
	/// Adds the boss and lite flags to the results, then reveals the level screen and opens the win
	/// results with propertyList.
	/// </summary>
	private void OnIrisFinishedGameWon(object b)
	{
        if (levelReader.getIsBossFight())
        {
            propertyList.Add("RESULTS_BOSS", "1");
        }
        if (GameData.Instance.CurrentPlayingLevelLocation.GetProgress() == 0)
        {
            propertyList.Add("RESULTS_LITE", "1");
        }

        UIManagerMS.Instance.revealScreen(ScreenType.ST_Level, false);
        UIManagerMS.Instance.GoToScreen(ScreenType.ST_LevelResultsWin, false, this.propertyList);
	}
	
	private void OnIrisFinishedGameOverOutOfTurns(object b)
	{
        UIManagerMS.Instance.revealScreen(ScreenType.ST_Level, false);
        UIManagerMS.Instance.GoToScreen(ScreenType.ST_OuttaMoves, true, this.propertyList);
	}
	
	/// <summary>
	/// The lose results also tell the game manager that the results have started.
	/// </summary>
	private void OnIrisFinishedGameOver(object b)
	{
		UIManagerMS.Instance.revealScreen(ScreenType.ST_Level, false);
        UIManagerMS.Instance.GoToScreen(ScreenType.ST_LevelResultsLose, false, this.propertyList);
        this.gameManager.resultsStart();
	}
	
	/// <summary>
	/// Adding a request is ignored once the game is over, but a release is always accepted. Each
	/// requester is counted once, so two adds under one name need only one release.
	/// </summary>
	public void setGameDelay(bool val, string requester)
	{
		if (!gameOver || !val)
		{
            bool containsRequest = delayGameRequests.Contains(requester);
            if (val && !containsRequest)
            {
                delayGameRequests.Add(requester);
            }
            else if (!val && containsRequest)
            {
                delayGameRequests.Remove(requester);
            }
		}
	}

    /// <summary>
    /// Any held delay request hides a finished game, so callers see false until every request is
    /// released.
    /// </summary>
    public bool isGameOver()
    {
        if (delayGameRequests.Count > 0)
        {
            return false;
        }

        return gameOver;
    }
    
    /// <summary>
    /// True from the first step of _endRound until its last.
    /// </summary>
    public bool IsInEndRoundCoroutine
    {
        get
        {
            return isInEndRoundCoroutine;
        }
    }

	/// <summary>
	/// Adds turns to the Turns state, then clears the game-over flag, the trigger and the delays so
	/// the same round can end again later.
	/// </summary>
	public void ResumeGameWithMoreMoves(int numMoves)
	{
		GS_Turns gsTurns = (GS_Turns)getGameStateType(BaseGameState.GameStateTypes.Turns);
		gsTurns.addExtraTurns(numMoves);
		
		AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "use_extra_matches", numMoves+"", GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
		
		resetGameOverState();
		
		gameManager.onExtraMoves();
	}
	
	/// <summary>
	/// Linear search in array order that returns null when no state has the type.
	/// </summary>
	public BaseGameState getGameStateType(BaseGameState.GameStateTypes type)
	{
		for (int i = 0; i < gameStates.Length; i++)
		{
			if (gameStates[i].getGameStateType() == type)
			{
				return gameStates[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the first non-negative value from an enabled state in array order, or -1 when no
	/// state gives one.
	/// </summary>
	private float getPercentComplete()
	{
		// Go through enabled game states and see if one of them returns a >= 0 score
		for (int i = 0; i < gameStates.Length; i++)
		{
			if (gameStates[i].enabled)
			{
				float score = gameStates[i].getPercentComplete();
				if (score >= 0)
				{
					return score;
				}
			}
		}
		
		return -1;
	}
	
	public bool gameStateTypeIsActive(BaseGameState.GameStateTypes type)
	{
		// Precondition: a state of this type must exist, because a null lookup is dereferenced
		// here.
		return getGameStateType(type).enabled;
	}

    /// <summary>
    /// Returns the callback for the first game state it finds that actually returns one
    /// </summary>
    public SlamCompleteCallback getSlamCallback()
    {
        for (int i = 0; i < gameStates.Length; i++)
        {
            if (gameStates[i].enabled)
            {
                SlamCompleteCallback callback = gameStates[i].getSlamCallback();
                if (callback != null)
                {
                    return callback;
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Slam the character to a position based on type or index or back to its spot
    /// </summary>
    public Transform getSlamTarget(BaseGameState.GameStateTypes type, int index = -1)
    {
        // Has the same precondition as gameStateTypeIsActive; index -1 is passed on unchanged.
        return getGameStateType(type).getSlamTarget(index);
    }

    /// <summary>
    /// Every enabled state receives the event, and none is skipped after one returns true, because
    /// registerEvent runs before the OR. The result is true if any state handled the event.
    /// </summary>
    public bool notifyGameState(BaseGameState.GameStateEvents gsEvent, int dataInt1, int dataInt2, string dataStr1)
	{
		bool returnVal = false;

		for (int i = 0; i < gameStates.Length; i++)
		{
			if (gameStates[i].enabled)
			{
				bool value = gameStates[i].registerEvent(gsEvent, dataInt1, dataInt2, dataStr1);
				returnVal = returnVal || value;
			}
		}

		return returnVal;
    }
    /// <summary>
    /// The shorter overloads fill the unused data with -1 and an empty string.
    /// </summary>
    public bool notifyGameState(BaseGameState.GameStateEvents gsEvent)
    {
        return notifyGameState(gsEvent, -1, -1, string.Empty);
    }
    public bool notifyGameState(BaseGameState.GameStateEvents gsEvent, int dataInt1)
    {
        return notifyGameState(gsEvent, dataInt1, -1, string.Empty);
    }
    public bool notifyGameState(BaseGameState.GameStateEvents gsEvent, int dataInt1, int dataInt2)
    {
        return notifyGameState(gsEvent, dataInt1, dataInt2, string.Empty);
    }
    public bool notifyGameState(BaseGameState.GameStateEvents gsEvent, int dataInt1, string dataStr1)
    {
        return notifyGameState(gsEvent, dataInt1, -1, dataStr1);
    }
}
