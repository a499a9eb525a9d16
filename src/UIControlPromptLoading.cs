/*
 * Loading prompt that the player cannot close, because both Close and escape do nothing. Code
 * closes it by calling LoadingDone. A clock is hidden when the UI loads and shown only if
 * showClock is passed, and Instance points to the most recently awakened loading prompt.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIControlPromptLoading : UIControlPrompt {
	private static Notify notify;
	public GameObject clock;
	public UIProgressBar progressBar;

	public static UIControlPromptLoading Instance = null;
	protected override void Awake () {
		Instance = this;
		if(notify == null) {
			notify = new Notify(this.GetType().Name);
		}
		base.Awake();
	}

	public override void LoadUI(Dictionary<string, string> propertyList) {
		base.LoadUI(propertyList);
		clock = FindElementObject("PanelGearHandle");
		NGUITools.SetActive(clock, false);

		progressBar = (UIProgressBar)FindElement("PanelProgress");
	}

	public override void EnableUI (Dictionary<string, string> propertyList)
	{
		base.EnableUI (propertyList);
		if (propertyList != null) {
			if (propertyList.ContainsKey("showClock")) {
				NGUITools.SetActive(clock, true);
			}
		}
	}

	public override void OnEscapeButtonClickedHigh () {
	}
	
	public override bool OnBtnClose () {
		return false;
	}

	public void LoadingDone() {
		// This calls UIControlPrompt.OnBtnClose rather than the blocked override here, so it plays
		// the out transition and then runs onCloseCallback.
		base.OnBtnClose();
	}
}
