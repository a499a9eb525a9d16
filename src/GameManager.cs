/*
 * Drives one game level. firstInit finds the scene's grid, player, dog, camera and managers once
 * and wires the player's match, recipe and overstack callbacks. startGame then loads a level from
 * the property list, the held data or a test file, and sets up grid, objectives, cameras and
 * visuals in that order. Each frame Update advances the grid and particles and routes input either
 * to movement or, while an on-demand powerup wants taps, to tap controls. Match and turn events
 * are forwarded to the game state manager, and analytics tallies build up until onExit logs them.
 */
#define SHOW_ERROR

using UnityEngine;
using System.Collections.Generic;
using Fabric;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Shared across instances and created only on the first Awake.
	/// </summary>
	private static Notify notify = null;	// error log
	
	private Grid grid;
	private Dog dog;
	private Player player;
	/// <summary>
	/// Slot 0 is overwritten in firstInit with the Cameraman of the CameraHandle object and serves
	/// as the main camera.
	/// </summary>
	public Cameraman[] cameramen;
	private GameSet gameSet;

	private InGameScreenState.InGameScreenStates screenState = InGameScreenState.InGameScreenStates.Uninitialized;
	/// <summary>
	/// Holds the state replaced by the last accepted change; disableOnDemandPowerup checks it
	/// before returning to Normal.
	/// </summary>
	private InGameScreenState.InGameScreenStates lastScreenState = InGameScreenState.InGameScreenStates.Uninitialized;
	private GameStateManager gameStateManager;
	private GridModManager gridModManager;
	private ObjectMaker objectMaker;
	private LevelReader levelReader;
	private UIControlInGame uiGameController;
	private ParticlePool particlePool;
	private DepthCamera depthCam;

	private List<IControls> controlScripts = new List<IControls>();
	/// <summary>
	/// firstInit searches these objects for IControls components, and their order sets polling
	/// priority in the update methods.
	/// </summary>
	public GameObject[] controlScriptObjects;
	private bool pauseGame = false;
	private bool controlsEnabled = true;
	/// <summary>
	/// True while an on-demand powerup takes grid taps instead of movement input.
	/// </summary>
	private bool isTapControls = false;
	
	private OnDemandPowerupTypes.Type currentOnDemandPowerup = OnDemandPowerupTypes.Type.NONE;
	/// <summary>
	/// Indexed by the OnDemandPowerupTypes.Type value cast to int.
	/// </summary>
	public OnDemandPowerup[] onDemandPowerups = new OnDemandPowerup[6];

	private bool initialized = false;

	private float timeSinceMove = 0.0f;
	/// <summary>
	/// Index into shimmerFreqencies: the first shimmer comes after 10 seconds without a move, then
	/// one every 2.5 seconds until a real move resets it.
	/// </summary>
	private int shimmerIndex = 0;
	private float[] shimmerFreqencies = new float[2] {10.0f, 2.5f};
	/// <summary>
	/// A shimmer also fires after every third match counted since the last objective match.
	/// </summary>
	private int NON_OBJECTIVE_SHIMMER_FREQUENCY = 3;

	/// <summary>
	/// Filled by grid.layoutGrid with the cell of each grown powerup.
	/// </summary>
	private Dictionary<GrownPowerupTypes.Type, Vector2> grownTypeToCell = new Dictionary<GrownPowerupTypes.Type, Vector2>();
	/// <summary>
	/// Block indices of matched blocks in order, one entry per block, read back as a comma list.
	/// </summary>
	private List<int> matchList = new List<int>();
	/// <summary>
	/// Makes sure a life is used only on the first turn that counts.
	/// </summary>
	private bool lifeSpent;

	public GameObject introManagerPrefab;

	/// <summary>
	/// Out buffer for grid.turnTaken, one flag per growth step; each set flag posts a sound event.
	/// </summary>
	private bool[] growthSteps = new bool[3];

	private EventManager FabricEventMgr;

	public bool testLevelZero;
	public bool testLevelZeroPartTwo;
	public const string LEVEL_KEY = "LEVEL_NAME";

	/// <summary>
	/// Per-level tallies that onExit logs to analytics and then clears.
	/// </summary>
	private Dictionary<string, int> nameToEventCounts = new Dictionary<string, int>();

	public string overrideLevelName = string.Empty;
	/// <summary>
	/// In the game or InGameUIV2 scenes, each true entry adds a powerup property to the level's
	/// property list.
	/// </summary>
	public bool[] grownOverrides = new bool[3];

	private bool allowGCSOverrides = true;
	private const string MATCH_SEVEN_NAME = "match_7";
	private const string MATCH_EIGHT_NAME = "match_8";
	private const string SANDWICH_NAME = "sandwich";
	private const string OVERSTACK_NAME = "overstack";
	
	private void Awake() {
		if (notify == null) {
			notify = new Notify(GetType().Name);
		}
	}

	public void firstInit()
	{
		// The lookups and callback registration run once; later calls return right away.
		if (grid != null) return;
		
		grid = FindObjectOfType(typeof(Grid)) as Grid;
		player = FindObjectOfType(typeof(Player)) as Player;
		dog = FindObjectOfType(typeof(Dog)) as Dog;

		GameObject cameraObj = GameObject.Find("CameraHandle");
		// The camera handle may be a prefab instance, so the clone name is tried next.
		if(cameraObj == null) cameraObj = GameObject.Find("CameraHandle(Clone)");
		if(cameraObj)
		{
			cameramen[0] = cameraObj.GetComponent<Cameraman>();
		}
		else
		{
			notify.Error("Cannot find main camera Cameraman script!");
		}

		gameSet = FindObjectOfType(typeof(GameSet)) as GameSet;
		gameStateManager = FindObjectOfType(typeof(GameStateManager)) as GameStateManager;
		gridModManager = FindObjectOfType(typeof(GridModManager)) as GridModManager;
		objectMaker = FindObjectOfType(typeof(ObjectMaker)) as ObjectMaker;
		levelReader = LevelReader.Instance;
		particlePool = FindObjectOfType(typeof(ParticlePool)) as ParticlePool;
		depthCam = World3DManager.Instance.getScene(World3DManager.SceneType.Game).transform.GetComponentInChildren<DepthCamera>();

		FabricEventMgr = EventManager.Instance;

		objectMaker.init();

		// The ground collider is on only during grid.firstInit and is turned off right after.
		gameSet.EnableGroundCollider(true);
		grid.firstInit(this, levelReader, objectMaker, gridModManager);
		gameSet.EnableGroundCollider(false);

		player.registerMatchCallback(matchCallback);
		player.registerRecipePreMatchCallback(recipeCallback);
		player.registerOverstackCallback(overstackCallback);

		for(int o=0; o<controlScriptObjects.Length; o++)
		{
			MonoBehaviour[] behaviors = controlScriptObjects[o].GetComponents<MonoBehaviour>();
			for(int b=0; b<behaviors.Length; b++)
			{
				if(behaviors[b] as IControls != null)
				{
					controlScripts.Add((IControls)behaviors[b]);
					int added = controlScripts.Count - 1;
					// Swipe controls take their camera from cameramen[0], so the camera lookup
					// above must have succeeded.
					if(controlScripts[added] as SwipeControls != null)
					{
						((SwipeControls)controlScripts[added]).setMainCamera(cameramen[0].gameObject.GetComponentInChildren<Camera>());
					}
				}
			}
		}
	}

	public void startGame(Dictionary<string, string> propertyList)
	{
		
		// Cleared first so Update and turnTaken leave the grid alone while the level is rebuilt.
		initialized = false;
		
		if (grid == null)
			firstInit();
			
		init(propertyList);

		if (depthCam != null)
		{
			depthCam.Reset();
		}
		
	}

	private void init(Dictionary<string, string> propertyList)
	{
		// These overrides apply only in these two scenes, and a property list is created if none
		// was passed. Dictionary.Add throws if a powerupN key is already present.
		if(Application.loadedLevelName == "game" || Application.loadedLevelName == "InGameUIV2")
		{
			for(int g=0; g<grownOverrides.Length; g++)
			{
				if(grownOverrides[g])
				{
					if(propertyList == null)
					{
						propertyList = new Dictionary<string, string>();
					}
					propertyList.Add("powerup"+g, "1");
				}
			}
		}

		string levelName = string.Empty;

		// Level source order: the level key in the properties, then XML held in DataHolder, then a
		// test level file when no level name is held.
		if(propertyList != null && propertyList.ContainsKey(LEVEL_KEY))
		{
			levelName = propertyList[LEVEL_KEY];
			LevelReader.Instance.loadLevelFromFile(levelName);
		}
		else
		{
			DataHolder dataHolder = DataHolder.getSingleton();
			levelName = dataHolder.getLevelName();
			if(dataHolder.getLevelContentXML() != string.Empty)
			{
				levelReader.loadLevelString(dataHolder.getLevelContentXML(), dataHolder.getLevelName());
			}
			else if (dataHolder.getLevelName() == string.Empty)
			{
				string path = overrideLevelName;
				MapLocation testLoc = new MapLocation(0,1);
				// The test flags select map location (0,0) and a fixed tutorial level; otherwise
				// overrideLevelName is loaded from z_test_levels at location (0,1).
				if(testLevelZero || testLevelZeroPartTwo)
				{
					testLoc = new MapLocation(0,0);
					if(testLevelZeroPartTwo)
					{
						path = "level_tut_02";
					}
					else
					{
						path = "level_one";
					}
				}
				GameData.Instance.CurrentPlayingLevelLocation = testLoc;
				levelName = path;
				levelReader.loadLevelFromFile("z_test_levels/" + levelName);
			}
		}
		
		// The start time feeds the 30-second achievement check in notifyRoundComplete.
		isFirstBossFight = false;
		if(levelReader.tagsContains("firstBossFight"))
		{
			isFirstBossFight = true;
			startTime = Time.time;
		}

		// prepareGround reports whether the barn front is used, and grid.init needs that flag.
		bool barnFront = gameSet.prepareGround(levelReader);
		grid.init(levelReader.getCols(), levelReader.getRows(), barnFront);
		grid.initCharacter(levelReader.getPlayerCol(), levelReader.getPlayerRow(), player);
		
		uiGameController = FindObjectOfType(typeof(UIControlInGame)) as UIControlInGame;
		
		
		gridModManager.init(levelReader, grid, gameStateManager);

		// layout syncs up the gridType data into the cells
		// of the grid itself, so everything that needs that
		// data needs to go after this line.
		grid.layoutGrid(propertyList, ref grownTypeToCell);
		if(SystemManager.AllowGrass())
		{
			grid.layoutGrass(propertyList);
		}
		
		// The game state manager receives this manager, the grid and the player after layout, and
		// the pre-objective UI then lists the grown powerups the layout enabled.
		gameStateManager.init(levelReader, uiGameController, this, grid, player);
		uiGameController.preObjectiveUI.setGrownPowerups(grid.getEnabledGrownPowerups());

		for(int c=0; c<cameramen.Length; c++)
		{
			cameramen[c].init(grid.getGridCenter(), grid.getGridPositions(cameramen[c].getGridTypeMask()),
				player.transform, dog.transform, player.getStackTopTransform(), uiGameController,
				levelReader.getCurrentLevelType(false), uiGameController.isTutorialActive());
		}
		
		isTapControls = false;
		controlsEnabled = true;
		// A powerup still active from an earlier level is finished before the reset.
		if(currentOnDemandPowerup != OnDemandPowerupTypes.Type.NONE)
		{
			onDemandPowerups[(int)currentOnDemandPowerup].powerupFinished();
		}
		// Always called, so tap mode, the dog and the powerup buttons are reset as well.
		disableOnDemandPowerup();
		
		_initVisuals(propertyList, levelName);
		
		AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "game_start", string.Empty,
			GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
		
		// The key is the level type, an underscore and the level index, and it must match the key
		// onExit reads.
		AnalyticsManager.StartTimer(GameData.Instance.getCurrentLevelType() + "_" + GameData.Instance.getCurrentLevelIndex());
		
		timeSinceMove = 0.0f;
		shimmerIndex = 0;
		
		initialized = true;

		matchList.Clear();
		lifeSpent = false;
		// Uninitialized always passes setScreenState's change check, so the UI is notified even on
		// a restart.
		setScreenState(InGameScreenState.InGameScreenStates.Uninitialized);
		
		gameSet.EnableGroundCollider(false);
	}
	
	private void _initVisuals(Dictionary<string, string> propertyList, string levelName)
	{
		gameSet.init(grid);
		
		int backgroundIndex = 0;
		int triIndex = 0;
		
		MapLocation loc = GameData.Instance.CurrentPlayingLevelLocation;
		backgroundIndex = loc.mapID;
		
		// Used for determining which background to use and the gradient art displayed on the buttons
		IList<LevelInfoForMap> levels = GCSDataHelper.getLevelsInMap(backgroundIndex);
		
		// triIndex splits the map's levels into thirds by node. With 12 levels each third is 4, so
		// node 9 gives floor(9/4) = 2. With fewer than 3 levels it stays 0, and the clamp keeps
		// extra nodes such as node 12 of 13 in third 2.
		if (levels.Count > 0)
		{
			if ((levels.Count / 3) == 0)
			{
				triIndex = 0;
			}
			else
			{
				triIndex = (int)Mathf.Floor((float)loc.nodeID / (float)(levels.Count / 3));
			}
			
			triIndex = Mathf.Clamp(triIndex, 0, 2);
		}
		
		gameSet.prepareBackground(backgroundIndex, triIndex);
		
		if(uiGameController != null && uiGameController.levelNumberUI != null)
		{
			bool show = false;
			// The level name label shows only when the global table value is exactly "1".
			string showVal = GCSDataHelper.getGlobalTableValue("SHOW_LEVEL_NAMES");
			if(showVal == "1")
				show = true;
			NGUITools.SetActive(uiGameController.levelNumberUI.gameObject, show);
			if(show)
			{
				UISysFontLabel label = uiGameController.levelNumberUI.GetComponentInChildren<UISysFontLabel>();
				if(label)
				{
					label.Text = "L" + GameData.Instance.getCurrentLevelIndex()
						+ ": " + levelName;
				}
			}
		}
	}
	
	public void isIntro(bool val)
	{
		if(val == true)
		{
			// An existing intro manager is reused; otherwise the prefab is created as a sibling of
			// this object. Controls stay off until they are enabled again, for example by
			// outroFinishedCallback.
			IntroManager intro = FindObjectOfType(typeof(IntroManager)) as IntroManager;
			if(!intro)
			{
				GameObject introManagerObj = (GameObject)Instantiate(introManagerPrefab);
				intro = introManagerObj.GetComponentInChildren<IntroManager>();
				introManagerObj.transform.parent = transform.parent;
			}

			intro.gameCamera = cameramen[0].cam;
			
			intro.onPrefabsLoaded();
			controlsEnabled = false;
		}
		else
		{
			// Without an intro, any intro object is torn down, the main camera is switched on, and
			// the dog starts its sleep particles except in boss fights.
			IntroManager intro = FindObjectOfType(typeof(IntroManager)) as IntroManager;
			if(intro != null)
			{
				Destroy(intro.objectToDestory);
			}
			cameramen[0].cam.enabled = true;
			if(dog && !levelReader.getIsBossFight())
			{
				dog.startSleepParticles();
			}
		}
	}

	public void preObjectiveStart()
	{
		setScreenState(InGameScreenState.InGameScreenStates.PreObjective);
	}

	public void preObjectiveComplete()
	{
		setScreenState(InGameScreenState.InGameScreenStates.Normal);
	}

	public void resultsStart()
	{
		setScreenState(InGameScreenState.InGameScreenStates.Results);
	}

	public void introComplete()
	{
		// Passing through PreObjective first means the UI sees both transitions, since
		// setScreenState ignores a repeat of the current state.
		setScreenState(InGameScreenState.InGameScreenStates.PreObjective);
		setScreenState(InGameScreenState.InGameScreenStates.Normal);
	}
	
	private bool isFirstBossFight = false;
	private float startTime;

	public void onEnter()
	{
		
	}
		
	public void onExit()
	{
		// Analytics end level
		string actionKeyName = GameData.Instance.getCurrentLevelType() + "_" + GameData.Instance.getCurrentLevelIndex();
		// Timing is logged only when the elapsed time read for the key started in init is
		// positive.
		float time = AnalyticsManager.GetElapsedTimeInSeconds(actionKeyName, true);
		if(time > 0.0f)
		{
			AnalyticsManager.LogTiming(actionKeyName, time + string.Empty);
		}

		foreach(KeyValuePair<string, int> pair in nameToEventCounts)
		{
			if(pair.Value > 0)
			{
				Debug.Log("ANALYTICS! action[" + pair.Key + "], amount [" + pair.Value + "]");
				AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), pair.Key, string.Empty, pair.Value + string.Empty,
					GameData.Instance.getCurrentLevelForAnalytics());
			}
		}
		nameToEventCounts.Clear();

		// Only the first swipe controls script reports analytics.
		for(int c=0; c<controlScripts.Count; c++)
		{
			if(controlScripts[c] as SwipeControls != null)
			{
				((SwipeControls)controlScripts[c]).reportAnalytics();
				break;
			}
		}


		// Any active powerup is finished before the grid, player and dog exit, and controls are
		// turned off.
		if(currentOnDemandPowerup != OnDemandPowerupTypes.Type.NONE)
		{
			onDemandPowerups[(int)currentOnDemandPowerup].powerupFinished();
			disableOnDemandPowerup();
		}
		
		grid.onExit();
		enableControls(false);
		player.onExit();
		dog.onExit();
	}
	
	void Update()
	{
		
		float deltaTime = Time.deltaTime;
		// While paused, the grid and particles advance with zero time, but input polling below
		// still runs.
		if(pauseGame)
		{
			deltaTime = 0.0f;
		}	
		
		
		if(initialized)
		{
			grid.externalUpdate(deltaTime);
			particlePool.externalUpdate(deltaTime);
		}
		// Input stops once the game is over or while the active powerup blocks controls.
		if(gameStateManager && gameStateManager.isGameOver()) return;
		if(currentOnDemandPowerup != OnDemandPowerupTypes.Type.NONE &&
			!onDemandPowerups[(int)currentOnDemandPowerup].allowControls())
		{
			return;
		}
		
		if(!isTapControls)
		{
			_updateMovementControls();
		}
		else
		{
			_updateTapControls();
		}
		
	}
	
	void LateUpdate()
	{
		if(initialized)
			grid.externalLateUpdate();
	}
	
	private void _updateMovementControls()
	{
		int col = 0;
		int row = 0;
		bool isMomentaryMove = false;
		bool isSwipingMove = false;
		bool isMoveToCell = false;
		bool isSwiping = false;
		// Scripts are polled in order and polling stops at the first one reporting a cell move or
		// a swipe, so earlier scripts take precedence. Polling happens even while controls are
		// disabled.
		for(int s=0; s<controlScripts.Count; s++)
		{
			if(controlScripts[s] != null)
			{
				controlScripts[s].updateControls(out col, out row, out isMomentaryMove, out isSwipingMove);
				if(col != 0 || row != 0 || isMomentaryMove)
				{
					isMoveToCell = true;
					break;
				}
				else if(isSwipingMove)
				{
					isSwiping = true;
					break;
				}
			}
		}
		
		if(!controlsEnabled)
		{
			return;
		}
		
		// Momentary moves do not reset the shimmer timer.
		if(isMoveToCell)
		{
			player.moveRelative(col, row, false);
			if(!isMomentaryMove)
			{
				timeSinceMove = 0.0f;
				shimmerIndex = 0;
			}
		}
		
		if (player != null)
			player.movePending(isSwiping);
		
		// The shimmer timer uses the real frame time, not the paused delta. The loop removes whole
		// periods: 23 seconds at index 0 subtracts 10 twice, leaving 3, and the index then moves
		// to 1.
		if(!isTapControls)
		{
			timeSinceMove += Time.deltaTime;
			if(timeSinceMove >= shimmerFreqencies[shimmerIndex])
			{
				while(timeSinceMove >= shimmerFreqencies[shimmerIndex])
				{
					timeSinceMove -= shimmerFreqencies[shimmerIndex];
				}
				shimmerIndex = Mathf.Clamp(shimmerIndex + 1, 0, shimmerFreqencies.Length - 1);
				gameStateManager.shimmer(grid, player);
			}
		}
	}
	
	public void shimmer()
	{
		gameStateManager.shimmer(grid, player);
	}
	
	private void _updateTapControls()
	{
		Vector2 screenPosition = Vector2.zero;
		bool isTouching = false;
		for(int s=0; s<controlScripts.Count; s++)
		{
			if(controlScripts[s] != null && controlScripts[s].updateTapControls(out screenPosition))
			{
				isTouching = true;
				break;
			}
		}
		
		if(!controlsEnabled)
		{
			return;
		}
		
		if(isTouching)
		{
			Vector2 pos;
			// Only taps that land on a grid cell reach the powerup, and tap mode ends when
			// tapPosition returns true.
			if(grid.reportTouch(screenPosition, out pos))
			{
				// tap our on demand powerup here.
				if(onDemandPowerups[(int)currentOnDemandPowerup].tapPosition((int)pos.x, (int)pos.y, grid, player))
				{
					disableOnDemandPowerup();
				}
			}
		}
	}
	
	public void matchCallback(bool preMatch, int matchIndex, int matchAmount, int crates, bool isSandwich, bool pendingSandwich, bool ignoreTurn)
	{
		// Calls made before the match are ignored; all handling runs after it.
		if(!preMatch)
		{
			
			int score = Scoring.getScore(matchAmount, isSandwich);
			string scoreString = Scoring.getScoreString(objectMaker.getBlockData(matchIndex).blockName, matchAmount, isSandwich);
			// Score, match index and crates are sent before the turn, so the objective states see
			// the match before the turn count.
			gameStateManager.notifyGameState(BaseGameState.GameStateEvents.MatchScore, score, matchIndex, scoreString);
			gameStateManager.notifyGameState(BaseGameState.GameStateEvents.MatchIndex, matchIndex, matchAmount);
			
			if(crates > 0)
				gameStateManager.notifyGameState(BaseGameState.GameStateEvents.CratesCleared, crates);
			
			bool originalSandwich = isSandwich;
			
			if(!ignoreTurn)
			{
				// A sandwich match costs no turn, but turnTaken still sends the event with zero
				// turns.
				int turnCount = 1;
				if(isSandwich)
					turnCount = 0;
				
				turnTaken(turnCount, pendingSandwich); //count it
			}
			
			int matchesAfterObjective = player.getMatchesSinceObjective();
			// Triggers at 3, 6, 9 and so on matches since the last objective match, never at 0.
			if(matchesAfterObjective != 0 && matchesAfterObjective % NON_OBJECTIVE_SHIMMER_FREQUENCY == 0)
			{
				gameStateManager.shimmer(grid, player); // shimmer non-objective icons.
			}
			
			// Adds one entry per block: a match of 4 blocks with index 2 adds 2 four times.
			if(matchIndex != -1)
			{
				// not a crate
				for(int i=0; i<matchAmount; i++)
				{
					matchList.Add(matchIndex);
				}
			}

			// A match of 8 or more counts only as match_8, and a match of exactly 7 counts as
			// match_7.
			if(matchAmount >= 8)
			{
				incrementAnalyticCount(MATCH_EIGHT_NAME, 1);
			}
			else if (matchAmount >= 7)
			{
				incrementAnalyticCount(MATCH_SEVEN_NAME, 1);
			}

			if(isSandwich || originalSandwich)
			{
				incrementAnalyticCount(SANDWICH_NAME, 1);
			}
		}
		
	}

	private void incrementAnalyticCount(string eventName, int amount)
	{
		// The key is created at zero on first use.
		if(!nameToEventCounts.ContainsKey(eventName))
		{
			nameToEventCounts.Add(eventName, 0);
		}
		nameToEventCounts[eventName] += amount;
	}
	
	public void recipeCallback(int amount, int[] matchIndices)
	{
		int lastIndex = -1;
		// Reads only the first amount entries. A -1 repeats the last real index, and a -1 with no
		// earlier index is skipped: [2,-1,5] adds 2,2,5 and [-1,3] adds 3.
		for(int i=0; i<amount; i++)
		{
			if(matchIndices[i] != -1)
			{
				matchList.Add(matchIndices[i]);
				lastIndex = matchIndices[i];
			}
			else if (lastIndex != -1)
			{
				matchList.Add(lastIndex);
			}
		}	
	}

	public void turnTaken(int turns, bool isSandwich, bool tellGrid = true)
	{
		// Ignored until init has finished.
		if (!initialized) return;
		
		if(turns > 0 && tellGrid)
		{
			// The grid is told at most one turn per call, so turns=3 passes 1, while the game
			// states still receive the full count.
			grid.turnTaken(Mathf.Min(1, turns), ref growthSteps);
			for(int g=0; g<growthSteps.Length; g++)
			{
				if(growthSteps[g])
				{
					if(FabricEventMgr)
					{
						FabricEventMgr.PostEvent("Seeds/FromSeedStep/"+g);
					}
				}
			}
		}
		
		// Expects the game state manager to hold a turns state; the tutorial sees the turn number
		// after this turn is added.
		GS_Turns turnsState = (GS_Turns)gameStateManager.getGameStateType(BaseGameState.GameStateTypes.Turns);
		int currentTurn = turnsState.getCurrentTurn();
		
		uiGameController.updateTutorial(currentTurn + turns);
		
		gameStateManager.notifyGameState(BaseGameState.GameStateEvents.TurnTaken, turns, isSandwich ? 1 : 0);
		
		// A life is spent on the first turn in this level that costs turns; init resets lifeSpent.
		if(!lifeSpent && turns > 0)
		{
			lifeSpent = true;
			GameData.Instance.PlayerInfo.UseLife();
		}

	}
	
	public void overstackCallback(bool intro)
	{
		// The intro phase focuses the camera on the player and locks controls. The closing phase
		// clears the focus and restores Normal and controls only if the game is not over.
		if(intro)
		{
			cameramen[0].focusOn(player.transform);
			setScreenState(InGameScreenState.InGameScreenStates.Overstack);
			controlsEnabled = false;

			incrementAnalyticCount(OVERSTACK_NAME, 1);
		}
		else
		{
			cameramen[0].focusOn(null);
			if(!gameStateManager.isGameOver())
			{
				setScreenState(InGameScreenState.InGameScreenStates.Normal);
				controlsEnabled = true;
			}
		}
	}
	
	public bool canApplyOnDemandPowerup(OnDemandPowerupTypes.Type type)
	{
		bool canApply = onDemandPowerups[(int)type].canApplyPowerup(grid, player);
		// If player movement is paused, no powerup can be applied.
		if(player.isMovementPaused())
		{
			canApply = false;
		}
		return canApply;
	}
	
	public bool applyOnDemandPowerup(OnDemandPowerupTypes.Type type)
	{
		{
			if(onDemandPowerups[(int)type].canApplyPowerup(grid, player))
			{
				// Tap mode starts only when applyPowerup returns true; either way the powerup
				// buttons lock and the screen switches to PowerupAnimation.
				currentOnDemandPowerup = type;
				if(onDemandPowerups[(int)type].applyPowerup(grid, player))
				{
					isTapControls = true;
				}
				dog.resetToTop(true);
				uiGameController.powerupsEnableable(false);
				setScreenState(InGameScreenState.InGameScreenStates.PowerupAnimation);
				
				return true;
			}
		}
		return false;
	}
	
	public void disableOnDemandPowerup()
	{
		if(isTapControls)
		{
			isTapControls = false;
		}
		dog.resetToTop(false);
		currentOnDemandPowerup = OnDemandPowerupTypes.Type.NONE;
		uiGameController.powerupsEnableable(true);

		// Returns to Normal only when the state before the last change was Normal, as after Normal
		// then PowerupAnimation.
		if(!gameStateManager.isGameOver() && lastScreenState == InGameScreenState.InGameScreenStates.Normal)
		{
			setScreenState(InGameScreenState.InGameScreenStates.Normal);
		}
	}
	
	public void notifyRoundComplete(BaseGameState.WinLoseTypes winLoseType)
	{
		grid.notifyRoundComplete(winLoseType);
		if(winLoseType == BaseGameState.WinLoseTypes.Win)
		{
			setScreenState(InGameScreenState.InGameScreenStates.Win);
		}
		else
		{
			setScreenState(InGameScreenState.InGameScreenStates.Lose);
		}

		if(FabricEventMgr)
		{
			if(winLoseType == BaseGameState.WinLoseTypes.Win)
			{
				FabricEventMgr.PostEvent("Stinger/Win");
			}
			else
			{
				FabricEventMgr.PostEvent("Stinger/Lose");
			}
		}

		// Reports the achievement when under 30 seconds have passed since init recorded the start
		// time of a first boss fight.
		if(isFirstBossFight)
		{
			float finishTime = Time.time;
			if((finishTime - startTime) < 30.0f)
			{
				StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.FirstBossWinInUnder30Seconds, 1.0f);
			}
		}
	}
	
	public string getMatchListString()
	{
		string matchInfo = string.Empty;
		// Entries 2,2,5 give "2,2,5", and an empty list gives an empty string.
		for(int m=0; m<matchList.Count; m++)
		{
			matchInfo += matchList[m].ToString();
			if(m < matchList.Count - 1)
			{
				matchInfo += ",";
			}
		}
		return matchInfo;
	}
	
	public ParticlePool getParticlePool()
	{
		return particlePool;
	}
	
	public ObjectMaker getObjectMaker()
	{
		return objectMaker;
	}
	
	public GameStateManager getGameStateManager()
	{
		return gameStateManager;
	}
	
	public bool onRoundComplete(BaseGameState.WinLoseTypes winLoseType)
	{
		// When an intro manager is present, the game is delayed under the "intro" key, the outro
		// plays, controls lock, and the method returns false. Otherwise any active powerup is
		// finished, the buttons lock, and it returns true.
		IntroManager intro = FindObjectOfType(typeof(IntroManager)) as IntroManager;
		if(intro)
		{
			gameStateManager.setGameDelay(true, "intro");
			intro.startOutro(outroFinishedCallback, focusCameraOnDogCallback);
			setScreenState(InGameScreenState.InGameScreenStates.Win);

			controlsEnabled = false;
			
			return false;
		}
		else
		{
			player.resetBlinking();
			if(currentOnDemandPowerup != OnDemandPowerupTypes.Type.NONE)
			{
				onDemandPowerups[(int)currentOnDemandPowerup].powerupFinished();
				disableOnDemandPowerup();
			}
			uiGameController.powerupsEnableable(false);
		}
		return true;
		
	}
	public void outroFinishedCallback()
	{
		// Lifts the delay set under the same "intro" key in onRoundComplete.
		gameStateManager.setGameDelay(false, "intro");
		enableControls(true);
	}
	
	public void focusCameraOnDogCallback()
	{
		cameramen[0].focusOn(dog.transform);
	}

	public void onExtraMoves()
	{
		// The grid resumes first, then controls and the powerup buttons come back and the screen
		// returns to Normal.
		grid.onExtraMoves();
		enableControls(true);
		uiGameController.powerupsEnableable(true);

		setScreenState(InGameScreenState.InGameScreenStates.Normal);
	}
	
	public void enableControls(bool val)
	{
		controlsEnabled = val;
	}

	public bool ControlsAreEnabled
	{
		get { return controlsEnabled; }
	}
	
	public void suspendGame(bool val)
	{
		pauseGame = val;
	}
	
	public Vector3 getGrownPosition(GrownPowerupTypes.Type type)
	{
		if(grownTypeToCell.ContainsKey(type))
		{
			Vector2 pos = grownTypeToCell[type];
			return grid.getPositionAt((int)pos.x, (int)pos.y);
		}
		// Vector3.zero when the layout placed no cell of this type.
		return Vector3.zero;
	}
	
	public void setGrownActive(GrownPowerupTypes.Type type)
	{
		if(grownTypeToCell.ContainsKey(type))
		{
			Vector2 pos = grownTypeToCell[type];
			// The generated index is used when the cell holds no Matchable; a Matchable keeps its
			// match index in the new grown cell.
			int indForNextType = grid.generateIndex(2, 1.25f, null);
			IGridValue gridValue = grid.getGridCell((int)pos.x, (int)pos.y);
			if(gridValue != null && gridValue as Matchable != null)
			{
				indForNextType = ((Matchable)gridValue).getMatchIndex();
			}
			grid.setGridCell(GridUtils.GROWN_START_CELL_TYPES[(int)type], (int)pos.x, (int)pos.y, indForNextType);
		}
	}
	
	public List<Vector2> getGrownPositionsList()
	{
		List<Vector2> list = new List<Vector2>();
		foreach(KeyValuePair<GrownPowerupTypes.Type, Vector2> pair in grownTypeToCell)
		{
			list.Add(pair.Value);
		}
		return list;
	}
	
	public Camera getGameCamera(int idx = 0)
	{
		// Indices out of range fall back to camera 0.
		if(idx < 0 || idx >= cameramen.Length)
		{
			idx = 0;
		}
		return cameramen[idx].cam;
	}
	
	public void refocusCamera()
	{
		// Repeats the camera setup from init with the current grid and player, then lets the game
		// set adjust to the orientation.
		for(int c=0; c<cameramen.Length; c++)
		{
			cameramen[c].init(grid.getGridCenter(), grid.getGridPositions(cameramen[c].getGridTypeMask()),
				player.transform, dog.transform, player.getStackTopTransform(), uiGameController,
				levelReader.getCurrentLevelType(false), uiGameController.isTutorialActive());
		}
		gameSet.orientationChange();
	}

	private void setScreenState(InGameScreenState.InGameScreenStates state)
	{
		// A repeated state is ignored unless it is Uninitialized; each accepted change stores the
		// replaced state in lastScreenState and notifies the UI.
		if(state != screenState || state == InGameScreenState.InGameScreenStates.Uninitialized)
		{
			lastScreenState = screenState;
			screenState = state;
			uiGameController.screenStateChange(screenState);
		}
	}

	public bool AllowGCSOverrides
	{
		get { return allowGCSOverrides; }
		set { allowGCSOverrides = true; }
	}

	public bool isInitialized()
	{
		return initialized;
	}
}
