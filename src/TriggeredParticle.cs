/*
 * Plays the attached particle system when OnAnimationTrigger is called, optionally clearing old
 * particles first.
 */
using UnityEngine;

public class TriggeredParticle : MonoBehaviour 
{
	public bool ResetEachTime;
	
	public void OnAnimationTrigger()
	{
		if (particleSystem)
		{
			if (ResetEachTime)
			{
				particleSystem.Stop();
				particleSystem.Clear();
			}
			particleSystem.Play();
		}
	}
}
