/*
 * Builds glyph tags for keys and applies the glyph sprite asset to TextMeshPro text.
 */
using Controls;
using TMPro;

namespace Controls.UI
{
    public interface IGlyphProvider
    {
        string GetGlyphTag(GameKey key);
        string GetGlyphTag(string key);
        void ApplySpriteAsset(TextMeshProUGUI tmpText);
    }
}
