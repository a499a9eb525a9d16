using UnityEngine;

// A button built from a shared template (NGUIButtonTemplate) that takes this button's text, icon and colour.
public class UITemplatedButton : MonoBehaviour
{
	public GameObject buttonTemplate;
	public bool OverrideButtonColor = false;
	public Color ButtonColor = Color.white;

	private UITemplateGetter parts;

	void Awake()
	{
		parts = GetComponentInChildren<UITemplateGetter>();
		if (parts == null && buttonTemplate != null)
		{
			GameObject child = NGUITools.AddChild(gameObject, buttonTemplate);
			parts = child.GetComponent<UITemplateGetter>();
		}
		if (parts != null && OverrideButtonColor && parts.ButtonSprite != null)
		{
			parts.ButtonSprite.color = ButtonColor;
		}
	}

	// A text key is shown localized; anything else (a price) is shown as given.
	public void setText(string text)
	{
		if (parts == null || parts.TextLabel == null)
		{
			return;
		}
		bool isKey = !string.IsNullOrEmpty(TextManager.Instance.getStringExt(text));
		DMUILocalize localize = parts.TextLabel.GetComponent<DMUILocalize>();
		if (localize != null)
		{
			localize.enabled = isKey;
			if (isKey)
			{
				localize.setKey(text, true);
				return;
			}
		}
		string shown = isKey ? TextManager.Instance.getString(string.Empty, text) : text;
		UILabel label = parts.TextLabel as UILabel;
		UISysFontLabel sysLabel = parts.TextLabel as UISysFontLabel;
		if (label != null)
		{
			label.text = shown;
		}
		else if (sysLabel != null)
		{
			sysLabel.Text = shown;
		}
	}

	public void setIconButtonTo(string spriteName)
	{
		if (parts != null && parts.IconSprite != null)
		{
			parts.IconSprite.spriteName = spriteName;
		}
	}
}
