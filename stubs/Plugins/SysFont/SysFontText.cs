// Replacement of SysFont (system-font text plugin): SysFontText, system-font text on a 3D object.
using UnityEngine;

public class SysFontText : MonoBehaviour
{
	// The font file name the game loaded for the current language.
	public static string _LoadedFontName;

	[SerializeField]
	protected string _text = "";
	[SerializeField]
	protected int _fontSize = 26;

	// Set when the text must be drawn again.
	protected bool _changed = true;

	public string Text
	{
		get { return _text; }
		set
		{
			if (_text != value)
			{
				_text = value;
				_changed = true;
			}
		}
	}

	public int FontSize
	{
		get { return _fontSize; }
		set
		{
			if (_fontSize != value)
			{
				_fontSize = value;
				_changed = true;
			}
		}
	}

	public void ForceRedraw()
	{
		_changed = true;
	}
}
