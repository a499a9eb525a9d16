using UnityEngine;

/// <summary>
/// Holds a material per quality level; the renderer beside it, and meshes combined or batched
/// from it, use the one for the current level. A null entry keeps the renderer's own material.
/// </summary>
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
