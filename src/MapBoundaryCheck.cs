using UnityEngine;

/// <summary>
/// Map Boundaries check, when camera is invisible to the farm, then farm will be hided.
/// </summary>
public class MapBoundaryCheck : MonoBehaviour {
	
	public Map callBackScript		= null;
	public string callBackMethod	= null;
	
	/// <summary>
	/// Unity raises this when the renderer on this object leaves every camera's view.
	/// </summary>
	private void OnBecameInvisible()
	{
		if(callBackScript != null)
		{
			callBackScript.SendMessage(callBackMethod, false, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// The bool argument reaches the named method on the map.
	/// </summary>
	private void OnBecameVisible()
	{
		if(callBackScript != null)
		{
			callBackScript.SendMessage(callBackMethod, true, SendMessageOptions.DontRequireReceiver);
		}
	}
}
