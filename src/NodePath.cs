using UnityEngine;

// A path of points for iTween to move along; without points set, its children in order.
public class NodePath : MonoBehaviour
{
	public Transform[] PathTransforms;

	private void Awake()
	{
		if (PathTransforms == null || PathTransforms.Length == 0)
		{
			PathTransforms = new Transform[transform.childCount];
			for (int i = 0; i < PathTransforms.Length; i++)
			{
				PathTransforms[i] = transform.GetChild(i);
			}
		}
	}
}
