/*
 * Drives the level-failed results screen. On enable it resets its per-visit state, turns on the
 * fail 3D scene, and reads the level type and boss flags from the property list to choose a
 * localized title. It then starts the lose animation and an iris reveal. The reload button has
 * three outcomes: it returns to the level editor while a test level runs, goes to the
 * out-of-energy screen when lives are zero or below, or otherwise slides out and rebuilds the
 * pre-level screen through the GoToPreLevel callback. Close conceals with an iris and then goes to
 * the map. The retrying flag is set only on the slide-out retry path, and it stops UnloadUI from
 * disabling the fail scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIControlLevelResultsLose : UIControlBase
{




	//used to access the 3D object to animate it
	public static UIControlLevelResultsLose Instance = null;
	/// <summary>
	/// Root of the 3D scene returned by enableScene; IntroRoutine and OnIrisFinishedReveal look up
	/// the animator and depth camera under it, and the test-level exits repoint it at the game
	/// scene.
	/// </summary>
	public GameObject object3D;
	/// <summary>
	/// Set only when a retry slides out toward the pre-level screen; while it is true, UnloadUI
	/// leaves the fail 3D scene enabled.
	/// </summary>
	private bool retrying = false;

	private DMUILocalize title = null;
	/// <summary>
	/// Parsed from the levelType property and sent back unchanged by GoToPreLevel, so the replayed
	/// pre-level screen gets the same type.
	/// </summary>
	private LevelType levelType = LevelType.SCORE;
	private bool isBossBattle = false;
	/// <summary>
	/// Set whenever the OutOfTurnsInDogLevel key is present, whatever its value; it stops the boss
	/// title from replacing the level-type title.
	/// </summary>
	private bool isBossBattleFailedOutOfTurns = false;

	public override void LoadUI(Dictionary<string, string> propertyList) 
	{
		base.LoadUI(propertyList);
		// Cached once at load; EnableUI writes the title key through it on every visit, so
		// PanelLoseTitle must hold a DMUILocalize child.
		this.title = this.FindElement("PanelLoseTitle", true).transform.GetComponentInChildren<DMUILocalize>();
	}

	public override void EnableUI(Dictionary<string, string> propertyList)
	{
		base.EnableUI(propertyList);
		// Every field is reset before parsing, so a property list without a key falls back to
		// SCORE, not boss and not out of turns, instead of keeping the previous visit's values.
		this.retrying = false;
		this.levelType = LevelType.SCORE;
		this.isBossBattle = false;
		this.isBossBattleFailedOutOfTurns = false;
		
		//get our 3D scene setup
		if(World3DManager.Instance != null)
			this.object3D = World3DManager.Instance.enableScene(World3DManager.SceneType.LevelResults_Fail);	

		if(propertyList != null)
		{
			if(propertyList.ContainsKey("levelType"))
			{
				string levelTypeString = propertyList["levelType"];
				int levelTypeInt = 0;
				// A non-numeric levelType keeps SCORE; a numeric string is cast straight to the
				// enum.
				if(Int32.TryParse(levelTypeString, out levelTypeInt))
				{
					this.levelType = (LevelType)levelTypeInt;
				}
			}

			if(propertyList.ContainsKey("isBossBattle"))
			{
				// Only the exact string "1" marks a boss battle; "0", "true" or anything else
				// leaves it false.
				this.isBossBattle = propertyList["isBossBattle"] == "1" ? true : false;
			}

			if(propertyList.ContainsKey("OutOfTurnsInDogLevel"))
			{
				this.isBossBattleFailedOutOfTurns = true;

			}
		}
		
		//set the appropriate title
		string titleKey = "LEVEL_FAILED";
		// SCORE, and any type not listed, keeps the plain "Level failed" title.
		switch(this.levelType)
		{
		case LevelType.CRATE:
			titleKey = "CRATE_REMINDER_1";
			break;
		case LevelType.ORDER:
			titleKey = "ORDER_REMINDER";
			break;
		case LevelType.RECIPE:
			titleKey = "RECIPE_REMINDER";
			break;
		}

		// The boss title beats the level-type title unless the loss came from running out of
		// turns; e.g. a CRATE boss level lost out of turns shows CRATE_REMINDER_1, otherwise
		// DOG_REMINDER.
		if(!this.isBossBattleFailedOutOfTurns && this.isBossBattle)
		{
			titleKey = "DOG_REMINDER";
		}
		
		this.title.setKey(titleKey);

		UIElementBase reloadButton = FindElement("PanelReload", false);
		if(reloadButton)
		{
			// Turns back on the collider that OnBtnReload switches off, so the button accepts taps
			// again on this visit.
			reloadButton.GetComponentInChildren<BoxCollider>().enabled = true;
		}
		
		this.retrying = false;

		// IntroRoutine plays the looping lose clip after 0.1 seconds while the iris reveal runs
		// alongside and calls OnIrisFinishedReveal by name when done.
		StartCoroutine("IntroRoutine");
		StackRabbitIris.GoIris(IrisEffect.IrisDirection.Reveal,gameObject,"OnIrisFinishedReveal", StackRabbitIris.PatternType.DoNotSet);
	}

	public IEnumerator IntroRoutine()
	{
		yield return new WaitForSeconds(0.1f);



		
		// Plays LoseLoop on the first SubAnimator found under the fail scene enabled in EnableUI.
		this.object3D.GetComponentInChildren<SubAnimator>().play("LoseLoop",false, true);
	}
	
	public void OnIrisFinishedReveal(object b)
	{
		// Called by name when the reveal ends; resets the depth camera inside the fail scene.
		this.object3D.GetComponentInChildren<DepthCamera>().Reset();
	}

	public override void OnStacked(ScreenType newTopType)
	{
		// A leaderboard pushed on top leaves this screen where it is; any other screen pushed on
		// top makes it play its stacked-out transition.
		if (newTopType == ScreenType.ST_LeaderBoard)
			return;
		playStackedScreenTransition(true);
	}
	
	public override void UnloadUI() 
	{
		base.UnloadUI();
		// The retry path set retrying, so the fail scene stays enabled through that transition.
		if(!this.retrying)
			World3DManager.Instance.disableScene(World3DManager.SceneType.LevelResults_Fail);
	}
	
	public void OnBtnReload()
	{
		// Blocks repeated taps while a slide or screen change runs; GoToMoreEnergy, GoToPreLevel
		// and OnSlideInFinished clear the lock.
		if(isInTransition)
			return;

		UIControlInGame ui = UIControlInGame.Instance;
		// In level-testing mode both this screen and the one below are popped, the game 3D scene
		// is restored and the editor slides back in, skipping all lives and replay handling.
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
		
		UIElementBase reloadButton = FindElement("PanelReload", false);
		if(reloadButton)
		{
			// Switched off before any transition so the button cannot fire twice; EnableUI,
			// OnSlideInFinished and OnPoppedToTop switch it back on.
			reloadButton.GetComponentInChildren<BoxCollider>().enabled = false;
		}




		// With zero or negative lives the out-of-energy screen is pushed with the Replay tag, and
		// this screen slides out as stacked, calling GoToMoreEnergy when done.
		if(GameData.Instance.PlayerInfo.Lives <=0)
		{
			isInTransition = true;
			
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_OuttaEnergy, true,null,"Replay");

			playStackedScreenTransition(true, "GoToMoreEnergy");	

			// Outside IsGeoBeta the leaderboard screen is shown together with this one, so it
			// slides out too.
			if(!AppController.IsGeoBeta())
			{
				UIControlLeaderboard.Instance.playStackedScreenTransition(true, string.Empty);
			}

		}
		else
		{
			//pop the UI screens
			if(AppController.IsGeoBeta())
			{
				// Under IsGeoBeta this screen is popped and the level screen is entered directly,
				// with no slide-out and no pre-level step.
				UIManagerMS.Instance.PopScreen();
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_Level,false,null,"Replay");
			}
			else
			{
				// Set before the slide-out so that UnloadUI leaves the fail scene enabled.
				retrying = true;
	
				isInTransition = true;
				
				// When the slide-out ends, GoToPreLevel is invoked by name to build the next
				// screen.
				playScreenTransition(false, "GoToPreLevel");	
	
	
				if(!AppController.IsGeoBeta())
				{
					UIControlLeaderboard.Instance.playScreenTransition(false, string.Empty);
				}
			}
		}
	}
	
	public void GoToMoreEnergy()
	{		
		// Only clears the transition lock, because OnBtnReload has already pushed the
		// out-of-energy screen.
		isInTransition = false;
		
	}
	public void GoToPreLevel()
	{		
		isInTransition = false;
	
		
		Dictionary<string, string> PropertyList = new Dictionary<string, string>();
		PropertyList.Add("levelType", ((int)this.levelType).ToString() + "");
		// Uses the same "1"/"0" boss encoding that EnableUI parses, and the level type goes back
		// as its integer value, so both round-trip into the next visit.
		PropertyList.Add("isBossBattle", this.isBossBattle ? "1" : "0");
		PropertyList.Add("revealScreen", "true");

		// The map and node IDs come from the player's current progress, not from anything this
		// screen received.
		MapLocation mapLoc = GameData.Instance.PlayerInfo.Progress;
		PropertyList.Add("mapID", mapLoc.mapID.ToString());
		PropertyList.Add("nodeID", mapLoc.nodeID.ToString());
			
			//pop the UI screens
		UIManagerMS.Instance.PopScreen();
		UIManagerMS.Instance.PopScreen();
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_PreLevel, true,PropertyList,"Replay");
	}
	
	public override bool OnBtnClose()
	{
		// Does nothing and returns false when the base class refuses the close.
		if(base.OnBtnClose() == false)
			return false;
			
		// Set before either exit path so further input is ignored while leaving.
		isInTransition = true;
		
		
		UIControlInGame ui = UIControlInGame.Instance;
		if(ui!= null && ui.TestingLevel)
		{
			UIManagerMS.Instance.PopScreen();
			UIManagerMS.Instance.PopScreen();
			UIManagerMS.Instance.HideDarkMask();

			//get our 3D scene setup
			if(World3DManager.Instance != null)
				this.object3D = World3DManager.Instance.enableScene(World3DManager.SceneType.Game);
			
			UIControlLevelEditor.Instance.slideIn();
			return true;
		}
		
		// Sets the iris focus to the zero UV before concealing; OnIrisFinishedExit is called by
		// name when the conceal ends.
		IrisEffect.Instance.setFocusUV(Vector2.zero);
		StackRabbitIris.GoIris(IrisEffect.IrisDirection.Conceal,gameObject,"OnIrisFinishedExit", StackRabbitIris.PatternType.Default);
		
		return true;
	}
	
	public void OnIrisFinishedExit()
	{
		Dictionary<string, string> PropertyList = new Dictionary<string, string>();
		// UnlockNext is sent to the map as "1"; non-paying players then get the post-game
		// interstitial, tagged with their progress value.
		PropertyList.Add("UnlockNext", "1");
		
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, PropertyList, "EndGame");
		if (!PlayerProfileData.Instance.IsPayingCustomer())
		{
			BurstlyManager.Instance.ShowInterstitial(BurstlyZoneID.postgame_interstitial, "progress=" + PlayerProfileData.Instance.Progress.GetProgress().ToString());
		}
	}
	
	public void OnSlideInFinished()
	{
		// Called by name when the stacked slide-in requested in OnToBePoppedToTop ends.
		isInTransition = false;
		
		UIElementBase reloadButton = FindElement("PanelReload", false);
		if(reloadButton)
		{
			reloadButton.GetComponentInChildren<BoxCollider>().enabled = true;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// Static reference is overwritten on each Awake, so the last instance awakened is the one
		// exposed.
		Instance = this;
	} 
	public override void OnPoppedToTop(ScreenType prevTopType)
	{
		UIManagerMS.Instance.HideDarkMask();
	
		UIElementBase reloadButton = FindElement("PanelReload", false);
		if(reloadButton)
		{
			reloadButton.GetComponentInChildren<BoxCollider>().enabled = true;
		}
	}
	
	public override void OnToBePoppedToTop(ScreenType prevTopType)
	{
		// Slides this screen back in as it returns to the top, and outside IsGeoBeta the
		// leaderboard slides in alongside it.
		playStackedScreenTransition(false, "OnSlideInFinished");
		
		
		if(!AppController.IsGeoBeta())
		{
			UIControlLeaderboard.Instance.playStackedScreenTransition(false, string.Empty);
		}
	}
	
	public override void OnEscapeButtonClickedHigh()
	{
		// Acts only if no higher handler has claimed this escape; it behaves as Close and then
		// marks the escape as handled.
		if(UIManagerMS.escapeHandled == false)
		{
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}
	
	public override void OnEscapeButtonClickedLow()
	{

	}
	

}
