/*
 * Turns arrow-key presses into single grid steps. eventFired drops a step when another arrow press
 * lands on the very next frame.
 */
using UnityEngine;

public class KeyboardControls : MonoBehaviour, IControls
{
	bool eventFired = false;
	public void updateControls(out int xMove, out int zMove, out bool hop, out bool pending)
	{	
		xMove = 0;
		zMove = 0;
		
		int horSpeed = (Input.GetKeyDown(KeyCode.RightArrow)?1:0)-(Input.GetKeyDown(KeyCode.LeftArrow)?1:0);
		int vertSpeed = (Input.GetKeyDown(KeyCode.UpArrow)?1:0)-(Input.GetKeyDown(KeyCode.DownArrow)?1:0);
		
		if (horSpeed != 0 || vertSpeed != 0)
		{
			if(!eventFired)
			{
				xMove = horSpeed;
				zMove = vertSpeed;
				// Opposite keys cancel to 0. When both axes are pressed, horizontal wins, so Right
				// plus Up gives (1, 0).
				if (Mathf.Abs(xMove) != 0)
					zMove = 0;
				
			}
			eventFired = true;
		}
		else
		{
			eventFired = false;
		}
		
		hop = false;
		pending = false;
	}
	
	public bool updateTapControls(out Vector2 pos)
	{
		pos = Vector2.zero;
		return false;
	}
}
