/*
 * Shows the player's coin total in a label, taken from player data on Init and replaced by
 * OnCoinUpdated, and can hide the buy button.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIElementMoney : UIElementBase {

	public UILabel moneyUI;
	public GameObject buyBtn;

public override void Init(Dictionary<string, string> propertyList)
{
	SetMoney(GameData.Instance.PlayerInfo.Coins);
}

public void HideBuyutton(){
	buyBtn.SetActive(false);
}

public void SetMoney(uint nl)
{
	moneyUI.text = nl.ToString();
}

public void OnCoinUpdated(uint amn)
{
	SetMoney(amn);
}

}
