using UnityEngine;

/// <summary>
/// A check box whose mark is shown while checked.
/// </summary>
public class UIElementCheckBox : UIElementBase
{
	public GameObject checkMark;

	public void SetChecked(bool isChecked)
	{
		NGUITools.SetActive(checkMark, isChecked);
	}
}
