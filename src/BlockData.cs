using UnityEngine;

// The look of one block colour, on each block prefab of ObjectMaker.
public class BlockData : MonoBehaviour
{
	public GameObject blockModel;
	public GameObject shadowModel;
	public GameObject crateModel;
	public GameObject rockModel;

	public int particleHue;
	public int particleBrightness;
	public int particleStemHue;
	public int particleStemBrightness;

	public Color blockColor = Color.white;
	public string blockName = string.Empty;
	public string uiRecipeTextureName = string.Empty;

	// One bud mesh and one crunched bud per seed growth step.
	public Mesh[] seedBudMeshes = new Mesh[0];
	public GameObject[] crunchedSeedbudPrefabs = new GameObject[0];
}
