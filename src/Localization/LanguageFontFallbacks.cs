/*
 * Reorders TextMesh Pro's global fallback font list so the font mapped to the current language is
 * tried first. It then drops cached cross-font glyph lookups and rebuilds the meshes of active
 * texts so they pick up the new order. The original fallback list is captured on the first call
 * during play. Every later ordering is built from that copy, so a language without a mapped font
 * restores the original order. Outside play mode Apply only records the language.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Localization
{
    public static class LanguageFontFallbacks
    {
        /// <summary>
        /// Values must equal the font asset names in the fallback list. A language without an
        /// entry, or whose font is not in the list, gets no preferred font.
        /// </summary>
        private static readonly Dictionary<Language, string> _languageFonts = new()
        {
            { Language.Japanese, "Noto Japanese SDF" },
            { Language.Korean, "Noto Korean SDF" },
            { Language.ChineseS, "Noto Simplified Chinese SDF" },
            { Language.ChineseT, "Noto Traditional Chinese SDF" },
        };

        private static List<TMP_FontAsset> _defaultFallbacks;
        private static TMP_FontAsset _currentFirst;
        private static Language _lastLanguage = Language.English;

        public static void Apply(Language language)
        {
            _lastLanguage = language;
            if (!Application.isPlaying) return;

            if (_defaultFallbacks == null)
            {
                // Copied once so that later reorders start from the original order instead of
                // compounding.
                _defaultFallbacks = new List<TMP_FontAsset>(TMP_Settings.fallbackFontAssets);
            }

            var preferred = _languageFonts.TryGetValue(language, out var fontName)
                ? _defaultFallbacks.FirstOrDefault(font => font != null && font.name == fontName)
                : null;

            // Skips the costly rebuild when the preferred font is unchanged. Because _currentFirst
            // starts null, a first call for an unmapped language returns here without touching the
            // settings.
            if (preferred == _currentFirst) return;
            _currentFirst = preferred;

            var fallbacks = new List<TMP_FontAsset>(_defaultFallbacks);
            if (preferred != null)
            {
                // Removing before inserting keeps the font in the list once, for example [A, J, K]
                // with J preferred becomes [J, A, K].
                fallbacks.Remove(preferred);
                fallbacks.Insert(0, preferred);
            }

            TMP_Settings.fallbackFontAssets = fallbacks;
            // Lookups are cleared before the reparse so glyphs resolve against the new order.
            ClearFallbackLookups();
            ReparseActiveTexts();
        }

        // Removes lookups that point at characters of another font asset; glyphs re-resolve on the next reparse.
        private static void ClearFallbackLookups()
        {
            var stale = new List<uint>();
            foreach (var font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                var lookup = font.characterLookupTable;
                if (lookup == null) continue;

                stale.Clear();
                foreach (var entry in lookup)
                {
                    // Entries whose character belongs to a different font asset came from
                    // fallbacks, while the font's own characters are kept.
                    if (entry.Value.textAsset != font) stale.Add(entry.Key);
                }
                foreach (var id in stale) lookup.Remove(id);
            }
        }

        private static void ReparseActiveTexts()
        {
            // Inactive texts are excluded from the forced mesh rebuild.
            var texts = Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (var text in texts)
            {
                text.ForceMeshUpdate();
            }
        }
    }
}
