/*
 * Setters for a preview panel: the title and description take localization keys, the icon takes a
 * sprite name, and the amount is shown as given.
 */
using UnityEngine;

public class UIElementPUpPreviewDesc : UIElementBase
{
	public UISprite icon;
	public DMUILocalize descriptionLabel;
	public UISysFontLabel amountLabel;
	public DMUILocalize titleLabel;
	
	public void SetTitle(string title)
	{
		titleLabel.setKey(title, true);
	}
	
	public void SetIconSprite(string iconSpriteName)
	{
		icon.spriteName = iconSpriteName;
	}
	
	public void SetDescription(string description)
	{
		descriptionLabel.setKey(description, true);
	}
	
	public void SetAmountLabel(string num)
	{
		amountLabel.Text = num;
	}
	
}
