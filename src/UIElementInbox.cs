using System.Collections.Generic;
using UnityEngine;

// The map's inbox button badge: the number of messages waiting, hidden when there are none.
public class UIElementInbox : UIElementBase
{
	public UILabel countLabel;
	public GameObject badge;

	public override void Enable(Dictionary<string, string> propertyList)
	{
		UpdateMessageNumber();
	}

	public void UpdateMessageNumber()
	{
		int count = GameData.Instance.PlayerInfo.FBMessages.Count;
		if (countLabel != null)
		{
			countLabel.text = count.ToString();
		}
		if (badge != null)
		{
			badge.SetActive(count > 0);
		}
	}
}
