// Replacement of SysFont (system-font text plugin): UISysFontLabel, an NGUI widget showing system-font text.
using UnityEngine;

public class UISysFontLabel : UIWidget
{
	[SerializeField]
	protected string _text = "";
	[SerializeField]
	protected int _fontSize = 26;
	[SerializeField]
	protected int _maxWidthPixels = 2048;
	[SerializeField]
	protected int _maxHeightPixels = 2048;

	protected int _textWidthPixels;
	protected int _textHeightPixels;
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

	public int MaxWidthPixels
	{
		get { return _maxWidthPixels; }
		set
		{
			if (_maxWidthPixels != value)
			{
				_maxWidthPixels = value;
				_changed = true;
			}
		}
	}

	public int MaxHeightPixels
	{
		get { return _maxHeightPixels; }
		set
		{
			if (_maxHeightPixels != value)
			{
				_maxHeightPixels = value;
				_changed = true;
			}
		}
	}

	public int TextWidthPixels
	{
		get
		{
			OnUpdate();
			return _textWidthPixels;
		}
	}

	public int TextHeightPixels
	{
		get
		{
			OnUpdate();
			return _textHeightPixels;
		}
	}

	// Marks the text to be laid out again.
	public void ForceRedraw()
	{
		_changed = true;
	}

	// Lays the text out again when anything changed since the last layout.
	public void OnUpdate()
	{
		if (_changed)
		{
			_changed = false;
			SysFontMeasure.Measure(_text, _fontSize, _maxWidthPixels, _maxHeightPixels, out _textWidthPixels, out _textHeightPixels);
			MarkAsChanged();
		}
	}

	protected virtual void Update()
	{
		OnUpdate();
	}

	// The widget's scale is the size of its text in pixels.
	public override void MakePixelPerfect()
	{
		OnUpdate();
		base.MakePixelPerfect();
		cachedTransform.localScale = new Vector3(_textWidthPixels, _textHeightPixels, 1f);
	}
}
