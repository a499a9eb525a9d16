/*
 * Rate-the-app dialog that saves the player's choice as PlayerPrefs flags. Close and Later set
 * RATE_THIS_LATER, while No and a successful Yes set RATE_THIS_NEVER. Close leaves through the
 * animated out transition, while No and Later pop the screen immediately.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIControlRateThisApp : UIControlBase {
	public override void LoadUI (Dictionary<string, string> propertyList) {
		base.LoadUI(propertyList);
	}
	
	public override void EnableUI(Dictionary<string, string> propertyList) {
		base.EnableUI(propertyList);
		isInTransition = true;
		playScreenTransition(true, "OnTransitionEnd");
	}

	public override bool OnBtnClose() {
		if (!base.OnBtnClose()) {
			return false;
		}
		isInTransition = true;
		playScreenTransition(false, "OnTransitioinOutEnd");
		PlayerPrefs.SetInt("RATE_THIS_LATER",1);
		return true;
	}

	public void OnButtonYes() {
		// The rating page opens and the never flag is saved only when CheckInternetAndPrompt
		// returns true. This handler does not pop the dialog.
		if (UIManagerMS.CheckInternetAndPrompt()) {
			AppController.RateApp();
			PlayerPrefs.SetInt("RATE_THIS_NEVER",1);
		}
	}

	public void OnButtonNo() {
		PlayerPrefs.SetInt("RATE_THIS_NEVER",1);
		UIManagerMS.Instance.PopScreen();
	}

	public void OnButtonLater() {
		PlayerPrefs.SetInt("RATE_THIS_LATER",1);
		UIManagerMS.Instance.PopScreen();
	}

	public void OnTransitionEnd() {
		isInTransition = false;
	}
	
	public void OnTransitioinOutEnd() {
		isInTransition = false;
		UIManagerMS.Instance.PopScreen();
	}

		/// <summary>
		/// Escape behaves like Close and so also records RATE_THIS_LATER.
		/// </summary>
		public override void OnEscapeButtonClickedHigh () {
			if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled) {
				OnBtnClose();
				UIManagerMS.escapeHandled = true;
			}
		}

		public override void OnEscapeButtonClickedLow () {
		}
}
