/*
 * Keeps a UI object over a tracked 3D transform: each frame the 3D camera projects the marker's
 * position plus an offset to the screen, the UI camera maps that point back into its own world,
 * and the object's scale shrinks as the marker moves away from the 3D camera.
 */
using UnityEngine;

public class UI3DFollower : MonoBehaviour
{
	private Vector3 offsetFromTrackMarker = new Vector3(0,0,0);
	public Transform trackMarker;
	public float scaleFactor = 10.0f;
	public Camera camera3D;
	public Camera cameraUI;
	Vector3 oldScreenPos;
	public Vector3 OffsetFromTrackMarker
	{
		get { return offsetFromTrackMarker; }
		
		set { offsetFromTrackMarker = value; }
	}
	
	
	// Use this for initialization
	void Start()
	{
		if(camera3D == null)
		{
			camera3D = Camera.mainCamera;
		}
		oldScreenPos= cameraUI.WorldToScreenPoint(transform.position);
	}
	
	// Update is called once per frame
	void Update()
	{
		if (trackMarker)
		{
			float distanceFromCamera = Vector3.Distance(trackMarker.position, camera3D.transform.position);
			Vector3 screenPos = camera3D.WorldToScreenPoint(trackMarker.position + offsetFromTrackMarker);

			// Keeps the object's depth in front of the UI camera fixed at its Start value, so only
			// its x and y follow the marker.
			screenPos.z = oldScreenPos.z;

			transform.position = cameraUI.ScreenToWorldPoint(screenPos);
			// The scale uses the marker's distance without the offset: with scaleFactor 10 and a
			// distance of 5, the scale is 2.
			transform.localScale = Vector3.one * scaleFactor / distanceFromCamera;
		}
	}
}
