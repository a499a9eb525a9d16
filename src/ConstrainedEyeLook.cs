/*
 * Moves this object, a pupil, across a plane in front of an eye so that it appears to look at
 * Target while staying inside a circle, ellipse or box. Each LateUpdate casts a ray from a retina
 * point behind EyeCenter through the target and intersects it with a plane through EyeCenter. It
 * then clamps the hit point in EyeCenter's local x/y axes and lerps the object toward the clamped
 * point, pushed PupilDepthOffset along EyeCenter's forward. Cyan lines draw the bound, red the
 * retina ray and yellow the rest of the way to the target.
 */
using UnityEngine;

public class ConstrainedEyeLook : MonoBehaviour {
	public Transform EyeCenter;
	public Transform Target;
	public bool DrawDebug = false;
	
	public enum ConstraintType { Box, Circle, Ellipse }
	
	public Vector3 ForwardAxis = Vector3.forward;
	public float PupilDepthOffset = 0.05f;
	public float RetinaDepth = 1.0f;
	public Vector2 EyeConstraints = Vector2.one;
	public ConstraintType EyeConstraintType = ConstraintType.Circle;
	public float LookWeightFactor = 1.0f;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if(Target == null) return;
		
		Vector3 lookOrigin = EyeCenter.position;
		// The retina sits RetinaDepth units behind EyeCenter along ForwardAxis, taken in
		// EyeCenter's space; with ForwardAxis (0,0,1) and RetinaDepth 1 it is one local unit back,
		// so the pupil moves less for a deeper retina.
		Vector3 retinaCenter = lookOrigin + EyeCenter.TransformDirection(ForwardAxis * -RetinaDepth);
		Vector3 retinaLook = Target.position - retinaCenter;
		Ray retinaRay = new Ray(retinaCenter, retinaLook);
		// The plane passes through the eye center, but its normal comes from this object's own
		// ForwardAxis rather than EyeCenter's.
		Plane projectionPlane = new Plane(base.transform.TransformDirection(ForwardAxis), lookOrigin);
		
		float distOnRay;
		// Raycast fails when the ray is parallel to the plane or meets it behind the retina; the
		// pupil then keeps last frame's position.
		if(projectionPlane.Raycast(retinaRay, out distOnRay)) {
			Vector3 projectedLook = retinaRay.GetPoint(distOnRay);
			Vector3 pointOnProjPlane = projectedLook - lookOrigin;

			
			if(EyeConstraintType == ConstraintType.Ellipse || EyeConstraintType == ConstraintType.Circle) {
				// Circle uses EyeConstraints.x as both radii and ignores y; the z factor of 1
				// leaves depth untouched.
				Vector3 eyeScale = new Vector3(EyeConstraints.x, ((EyeConstraintType == ConstraintType.Circle)? EyeConstraints.x : EyeConstraints.y), 1.0f);
				Vector3 eyeInvScale = new Vector3(1.0f/EyeConstraints.x, 1.0f/((EyeConstraintType == ConstraintType.Circle)? EyeConstraints.x : EyeConstraints.y), 1.0f);
				
				Vector3 projectedLookLocalScaled = EyeCenter.InverseTransformDirection(pointOnProjPlane);
				// Dividing by the radii maps the ellipse onto a unit circle, so one length test
				// covers every angle. With radii (2,1), local point (4,0) becomes (2,0), is
				// normalized to (1,0) and scales back to (2,0) on the rim.
				projectedLookLocalScaled = Vector3.Scale(projectedLookLocalScaled, eyeInvScale);
				if(projectedLookLocalScaled.magnitude > 1.0f) {
					projectedLookLocalScaled.Normalize();
				}
				
				// Scales back to the ellipse and returns to a world direction, still relative to
				// lookOrigin.
				pointOnProjPlane = EyeCenter.TransformDirection(Vector3.Scale(projectedLookLocalScaled, eyeScale));
				
				Vector3 lastPoint = new Vector3(EyeConstraints.x, 0.0f, 0.0f);
				// Draws the bound as 12 segments 30 degrees apart in EyeCenter's local x/y plane,
				// closing back on the start point at i = 12.
				for(int i = 1; i <= 12; i++) {
					Vector3 nextPoint = Vector3.Scale(Quaternion.AngleAxis((float)i/12.0f * 360.0f, Vector3.forward) * new Vector3(1,0,0), eyeScale);
					Debug.DrawLine(lookOrigin + EyeCenter.rotation * nextPoint, lookOrigin + EyeCenter.rotation * lastPoint, Color.cyan);
					lastPoint = nextPoint;
				}
				
			} else {
				// NOTE: This is only a partial implementation of this constraint type since it restricts in bounds regardless of angle
				Vector3 projectedLookLocalLeft = EyeCenter.TransformDirection(Vector3.left);
				// Splits the offset into its components along EyeCenter's left and up axes.
				projectedLookLocalLeft = projectedLookLocalLeft * Vector3.Dot(projectedLookLocalLeft, pointOnProjPlane);
				Vector3 projectedLookLocalUp = EyeCenter.TransformDirection(Vector3.up);
				projectedLookLocalUp = projectedLookLocalUp * Vector3.Dot(projectedLookLocalUp, pointOnProjPlane);
				if(EyeConstraintType == ConstraintType.Box) {
					// Each axis is clamped on its own, so the corners of the box are reachable,
					// unlike the round bounds.
					if(projectedLookLocalLeft.magnitude > EyeConstraints.x) projectedLookLocalLeft = projectedLookLocalLeft.normalized * EyeConstraints.x;
					if(projectedLookLocalUp.magnitude > EyeConstraints.y) projectedLookLocalUp = projectedLookLocalUp.normalized * EyeConstraints.y;
					
					pointOnProjPlane = projectedLookLocalLeft + projectedLookLocalUp;
				}
				
				// Box corners at plus or minus the half-extents in EyeCenter's local x/y plane,
				// used only for the debug outline.
				Vector3 bl = lookOrigin + EyeCenter.TransformDirection(new Vector3(-EyeConstraints.x, -EyeConstraints.y, 0.0f));
				Vector3 br = lookOrigin + EyeCenter.TransformDirection(new Vector3( EyeConstraints.x, -EyeConstraints.y, 0.0f));
				Vector3 tl = lookOrigin + EyeCenter.TransformDirection(new Vector3(-EyeConstraints.x,  EyeConstraints.y, 0.0f));
				Vector3 tr = lookOrigin + EyeCenter.TransformDirection(new Vector3( EyeConstraints.x,  EyeConstraints.y, 0.0f));

				
				Debug.DrawLine(bl, br, Color.cyan);
				Debug.DrawLine(tl, tr, Color.cyan);
				Debug.DrawLine(bl, tl, Color.cyan);
				Debug.DrawLine(br, tr, Color.cyan);
			}
			
			Debug.DrawLine(retinaCenter, projectedLook, Color.red);
			Debug.DrawLine(projectedLook, Target.position, Color.yellow);
			// LookWeightFactor 1 snaps to the new point, 0 leaves the pupil in place, and 0.5
			// moves it half way each frame, which smooths the motion over frames.
			base.transform.position = Vector3.Lerp(base.transform.position,
				lookOrigin + pointOnProjPlane + EyeCenter.forward * PupilDepthOffset,
			                                       LookWeightFactor);
		}
	}
}
