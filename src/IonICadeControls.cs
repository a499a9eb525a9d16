/*
 * Reports no movement, hop, pending or tap on every call, so this scheme does nothing.
 */
using UnityEngine;

public class IonICadeControls : MonoBehaviour, IControls
{
	public void updateControls(out int xMove, out int zMove, out bool hop, out bool pending)
	{
		xMove = 0;
		zMove = 0;
		hop = false;
		pending = false;
	}
	
	public bool updateTapControls(out Vector2 pos)
	{
		pos = Vector2.zero;
		return false;
	}
}
