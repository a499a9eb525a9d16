/*
 * Runs the level-won results screen in two modes, chosen by the RESULTS_LITE property. Lite mode
 * enables the lite 3D scene at once and reveals it. Its IntroRoutine then snaps the LoadTransition
 * slide off screen, waits six seconds and plays it back in. Full mode conceals the game with an
 * iris, then starts the tile animator and the game manager's results step. Only when the star
 * animations report back through StarAnimationsFinished does it enable the win or boss 3D scene,
 * show the next button and reveal. Next, or escape, plays an outro, conceals again and goes either
 * to an overriding level or to the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIControlLevelResultsWin : UIControlBase
{
	// UI screen keys from the properties list
	public const string LEVEL_KEY = "LEVEL_OVERRIDE";
	public const string LITE_KEY = "RESULTS_LITE";
	public const string BOSS_KEY = "RESULTS_BOSS";




	// These are references to 3D objects so that we can animate them
	public static UIControlLevelResultsWin Instance = null;
	/// <summary>
	/// Holds whichever 3D scene is active: the lite scene from EnableUI, or the win or boss scene
	/// from StarAnimationsFinished.
	/// </summary>
	public GameObject object3D;
	
	private UIElementBase nextButton;
	private UIElementLevelWinTopBar topBar;
	private UI_InGameScore scoreUI;
	private UI_InGameMatches matchesUI;
	private UI_ResultsTileAnimator tileAnimatorUI;
	/// <summary>
	/// Set when the unlockLevel key is present with any value, and forwarded to the map as "1" in
	/// OnIrisFinished.
	/// </summary>
	private bool unlockLevel = false;
	/// <summary>
	/// When not empty, the next button loads this level directly instead of the map.
	/// </summary>
	private string goToLevel = string.Empty;
	private bool resultsLite = false;
	private bool bossResults = false;
	/// <summary>
	/// Parsed from the comma-separated matchlist property and handed to the block replacer in the
	/// lite and regular win scenes; entries that fail to parse stay 0, e.g. "3,x,5" gives {3,0,5}.
	/// </summary>
	private int[] list_ints;

	public override void LoadUI(Dictionary<string, string> propertyList) 
	{
		base.LoadUI(propertyList);
		nextButton = FindElement("PanelNext", true);
		scoreUI = (UI_InGameScore)FindElement("InGame_Score", true);
		matchesUI = (UI_InGameMatches)FindElement("InGame_Matches", true);
		// Match counter sounds are muted on this screen.
		if(matchesUI)matchesUI.PlaySounds = false;
		tileAnimatorUI = (UI_ResultsTileAnimator)FindElement("Results_TileAnimator", true);
		topBar = (UIElementLevelWinTopBar)FindElement("PanelTopBar", true);
	}

	public override void EnableUI(Dictionary<string, string> propertyList)
	{

		// Flags are reset on each visit so missing keys mean a full, non-boss screen that goes to
		// the map.
		unlockLevel = false;
		goToLevel = string.Empty;
		resultsLite = false;
		bossResults = false;
		if(propertyList!=null )
		{	
			if(propertyList.ContainsKey(LEVEL_KEY))
				goToLevel = propertyList[LEVEL_KEY];
			if(propertyList.ContainsKey(LITE_KEY))
				resultsLite = propertyList[LITE_KEY] == "1";
			if(propertyList.ContainsKey(BOSS_KEY))
				bossResults = propertyList[BOSS_KEY] == "1";
			if(propertyList.ContainsKey("matchlist"))
			{
				string histString = propertyList["matchlist"];
				string[] ints_chars = histString.Split(',');
				list_ints = new int[ints_chars.Length];
				for (int i=0;i<ints_chars.Length; i++)
				{
					int val = -1;
					if (int.TryParse(ints_chars[i], out val))
					{
						list_ints[i]=val;
					}
				}
			}
		}


		// The tile animator gets the controller, the score and matches elements and the lite flag
		// before base.EnableUI runs.
		this.tileAnimatorUI.controllerInit(this,this.scoreUI,this.matchesUI,resultsLite);

		UIElementText liteText= (UIElementText)FindElement("PanelLevelResultsLite", true);
		if(!resultsLite)
		{
			// In full mode the next button stays hidden until StarAnimationsFinished shows it.
			nextButton.gameObject.SetActive(false);
		}


		base.EnableUI(propertyList);

		
		if(!resultsLite)
		{
			if(liteText)liteText.gameObject.SetActive(false);
		}
		else
		{
			// Lite mode shows the lite text and hides the top bar, which also hides its star
			// sprites.
			liteText.gameObject.SetActive(true);
			UIElementBase topBarElement = FindElement("PanelTopBar", true);
			if(topBarElement)
			{
				topBarElement.gameObject.SetActive(false);
			}
		}


		//get our 3D scene setup
		if(World3DManager.Instance != null && resultsLite)
		{
			

			// Only lite mode enables a 3D scene here; full mode picks its scene later, in
			// StarAnimationsFinished.
			this.object3D = World3DManager.Instance.enableScene(World3DManager.SceneType.LevelResults_Win_Lite);




			
			LevelWinBlockReplacer pixie_visual = object3D.GetComponentInChildren<LevelWinBlockReplacer>();
			if(pixie_visual)
			{
				// The block replacer receives the parsed match list and is refreshed at once.
				pixie_visual.ColorList = this.list_ints;
				pixie_visual.forceUpdate();
			}

		}
		
		//get our dynamic data
		if(propertyList!=null && propertyList.ContainsKey("unlockLevel"))
			unlockLevel = true;
			
		
		// Progress is saved on every entry to this screen, before any animation plays.
		GameData.Instance.SaveCurrentProgress();
		
		
		//HIDE THE TUTORIAL GArBAGE
		GameObject tutorialTarget = GameObject.Find("TutorialFinger");
		if(tutorialTarget)
		{
			tutorialTarget.transform.GetChild(0).gameObject.SetActive(false); // Ensure it's turned off.
		}

		// Reset the next button
		if(this.nextButton != null)
		{
			UIButton btn = this.nextButton.GetComponentInChildren<UIButton>();
			if(btn)
			{
				// Turns back on the button that OnBtnNext disabled.
				btn.isEnabled = true;
			}
		}

		if (resultsLite)
		{
			StackRabbitIris.GoIris(IrisEffect.IrisDirection.Reveal,gameObject,"OnIrisFinishedReveal", StackRabbitIris.PatternType.Default);
		}
		else
		{
			// Full mode starts with a conceal; OnIrisFinishedConceal then starts the tile
			// animation.
			StackRabbitIris.GoIris(IrisEffect.IrisDirection.Conceal,gameObject,"OnIrisFinishedConceal", StackRabbitIris.PatternType.Default);


			UIElementBase target = FindElement("LoadTransition", false);
			if (target)
			{
				UITransitionSimpleSlide targetData = (target as UITransitionSimpleSlide);

				if (targetData != null)
				{
					// Makes the slide start at least one screen width away. If the x distance from
					// StartPos to EndPos is under Screen.width, it becomes 1.5 widths with the
					// same sign, and a zero distance takes the negative value. E.g. on an
					// 800-pixel screen, a 300-pixel slide to the right becomes 1200, so StartPos
					// is set to EndPos minus 1200.
					Vector3 delta = targetData.EndPos - targetData.StartPos;
					
					if (Mathf.Abs(delta.x) < Screen.width)
					{
						delta.x = (delta.x > 0) ? (1.5f * Screen.width) : (-1.5f * Screen.width);
					}
					
					
					targetData.StartPos = targetData.EndPos - delta;
				}

				(target as IScreenTransition).PlayInstant(false);
			}
		}

		if (propertyList != null)
		{
			if (propertyList.ContainsKey("ParScore1") && propertyList.ContainsKey("ParScore2") && propertyList.ContainsKey("ParScore3"))
			{
				string p1 = propertyList["ParScore1"];
				string p2 = propertyList["ParScore2"];
				string p3 = propertyList["ParScore3"];

				int p1Val = -1;
				int p2Val = -1;
				int p3Val = -1;

				// All three par scores must parse before any is applied; one bad value leaves the
				// par scores untouched.
				if (int.TryParse(p1, out p1Val) && int.TryParse(p2, out p2Val) && int.TryParse(p3, out p3Val))
				{
					this.scoreUI.setParScores(p1Val, p2Val, p3Val);
				}
			}
			
			if (propertyList.ContainsKey("BaseScore"))
			{
				string baseScore = propertyList["BaseScore"];
				int score = -1;

				if (int.TryParse(baseScore, out score))
				{
					//set our initial score
					scoreUI.SetScore(score, 0, Color.white, true);
				}
			}
			
			// Stars stays -1 when it is missing or does not parse, which hides every star sprite
			// in the loop below; e.g. "2" shows sprites 0 and 1 only.
			int parStars = -1;
			if (propertyList.ContainsKey("Stars"))
			{
				string numStars = propertyList["Stars"];
				
	
				if (!int.TryParse(numStars, out parStars))
				{
					parStars = -1;
				}
			}
	
			for (int i = 0; i < this.topBar.starSprites.Length; ++i)
			{
				this.topBar.starSprites[i].enabled = (i < parStars) ? true : false;
			}
		}



		// Score and matches are detached to the scene root while the screen is shown; UnloadUI
		// parents them back to this screen.
		scoreUI.transform.parent = null;
		matchesUI.transform.parent = null;

		// LEVELS_PLAYED starts from 0 when the key is absent, so the first visit stores 1, and
		// each visit adds one.
		int levelsPlayed = 0;
		if (PlayerPrefs.HasKey("LEVELS_PLAYED"))
		{
			levelsPlayed = PlayerPrefs.GetInt("LEVELS_PLAYED");
		}
		levelsPlayed++;
		

			PlayerPrefs.SetInt("LEVELS_PLAYED", levelsPlayed);
			


		// Only lite mode runs IntroRoutine; full mode waits for the star animations instead.
		if (resultsLite == true)
			StartCoroutine("IntroRoutine");



	
	}

	public IEnumerator IntroRoutine()
	{
		
		// Uses the same off-screen start as EnableUI and snaps the slide into place. After six
		// seconds it plays the slide forward with OnTransitionEnd as the callback. Nothing happens
		// when LoadTransition is absent.
		UIElementBase transitionRef = FindElement("LoadTransition", false);
		if (transitionRef)
		{
			UITransitionSimpleSlide transition = (transitionRef as UITransitionSimpleSlide);
			
			if (transition != null)
			{
				Vector3 delta = transition.EndPos - transition.StartPos;
				
				if (Mathf.Abs(delta.x) < Screen.width)
				{
					delta.x = (delta.x > 0) ? (1.5f * Screen.width) : (-1.5f * Screen.width);
				}
				
				
				transition.StartPos = transition.EndPos - delta;
			}
			
			(transitionRef as IScreenTransition).PlayInstant(false);
			
			//wait till the screen transitions out and fully covers the screen
			yield return new WaitForSeconds(6.0f);
			
			
			// The transition element is enabled again before the timed play.
			transitionRef.enabled = true;
			(transitionRef as IScreenTransition).Play(true, "OnTransitionEnd");
			
			
			//let the routine end, will be resent with the above call
			
		
			
		}
		
		
		
	}

	public void OnIrisFinishedReveal(System.Object b)
	{
		// In full mode outside IsGeoBeta the leaderboard is pushed when the reveal ends. The iris
		// is then placed at the current screen's local position minus 200 on z.
		if (AppController.IsGeoBeta() == false && resultsLite == false)
		{
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_LeaderBoard, false, null, string.Empty);
			IrisEffect.Instance.transform.localPosition = UIManagerMS.Instance.CurrentScreen.transform.localPosition - (new Vector3(0,0,200));
		}

		// The depth camera is reset only if the active scene has one.
		DepthCamera cam = object3D.GetComponentInChildren<DepthCamera>();

		if(cam)
			cam.Reset();
	}

	public void OnIrisFinishedConceal(System.Object b)
	{
	

		UI_ResultsTileAnimator tile = this.tileAnimatorUI;
		// The conceal now covers the game, so the tile animation starts, the game manager's
		// results step runs and the game 3D scene is turned off.
		tile.setDoUpdate( true);
		


		
		GameManager gm = (GameObject.FindObjectOfType(typeof(GameManager))) as GameManager;
		if(gm){
			
			gm.resultsStart();
			
		}

        	World3DManager.Instance.disableScene(World3DManager.SceneType.Game);
			
	}

	public override void UnloadUI() 
	{

		// We want to parent these back to the overall manager so that they do not get destroyed with this screen.
		this.scoreUI.transform.parent = this.transform;
		this.matchesUI.transform.parent = this.transform;

		base.UnloadUI();
		
		// Disables the win scene this visit's flags chose, checking lite first, then boss, then
		// the regular win scene.
		if(resultsLite)
				World3DManager.Instance.disableScene(World3DManager.SceneType.LevelResults_Win_Lite);
				else if(bossResults)
				World3DManager.Instance.disableScene(World3DManager.SceneType.LevelResults_Win_Boss);
			else
				World3DManager.Instance.disableScene(World3DManager.SceneType.LevelResults_Win);
		
	
	}
	
	public void OnBtnNext()
	{
		if(this.resultsLite)
		{
			// Lite mode logs a first-time analytics event when next is pressed.
			AnalyticsManager.LogFirstTime("6_level_results_0-1");
		}

		UIControlInGame ui = UIControlInGame.Instance;
		// In level-testing mode both screens are popped, the game scene is restored and the editor
		// slides back in.
		if(ui!= null && ui.TestingLevel)
		{
			UIManagerMS.Instance.PopScreen();
			UIManagerMS.Instance.PopScreen();
			UIManagerMS.Instance.HideDarkMask();
			
			//get our 3D scene setup
			if(World3DManager.Instance != null)
				this.object3D = World3DManager.Instance.enableScene(World3DManager.SceneType.Game);
			
			UIControlLevelEditor.Instance.slideIn();
			return;
		}
		
		
		// The next button stays disabled until EnableUI or OnPoppedToTop turns it back on, so
		// NextSequence starts once per press.
		this.nextButton.GetComponentInChildren<UIButton>().isEnabled = false;
		
		StartCoroutine("NextSequence");
	}
	
	public IEnumerator NextSequence()
	{
		// Plays WinOutro when a 3D scene is active. It then waits one second for boss results, or
		// one frame otherwise, before concealing. OnIrisFinished is called by name when the
		// conceal ends.
		if(this.object3D != null)
		{
			SubAnimator rabbitAnim =  this.object3D.GetComponentInChildren<SubAnimator>();
			
			if(rabbitAnim)
			{
				rabbitAnim.play("WinOutro",false,true);
			}		
		}

		if (this.bossResults)
		{
			// We need to delay the iris for the boss battle level win, otherwise we try to start to iris in while the outro anim is still playing
			// I was unable to add an anim event right before the callback, the callback does not trigger when played from anims it seems
			yield return new WaitForSeconds(1.0f);
		}
		else
		{
			yield return new WaitForEndOfFrame();
		}
		
		IrisEffect.Instance.setFocusUV(Vector2.zero);
		StackRabbitIris.GoIris(IrisEffect.IrisDirection.Conceal,gameObject,"OnIrisFinished", StackRabbitIris.PatternType.Default);
	}
	
	public void OnIrisFinished()
	{
		// A LEVEL_OVERRIDE value sends the player straight into that level. Otherwise the map is
		// shown, with unlockLevel passed on when set, and non-paying players get the post-game
		// interstitial.
		if(goToLevel != string.Empty)
		{
			Dictionary<string, string> PropertyList = new Dictionary<string, string>();
			PropertyList.Add("LEVEL_NAME", goToLevel);
			
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Level, false, PropertyList, "PreLevelPlay");
			
		}
		else
		{
			Dictionary<string, string> PropertyList = new Dictionary<string, string>();
			if(unlockLevel)
				PropertyList.Add("unlockLevel", "1");
			
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, PropertyList, "PreLevelClose");
			
			if (!PlayerProfileData.Instance.IsPayingCustomer())
			{
				BurstlyManager.Instance.ShowInterstitial(BurstlyZoneID.postgame_interstitial, "progress=" + PlayerProfileData.Instance.Progress.GetProgress().ToString());
			}
		}
	}
	
	public void StarAnimationsFinished()
	{
		// Called by UIElementStars once every task board has slid out. In full mode it enables the
		// boss or the regular win scene, and only the regular scene gets the match list.
		if(!resultsLite && World3DManager.Instance != null)
		{
			if(!bossResults)
			{
				this.object3D = World3DManager.Instance.enableScene(World3DManager.SceneType.LevelResults_Win);
				
				
				LevelWinBlockReplacer pixie_visual = this.object3D.GetComponentInChildren<LevelWinBlockReplacer>();
				if(pixie_visual)
				{
					pixie_visual.ColorList = this.list_ints;
					pixie_visual.forceUpdate();
				}
			}
			else
			{
				this.object3D = World3DManager.Instance.enableScene(World3DManager.SceneType.LevelResults_Win_Boss);
			}
		}

		
		// LoadTransition gets the same off-screen start and is snapped with true this time, before
		// the next button appears and the reveal starts.
		UIElementBase target = FindElement("LoadTransition", false);
		if (target)
		{
			UITransitionSimpleSlide targetData = (target as UITransitionSimpleSlide);
			
			if (targetData != null)
			{
				Vector3 delta = targetData.EndPos - targetData.StartPos;
				
				if (Mathf.Abs(delta.x) < Screen.width)
				{
					delta.x = (delta.x > 0) ? (1.5f * Screen.width) : (-1.5f * Screen.width);
				}
				
				
				targetData.StartPos = targetData.EndPos - delta;
			}
			
			(target as IScreenTransition).PlayInstant(true);
		}



		
		this.nextButton.gameObject.SetActive(true);

		// When the reveal ends, OnIrisFinishedReveal pushes the leaderboard in full mode.
		StackRabbitIris.GoIris(IrisEffect.IrisDirection.Reveal,gameObject,"OnIrisFinishedReveal", StackRabbitIris.PatternType.Default);
		
		
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// Static reference is overwritten on each Awake; UIElementStars reaches this controller
		// through its own controller field instead.
		Instance = this;
	}	
	
	public override void OnPoppedToTop(ScreenType prevTopType)
	{
		UIManagerMS.Instance.HideDarkMask();
		// Returning to the top turns the next button back on.
		this.nextButton.GetComponentInChildren<UIButton>().isEnabled = true;
	}	
	
	public override void OnEscapeButtonClickedHigh()
	{
		// Escape acts as the next button when no higher handler has claimed it.
		if(UIManagerMS.escapeHandled == false)
		{
			OnBtnNext();
			UIManagerMS.escapeHandled = true;
		}
	}
	
	public override void OnEscapeButtonClickedLow()
	{

	}	
}
