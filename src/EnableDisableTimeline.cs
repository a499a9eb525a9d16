using UnityEngine;


/// <summary>
/// This script can be used to enable or disable script on a timeline.
/// The script will toggle its enabled state whenever an item in the
/// ToggleEnableStateTimeMarkers array is passed in time.
/// 
/// This script vaguely violates our architecture in that it forces
/// our MonoBehaviours to be tightly coupled, but I think this should
/// be avoided anyway.  The idea is that later in the game when we
/// have replaced the timer-based system of enabling and disabling 
/// elements in a scene we can more easily remove this script.
/// </summary>
public class EnableDisableTimeline : MonoBehaviour
{
    public MonoBehaviour TargetScript;

    public float Timer = 0;

    public float[] ToggleEnabledStateTimeMarkers = new float[0];

	void Start () 
    {
	
	}
	
	/// <summary>
	/// A marker fires when Timer crosses it during a frame, meaning lastTimer &lt; marker &lt;=
	/// Timer. A marker at 0 never fires from the initial Timer of 0. Timer is never reset, so each
	/// marker fires once. Two markers crossed in the same frame toggle twice and cancel out.
	/// </summary>
	void Update () 
    {
        var lastTimer = Timer;
        Timer += Time.deltaTime;

        foreach(var timeMarker in ToggleEnabledStateTimeMarkers)
        {
            if(lastTimer < timeMarker && Timer >= timeMarker)
            {
                TargetScript.enabled = ! TargetScript.enabled;
            }
        }
	}
}
