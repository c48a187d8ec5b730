// Stand-in for the TextMesh Pro assets and settings (TMP_FontAsset, TMP_SpriteAsset, TMP_Settings): data holders only.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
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
