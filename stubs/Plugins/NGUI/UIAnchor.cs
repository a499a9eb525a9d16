// Replacement of NGUI: UIAnchor.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Camera uiCamera = null;
	public Side side = Side.Center;
	public Vector2 relativeOffset = Vector2.zero;

	void Start()
	{
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		Update();
	}

	// Keeps the object at its side of the camera's screen, offset by a fraction of the screen size.
	void Update()
	{
		if (uiCamera == null) return;
		Rect rect = uiCamera.pixelRect;
		Vector3 v = new Vector3((rect.xMin + rect.xMax) * 0.5f, (rect.yMin + rect.yMax) * 0.5f, 0f);
		if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight) v.x = rect.xMax;
		else if (side == Side.Left || side == Side.TopLeft || side == Side.BottomLeft) v.x = rect.xMin;
		if (side == Side.Top || side == Side.TopRight || side == Side.TopLeft) v.y = rect.yMax;
		else if (side == Side.Bottom || side == Side.BottomRight || side == Side.BottomLeft) v.y = rect.yMin;
		v.x += relativeOffset.x * rect.width;
		v.y += relativeOffset.y * rect.height;
		if (uiCamera.orthographic)
		{
			v.x = Mathf.Round(v.x);
			v.y = Mathf.Round(v.y);
		}
		Transform t = transform;
		v.z = uiCamera.WorldToScreenPoint(t.position).z;
		t.position = uiCamera.ScreenToWorldPoint(v);
	}
}
