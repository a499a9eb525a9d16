/*
 * Shows a pack's amount and price. The price and currency icon go to their own widgets when those
 * are assigned and otherwise to the templated button, and the starburst is shown unless showBurst
 * is false.
 */
using UnityEngine;

public class UIElementPUpPreviewBuy : UIElementBase
{
	public UILabel Price;
	public UILabel Amount;
	public UISysFontLabel Starburst;
	public UISprite Icon;
	
	public UITemplatedButton templateButton;
	
	public void SetPrice(string price, uint amount, bool showBurst = true)
	{
		Amount.text = amount.ToString();	
		
		if(Price != null){
			Price.text = price;
		} else if(templateButton != null) {
			templateButton.setText(price);
		}

		if(Starburst != null)
		{
			NGUITools.SetActive(Starburst.gameObject, showBurst);
		}
	}
	
	public void SetCurrencyIcon(string cicon)
	{
		if(Icon != null)
			Icon.spriteName= cicon;
		else if(templateButton != null) {
			templateButton.setIconButtonTo(cicon);
		}
	}
	
}
