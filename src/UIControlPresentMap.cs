/*
 * Map version of the present screen, built on the grown powerup panel. Every frame the panel's x
 * coordinate is kept equal to a presenter reference widget. setPresentReference stores the
 * pre-level plist. When the dismissal finishes, this screen adds two flags to that plist and goes
 * to the pre-level screen with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIControlPresentMap : UIControlPresentBase {
	public UI_PreLevelGrownPowerups powerupUI;
	public UIElementBase powerupReference;
	private Widget_Presenter powerupPresenter;
	private Dictionary<string, string> plist;
	public override void LoadUI(System.Collections.Generic.Dictionary<string, string> propertyList = null) {
		base.LoadUI(propertyList);
		powerupUI = (UI_PreLevelGrownPowerups)FindElement("PanelPreLevelPowerUps");
		powerupReference = FindElement("MapPresent_PowerupReference");
		if (powerupReference) {
			// powerupPresenter stays null if the reference element is missing, and EnableUI,
			// Update and presentPowerups all use it without a check.
			powerupPresenter = powerupReference.GetComponent<Widget_Presenter>();
		}
	}

	public override void EnableUI(System.Collections.Generic.Dictionary<string, string> propertyList = null) {
		base.EnableUI();
		isInTransition = true;
		if (powerupUI) {
			powerupUI.controllerInit();
		}
		powerupPresenter.present(true);
		// The panel is aligned before its slot positions are sampled, so the icons aim at the x
		// position it will hold on screen. The alignment is repeated after the presenter is
		// dismissed.
		_applyPowerupPosition();
		Vector3[] powerupWorldPosition = new Vector3[powerupUI.getNumPowerups()];
		for (int i = 0; i < powerupWorldPosition.Length; i++) {
			powerupWorldPosition[i] = powerupUI.getPowerupUI(i).transform.position; 
		}
		presentIcons.controllerInit(this, powerupWorldPosition);
		powerupPresenter.dismiss();
		_applyPowerupPosition();
	}

	public override void DisableUI() {
		base.DisableUI ();
		isInTransition = false;
	}

	void Update() {
		_applyPowerupPosition();
	}

	/// <summary>
	/// Only x is copied, so the panel keeps its own y and z.
	/// </summary>
	private void _applyPowerupPosition() {
		Vector3 newpos = powerupUI.transform.position;
		newpos.x = powerupPresenter.transform.position.x;
		powerupUI.transform.position = newpos;
	}

	public override void setPresentReference (MapPresentCharacter reference, Dictionary<string, string> preLevelPlist) {
		base.setPresentReference (reference, preLevelPlist);
		plist = preLevelPlist;
	}

	public override void dismissComplete(int powerupType) {
		base.dismissComplete(powerupType);
		// Dictionary.Add throws on an existing key, so the plist given to setPresentReference must
		// not already hold these keys and must not be null. For example, powerupType 2 is stored
		// as "2".
		plist.Add("delayEnablingPowerups", "1");
		plist.Add("openPowerupTutorial", powerupType + "");
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_PreLevel, true, plist);
	}

	public override void presentPowerups() {
		base.presentPowerups();
		powerupPresenter.present();
	}

	public override int getIndexOf(GrownPowerupTypes.Type grownType, OnDemandPowerupTypes.Type onDemandType) {
		for (int i = 0; i < powerupUI.getNumPowerups(); i++) {
			// Only the grown type is compared. A missing type falls back to slot 0.
			if (powerupUI.getPowerupUI(i).Type == grownType) {
				return i;
			}
		}
		return 0;
	}
}
