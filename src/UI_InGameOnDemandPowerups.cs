/*
 * Builds the in-game on-demand powerup buttons, one slot per type index 0–5, for the types that
 * are enabled. controllerInit must run first: it fills each enabled slot and leaves disabled slots
 * null. Every other method skips the null slots, and screen-stack events are forwarded to each
 * button.
 */
using UnityEngine;

public class UI_InGameOnDemandPowerups : UIElementBase {	
	private const int POWERUPS = 6;
	
	public GameObject powerupReference;
	
	private UI_OnDemandPowerup[] powerupUIs = new UI_OnDemandPowerup[POWERUPS];
	public string[] powerupTextureNames = new string[POWERUPS];
	
	public void controllerInit(GameManager gameManager) {
		int enabledPowerUpCount = 0;
		for (int i = 0; i < POWERUPS; i++) {
			OnDemandPowerupTypes.Type type = (OnDemandPowerupTypes.Type)i;
			
			if (OnDemandPowerup.isOnDemandTypeEnabled(type)) {
				if (powerupUIs[i] == null) {
					GameObject newPower = powerupReference.gameObject;
				
					// Slot 0 uses the reference object itself, and later enabled slots use clones.
					// If type 0 is disabled, the reference is not used by any slot.
					if (i != 0) {
						newPower = (GameObject)(GameObject.Instantiate(powerupReference));
						newPower.transform.parent = powerupReference.transform.parent;
						newPower.name = "Powerup" + (i + 1);
						newPower.transform.localScale = powerupReference.transform.localScale;
						// Each clone is spread along the line from the reference to its x-mirror.
						// With the reference at x = −100, the second enabled button sits at 0 and
						// the third at 100.
						float newPowerX = enabledPowerUpCount / 2.0f;
						newPower.transform.localPosition = powerupReference.transform.localPosition + (Vector3.Scale(powerupReference.transform.localPosition, new Vector3(-1, 1, 1)) - powerupReference.transform.localPosition) * newPowerX;
					}
					
					
					powerupUIs[i] = newPower.GetComponent<UI_OnDemandPowerup>();
				}
				
				int powerAmount = 0;
				if (PlayerProfileData.Instance != null) {
					powerAmount = (int)PlayerProfileData.Instance.AmountOfPowerUp(type.ToString());
				}
				
				powerupUIs[i].init(i, powerAmount, OnDemandPowerup.getSpriteName(type), type, gameManager);
				powerupUIs[i].controller = controller;
				enabledPowerUpCount++;
			} else {
				powerupUIs[i] = null;
			}	
		}
		
		for (int i = 0; i < powerupUIs.Length; i++) {
			if (powerupUIs[i] != null) {
				bool isEnabled = false;
				// Outside scenes whose name contains "mainScene", every button is enabled. Inside
				// them, a button is enabled only when PlayerInfo exists and allows that type.
				if(Application.loadedLevelName.Contains("mainScene") == false)
				{
					isEnabled = true;
				}
				else if(GameData.Instance.PlayerInfo != null)
				{
					if (GameData.Instance.PlayerInfo.canEnableOnDemand(powerupUIs[i].Type))
					{
						isEnabled = true;
					}
				}
				powerupUIs[i].setEnabled(isEnabled);
				powerupUIs[i].setDoToggle(isEnabled);
			}
		}
	}
	
	public override void OnPoppedToTop (ScreenType prevTopType)
	{
		foreach(UI_OnDemandPowerup powerup in powerupUIs)
		{
			if(powerup){
				powerup.OnPoppedToTop(prevTopType);
			}
		}
	}
	
	public override void OnStacked (ScreenType newTopType)
	{
		foreach(UI_OnDemandPowerup powerup in powerupUIs)
		{
			if(powerup){
				powerup.OnStacked(newTopType);
			}
		}
	}
	
	public void powerupsEnableable(bool val) {
		for (int i = 0; i < powerupUIs.Length; i++) {
			if (powerupUIs[i] != null) {
				powerupUIs[i].setEnableable(val);
			}
		}
	}

	public GameObject getPowerupObject(OnDemandPowerupTypes.Type type) {
		for (int i = 0; i < powerupUIs.Length; i++) {
			if (powerupUIs[i] != null) {
				if (powerupUIs[i].Type == type) {
					return powerupUIs[i].gameObject;
				}
			}
		}
		
		return null;
	}
	
	public UI_OnDemandPowerup getPowerupUI(OnDemandPowerupTypes.Type type) {
		for (int i = 0; i < powerupUIs.Length; i++) {
			if (powerupUIs[i] != null) {
				if (powerupUIs[i].Type == type) {
					return powerupUIs[i];
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// The index counts only filled slots, so index 1 is the second enabled powerup, not type slot
	/// 1.
	/// </summary>
	public UI_OnDemandPowerup getPowerupUI(int index) {
		int indexPowerCount = 0;
		for (int i = 0; i < powerupUIs.Length; i++) {
			if (powerupUIs[i] != null) {
				if (indexPowerCount == index) {
					return powerupUIs[i];
				}
				indexPowerCount ++;
			}
		}
		
		return null;
	}
	
	public int getNumPowerups() {
		int enabledPowerUpCount = 0;
		for (int i = 0; i < powerupUIs.Length; i++) {
			if (powerupUIs[i] != null) {
				enabledPowerUpCount ++;
			}
		}
		
		return enabledPowerUpCount;
	}
}
