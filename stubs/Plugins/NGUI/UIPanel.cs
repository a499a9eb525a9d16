// Replacement of NGUI: UIPanel.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	// Clipping area in the panel's local space: centre x, y and size z, w. Zero size: no clipping.
	public Vector4 clipRange = Vector4.zero;
	public List<UIWidget> widgets = new List<UIWidget>();

	public void AddWidget(UIWidget w)
	{
		if (w != null && !widgets.Contains(w)) widgets.Add(w);
	}
}
