/*
 * Runs the in-game screen: enabling it turns on the 3D game scene, wires the objective, powerup
 * and pre-objective widgets to its GameManager and pools, starts the game with the property list,
 * then plays the first-time intro or hands off to the pre-objective flow. Controls go off while
 * another screen is stacked, during the intro and once exit is confirmed, and come back through
 * introFinished, OnPoppedToTop or the testing path. screenStateChange shows or hides each
 * InGameScreenState widget for a new state, filtered by the intro and tutorial flags. Confirming
 * exit runs an iris conceal whose callback goes back to the map.
 */
#define SHOW_ERROR

using UnityEngine;
using System.Collections.Generic;

public class UIControlInGame : UIControlBase
{
	/// <summary>
	/// Timings for screenStateChange: each widget's present or dismiss value is the base plus its
	/// index times the delta, so later widgets in stateAwareWidgets get slightly larger values.
	/// </summary>
	public const float PRESENT_BASE_SPEED = 0.75f;
	public const float DISMISS_BASE_SPEED = 0.325f;
	public const float PRESENT_DELTA = 0.05f;
	public const float DISMISS_DELTA = 0.025f;

	public static int version = 2;
	
	private static Notify notify = null;
	
	public static UIControlInGame Instance;
	
	public GameObject object3D;
	/// <summary>
	/// Set by OnOkExit; OnIrisFinished reads it to pick how to return to the map, and LoadUI resets
	/// it.
	/// </summary>
	private bool userExit = false;
	
	private GameManager gameManager;
	private WorldLightBox lightBox;
	
	// UI pointers.
	public UIElementBase topBarUI = null;
	public UIElementBase levelNumberUI = null;
	public UIElementBase debugOutputUI = null;
	public UI_InGameScore scoreUI = null;
	public UI_InGameMatches matchesUI = null;
	public UI_InGameOnDemandPowerups powerupUI = null;
	public UIElementBase powerupPreviewUI = null;
	public UI_InGamePreObjective preObjectiveUI = null;
	public UI_InGameScoreGoal scoreGoalUI = null;
	public UI_CrateObjective crateUI = null;
	public UI_OrderObjective orderUI = null;
	public UI_RecipeObjective recipeUI = null;
	public UI_InGameTutorial tutorialUI = null;
	
	/// <summary>
	/// Filled in EnableUI from every InGameScreenState found in the scene; screenStateChange walks
	/// it by index, and that index also sets each widget's stagger.
	/// </summary>
	private InGameScreenState[] stateAwareWidgets;
	/// <summary>
	/// True while the level still has tutorial steps; once setTutorialType returns false,
	/// updateTutorial stops asking and the flag stays false until the next EnableUI.
	/// </summary>
	private bool tutorialActive;
	/// <summary>
	/// True from the start of a first-time intro until introFinished; while set, widgets not
	/// allowed in the intro cinematic are hidden.
	/// </summary>
	private bool isIntro = false;
	private bool isStacked = false;
	public bool TestingLevel { get { return testingLevel; } set { testingLevel = value; } }
	private bool testingLevel = false;
	/// <summary>
	/// When not empty and the loaded scene name lacks mainScene, EnableUI injects it as the
	/// PresentID property.
	/// </summary>
	public string testingPresentID = string.Empty;
	
	protected override void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}	

		base.Awake();
		Instance = this;
	}
	
	public override void LoadUI(Dictionary<string, string> propertyList = null)
	{
		versionNum = UIControlInGame.version;
		
		base.LoadUI(propertyList);
		
		// Each cast assumes the element found is of the named widget type; later methods use these
		// fields without null checks, except for the debug and preview panels.
		crateUI = (UI_CrateObjective)FindElement("InGame_ObjectiveCrate", true);
		orderUI = (UI_OrderObjective)FindElement("InGame_ObjectiveOrder", true);
		recipeUI = (UI_RecipeObjective)FindElement("InGame_ObjectiveRecipe", true);
		
		scoreUI = (UI_InGameScore)FindElement("InGame_Score", true);
		scoreGoalUI = (UI_InGameScoreGoal)FindElement("PanelInGameOrderScore", true);
		matchesUI = (UI_InGameMatches)FindElement("InGame_Matches", true);
		powerupUI = (UI_InGameOnDemandPowerups)FindElement("InGame_Powerups", true);
		powerupPreviewUI = FindElement("PanelInGamePowerUpsPopUp", true); //hidden at start on a panel
		topBarUI = FindElement("PanelTopBarBG", true);
		levelNumberUI = FindElement("PanelInGameLevelNumber_2", true);
		debugOutputUI = FindElement("InGame_DebugOutput", true);
		preObjectiveUI = (UI_InGamePreObjective)FindElement("InGame_PreObjective", true);
		tutorialUI = (UI_InGameTutorial)FindElement("InGame_Tutorial", true);
		
		userExit = false;

	}
	
	public override void EnableUI(Dictionary<string, string> propertyList = null)
	{
		base.EnableUI();
		
		object3D = World3DManager.Instance.enableScene(World3DManager.SceneType.Game, true);
		gameManager = object3D.GetComponentInChildren<GameManager>();
		
		gameManager.firstInit();

		// Get all the pools and controllers we're going to need.
		ObjectMaker objectMaker = gameManager.getObjectMaker();
		ParticlePool particlePool = gameManager.getParticlePool();
		
		
		// This is a little more kosher but will get overwritten by
		// whatever GCS has in it, if it is filled out.
		if(Application.loadedLevelName.Contains("mainScene") == false && testingPresentID != string.Empty) {
			if(propertyList == null) {
				propertyList = new Dictionary<string, string>();
			}
			propertyList.Add("PresentID", testingPresentID);
		}
		string testPresentID = string.Empty;
		if(propertyList != null && propertyList.ContainsKey("PresentID")) {
			testPresentID = propertyList["PresentID"];
		}
	
		// Initialize progress bars.
		crateUI.controllerInit(objectMaker, particlePool);
		orderUI.controllerInit(objectMaker, particlePool);
		recipeUI.controllerInit(objectMaker, particlePool);
		
		// Initialize the element box controllers.
		powerupUI.controllerInit(gameManager);
		preObjectiveUI.controllerInit(gameManager, testPresentID);

		// Turn off debug UI.
		if(debugOutputUI) {
			NGUITools.SetActive(debugOutputUI.gameObject, false);
		}
		
		// Turn off powerup preview UI.
		if(powerupPreviewUI) {
			NGUITools.SetActive(powerupPreviewUI.gameObject, false);
		}

		if (AppController.IsGeoBeta())
		{
			NGUITools.SetActive(powerupUI.gameObject, false);
		}
		
		stateAwareWidgets = FindObjectsOfType(typeof(InGameScreenState)) as InGameScreenState[];

		// Fire up the game.
		if(gameManager != null) {
			// Testing levels run with AllowGCSOverrides off, all others with it on; it is set
			// before onEnter and startGame.
			if(testingLevel == true) {
				gameManager.AllowGCSOverrides = false;
			}
			else {
				gameManager.AllowGCSOverrides = true;
			}
			gameManager.onEnter();
			gameManager.startGame(propertyList);
			// Controls stay off after the start; the intro, testing and pre-objective branches
			// below decide when they come back.
			gameManager.enableControls(false);
		}
		
		// Turn 0 picks the first tutorial; setTutorialType's result says whether a tutorial is
		// running.
		InGameTutorialTypes.Type turn1tutorial = LevelReader.Instance.getTutorialType(0);
		tutorialActive = tutorialUI.setTutorialType(turn1tutorial);
		
		// Zero progress on the current level, outside bonus-level mode, counts as a first play;
		// both intro branches end the pre-objective panel at once.
		if(GameData.Instance.CurrentPlayingLevelLocation.GetProgress() <= 0 && !AppController.isBonusLevelMode) // if first time play
		{	
			isIntro = true;
			AnalyticsManager.LogGameAction("1","start_cut_scene", string.Empty, string.Empty, -1);
			// The two intro branches differ only in startIntro's first argument, which is false
			// for a level whose name contains level_tut_02; both hand back through introFinished.
			if(LevelReader.Instance.getCurrentLevelName().Contains("level_tut_02") == false) {
				// This will go away if the intro works properly. 
				gameManager.isIntro(true);
				
				IntroManager introManager = FindObjectOfType(typeof(IntroManager)) as IntroManager;
				
				preObjectiveUI.end(true);
				
				introManager.startIntro(true, introFinished);
				gameManager.enableControls(false);
			}
			else
			{
				// This will go away if the intro works properly. 
				gameManager.isIntro(true);
				
				IntroManager introManager = FindObjectOfType(typeof(IntroManager)) as IntroManager;
				
				preObjectiveUI.end(true);
				introManager.startIntro(false, introFinished);
				gameManager.enableControls(false);
			}
		}
		else // If not, won't call intro.
		{
			isIntro = false;
			// This will go away if the intro works properly. 
			gameManager.isIntro(false);
			// A testing level skips the pre-objective flow and starts play with controls on;
			// otherwise preObjectiveUI.kickoff takes over with this screen passed in.
			if(testingLevel) {
				gameManager.enableControls(true);
				gameManager.suspendGame(false);
			}
			else {
				preObjectiveUI.kickoff(this);
			}
		}
		
		lightBox = object3D.GetComponentInChildren<WorldLightBox>();
		
		if(lightBox != null)
		{
			lightBox.Set();
		}
		
		if(MusicManager.Instance != null)
		{
			MusicManager.Instance.goLevelMusic(LevelReader.Instance.getIsBossFight());
		}
		
		// Run iris.
		if(IrisEffect.Instance != null) {
			// The iris is centred on the player's lookAtMeTransform, projected through the first
			// Camera under the game scene, before the reveal wipe runs.
			Transform focusPoint = object3D.transform.GetComponentInChildren<Player>().lookAtMeTransform;
			Camera camera = object3D.GetComponentInChildren<Camera>();
			IrisEffect.Instance.setFocusUVFromWorldPoint(focusPoint.position, camera);
			StackRabbitIris.GoWipe(IrisEffect.IrisDirection.Reveal, null, string.Empty, StackRabbitIris.PatternType.DoNotSet);
		}
	}
	
	public override void UnloadUI()
	{
		base.UnloadUI();
		
		if(gameManager)
		{
			gameManager.onExit();
		}
	}
	
	public override void DisableUI() {
		base.DisableUI();
		
		if(gameManager)
		{
			gameManager.onExit();
		}
		
		World3DManager.Instance.disableScene(World3DManager.SceneType.Game, false);
	}
	
	/// <summary>
	/// Callback given to IntroManager.startIntro; clearing isIntro stops screenStateChange
	/// filtering on it, and the player gets control.
	/// </summary>
	public void introFinished() {
		isIntro = false;
		gameManager.enableControls(true);
		gameManager.introComplete();
	}
	
	public void updateTutorial(int currentTurn)
	{
		if(tutorialActive)
		{
			tutorialActive = tutorialUI.setTutorialType(LevelReader.Instance.getTutorialType(currentTurn));
		}
	}
	
	public void OnBtnMenuMusic()
	{
		if(MusicManager.Instance != null)
		{
			MusicManager.Instance.MusicEnabled = !MusicManager.Instance.MusicEnabled;
		}
	}
	
	public void OnBtnMenuSFX()
	{
		if(MusicManager.Instance != null)
		{
			MusicManager.Instance.SoundsEnabled = !MusicManager.Instance.SoundsEnabled;
		}
	}
	
	public void OnBtnExitGame()
	{
		// When testing from the level editor, exit slides the editor back in with no prompt;
		// otherwise an ARE_YOU_SURE yes/no prompt is stacked and its yes answer calls OnOkExit.
		if(TestingLevel)
		{
			UIControlLevelEditor.Instance.slideIn();
		}
		else
		{
			Dictionary<string,string> propertyList = new Dictionary<string,string>();
			propertyList.Add("showYes", "1");
			propertyList.Add("showNo", "1");
		    propertyList.Add("sendClose", "1");
		    propertyList.Add("messageKey", "ARE_YOU_SURE");
		    propertyList.Add("sendCallbackOnPress", "1");

			UIControlPrompt prompt = (UIControlPrompt)UIManagerMS.Instance.GoToScreen(ScreenType.ST_PromptMedium, true, propertyList, "GamePause");
			
			prompt.onYesCallback = OnOkExit;
		}
	}
	
	private void OnOkExit()
	{
		// Quit analytics are logged only if a turn was used: 20 total and 17 remaining logs quit,
		// plus run_out when lives are 0 or below.
		GS_Turns gsTurns = (GS_Turns)GameStateManager.Instance.getGameStateType(BaseGameState.GameStateTypes.Turns);
	    if(gsTurns.getTotalTurns() != gsTurns.getRemainingTurns()) {  // if any turns played
	        if(GameData.Instance.PlayerInfo.Lives <= 0) {
	            AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "carrot", "run_out", GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
	        }
	        AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "quit", string.Empty, GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
	    }
		
		Transform focusPoint = object3D.transform.GetComponentInChildren<Player>().lookAtMeTransform;
		Camera camera = object3D.GetComponentInChildren<Camera>();
		IrisEffect.Instance.setFocusUVFromWorldPoint(focusPoint.position, camera);
		// The conceal iris calls OnIrisFinished on this object by name when done.
		StackRabbitIris.GoIris(IrisEffect.IrisDirection.Conceal, this.gameObject, "OnIrisFinished", StackRabbitIris.PatternType.Default);

		userExit = true;
		gameManager.enableControls(false);
	}
	
	public void OnIrisFinished()
	{
		if(userExit) {
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, null, "GameExit");
		}
		else {
			UIManagerMS.Instance.ClearScreenStack();
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map);
		}
	}
	
	/// <summary>
	/// Undoes OnStacked once this screen is back on top: elements are told first, then controls and
	/// play resume, the light box is re-set and the transition flag is cleared.
	/// </summary>
	public override void OnPoppedToTop(ScreenType prevTopType)
	{
		UIManagerMS.Instance.HideDarkMask();
		
		foreach(KeyValuePair<string,UIElementBase> items in Elements)
		{
			items.Value.OnPoppedToTop(prevTopType);
		}
		
		gameManager.enableControls(true);
		gameManager.suspendGame(false);
		isStacked = false;
		
		if(lightBox != null)
		{
			lightBox.Set();
		}
		
		this.isInTransition = false;
	}
	
	public override void OnStacked(ScreenType newTopType)
	{
		foreach(KeyValuePair<string,UIElementBase> items in Elements)
		{
			items.Value.OnStacked(newTopType);
		}
	
		gameManager.enableControls(false);
		gameManager.suspendGame(true);
		isStacked = true;
	}

	public GameManager GameManager
	{
		get { return gameManager; }
	}
	
	public void powerupsEnableable(bool val)
	{
		powerupUI.powerupsEnableable(val);
	}
	
	public bool isTutorialActive()
	{
		return tutorialActive;
	}
	
	/// <summary>
	/// The order and powerup widgets add every AvoidUIElement they hold, the others only the first
	/// found, which is null when a widget has none.
	/// </summary>
	public List<AvoidUIElement> getElementsToAvoid()
	{
		List<AvoidUIElement> listToReturn = new List<AvoidUIElement>();
		listToReturn.Add(crateUI.gameObject.GetComponentInChildren<AvoidUIElement>());
		AvoidUIElement[] orderUIAvoidables = orderUI.gameObject.GetComponentsInChildren<AvoidUIElement>();
		for(int i=0; i<orderUIAvoidables.Length; ++i)
		{
			listToReturn.Add(orderUIAvoidables[i]);
		}
		listToReturn.Add(recipeUI.gameObject.GetComponentInChildren<AvoidUIElement>());
		listToReturn.Add(matchesUI.gameObject.GetComponentInChildren<AvoidUIElement>());
		
		
		AvoidUIElement[] toAvoidList = powerupUI.gameObject.GetComponentsInChildren<AvoidUIElement>();
		for(int i=0; i<toAvoidList.Length; ++i)
		{
			listToReturn.Add(toAvoidList[i]);
		}
		return listToReturn;
	}
	
    public void OnApplicationFocus( bool focus ) {
        if( focus ) {  // now has focus - focus gained
			_regainedFocus();
		}
     }

	private void OnApplicationPause(bool pauseStatus) {
        if (!pauseStatus) { _regainedFocus();}
	}

	private void _regainedFocus() {
		// The pause prompt appears only on device, outside the end-round coroutine, with controls
		// on, the game initialized and nothing stacked; after OnStacked runs, these checks keep a
		// later focus event from stacking another prompt.
		if(!Application.isEditor && !GameStateManager.Instance.IsInEndRoundCoroutine && gameManager.ControlsAreEnabled && gameManager.isInitialized() && !isStacked) {
	        Dictionary<string,string> propertyList = new Dictionary<string,string>();

			propertyList.Add("showClose", "1");
			propertyList.Add("showOK", "1");
			propertyList.Add("messageKey", "GAME_PAUSED");

			UIManagerMS.Instance.GoToScreen(ScreenType.ST_PromptSmall, true, propertyList, "LostFocus");
		}
	}
	
	// Rebase camera to current aspect ratio.
	private void OnOrientationChange()
	{
		if(gameManager) {
			gameManager.refocusCamera();
		}
	}
	
	public void refreshPowerups(OnDemandPowerupTypes.Type typeToOpen)
	{
		// The powerup bar is re-initialized before looking up the widget for typeToOpen;
		// tryTutorial runs only if that widget exists.
		powerupUI.controllerInit(gameManager);
		UI_OnDemandPowerup opu = powerupUI.getPowerupUI(typeToOpen);
		if(opu)
		{
			opu.tryTutorial();
		}
	}
	public void screenStateChange(InGameScreenState.InGameScreenStates state)
	{
		bool isImmediate = InGameScreenState.isInstant(state);
		
		for(int i=0; i<stateAwareWidgets.Length; ++i)
		{
			// Check if the widget should be visible by default according to the new game state ...
			bool noobVisible = stateAwareWidgets[i].isVisible(state);
			
			// ... but also check if it should be disabed by other in-game modes.
			if(noobVisible) {
				// Disable widgets during the intro sequence.
				if(isIntro && !stateAwareWidgets[i].allowInIntroCinematic) {
					noobVisible = false;
				}
				else if(isTutorialActive() && !stateAwareWidgets[i].allowDuringTutorial) {
					noobVisible = false;
				}
			}
			
			// Example: the widget at index 2 presents with 0.75 + 2 × 0.05 = 0.85 or dismisses
			// with 0.325 + 2 × 0.025 = 0.375; all presenters of one widget get the same value.
			for(int j=0; j<stateAwareWidgets[i].widgetPresenters.Length; ++j)
			{
				Widget_Presenter console = stateAwareWidgets[i].widgetPresenters[j];
				
				if(noobVisible) {
					// Widgets will pop at slightly different times.
					console.present(isImmediate, PRESENT_BASE_SPEED + (float)i * PRESENT_DELTA);
				}
				else {
					// Widgets will pop at slightly different times.
					console.dismiss(isImmediate, DISMISS_BASE_SPEED + (float)i * DISMISS_DELTA);
				}
			}
		}
		
		// If the new screen UI force us into a certain box mode, enter the into mode.
		switch(state)
		{
		case InGameScreenState.InGameScreenStates.PreObjective:
			// Intro the boxes after other stuff has faded in.
			orderUI.introduceUI();
			crateUI.introduceUI();
			recipeUI.introduceUI();
			break;
			
		case InGameScreenState.InGameScreenStates.Uninitialized:
			// Just in case level backs out without presenting objective.
			orderUI.restoreCards();
			crateUI.restoreCards();
			recipeUI.restoreCards();
			break;
		}
	}
	
	public override void OnEscapeButtonClickedHigh()
	{
		// Escape offers exit only on the current screen, when nothing handled it yet and level
		// progress is at least 1; at 0, the first-play case, it stays unhandled.
		if(UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled)
		{	
			if(GameData.Instance.CurrentPlayingLevelLocation.GetProgress() >= 1)
			{
				OnBtnExitGame();
				UIManagerMS.escapeHandled = true;
			}
		}
	}

	public override void OnEscapeButtonClickedLow()
	{
	}
}
