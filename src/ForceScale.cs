/*
 * Reapplies Scale as the local scale in every LateUpdate, overriding any change made earlier in
 * the frame.
 */
using UnityEngine;

public class ForceScale : MonoBehaviour {

	public Vector3 Scale = Vector3.one;

	void LateUpdate () {
		this.transform.localScale = Scale;
	}
}
