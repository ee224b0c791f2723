using UnityEngine;

/// <summary>
/// The font, size and style to preload glyphs for, when no Text carries them.
/// </summary>
[System.Serializable]
public class PreloadFontInfo {
	public Font font;
	public int fontSize;
	public FontStyle fontStyle;
}
