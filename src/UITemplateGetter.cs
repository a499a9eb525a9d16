using UnityEngine;

/// <summary>
/// Sits on the root of a button template and names its parts: the button's background sprite,
/// its icon sprite and its text label.
/// </summary>
public class UITemplateGetter : MonoBehaviour
{
	public UISprite ButtonSprite;
	public UISprite IconSprite;
	public UIWidget TextLabel;
}
