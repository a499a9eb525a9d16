using UnityEngine;

// Holds a material per quality level; the renderer beside it uses the one for the current level.
public class QualitySwapMeshRenderer : MonoBehaviour
{
	// Indexed like QualitySettings.names.
	public Material[] qualityMaterials = new Material[0];

	void Start()
	{
		Material mat = GetMaterialForCurrentQualitySetting();
		if (mat != null && renderer != null)
		{
			renderer.sharedMaterial = mat;
		}
	}

	public Material GetMaterialForCurrentQualitySetting()
	{
		int level = QualitySettings.GetQualityLevel();
		if (level < 0 || level >= qualityMaterials.Length)
		{
			return null;
		}
		return qualityMaterials[level];
	}
}
