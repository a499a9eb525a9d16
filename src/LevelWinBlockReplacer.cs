using UnityEngine;

/// <summary>
/// In the win scene, recolours the heap of veggies to the colours matched in the level: slot i
/// shows the i-th matched colour, spread over the whole list when there were more matches than
/// slots, and slots beyond the matches are hidden.
/// </summary>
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
