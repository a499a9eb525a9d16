using UnityEngine;

// Marks a HUD panel the game camera keeps the rabbit's stack out from under.
public class AvoidUIElement : MonoBehaviour
{
	public Vector2 size = new Vector2(100f, 100f);

	// The area in screen pixels as seen through the given UI camera.
	public Rect getScreenRect(Camera uiCamera)
	{
		Vector3 a = uiCamera.WorldToScreenPoint(transform.TransformPoint(new Vector3(-size.x * 0.5f, -size.y * 0.5f, 0f)));
		Vector3 b = uiCamera.WorldToScreenPoint(transform.TransformPoint(new Vector3(size.x * 0.5f, size.y * 0.5f, 0f)));
		return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
	}
}
