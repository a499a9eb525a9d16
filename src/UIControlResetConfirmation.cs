/*
 * Hidden profile reset that requires pressing the colour buttons in the goalOrder sequence. A
 * wrong press restarts the sequence. Completing it wipes the profile but restores purchases, pig
 * gate tickets, max lives and three powerup counts, then replaces this screen with a success
 * prompt.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIControlResetConfirmation : UIControlBase {
	
	public override void LoadUI (Dictionary<string, string> propertyList) {
		base.LoadUI(propertyList);
	}
	
	public override void EnableUI(Dictionary<string, string> propertyList) {
		base.EnableUI(propertyList);
		// The sequence starts again from the first step each time the screen is shown.
		currentIndex = 0;
		isInTransition = true;
		playScreenTransition(true, "OnTransitionEnd");
	}
	
	public override bool OnBtnClose() {
		if (!base.OnBtnClose()) {
			return false;
		}
		isInTransition = true;
		playScreenTransition(false, "OnTransitioinOutEnd");
		return true;
	}

	int currentIndex;
	/// <summary>
	/// Button codes are 0 for red, 1 for yellow and 2 for blue, so the required order is red, red,
	/// yellow, red, and blue never matches any step.
	/// </summary>
	int[] goalOrder = new int[] {0,0,1,0};
	
	public void OnButtonRed() {
		recordButton(0);
	}
	
	public void OnButtonYellow() {
		recordButton(1);
	}
	
	public void OnButtonBlue() {
		recordButton(2);
	}

	void recordButton(int index) {
		// Presses during an animation are ignored entirely, so they neither advance nor reset the
		// sequence.
		if (isInTransition) {
			return;
		}
		// A wrong press sets the index to 0 and does not count as the first step of a new attempt.
		// For example, red followed by yellow finds step 1 expecting red, so the index drops back
		// to 0.
		if (goalOrder[currentIndex] == index) {
			currentIndex ++;
			if (currentIndex >= goalOrder.Length) {
				//do reset

				//first back up the things we don't want to lose
				string purchaseDataBackUp = PlayerProfileData.Instance.PurchaseData;
				List<string> collectedPigGateTicketsBackUp = PlayerProfileData.Instance.collectedPigGateTickets;
				int maxLives = PlayerProfileData.Instance.MaxLives;
				uint biggerStackCount = PlayerProfileData.Instance.AmountOfPowerUp(ItemType.BiggerStack);
				uint extraMovesCount = PlayerProfileData.Instance.AmountOfPowerUp(ItemType.ExtraMoves);
				uint extraLivesCount = PlayerProfileData.Instance.AmountOfPowerUp(ItemType.ExtraLives);

				// The profile is reset and then reloaded from an empty string, and the backed-up
				// values are written onto the reloaded instance afterwards.
				MIGSInterface.Instance.ResetProfile();
				PlayerProfileData.Instance.LoadDataAndSync("");

				//restore the things we want to save
				PlayerProfileData.Instance.PurchaseData = purchaseDataBackUp;
				PlayerProfileData.Instance.collectedPigGateTickets = collectedPigGateTicketsBackUp;
				string[] keysList = new string[] {"collectedPigGateTickets"}; 
				// Only the tickets key is saved by this call. MaxLives is assigned afterwards and
				// written by the later FlushProfile.
				PlayerProfileData.Instance.SaveAndSync(keysList);

				PlayerProfileData.Instance.MaxLives = maxLives;
				// The counts are added to whatever the fresh profile holds, not assigned to it.
				PlayerProfileData.Instance.AddPowerupAndSave(ItemType.BiggerStack, biggerStackCount);
				PlayerProfileData.Instance.AddPowerupAndSave(ItemType.ExtraMoves, extraMovesCount);
				PlayerProfileData.Instance.AddPowerupAndSave(ItemType.ExtraLives, extraLivesCount);

				MIGSInterface.Instance.FlushProfile();
				TextManager.Instance.SaveLanguageSelection();
				World3DManager world3DManager = FindObjectOfType(typeof(World3DManager)) as World3DManager;
				if(world3DManager)
					world3DManager.clearAllDisabledScenes();
				// This screen is popped before the success prompt is pushed with an OK button and
				// the RESET_SUCCESS message.
				UIManagerMS.Instance.PopScreen();
				Dictionary<string, string> plist = new Dictionary<string, string>();
				plist.Add("showOK","1");
				plist.Add("messageKey","RESET_SUCCESS");
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_PromptMedium,true,plist,"ResetSuccess");
			}
		} else {
			currentIndex = 0;
		}
	}
	
	public void OnTransitionEnd() {
		isInTransition = false;
	}
	
	public void OnTransitioinOutEnd() {
		isInTransition = false;
		UIManagerMS.Instance.PopScreen();
	}

		public override void OnEscapeButtonClickedHigh () {
			if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled) {
				OnBtnClose();
				UIManagerMS.escapeHandled = true;
			}
		}

		public override void OnEscapeButtonClickedLow () {
		}
}
