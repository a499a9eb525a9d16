/*
 * Pushes a cubemap and a lighting strength into global shader properties, either at Start when
 * SetOnStart is true or whenever Set is called.
 */
using UnityEngine;

public class WorldLightBox : MonoBehaviour 
{
	public Cubemap LightBoxMap;
	
	public bool SetOnStart = true;
	
	public float LightingStrength = .35f;
	
	public string LightingStrengthName = "_WorldLightStrength";
	
	public string GlobalShaderName = "_WorldLightBox";

	// Use this for initialization
	void Start () 
	{
		if ( SetOnStart )
		{
			Set();
		}
	}
	
	public void Set ()
	{
		// Without a cubemap, only the strength is updated.
		if ( LightBoxMap != null )
		{
        	Shader.SetGlobalTexture(GlobalShaderName, LightBoxMap); 
		}
        Shader.SetGlobalFloat (LightingStrengthName, LightingStrength); 
	}
}
