/*
 * Drives a full-screen transition drawn by this object's renderer, either a scaling iris or an
 * alpha-cutoff wipe, each of which can conceal or reveal. GoIris or GoWipe set up the material and
 * call _goCommon, which starts the run. Update then advances IrisI each frame and feeds the curve
 * or cutoff to the shader. On reaching IrisDuration it stops, hides the renderer after a reveal,
 * frees memory after a conceal and sends the callback message. A tiled texture scrolls while
 * running and while concealed.
 */
using System;
using UnityEngine;

public class IrisEffect : MonoBehaviour {
	private static IrisEffect _Instance = null;
	public static IrisEffect Instance
	{ get { return _Instance; } }

	public Texture2D IrisTexture;

	public Texture2D WipeTexture;

	public Texture2D TileTexture;

	public AnimationCurve ConcealScaleCurve;
	public AnimationCurve RevealScaleCurve;

	private bool Irising = false;
	public bool IsIrising { get { return Irising; } }
	public float MaxScale = 3.0f;
	public float MinScale = 0.5f;
	/// <summary>
	/// Caps each frame's step, so a long hitch moves the transition forward by at most 1/30 s
	/// instead of jumping to its end.
	/// </summary>
	public float MaxDeltaTime = 1f/30f;
	/// <summary>
	/// Limit, in the parent's local units, on how far setFocusUV may place the effect from the
	/// origin on each axis.
	/// </summary>
	public Vector2 MaxIrisMove = new Vector2(300, 300);

	private float Scale = 1.0f;
	private float IrisDuration = 1.0f;

	public Vector2 TileMoveSpeed = new Vector2(-0.5f, 0.5f);
	private Vector2 TileOffset = Vector2.zero;


	private IrisDirection IrisDir;
	public enum IrisDirection
	{
		Conceal,
		Reveal
	}

	/// <summary>
	/// Elapsed time into the current transition, held between 0 and IrisDuration.
	/// </summary>
	private float IrisI = 0;

	private IrisStyle IrisType;
	private enum IrisStyle {
		Iris,
		Wipe
	}

	public string ConcealSoundIris = "UI/Iris/Close";
	public string RevealSoundIris = "UI/Iris/Open";
	public string ConcealSoundWipe = "UI/Wipe/Close";
	public string RevealSoundWipe = "UI/Wipe/Open";

	private string CallbackMethodName = "OnIrisFinished";
	private GameObject CallbackTarget;


	private bool useBusyIndicator;

	private void Awake() {
		useBusyIndicator = Settings.GetBool("use-busy-idicator", false);
		_Instance = this;
	}
	
	// Update is called once per frame
	void Update () {
		if (Irising) {
			float deltaTime = Mathf.Min(Time.deltaTime, MaxDeltaTime);
			// The clamp is what lets the completion test below compare for exact equality with
			// IrisDuration.
			IrisI = Mathf.Clamp(IrisI + deltaTime, 0, IrisDuration);
			
			if (IrisType == IrisStyle.Iris) {
				float scaleA = (IrisDir == IrisDirection.Conceal) ? MaxScale : MinScale;
				float scaleB = (IrisDir == IrisDirection.Conceal) ? MinScale : MaxScale;
				AnimationCurve curve = (IrisDir == IrisDirection.Conceal) ? ConcealScaleCurve : RevealScaleCurve;
				// Conceal goes from MaxScale down to MinScale, and reveal goes the other way. With
				// the defaults 3 and 0.5 and a curve value of 0.5, the scale is 1.75.
				Scale = Mathf.Lerp(scaleA, scaleB, curve.Evaluate(IrisI / IrisDuration));
				renderer.material.SetFloat("_ScaleFactor", Scale);
				renderer.material.SetFloat("_MaxScale", MaxScale);
			}
			else if (IrisType == IrisStyle.Wipe) {
				float t = IrisI / IrisDuration;
				// Conceal lowers the cutoff from 1 to 0, and reveal raises it from 0 to 1. At t =
				// 0.25 a conceal gives 0.75.
				float a = Mathf.Lerp(0, 1, (IrisDir == IrisDirection.Conceal) ? 1-t : t);
				renderer.material.SetFloat("_AlphaCutoff", a);
				renderer.material.SetFloat("_ScaleFactor", 1f);
				renderer.material.SetFloat("_MaxScale", 1f);
			}

			if (IrisI == IrisDuration) {
				IrisI = 0;
				Irising = false;

				if (IrisDir == IrisDirection.Reveal)
					renderer.enabled = false;
				if (IrisDir == IrisDirection.Conceal) {
					//be a little proactive about memory here - since we may be moving out from the frontend or loading/saving giant replay/high score data
					Resources.UnloadUnusedAssets();
					System.GC.Collect();
				}

				// The callback receives this component. DontRequireReceiver means a target without
				// the method is skipped without an error.
				if (CallbackTarget != null)
					CallbackTarget.SendMessage(CallbackMethodName, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		// IrisDir stays Conceal after a conceal finishes, so the tiles keep scrolling over the
		// covered screen until a reveal starts.
		if (Irising || IrisDir == IrisDirection.Conceal) { // keep things moving when fading to black

			float deltaTime = Mathf.Min(Time.deltaTime, MaxDeltaTime);
			TileOffset += TileMoveSpeed * deltaTime;
			renderer.material.SetFloat("_TileOffsetX", TileOffset.x);
			renderer.material.SetFloat("_TileOffsetY", TileOffset.y);
		}
	
	}


	public bool IsIrisOn() {
		return renderer.enabled;
	}


	public void setFocusUV(Vector2 uv) {
		// The clamped value is written straight into localPosition. With the default limits, an x
		// of 450 becomes 300.
		uv.x = Mathf.Clamp(uv.x, -MaxIrisMove.x, MaxIrisMove.x);
		uv.y = Mathf.Clamp(uv.y, -MaxIrisMove.y, MaxIrisMove.y);
		
		transform.localPosition = new Vector3(uv.x, uv.y, transform.localPosition.z );
	}

	public void setFocusUVFromWorldPoint(Vector3 worldPt, Camera cam) {
		// Goes through screen space, so a point seen by another camera can be mapped onto the
		// camera that views the iris. The hit is then converted into the parent's local space
		// before clamping.
		Vector3 vp = cam.WorldToScreenPoint(worldPt);
		
		Camera _cam = _getCamera();
		Ray r = _cam.ScreenPointToRay(vp);
		Debug.DrawRay(r.origin, r.direction, Color.green, 5.0f);
		
		//does the Ray intersect the plane with this iris and normal
		Plane p = new Plane(transform.forward, transform.position);
		float _t = 0.0f;
		bool result = p.Raycast(r, out _t);
		// If the ray is parallel to the iris plane or points away from it, the focus stays
		// unchanged.
		if(result) {
			Vector3 iPoint = r.GetPoint(_t);
			iPoint = transform.parent.InverseTransformPoint(iPoint);
			setFocusUV(iPoint);
		}
	}

	public void resetFocusUV() {
		renderer.material.SetFloat("_FocusU", 0.5f);
		renderer.material.SetFloat("_FocusV", 0.5f);
	}

	public void GoIris(IrisDirection dir, float duration, GameObject callbackObj = null, string callbackMethod = "OnIrisFinished") {
		_goCommon(dir, duration, callbackObj, callbackMethod);

		IrisType = IrisStyle.Iris;

		renderer.material.SetTexture("_MainTex", IrisTexture);
		renderer.material.SetTexture("_TileTex", TileTexture);
		renderer.material.SetFloat("_ScaleFactor", (IrisDir == IrisDirection.Conceal) ? MaxScale : 0f);
		renderer.material.SetFloat("_MaxScale", MaxScale);
		renderer.material.SetFloat("_AlphaCutoff", 0.5f);
		renderer.material.SetFloat("_IrisColorFactor", 1f);

		// The sound plays only when starting from under 10% progress. A transition redirected
		// later, whose progress _goCommon carried over, stays silent.
		if (IrisI/IrisDuration < 0.1f) {
			Fabric.EventManager eventMgr = Fabric.EventManager.Instance;
			if (eventMgr != null) {
				eventMgr.PostEvent((IrisDir == IrisDirection.Conceal) ? ConcealSoundIris : RevealSoundIris);
			}
		}
	}

	public void GoWipe(IrisDirection dir, float duration, GameObject callbackObj = null, string callbackMethod = "OnIrisFinished") {
		_goCommon(dir, duration, callbackObj, callbackMethod);

		IrisType = IrisStyle.Wipe;

		renderer.material.SetTexture("_MainTex", WipeTexture);
		renderer.material.SetTexture("_TileTex", TileTexture);
		renderer.material.SetFloat("_ScaleFactor", 1f);
		renderer.material.SetFloat("_MaxScale", 1f);
		renderer.material.SetFloat("_IrisColorFactor", 0f);
		renderer.material.SetFloat("_AlphaCutoff", (IrisDir == IrisDirection.Conceal) ? 1f : 0f);

		if (IrisI/IrisDuration < 0.1f) {
			Fabric.EventManager eventMgr = Fabric.EventManager.Instance;
			if (eventMgr != null) {
				eventMgr.PostEvent((IrisDir == IrisDirection.Conceal) ? ConcealSoundWipe : RevealSoundWipe);
			}
		}
	}

	private void _goCommon(IrisDirection dir, float duration, GameObject callbackObj, string callbackMethod) {
		// Conceal shows the busy indicator and reveal hides it, but only when the setting was on
		// at Awake.
		if (useBusyIndicator) {
			if (dir == IrisDirection.Conceal) {
				AppController.ShowBusyIndicator(string.Empty);
			} else {
				AppController.HideBusyIndicator();
			}
		}
		
		Irising = true;
		
		IrisDir = dir;
		// Only conceal makes the renderer visible. A reveal leaves visibility as it is, and Update
		// hides the renderer when the reveal ends.
		if (IrisDir == IrisDirection.Conceal)
			renderer.enabled = true;
		// Keeps the progress fraction across a change of duration: 0.3 s into a 1 s run becomes
		// 0.6 s into a new 2 s run. This must happen before IrisDuration is replaced.
		IrisI = (IrisI / IrisDuration) * duration;
		IrisDuration = duration;
		
		CallbackTarget = callbackObj;
		CallbackMethodName = callbackMethod;
	}

	/// <summary>
	/// Prefers a camera on this object, then the nearest camera on an ancestor, and otherwise falls
	/// back to Camera.main.
	/// </summary>
	private Camera _getCamera() {
		// find a camera
		if(camera!=null)
			return camera;
		
		// use the closest parent: closest = nearest to focus
		Transform t = transform;
		do {
			Camera c = t.GetComponent<Camera>();
			if(c!=null)
				return c;
			
			if(t.parent==null)
				break;
			
			t=t.parent;
		} while(t!=null);
		
		// didn't find a parent, return camera.main
		return Camera.main;
	}
}
