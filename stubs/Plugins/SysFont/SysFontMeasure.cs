// Replacement of SysFont (system-font text plugin): the text measure shared by its labels.
using System;
using System.Collections.Generic;

internal static class SysFontMeasure
{
	// Average glyph width and line height as fractions of the font size.
	const float GlyphWidth = 0.55f;
	const float LineHeight = 1.2f;

	// Lays the text out in lines no wider than maxWidth (0 = no limit), breaking at spaces where
	// it can, and gives the size in pixels, each side clipped to its limit.
	public static void Measure(string text, int fontSize, int maxWidth, int maxHeight, out int width, out int height)
	{
		float glyph = Math.Max(fontSize, 0) * GlyphWidth;
		List<int> lines = new List<int>();
		foreach (string paragraph in (text ?? string.Empty).Split('\n'))
		{
			int perLine = (maxWidth > 0 && glyph > 0) ? Math.Max(1, (int)(maxWidth / glyph)) : int.MaxValue;
			string rest = paragraph.TrimEnd('\r');
			while (rest.Length > perLine)
			{
				int cut = rest.LastIndexOf(' ', perLine);
				if (cut <= 0) cut = perLine;
				lines.Add(rest.Substring(0, cut).TrimEnd().Length);
				rest = rest.Substring(cut).TrimStart();
			}
			lines.Add(rest.Length);
		}
		int widest = 0;
		foreach (int n in lines) widest = Math.Max(widest, n);
		width = (int)Math.Ceiling(widest * glyph);
		height = (int)Math.Ceiling(lines.Count * Math.Max(fontSize, 0) * LineHeight);
		if (maxWidth > 0) width = Math.Min(width, maxWidth);
		if (maxHeight > 0) height = Math.Min(height, maxHeight);
	}
}
