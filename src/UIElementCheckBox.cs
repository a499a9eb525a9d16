using UnityEngine;

// A check box whose mark is shown while checked.
public class UIElementCheckBox : UIElementBase
{
	public GameObject checkMark;

	public void SetChecked(bool isChecked)
	{
		NGUITools.SetActive(checkMark, isChecked);
	}
}
