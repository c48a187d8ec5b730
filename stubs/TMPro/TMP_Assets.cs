// Stand-in for the TextMesh Pro assets and settings (TMP_FontAsset, TMP_SpriteAsset, TMP_Character, TMP_Settings): data holders
// only; a font asset has no glyphs loaded, so its character lookup table starts empty.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_TextElement
    {
        public TMP_Asset textAsset { get; set; }
    }

    public class TMP_Character : TMP_TextElement
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
        private readonly Dictionary<uint, TMP_Character> _characterLookup = new Dictionary<uint, TMP_Character>();

        public Dictionary<uint, TMP_Character> characterLookupTable => _characterLookup;
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public List<TMP_SpriteAsset> fallbackSpriteAssets = new List<TMP_SpriteAsset>();
    }

    public class TMP_Settings : ScriptableObject
    {
        private static List<TMP_FontAsset> s_FallbackFontAssets = new List<TMP_FontAsset>();

        public static List<TMP_FontAsset> fallbackFontAssets
        {
            get => s_FallbackFontAssets;
            set => s_FallbackFontAssets = value ?? new List<TMP_FontAsset>();
        }
    }
}
