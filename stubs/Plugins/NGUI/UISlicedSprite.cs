// Replacement of NGUI: UISlicedSprite.
using UnityEngine;

public class UISlicedSprite : UISprite
{
	// A sliced sprite keeps its size; only its placement and size snap to whole pixels.
	public override void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		t.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
		Vector3 scale = t.localScale;
		t.localScale = new Vector3(Mathf.Round(scale.x), Mathf.Round(scale.y), scale.z);
	}
}
