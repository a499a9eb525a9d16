// The main scene's objects, as the engine player would load them: the managers the code finds
// through Instance, FindObjectOfType or inspector fields.
using UnityEngine;

public static class MainScene
{
	public static void Create()
	{
		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.AddComponent<Camera>();
	}
}
