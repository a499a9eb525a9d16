/*
 * Fills a purchase-confirmation panel from a property list: item sprite, localized message and
 * title keys, and amount text. Each entry is applied only when its key is present with a non-empty
 * value; a null list changes nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIElementPurchaseSucceedDesc : UIElementBase {
	
	public UISprite itemSprite;
	public DMUILocalize itemMessage;
	public DMUILocalize titleMessage;
	public UISysFontLabel itemAmount;


	#region UIElementBase implementation
	
	public override void Init (Dictionary<string, string> propertyList)
	{
		if(propertyList == null)
		{
			return;
		}
		if(propertyList.ContainsKey("spriteName") && propertyList["spriteName"] != string.Empty)
		{
			itemSprite.spriteName = propertyList["spriteName"];
		}
		
		if(propertyList.ContainsKey("afterPurchaseText") && propertyList["afterPurchaseText"] != string.Empty)
		{
			itemMessage.setKey(propertyList["afterPurchaseText"], true);
		}
		if(propertyList.ContainsKey("titleText") && propertyList["titleText"] != string.Empty)
		{
			titleMessage.setKey(propertyList["titleText"], true);
		}
		if(propertyList.ContainsKey("amount") && propertyList["amount"] != string.Empty)
		{
			itemAmount.Text = propertyList["amount"];
			// amountPos is honoured only alongside a non-empty amount and is parsed into the
			// label's local position.
			if(propertyList.ContainsKey("amountPos") == true)
				itemAmount.transform.localPosition = StringUtils.stringToVector3(propertyList["amountPos"]);
		}
	}
	#endregion
}
