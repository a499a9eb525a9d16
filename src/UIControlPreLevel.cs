/*
 * Pre-level screen shown before a level starts, with grown power-ups and an optional present.
 * EnableUI reads keys for the level type, the boss flag, the present, a power-up tutorial and
 * delayed power-up display, then slides the screen in. OnTransitionInEnd restores the power-up
 * panel and opens the tutorial. Play wipes to the level screen with the chosen power-ups and
 * present ID. Close returns to the map. Unless the game is in geo beta, it keeps
 * UIControlLeaderboard in step, and it swaps with the power-up preview through stacked
 * transitions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIControlPreLevel : UIControlBase
{
	private static Notify notify;
	public UI_PreLevelGrownPowerups powerupUI;
	public UIElementBase presentUI;
	public static UIControlPreLevel Instance = null;
	public GameObject object3D;
	
	//Data used to create this PreLevel UI
	public LevelType levelType;
	private Vector3 powerupPosition = Vector3.zero;
	/// <summary>
	/// When set, EnableUI detaches the power-up panel and OnTransitionInEnd puts it back under
	/// powerupParent at powerupPosition.
	/// </summary>
	private bool delayEnablingPowerups = false;
	private Transform powerupParent;
	/// <summary>
	/// NONE means no tutorial opens once the slide-in ends.
	/// </summary>
	private GrownPowerupTypes.Type openTutorialForType = GrownPowerupTypes.Type.NONE;
	
	private string presentID = string.Empty;
	
	//Initialize vars
	public override void LoadUI (Dictionary<string, string> propertyList)
	{
		base.LoadUI (propertyList);
		powerupUI = (UI_PreLevelGrownPowerups)FindElement ("PanelPreLevelPowerUps", true);
		presentUI = FindElement ("PanelPreLevelPresent", true);
	}
	
	public override void EnableUI (Dictionary<string, string> propertyList)
	{
		base.EnableUI (propertyList);
		levelType = LevelType.SCORE;
		presentID = string.Empty;
		openTutorialForType = GrownPowerupTypes.Type.NONE;
		powerupUI.controllerInit ();
		powerupUI.EnablePowerUpsTouch ();
		if (propertyList != null) {
			if (propertyList.ContainsKey ("levelType")) {
				string levelTypeString = propertyList ["levelType"];
				// For example, "2" casts to LevelType value 2. int.Parse throws on a non-numeric
				// value. "isBossBattle" equal to "1" overrides whatever was parsed here.
				levelType = (LevelType)int.Parse (levelTypeString);
			}
			if (propertyList.ContainsKey ("isBossBattle") == true && propertyList ["isBossBattle"] == "1") {
				levelType = LevelType.BOSSBATTLE;
			}
			if (propertyList.ContainsKey ("levelAmount") == true) {
			}
			if (propertyList.ContainsKey ("revealScreen") == true) {
				StackRabbitIris.GoWipe (IrisEffect.IrisDirection.Reveal, null, "OnIrisFinished");
			}
			if (propertyList.ContainsKey ("PresentID") == true) {
				presentID = propertyList ["PresentID"];
			}
			if (propertyList.ContainsKey ("openPowerupTutorial")) {
				int powerupTypeInt = -1;
				// A value that cannot be parsed leaves the tutorial type at NONE.
				if (int.TryParse (propertyList ["openPowerupTutorial"], out powerupTypeInt)) {
					openTutorialForType = (GrownPowerupTypes.Type)powerupTypeInt;
				}
			}
			if (propertyList.ContainsKey ("delayEnablingPowerups")) {
				delayEnablingPowerups = true;
				powerupParent = powerupUI.transform.parent;
				powerupPosition = powerupUI.transform.localPosition;
				// With no parent, the panel is not moved by this screen's slide-in until it is
				// reattached.
				powerupUI.transform.parent = null;
			}
		}
		if (AppController.IsGeoBeta () == true) {
			NGUITools.SetActive (powerupUI.gameObject, false);
		}
		// The present panel is shown only when a PresentID was supplied.
		NGUITools.SetActive (presentUI.gameObject, presentID != string.Empty);
		notify.Info ("Level type: " + levelType);
		// Places the iris 100 units lower in z than this screen.
		IrisEffect.Instance.transform.localPosition = transform.localPosition - new Vector3 (0f, 0f, 100f);
		isInTransition = true;
		playScreenTransition (true, "OnTransitionInEnd");
	}
	
	public override void UnloadUI ()
	{
		base.UnloadUI ();		
		World3DManager.Instance.disableScene (World3DManager.SceneType.LevelResults_Fail, false);
	}
	
	public void OnBtnPlay ()
	{
		if (isInTransition) {
			return;
		}
		
		isInTransition = true;
		// Coming from the map, the screen wipes straight into the level. Otherwise it slides out
		// and OnReplay plays the fail-scene outro before the wipe; the leaderboard is closed too
		// unless in geo beta.
		if (UIManagerMS.Instance.stackContains (ScreenType.ST_Map)) {
			//Transition for IRIS!
			StackRabbitIris.GoWipe (IrisEffect.IrisDirection.Conceal, levelType, this.gameObject, "OnIrisFinished");
		} else {
			playScreenTransition (false, "OnReplay");
			if (AppController.IsGeoBeta () == false) {
				isInTransition = true;
				UIControlLeaderboard.Instance.OnBtnClose ();
			}
		}
	}
	
	public override bool OnBtnClose ()
	{

		if (!base.OnBtnClose ()) {
			return false;
		}
		// Close mirrors play. From the map, the screen slides out and OnTransitionOutEnd pops it.
		// Otherwise a wipe leads to OnIrisFinishedExit, which clears the stack and opens the map.
		if (UIManagerMS.Instance.stackContains (ScreenType.ST_Map)) {
			isInTransition = true;
			playScreenTransition (false, "OnTransitionOutEnd");
			if (AppController.IsGeoBeta () == false) {
				UIControlLeaderboard.Instance.OnBtnClose ();
			}
		} else {
			//Transition for IRIS!
			StackRabbitIris.GoWipe (IrisEffect.IrisDirection.Conceal, levelType, this.gameObject, "OnIrisFinishedExit");
			
		}
		
		return true;
	}
	
	public void OnIrisFinished(object o)
	{	
		Dictionary<string, string> prop = new Dictionary<string, string>();
		// powerupUI adds the chosen power-ups to prop; PresentID is added only when one was given.
		powerupUI.appendPowerups(ref prop);
		if (presentID != string.Empty) {
			prop.Add("PresentID", presentID);
		}
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_Level, false, prop, "PreLevelPlay");
	}
	
	public void OnIrisFinishedExit(object o)
	{	
		UIManagerMS.Instance.ClearScreenStack();
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, null, "PreLevelExit");
	}
	
	public void OnReplay ()
	{
		UIManagerMS.Instance.HideDarkMask ();
		StartCoroutine ("RetryRoutine");
	}
	
	protected override void Awake ()
	{
		if (notify == null) {
			notify = new Notify (this.GetType ().Name);
		}
		base.Awake ();
		Instance = this;
	}
	
	public IEnumerator RetryRoutine ()
	{
		//play character death out
		object3D = World3DManager.Instance.getScene (World3DManager.SceneType.LevelResults_Fail);
		// The outro and the 1.5 second wait happen only when the fail scene exists; otherwise the
		// wipe starts at once.
		if (object3D != null) {
			object3D.GetComponentInChildren<SubAnimator> ().play ("LoseOutro", false, true);
			if (Fabric.EventManager.Instance != null) {
				Fabric.EventManager.Instance.PostEvent ("Rabbit/Retry");
			}
			yield return new WaitForSeconds (1.5f);
		}
		
		//Transition for IRIS!
		StackRabbitIris.GoWipe (IrisEffect.IrisDirection.Conceal, levelType, this.gameObject, "OnIrisFinished");
	}
	
	public void OnTransitionInEnd ()
	{
		isInTransition = false;
		if (delayEnablingPowerups) {
			powerupUI.transform.parent = powerupParent;
			powerupUI.transform.localPosition = powerupPosition;
		}
		if (openTutorialForType != GrownPowerupTypes.Type.NONE) {
			UI_GrownPowerup p = powerupUI.getPowerupUI(openTutorialForType);
			if (p != null) {
				p.OnClicked();
			}
		}
	}
	
	public void OnTransitionOutEnd ()
	{
		isInTransition = false;
		// When the level screen is still in the stack, the map is opened instead of popping.
		// Otherwise this screen is popped, plus a second pop unless in geo beta.
		if(UIManagerMS.Instance.stackContains(ScreenType.ST_Level))
        {
			isInTransition = true;
        	UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map,false,null,"PreLevelCancel"  );
        }
        else
        {
			isInTransition = false;
        	UIManagerMS.Instance.PopScreen();
			if (AppController.IsGeoBeta () == false) {
        		UIManagerMS.Instance.PopScreen();
			}
        }
	}
	
	public void PlayStackTransition (bool forward)
	{
		if (isInTransition) {
			return;
		}
		
		isInTransition = true;
		
		// Only a forward move while the leaderboard is not on top plays the stacked transition.
		// OnStackedTransitionOutEnd then plays the power-up panel's transition.
		if (forward && UIManagerMS.Instance.CurrentScreen.ScreenType != ScreenType.ST_LeaderBoard) {
			playStackedScreenTransition (true, "OnStackedTransitionOutEnd");
			if (AppController.IsGeoBeta () == false) {
				UIControlLeaderboard.Instance.playStackedScreenTransition (true, string.Empty);
			}
		}
	}
	
	public void OnStackedTransitionOutEnd ()
	{
		powerupUI.PlayTransition (true);
	}
	
	public void OnStackedTransitionInEnd ()
	{
		// Ends the return from a preview: the power-up panel goes back under this screen, touch is
		// enabled again and the guard is cleared.
		powerupUI.transform.parent = transform;
		powerupUI.EnablePowerUpsTouch ();
		isInTransition = false;
	}
	
	public void BackFromPowerUpPreview ()
	{
		powerupUI.PlayTransition (false);
	}
	
	public override void OnToBePoppedToTop (ScreenType preTopType)
	{
	}
	
	public override void OnPoppedToTop (ScreenType prevTopType)
	{
		// Coming back from any of the three power-up screens reverses the stacked transition. If
		// this screen's z is below the leaderboard's, the dark mask moves to the leaderboard.
		// Other screens get the base behaviour.
		if (prevTopType == ScreenType.ST_PowerupPreview ||
		   prevTopType == ScreenType.ST_PowerupPreviewLong ||
		   prevTopType == ScreenType.ST_PowerUpInfomation) {
			playStackedScreenTransition (false, "OnStackedTransitionInEnd");
			if (AppController.IsGeoBeta () == false) {
				UIControlLeaderboard.Instance.playStackedScreenTransition (false, string.Empty);
				if (transform.localPosition.z < UIControlLeaderboard.Instance.transform.localPosition.z) {
					UIManagerMS.Instance.ShowDarkMask (UIControlLeaderboard.Instance);
				}
			}
		} else {
			base.OnPoppedToTop (prevTopType);
			if (AppController.IsGeoBeta () == false) {
				UIControlLeaderboard.Instance.playStackedScreenTransition (false, string.Empty);
			}
		}
	}
	
	public override void OnStacked (ScreenType newTopType)
    {
	}	
	
	public override void OnEscapeButtonClickedHigh ()
	{
		// Escape closes this screen only when it is on top and the press has not already been
		// handled.
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled) {
			OnBtnClose ();
			UIManagerMS.escapeHandled = true;
		}
	}

	public override void OnEscapeButtonClickedLow ()
	{
	}
}
