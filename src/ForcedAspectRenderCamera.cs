/*
 * Sets the attached camera's aspect to AspectWidth/AspectHeight, at Start or whenever Set is
 * called.
 */
using UnityEngine;

public class ForcedAspectRenderCamera : MonoBehaviour {

	public int AspectWidth = 85;
	public int AspectHeight = 110;

	void Start () {
		Set();
	}

	public void Set(){
		if (this.camera != null) {
			// The float casts keep 85/110 at about 0.773 instead of integer division's 0.
			this.camera.aspect = (float)AspectWidth / (float)AspectHeight;

		}

	}
}
