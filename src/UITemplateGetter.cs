using UnityEngine;

// Sits on the root of a button template and names its parts.
public class UITemplateGetter : MonoBehaviour
{
	public UISprite ButtonSprite;
	public UISprite IconSprite;
	public UIWidget TextLabel;
}
