using UnityEngine;
 
//	Copy settings from a source camera
public class CameraCopier : MonoBehaviour
{
 
	//	Camera to copy.  Set this in the Inspector.
	public Camera	CameraToCopy;
 
 
	void	Start ()
	{
			
		
	}
 
	/// <summary>
	/// LateUpdate runs after every Update, so moves made to the source camera in Update are copied
	/// in the same frame.
	/// </summary>
	void	LateUpdate ()
	{
		
		if (CameraToCopy == null)
			return;
		
		//	Copy transform
		transform.position = CameraToCopy.transform.position;
		transform.rotation = CameraToCopy.transform.rotation;
		transform.localScale = CameraToCopy.transform.localScale;
		camera.orthographicSize = CameraToCopy.orthographicSize;
		
		
		
		
	}
};
