/*
 * Shows one in-game tutorial by presenting the handle whose array index equals the tutorial type's
 * value and dismissing every other handle.
 */
using UnityEngine;

public class UI_InGameTutorial : UIElementBase
{
	#region Inspector Properties
	public Widget_Presenter[] tutorialHandles = new Widget_Presenter[10];
	#endregion

	#region Private Variables
	private InGameTutorialTypes.Type tutorialType;
	#endregion

	#region Public Methods
	/// <summary>
	/// Returns whether a tutorial shows; None deactivates the whole element and leaves the handles
	/// as they were. Empty slots are skipped.
	/// </summary>
	public bool setTutorialType(InGameTutorialTypes.Type type)
	{
		tutorialType = type;
		bool hasTutorial = tutorialType != InGameTutorialTypes.Type.None;
		NGUITools.SetActive(gameObject, hasTutorial);
		if (hasTutorial)
		{
			for (int i = 0; i < tutorialHandles.Length; i++)
			{
				if (tutorialHandles[i])
				{
					if (i == (int)type)
					{
						NGUITools.SetActive(tutorialHandles[i].gameObject, true);
						tutorialHandles[i].present(false, 1f);
					}
					else
					{
						tutorialHandles[i].dismiss(false, 1f);
					}
				}
			}
		}
		return hasTutorial;
	}

	/// <summary>
	/// Deactivates only the first slot holding the dismissed widget.
	/// </summary>
	public void OnDismissComplete(Widget_Presenter widget)
	{
		for (int i = 0; i < tutorialHandles.Length; i++)
		{
			if (tutorialHandles[i] == widget)
			{
				NGUITools.SetActive(tutorialHandles[i].gameObject, false);
				break;
			}
		}
	}
	#endregion
}
