/*
 * In-game version of the present screen, built on the on-demand powerup bar. On each show the bar
 * is initialised and presented, the world position of every slot is read and handed to the icon
 * panel, and the bar is then dismissed again. getIndexOf maps an on-demand powerup type to its
 * slot in that bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIControlPresentInGame : UIControlPresentBase {
	public UI_InGameOnDemandPowerups powerupUI;
	public UIElementBase powerupReference;
	private Widget_Presenter powerupPresenter;

	public override void LoadUI(System.Collections.Generic.Dictionary<string, string> propertyList = null) {
		base.LoadUI(propertyList);
		powerupUI = (UI_InGameOnDemandPowerups)FindElement("InGame_Powerups");
		powerupPresenter = powerupUI.GetComponentInChildren<Widget_Presenter>();
	}

	public override void EnableUI(System.Collections.Generic.Dictionary<string, string> propertyList = null) {
		base.EnableUI();
		if (powerupUI) {
			powerupUI.controllerInit(null);
		}
		// The bar is presented before positions are sampled, so the icons get target positions
		// from its shown layout.
		powerupPresenter.present(true, 0.75f);
		Vector3[] powerupWorldPosition = new Vector3[powerupUI.getNumPowerups()];
		for (int i = 0; i < powerupWorldPosition.Length; i++) {
			powerupWorldPosition[i] = powerupUI.getPowerupUI(i).transform.position; 
		}
		presentIcons.controllerInit(this, powerupWorldPosition);
		powerupPresenter.dismiss();
	}

	public override void dismissComplete(int powerupType) {
		base.dismissComplete(powerupType);
	}

	public override void presentPowerups() {
		base.presentPowerups();
		powerupPresenter.present();
	}
	public override int getIndexOf(GrownPowerupTypes.Type grownType, OnDemandPowerupTypes.Type onDemandType) {
		// Only the on-demand type is compared and grownType is ignored. When nothing matches the
		// method returns 0, which looks the same as a match in the first slot.
		for (int i = 0; i < powerupUI.getNumPowerups(); i++) {
			if (powerupUI.getPowerupUI(i).Type == onDemandType) {
				return i;
			}
		}
		return 0;
	}
}
