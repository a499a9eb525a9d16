using UnityEngine;
using System.Collections.Generic;

// Slides the camera holder (this transform) so the rabbit's stack is not under a HUD panel (AvoidUIElement).
public class AvoidUILineSegments : MonoBehaviour
{
	public float stackLength = 4.0f;
	public int samples = 5;
	// Screen pixels per second the stack is pushed, and world units per screen pixel moved.
	public float pushSpeed = 200.0f;
	public float unitsPerPixel = 0.02f;
	public float returnRate = 2.0f;

	private Transform target;
	private Camera gameCamera;
	private List<AvoidUIElement> elements = new List<AvoidUIElement>();
	private Vector3 restLocalPosition;
	private Vector3 offset = Vector3.zero;

	void Awake()
	{
		restLocalPosition = transform.localPosition;
	}

	public void setTarget(Transform stackTop, UIControlInGame uiGameController, Camera cam)
	{
		target = stackTop;
		gameCamera = cam;
		elements.Clear();
		if (uiGameController != null)
		{
			foreach (AvoidUIElement element in uiGameController.getElementsToAvoid())
			{
				if (element != null)
				{
					elements.Add(element);
				}
			}
		}
		offset = Vector3.zero;
		transform.localPosition = restLocalPosition;
	}

	public void updateCamera()
	{
		if (target == null || gameCamera == null || UIManagerMS.Instance == null || UIManagerMS.Instance.cameraUI == null)
		{
			return;
		}
		Camera uiCamera = UIManagerMS.Instance.cameraUI;

		// Sum, over every covered point, the screen direction from the panel centre to the point.
		Vector2 push = Vector2.zero;
		for (int e = 0; e < elements.Count; e++)
		{
			if (elements[e] == null || !elements[e].gameObject.activeInHierarchy)
			{
				continue;
			}
			Rect rect = elements[e].getScreenRect(uiCamera);
			for (int s = 0; s < samples; s++)
			{
				float t = samples > 1 ? s / (float)(samples - 1) : 0f;
				Vector3 world = target.position + Vector3.down * stackLength * t;
				Vector2 screen = gameCamera.WorldToScreenPoint(world);
				if (rect.Contains(screen))
				{
					Vector2 away = screen - rect.center;
					push += away.sqrMagnitude > 0f ? away.normalized : Vector2.up;
				}
			}
		}

		if (push != Vector2.zero)
		{
			// Moving the camera one way moves the stack on screen the other way.
			Vector2 move = push.normalized * pushSpeed * unitsPerPixel * Time.deltaTime;
			offset -= new Vector3(move.x, 0f, move.y);
		}
		else
		{
			offset = Vector3.Lerp(offset, Vector3.zero, Mathf.Clamp01(returnRate * Time.deltaTime));
		}
		transform.localPosition = restLocalPosition + offset;
	}
}
