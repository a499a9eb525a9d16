// Stand-in for the Unity engine: Input and Touch (fed by the host and tests).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public Touch(int fingerId, Vector2 position, TouchPhase phase)
		{
			this.fingerId = fingerId;
			this.position = position;
			this.phase = phase;
		}

		public int fingerId { get; }

		public Vector2 position { get; }

		public TouchPhase phase { get; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> releaseNextFrame = new HashSet<KeyCode>();
		static bool mouseHeld, mouseDown, mouseUp;
		static Touch[] currentTouches = new Touch[0];

		public static Vector3 mousePosition { get; private set; }

		public static DeviceOrientation deviceOrientation { get; set; }

		public static Touch[] touches
		{
			get { return (Touch[])currentTouches.Clone(); }
		}

		public static int touchCount
		{
			get { return currentTouches.Length; }
		}

		// Feeding: key goes down now, is held this frame and comes up in the next frame.
		public static void PressKey(KeyCode key)
		{
			SetKey(key, true);
			releaseNextFrame.Add(key);
		}

		// Feeding: hold (true) or release (false) a key from the next frame on.
		public static void SetKey(KeyCode key, bool isDown)
		{
			if (isDown && held.Add(key))
				down.Add(key);
			else if (!isDown && held.Remove(key))
				up.Add(key);
		}

		// Feeding: mouse position and left button state for the next frame.
		public static void SetMouse(Vector2 position, bool buttonDown)
		{
			mousePosition = new Vector3(position.x, position.y, 0f);
			if (buttonDown && !mouseHeld)
				mouseDown = true;
			if (!buttonDown && mouseHeld)
				mouseUp = true;
			mouseHeld = buttonDown;
		}

		// Feeding: the touches of the next frame only (cleared after it).
		public static void SetTouches(params Touch[] frameTouches)
		{
			currentTouches = frameTouches ?? new Touch[0];
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return up.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && mouseHeld;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && mouseUp;
		}

		public static float GetAxis(string axisName)
		{
			// The default axes: arrows, and A/D, S/W as their alternative keys.
			if (axisName == "Horizontal")
				return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
			if (axisName == "Vertical")
				return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
			return 0f;
		}

		public static bool GetButton(string buttonName)
		{
			return buttonName == "Jump" && GetKey(KeyCode.Space);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return buttonName == "Jump" && GetKeyDown(KeyCode.Space);
		}

		public static bool GetButtonUp(string buttonName)
		{
			return buttonName == "Jump" && GetKeyUp(KeyCode.Space);
		}

		internal static void EndFrame()
		{
			down.Clear();
			up.Clear();
			foreach (KeyCode key in releaseNextFrame)
				if (held.Remove(key))
					up.Add(key);
			releaseNextFrame.Clear();
			mouseDown = false;
			mouseUp = false;
			currentTouches = new Touch[0];
		}

		internal static void ResetAll()
		{
			held.Clear();
			down.Clear();
			up.Clear();
			releaseNextFrame.Clear();
			mouseHeld = mouseDown = mouseUp = false;
			mousePosition = Vector3.zero;
			currentTouches = new Touch[0];
		}
	}
}
