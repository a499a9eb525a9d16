/*
 * Follows one primary touch per frame, taken from Input.touches and, except on the iPhone player,
 * from the left mouse button treated as a touch, and exposes its id and position through a static
 * Instance. The first touch reported while none is tracked becomes primary. It stays primary until
 * its Ended phase or a frame with no reported touches.
 */
using UnityEngine;

public class TouchManager : MonoBehaviour {
	
	public static TouchManager Instance;

	private Vector2 touchPosition;
	private int fingerID;

	void Awake() {
		Instance = this;
	}

	void Update() {
		int total = 0;
		foreach (Touch t in Input.touches) {
			if (t.phase != TouchPhase.Canceled) {
				total ++;
				reportTouch(t.fingerId, t.position, t.phase);
			}
		}
		
		// mouse input (fake touch)
		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			// Canceled marks "no mouse event this frame"; each new press increments fingerID, so
			// every click gets a fresh id.
			TouchPhase phase = TouchPhase.Canceled;
			if (Input.GetMouseButtonDown(0)) {
				fingerID ++;
				phase = TouchPhase.Began;
			} else if (Input.GetMouseButtonUp(0)) {
				phase = TouchPhase.Ended;
			} else if (Input.GetMouseButton(0)) {
				if (Input.mousePosition != lastMousePos) {
					phase = TouchPhase.Moved;
				} else {
					phase = TouchPhase.Stationary;
				}
				lastMousePos = Input.mousePosition;
			}
			if (phase != TouchPhase.Canceled) {
				total ++;
				reportTouch(fingerID, Input.mousePosition, phase);
			}
		}
		// end mouse input
		if (total == 0) {
			touchID = -1;
		}
	}

	/// <summary>
	/// Touches other than the tracked one are ignored; on Ended, touchID returns to -1, so a later
	/// touch in the same frame can be adopted.
	/// </summary>
	void reportTouch(int id, Vector2 pos, TouchPhase phase) {
		if (touchID == -1) {
			touchID = id;
			touchPosition = pos;
		} else if (id == touchID) {
			if (phase == TouchPhase.Ended) {
				touchID = -1;
				touchPosition = pos;
			} else {
				touchPosition = pos;
			}
		}
	}

	// mouse fallback
	private int touchID = -1;
	private Vector3 lastMousePos;

	public int getTouchID() {
		return touchID;
	}
	
	public Vector2 getTouchPosition() {
		return touchPosition;
	}
}
