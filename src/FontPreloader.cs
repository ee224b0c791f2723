/*
 * Rasterizes a font's glyphs into its texture before they are drawn, either all at once or one
 * character per frame. Each overload reads the font, size and style from a Text or a
 * PreloadFontInfo and passes them on unchanged. The instance is a lazily created singleton
 * GameObject, which the coroutine variants need in order to run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FontPreloader: MonoBehaviour {

    private static FontPreloader mInstance;
    /// <summary>
    /// Created on first access by adding the component to a new GameObject named FontPreloader.
    /// </summary>
    public static FontPreloader Instance {
        get {
            if (mInstance == null) {
                GameObject singleton = new GameObject("FontPreloader");
                mInstance = singleton.AddComponent<FontPreloader>();
            }
            return mInstance;
        }
    }

    private FontPreloader() {}

    public void preload(Text text, string glyphs) {
        this.preloadInternal(text.font, text.fontSize, text.fontStyle, glyphs);
    }

    public void preload(PreloadFontInfo info, string glyphs) {
        this.preloadInternal(info.font, info.fontSize, info.fontStyle, glyphs);
    }

    private void preloadInternal(Font font, int fontSize, FontStyle fontStyle, string glyphs) {
        font.RequestCharactersInTexture(glyphs, fontSize, fontStyle);
    }

    public void preloadAsync(Text text, string glyphs) {
        StartCoroutine(preloadFontGlyphsLoop(glyphs, text.font, text.fontSize, text.fontStyle));
    }

    public void preloadAsync(PreloadFontInfo info, string glyphs) {
        StartCoroutine(preloadFontGlyphsLoop(glyphs, info.font, info.fontSize, info.fontStyle));
    }

    /// <summary>
    /// Requests one character and then yields, so a 30-character string is spread over 30 frames
    /// instead of costing one frame.
    /// </summary>
    private IEnumerator preloadFontGlyphsLoop(string glyphs, Font font, int fontSize, FontStyle fontStyle) {
        for (int i = 0; i < glyphs.Length; i++) {
            font.RequestCharactersInTexture(glyphs[i].ToString(), fontSize, fontStyle);
            yield return null;
        }
    }
}
