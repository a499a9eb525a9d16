using UnityEngine;

// In the win scene, recolours the heap of veggies to the colours matched in the level.
public class LevelWinBlockReplacer : MonoBehaviour
{
	public Renderer[] blockSlots = new Renderer[0];
	// One material per match index (block colour).
	public Material[] colorMaterials = new Material[0];

	private int[] colorList = new int[0];

	public int[] ColorList
	{
		get { return colorList; }
		set { colorList = value != null ? value : new int[0]; }
	}

	public void forceUpdate()
	{
		for (int i = 0; i < blockSlots.Length; i++)
		{
			bool show = i < colorList.Length;
			blockSlots[i].enabled = show;
			if (!show)
			{
				continue;
			}
			int listIndex = colorList.Length > blockSlots.Length ? i * colorList.Length / blockSlots.Length : i;
			int colorIndex = colorList[listIndex];
			if (colorIndex >= 0 && colorIndex < colorMaterials.Length)
			{
				blockSlots[i].sharedMaterial = colorMaterials[colorIndex];
			}
		}
	}
}
