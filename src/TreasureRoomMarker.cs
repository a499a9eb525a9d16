using UnityEngine;

// The treasure room marker beside a level node: a tap plays the room's level as a bonus level.
public class TreasureRoomMarker : MapNode
{
	public LevelNode node;

	public override void released()
	{
		if (!MapManager.Instance.CanAcceptTouch || node.Locked)
		{
			return;
		}
		UIManagerMS.Instance.PlayBonusLevel(mLevelName);
	}

	private void OnDestroy()
	{
		if (inputManager != null)
		{
			inputManager.unregisterHandler(this);
		}
	}
}
