// Replacement of SysFont (system-font text plugin): SysFontText, system-font text on a 3D object.
using UnityEngine;

public class SysFontText : MonoBehaviour
{
	// The font file name the game loaded for the current language.
	public static string _LoadedFontName;

	public string Text { get; set; } = "";

	public int FontSize { get; set; } = 26;

	// Nothing is drawn here, so there is nothing to draw again.
	public void ForceRedraw()
	{
	}
}
