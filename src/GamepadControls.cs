/*
 * Turns the analog stick and the Jump button into one-step grid moves and a two-phase hop.
 * prevStick keeps the previous frame's stick so that crossings of the threshold can be detected.
 */
using UnityEngine;

public class GamepadControls : MonoBehaviour, IControls
{
	private Vector3 prevStick = Vector3.zero;
	public float HOP_THRESHOLD = 0.7f;
	
	public void updateControls(out int xMove, out int zMove, out bool hop, out bool pending)
	{
		xMove = 0;
		zMove = 0;
		hop = false;
		pending = false;
		Vector3 stick = new Vector3(Input.GetAxis("Horizontal"),Input.GetAxis("Vertical"),0);
		// A move fires only on the frame the stick first reaches HOP_THRESHOLD while Jump is not
		// held. The larger axis wins, so (0.6, 0.5) gives xMove 1, and ties go to z.
		if (!Input.GetButton("Jump") && prevStick.magnitude < HOP_THRESHOLD && stick.magnitude >= HOP_THRESHOLD)
		{
			if (Mathf.Abs(stick.x) > Mathf.Abs(stick.y))
			{
				if (Mathf.Abs(stick.x) > 0f)
				{
					xMove = (int)Mathf.Sign(stick.x);
				}
			}
			else if (Mathf.Abs(stick.y) > 0f)
			{
				zMove = (int)Mathf.Sign(stick.y);
			}
		}
		// Pressing Jump sets pending and releasing it sets hop, but only while the stick stays
		// below the threshold.
		if (stick.magnitude < HOP_THRESHOLD)
		{
			if (Input.GetButtonDown("Jump"))
			{
				pending = true;
			}
			else if (Input.GetButtonUp("Jump"))
			{
				hop = true;
			}
		}
		prevStick = stick;
	}
	
	public bool updateTapControls(out Vector2 pos)
	{
		pos = Vector2.zero;
		return false;
	}
}
