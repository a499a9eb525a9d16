using UnityEngine;

// Gives its MeshFilter one of several meshes at random, so repeated props do not all look alike.
public class RandomMesh : MonoBehaviour
{
	public Mesh[] meshes = new Mesh[0];

	public void Choose()
	{
		if (meshes.Length == 0)
		{
			return;
		}
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if (meshFilter)
		{
			meshFilter.sharedMesh = meshes[Random.Range(0, meshes.Length)];
		}
	}
}
