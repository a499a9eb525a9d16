// Replacement of NGUI: UIAtlas.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[System.Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	public Material spriteMaterial;
	public List<Sprite> spriteList = new List<Sprite>();

	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (Sprite s in spriteList)
		{
			if (s != null && s.name == name) return s;
		}
		return null;
	}

	// Tells every sprite drawn from this atlas that it changed.
	public void MarkAsDirty()
	{
		foreach (Object o in FindObjectsOfType(typeof(UISprite)))
		{
			UISprite sp = (UISprite)o;
			if (sp.atlas == this) sp.MarkAsChanged();
		}
	}
}
