/*
 * Screen shown over a map letter node: enabling it reads whether this is a dog letter, starts the
 * matching letter music, logs an open event and starts a timer keyed by the level name, and
 * DisableUI logs the time spent. Tapping toggles the node's photo; closing flies the node back to
 * the map, returns to the menu theme and hides the close button, while popping the screen is left
 * to OnHideDarkMaskFinished.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIControlLetter : UIControlBase
{
	public static UIControlLetter Instance = null;

	private static Notify notify;
	private int letterIndex = -1;
	private string elementName = string.Empty;

	private bool showingPhoto = false;
	private bool isDogLetter = false;
	private UIElementClose closeButton;

	public UIControlLetter() { }

	public override void LoadUI(Dictionary<string, string> propertyList = null)
	{
		base.LoadUI(propertyList);
		this.closeButton = (UIElementClose)this.FindElement("PanelDlgCloseBtn", true);
	}

	public override void EnableUI(Dictionary<string, string> propertyList = null)
	{
		base.EnableUI(propertyList);
		letterIndex = -1;
		showingPhoto = false;
		isDogLetter = false;

		isDogLetter = false;
		// Only the key's presence matters, not its value; a dog letter also moves the close
		// button.
		if(propertyList != null && propertyList.ContainsKey("isDogLetter"))
		{
			isDogLetter = true;
			this.closeButton.transform.localPosition = new Vector3(196, 314, -10);
		}

		if(MusicManager.Instance != null)
		{
			MusicManager.Instance.goLetterMusic((MusicManager.LetterMusicType)(isDogLetter ? 1 : 0));  	// use as int  (0 = postcard, 1 = dogletter)
		}

		MapLocation pmLocation = GameData.Instance.CurrentPlayingLevelLocation;
		MapNode letter = MapManager.Instance.GetLevelIcon(pmLocation);

		if(isDogLetter) {
			AnalyticsManager.LogGameAction(letter.LevelName, "open_dog_letter", string.Empty, string.Empty, -1);

		} else {
			AnalyticsManager.LogGameAction(letter.LevelName, "open_postcard", string.Empty, string.Empty, -1);

		}

		// The same l-prefixed key is read back in DisableUI.
		elementName = "l" + letter.LevelName;
		AnalyticsManager.StartTimer(elementName);
		NGUITools.SetActive(this.closeButton.gameObject, true);
	}

	public override void UnloadUI()
	{
		// DisableUI runs first so the letter's time is logged when the screen unloads.
		this.DisableUI();
		base.UnloadUI();
	}

	public override void DisableUI()
	{
		base.DisableUI();

		// With true passed to GetElapsedTimeInSeconds, a timing is logged only when more than zero
		// seconds came back.
		float probeSeconds = AnalyticsManager.GetElapsedTimeInSeconds(elementName, true);
		if(probeSeconds > 0) {
			AnalyticsManager.LogTiming(elementName, probeSeconds + string.Empty);
		}
	}

	public void OnTapLetter()
	{
		this.showingPhoto = !this.showingPhoto;

		// The cast assumes the current level's icon is a LetterNode.
		LetterNode letter = (LetterNode)MapManager.Instance.GetLevelIcon(GameData.Instance.CurrentPlayingLevelLocation);
		letter.showHidePhoto(this.showingPhoto);
	}

	public override bool OnBtnClose()
	{
		if(!base.OnBtnClose()) {
			return false;   // already playing transition out
		}

		this.isInTransition = true;

		LetterNode letter = (LetterNode)MapManager.Instance.GetLevelIcon(GameData.Instance.CurrentPlayingLevelLocation);
		letter.flyBackToMap();

		if(MusicManager.Instance != null)
		{
			MusicManager.Instance.goMenuTheme();
		}

		NGUITools.SetActive(this.closeButton.gameObject, false);
		return true;
	}

	public void OnHideDarkMaskFinished()
	{
		UIManagerMS.Instance.PopScreen();
	}

	protected override void Awake()
	{
		if(notify == null) {
				notify = new Notify(GetType().Name);
		}
	
		base.Awake();
	}

	public override void OnEscapeButtonClickedHigh()
	{
		if(UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled)
		{
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}

	public override void OnEscapeButtonClickedLow()
	{
	}
}
