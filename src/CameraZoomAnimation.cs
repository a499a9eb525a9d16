/// <summary>
/// Animates a camera between a near and a far height while keeping it aimed at a chosen point.
/// zoomCamera stores the target and the callback and resets the timer. Each Update then eases the
/// camera's y position and field of view with SmoothStep over zoomDuration seconds, and re-aims the
/// camera every frame. The direction comes from isZoomedOut, which flips only when a zoom
/// completes, so successive calls alternate out and in, and the callback fires once at the end.
/// </summary>
public class CameraZoomAnimation : UnityEngine.MonoBehaviour
{
	private bool isZoomedOut;
	private bool isZooming;
	private float zoomTimer;
	private UnityEngine.Vector3 pointCameraLooksAt;
	private UnityEngine.Camera camera;
	public float zoomInHeight = 30f;
	public float zoomOutHeight = 60f;
	public float zoomInFoV = 8f;
	public float zoomOutFoV = 13f;
	public float zoomDuration = 2f;
	private ICameraZoomAnimation callbackScript;
	
	
	private void Start ()
	{
		camera = base.transform.GetComponent<UnityEngine.Camera>();
	}
	
	private void Update ()
	{
		if (isZooming)
		{
			// Zooming out is the default direction, and it is swapped below when the camera is
			// already out. With the defaults, at 1 s of 2 s the fraction is 0.5, so SmoothStep
			// gives height 45 and FoV 10.5.
			float startHeight = zoomInHeight;
			float endHeight = zoomOutHeight;
			float startFoV = zoomInFoV;
			float endFoV = zoomOutFoV;
			if (isZoomedOut)
			{
				startHeight = zoomOutHeight;
				endHeight = zoomInHeight;
				startFoV = zoomOutFoV;
				endFoV = zoomInFoV;
			}
			zoomTimer += UnityEngine.Time.deltaTime;
			if (zoomTimer >= zoomDuration)
			{
				// This snaps to the exact end values, so an overshooting timer never leaves the
				// camera short of the target.
				base.transform.position = new UnityEngine.Vector3(base.transform.position.x, endHeight, base.transform.position.z);
				base.transform.forward = pointCameraLooksAt - base.transform.position;
				camera.fieldOfView = endFoV;
				isZoomedOut = (!isZoomedOut);
				isZooming = false;
				if (callbackScript != null)
				{
					callbackScript.CameraZoomAnimationFinished();
				}
			}
			else
			{
				base.transform.position = new UnityEngine.Vector3(base.transform.position.x, UnityEngine.Mathf.SmoothStep(startHeight, endHeight, zoomTimer / zoomDuration), base.transform.position.z);
				base.transform.forward = pointCameraLooksAt - base.transform.position;
				camera.fieldOfView = UnityEngine.Mathf.SmoothStep(startFoV, endFoV, zoomTimer / zoomDuration);
			}
		}
	}
	
	public void zoomCamera (UnityEngine.Vector3 pointToLookAt, ICameraZoomAnimation callbackInterface)
	{
		// A call made mid-zoom restarts the same direction from its start values, because
		// isZoomedOut has not flipped yet.
		pointCameraLooksAt = pointToLookAt;
		isZooming = true;
		zoomTimer = 0f;
		callbackScript = callbackInterface;
	}
}
