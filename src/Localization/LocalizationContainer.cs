/*
 * Holds the translation table as a ScriptableObject asset and answers lookups by token and
 * language. Lookups scan the token list in order and fall back to the token text itself when a
 * translation is absent. The custom language goes to CustomLanguageLoader instead of the table.
 * GetLocalized can also record unknown tokens in a separate list on the asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Localization
{
    [CreateAssetMenu(fileName = "LocalizationContainer", menuName = "DALDELOR/LocalizationContainer")]
    public class LocalizationContainer : ScriptableObject, ILocalizationContainer
    {
        private const string SKIP_ROW_CHAR = "-";
        
        [SerializeField] private bool _debugMode = false;
        [SerializeField] private string _tableId;
        [SerializeField] private GoogleSheet.GoogleSheetSetup _googleSheetSetup;
        [Space]
        [SerializeField] private List<LocalizationToken> _tokens;
        [Space]
        [SerializeField] private List<string> _nonLocalizedTokens;
        private Language[] _languages;
        
        public static ILocalizationContainer Instance => LocalizationService.LocalizationContainer;
        /// <summary>
        /// Computed on first access from every Language value except None, then cached.
        /// </summary>
        public Language[] Languages => _languages is { Length: > 0 } ? _languages : _languages = EnumTools.GetValues<Language>().Where(l => l != Language.None).ToArray();

        public List<KeyValuePair<string, string>> GetAllEnglishTokens()
        {
            var list = new List<KeyValuePair<string, string>>(_tokens.Count);
            foreach (var localizationToken in _tokens)
            {
                // Tokens with empty names are skipped. An entry without English text yields the
                // token itself, since LocalizationToken.TryGetLocalized returns the token when it
                // fails.
                if (string.IsNullOrEmpty(localizationToken.Token)) continue;
                
                localizationToken.TryGetLocalized(Language.English, out var localized);
                list.Add(new KeyValuePair<string, string>(localizationToken.Token, localized ?? string.Empty));
            }

            return list;
        }

        public List<string> GetAllTokensWithPrefix(string prefix, bool onlyWithNumbers = false)
        {
            IEnumerable<string> result = _tokens.Where(t => t.Token.StartsWith(prefix)).Select(t => t.Token);
            // Keeps tokens with an underscore-separated part that parses as an integer, for
            // example level_3_name is kept and level_name is dropped.
            if (onlyWithNumbers) result = result.Where(t => t.Split("_").Any(s => int.TryParse(s, out _)));

            return result.ToList();
        }

        public bool TryGetLocalized(string token, Language language, out string localized)
        {
            // The custom language bypasses the table entirely and falls back to the raw token.
            if (language == Language.CustomLanguage)
            {
                if (CustomLanguageLoader.TryGet(token, out var customText))
                {
                    localized = customText;
                    return true;
                }
                localized = token;
                return false;
            }

            // List.Find returns the first match, so a duplicated token resolves to its earliest
            // entry.
            var localizationToken = _tokens.Find(t => token.SafeEquals(t.Token));
            if (localizationToken == null || !localizationToken.TryGetLocalized(language, out localized))
            {
                localized = token;
                return false;
            }
            
            return true;
        }

        public string GetLocalized(string token, Language language, bool createNewTokenIfNotExists)
        {
            if (language == Language.CustomLanguage)
            {
                if (CustomLanguageLoader.TryGet(token, out var customText)) return customText;
                // Fallback: if custom file is missing or key not found, show raw token
                return token;
            }

            var localizationToken = _tokens.Find(t => token.SafeEquals(t.Token));
            if (localizationToken == null)
            {
                if (createNewTokenIfNotExists)
                {
                    // Unknown tokens are stored in normalized form, so Play Game and play_game are
                    // recorded once.
                    if (!_nonLocalizedTokens.Contains(token.ToLocalizationToken()))
                    {
                        _nonLocalizedTokens.Add(token.ToLocalizationToken());
                    }

                    this.TrySetDirty();
                }
                
                // An unknown token is returned unchanged, whether or not it was recorded.
                return token;
            }

            if (!localizationToken.TryGetLocalized(language, out var localized))
            {
                // After the warning, localized still holds the token text set by the failed
                // lookup.
                Debug.LogWarning($"There is no {language} localization for \"{token}\"");
            }
            
            return localized;
        }

        public bool TokenExists(string token)
        {
            return _tokens.Exists(t => token.SafeEquals(t.Token));
        }
    }
}
