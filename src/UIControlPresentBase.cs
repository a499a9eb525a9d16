/*
 * Shared logic for a screen that presents a powerup reward from a MapPresentCharacter, with each
 * subclass supplying its own powerup layout. LoadUI looks up the close button, the close
 * background and the icon panel, and EnableUI hides both close controls. setPresentReference must
 * run before any dismissal, because dismiss only proceeds when that reference exists and reports
 * canDismiss. A dismissal animates the icons out, and dismissComplete then pops the screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIControlPresentBase : UIControlBase {
	private const float DELAY_DURATION = 1.5f;
	protected MapPresentCharacter mapPresent;
	public UIElementClose closeButton;
	public UI_PresentIcons presentIcons;
	public UIElementBase closeBackground;
	private float delayT = -1.0f;
	public override void LoadUI(System.Collections.Generic.Dictionary<string, string> propertyList = null) {
		base.LoadUI(propertyList);
		closeButton = (UIElementClose)FindElement("PanelDlgCloseBtn");
		presentIcons = (UI_PresentIcons)FindElement("PanelPresentPowerup");
		closeBackground = FindElement("Map_PresentBackgroundClose");
	}

	public override void EnableUI(System.Collections.Generic.Dictionary<string, string> propertyList = null) {
		base.EnableUI();
		if (closeButton) {
			NGUITools.SetActive(closeButton.gameObject, false);
		}
		if (closeBackground) {
			NGUITools.SetActive(closeBackground.gameObject, false);
		}
	}

	void Update() {
	}

	public virtual void setPresentReference(MapPresentCharacter reference, System.Collections.Generic.Dictionary<string, string> preLevelPlist) {
		mapPresent = reference;
	}

	public void showCloseButton() {
		if (closeButton) {
			NGUITools.SetActive(closeButton.gameObject, true);
		}
		if (closeBackground) {
			NGUITools.SetActive(closeBackground.gameObject, true);
		}
		// If the present can already be dismissed, dismiss hides the controls again at once, so
		// they stay visible only while canDismiss is false.
		dismiss();
	}

	private void dismiss() {
		// presentIcons is used here without a null check, so LoadUI must have found
		// PanelPresentPowerup for a dismissal to complete.
		if (mapPresent != null && mapPresent.canDismiss()) {
			mapPresent.dismiss();
			presentIcons.dismiss(new SlamCompleteCallback(dismissComplete));
			if (closeButton) {
				NGUITools.SetActive(closeButton.gameObject, false);
			}
			if (closeBackground) {
				NGUITools.SetActive(closeBackground.gameObject, false);
			}
		}
	}

	/// <summary>
	/// Runs as the icon panel's completion callback and receives the chosen powerup type, which
	/// subclasses pass on.
	/// </summary>
	public virtual void dismissComplete(int powerupType) {
		UIManagerMS.Instance.PopScreen();
	}

	public virtual void presentPowerups() {
	}

	/// <summary>
	/// The base version always answers slot 0, and subclasses search their own powerup lists.
	/// </summary>
	public virtual int getIndexOf(GrownPowerupTypes.Type grownType, OnDemandPowerupTypes.Type onDemandType) {
		return 0;
	}

	public override bool OnBtnClose() {
		if (!base.OnBtnClose()) {
			return false;	
		}
		// The screen is marked busy before dismissing so that no other input starts while the
		// icons animate out.
		isInTransition = true;
		dismiss();
		return true;
	}
}
