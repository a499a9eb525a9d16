using UnityEngine;

// A source of player moves (swipe, keyboard, gamepad, iCade) polled by GameManager.
public interface IControls
{
	void updateControls(out int xMove, out int zMove, out bool hop, out bool pending);
	bool updateTapControls(out Vector2 pos);
}
