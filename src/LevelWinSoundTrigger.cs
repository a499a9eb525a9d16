using UnityEngine;

using Fabric;

/// <summary>
/// Level win sound trigger.
/// Called from the animator in the splash panel to play appropriate
/// sounds through the Event Manager.
/// </summary>
public class LevelWinSoundTrigger : MonoBehaviour {
	private EventManager EventMgr;

	public void Init () {
		EventMgr = EventManager.Instance;
	}

	/// <summary>
	/// Toss the block.
	/// </summary>
	public void TossBlock(){
		// Posts nothing until Init has fetched the event manager.
		if (EventMgr != null){
			EventMgr.PostEvent("LevelWin/TossBlock");
		}
	}
}
