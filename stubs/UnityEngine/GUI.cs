// Stand-in for the Unity engine: immediate-mode GUI, Event and GUIText (nothing is drawn; no button is ever pressed).
namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		Repaint = 7,
		Layout = 8
	}

	public class Event
	{
		// The stand-in runs OnGUI as a layout pass only.
		public static Event current { get; set; } = new Event();

		public EventType type = EventType.Layout;
	}

	public static class GUI
	{
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static bool Button(Rect position, string text)
		{
			return false;
		}

		public static void Label(Rect position, string text)
		{
		}
	}

	public class GUIText : Behaviour
	{
		public string text = "";
	}
}
