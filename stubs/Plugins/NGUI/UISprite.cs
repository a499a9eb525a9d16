// Replacement of NGUI: UISprite.
using UnityEngine;

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;

	public UIAtlas.Sprite sprite
	{
		get { return (atlas != null) ? atlas.GetSprite(spriteName) : null; }
	}

	// The sprite's inner rect in texture coordinates (0..1, origin bottom left).
	public Rect innerUV
	{
		get
		{
			UIAtlas.Sprite sp = sprite;
			Texture tex = (atlas != null && atlas.spriteMaterial != null) ? atlas.spriteMaterial.mainTexture : null;
			if (sp == null || tex == null || tex.width == 0 || tex.height == 0) return new Rect();
			float w = tex.width;
			float h = tex.height;
			return new Rect(sp.inner.xMin / w, 1f - sp.inner.yMax / h, sp.inner.width / w, sp.inner.height / h);
		}
	}

	// Sizes the sprite to its pixel size in the atlas.
	public override void MakePixelPerfect()
	{
		UIAtlas.Sprite sp = sprite;
		if (sp != null)
		{
			Transform t = cachedTransform;
			t.localScale = new Vector3(Mathf.Round(sp.outer.width), Mathf.Round(sp.outer.height), t.localScale.z);
		}
		base.MakePixelPerfect();
	}
}
