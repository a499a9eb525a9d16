/*
 * Averages the per-frame rate 1/deltaTime, truncated to an int, over blocks of 30 frames and
 * rounds the mean up; getFramerate returns the last finished block's value, which is 0 before the
 * first block completes.
 */
using UnityEngine;

public class Framerate : MonoBehaviour
{
	// Number of samples per measurement
	private int total;
	private int index;
	private int lastFramerate;
	private int framesRead = 30;

	void Start ()
	{
		
	}
	
	void Update ()
	{
		total += (int)(1.0f/Time.deltaTime);
		index ++;
		
		if (index >= framesRead)
		{
			lastFramerate = (int)Mathf.Ceil(total/(1.0f*framesRead));
			total = 0;
			index = 0;
		}
	}
	
	public int getFramerate()
	{
		return lastFramerate;
	}
}
