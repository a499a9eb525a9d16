using UnityEngine;

/**
 * A useful script for randomizing skinned meshes
 *
 * Examples for usage are the rocks on the map editor.
 */
public class ShowRandomRenderer : MonoBehaviour 
{
	public Renderer[] RendererList;
	
	
	/** 
	 * UNITY SYSTEM FUNCTION.  Happens immediately when the script instance is being loaded.
	 *
	 * If there is anything to to please do it here.
	 */
	void Awake () 
	{
		if(RendererList == null)
		{
			return;
		}
		// The upper bound is exclusive. An empty list gives 0, the loop is skipped, and nothing
		// changes.
		int randomIndex = Random.Range(0, RendererList.Length);
		
		for(int i = 0; i < RendererList.Length; i++)
		{
			RendererList[i].gameObject.SetActive(i == randomIndex);
		}
	}
}
