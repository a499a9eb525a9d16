/*
 * Turns this object toward Target while keeping its forward within ConeAngle degrees of a cone
 * axis: the parent's forward, turned by OffsetAngles. Each LateUpdate measures the angle between
 * the axis and the direction to the target and, past the limit, swings the direction onto the cone
 * edge. It builds a look rotation with the axis's up, takes OffsetAngles back off, and slerps
 * toward it by LookWeightFactor. Without a parent the world axes are used.
 */
using UnityEngine;

public class ConstrainedLook : MonoBehaviour {
	
	public Transform Target;
	public bool DrawDebugCone = false;
	
	public Vector3 OffsetAngles = new Vector3(0.0f, 0.0f, 0.0f);
	public float ConeAngle = 45.0f;
	public float ConeLength = 1.0f;
	public float LookWeightFactor = 1.0f;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if(Target == null) return;
		
		// A weight this small would barely move the rotation, so the whole computation is skipped.
		if(LookWeightFactor <= 0.001f) return;
		
		Quaternion parentRot = Quaternion.identity;
		if(base.transform.parent != null) {
			parentRot = base.transform.parent.rotation;
		}
		Quaternion eyeCenterRot = parentRot * Quaternion.Euler(OffsetAngles);
		
		Vector3 parentForward = eyeCenterRot * Vector3.forward;
		Vector3 parentUp = eyeCenterRot * Vector3.up;
		Vector3 forwardDirNorm = (Target.position - base.transform.position);
		forwardDirNorm.Normalize();
		
		// The cross product is the axis that turns the cone axis toward the target. Rotating the
		// axis by ConeAngle about it lands on the cone edge on the target's side: a target 90
		// degrees off with ConeAngle 45 is clamped to 45.
		Vector3 right = Vector3.Cross(parentForward, forwardDirNorm);
		float cosAngle = Vector3.Dot(parentForward, forwardDirNorm);
		// Both vectors are unit length, so the dot product is the cosine of the angle between
		// them.
		float angleInDegrees = Mathf.Acos(cosAngle) * Mathf.Rad2Deg;
		
		bool coneConstraintSet = (angleInDegrees > ConeAngle);
		if(coneConstraintSet) {
			angleInDegrees = ConeAngle;
			forwardDirNorm = Quaternion.AngleAxis(ConeAngle, right) * parentForward;
		}
		
		Vector3 localizedForwardDir = Quaternion.Inverse(parentRot) * forwardDirNorm;
		Vector3 localizedUpDir = Quaternion.Inverse(parentRot) * parentUp;
		
		// The direction is built in parent space and rotated back to world. Multiplying by the
		// negated offset removes OffsetAngles, so the object's own forward, as turned by
		// OffsetAngles, points along the clamped direction.
		Quaternion newLook = parentRot * Quaternion.LookRotation(localizedForwardDir, localizedUpDir) * Quaternion.Euler(-OffsetAngles);
		
		base.transform.rotation = Quaternion.Slerp(base.transform.rotation, newLook, LookWeightFactor);
		
		if(DrawDebugCone) {
			// Debug cone: a spoke of length ConeLength is turned 360/7 degrees about z each step.
			// Yellow shows the cone axis, and the final line is cyan when the direction was
			// clamped, otherwise green.
			Vector3 pointOnCone = Quaternion.AngleAxis(ConeAngle, Vector3.up) * new Vector3(0.0f, 0.0f, ConeLength);
			Vector3 lastWorldPoint = base.transform.position + parentRot *pointOnCone;
			
			for(int i = 0; i < 8; i++) {
				Vector3 nextWorldPoint = transform.position + eyeCenterRot * pointOnCone;
				
				Debug.DrawLine(base.transform.position, nextWorldPoint, Color.red);
				if(i > 0) {
					Debug.DrawLine(lastWorldPoint, nextWorldPoint, Color.red);
				}
				
				pointOnCone = Quaternion.AngleAxis(360.0f/7.0f, Vector3.forward) * pointOnCone;
				lastWorldPoint = nextWorldPoint;
			}
			
			Debug.DrawLine(base.transform.position, base.transform.position + parentForward*ConeLength, Color.yellow);
			Debug.DrawLine(base.transform.position, base.transform.position + forwardDirNorm * ConeLength, (coneConstraintSet)? Color.cyan : Color.green);
		}
	}
}
