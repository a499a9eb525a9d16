// Replacement of NGUI: UIButton.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);
	public Color pressed = Color.grey;
	public Color disabledColor = Color.grey;

	Color mColor;
	bool mInit = false;
	bool mEnabled = true;
	UIWidget mWidget;

	void Init()
	{
		if (mInit) return;
		mInit = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		mColor = (mWidget != null) ? mWidget.color : Color.white;
	}

	// The colour of the target widget while enabled and idle.
	public Color defaultColor
	{
		get
		{
			Init();
			return mColor;
		}
		set
		{
			Init();
			mColor = value;
		}
	}

	// Follows the collider that receives taps; a button without one keeps its own flag.
	public bool isEnabled
	{
		get
		{
			Collider col = GetComponent<Collider>();
			return (col != null) ? col.enabled : mEnabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			mEnabled = value;
			SetColor(value ? defaultColor : disabledColor);
		}
	}

	void SetColor(Color c)
	{
		Init();
		if (mWidget != null) mWidget.color = c;
	}

	void OnHover(bool isOver)
	{
		if (enabled && isEnabled) SetColor(isOver ? hover : defaultColor);
	}

	void OnPress(bool isPressed)
	{
		if (enabled && isEnabled) SetColor(isPressed ? pressed : defaultColor);
	}
}
