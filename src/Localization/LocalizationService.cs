/*
 * Static front end for localization. It keeps the current language as a reactive value and
 * restores it from PlayerPrefs when the type is first used. Its string and enum extensions resolve
 * tokens through the container, expand angle-bracket tags through registered handlers and apply
 * string.Format arguments. Initialize must be given the game options so their language changes
 * reach the current language and are saved; before that, only the saved value or English is used.
 * Each language change reapplies font fallbacks, and texts bound with AutoLocalize re-render on
 * every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Controls;
using Controls.UI;
using UniRx;
using UnityEngine;
using TMPro;
using Debug = UnityEngine.Debug;
using Options;
using Zenject;

namespace Localization
{
    public static partial class LocalizationService
    {
        /// <summary>
        /// PlayerPrefs key under which the language is stored as its enum integer.
        /// </summary>
        private static string LANG_KEY = "language";
        private const Language EDITOR_LANGUAGE = Language.English;
        
        private static ILocalizationContainer _localizationContainer;
        private static readonly ReactiveProperty<Language> _currentLanguage = new(EDITOR_LANGUAGE);
        
        public static ILocalizationContainer LocalizationContainer => _localizationContainer ??= Resources.Load<LocalizationContainer>("LocalizationContainer");
        
        static LocalizationService()
        {
            if (PlayerPrefs.HasKey(LANG_KEY))
            {
                // The stored integer is cast straight to Language, with no range check.
                var savedLang = (Language)PlayerPrefs.GetInt(LANG_KEY, 0);
                if (savedLang == Language.CustomLanguage)
                {
                    // CustomLanguage is unavailable on console-like platforms or without the custom file.
                    // Fall back once and persist so the first frame uses the right language.
                    if (IsConsoleLikePlatform() || !CustomLanguageLoader.IsAvailable)
                    {
                        savedLang = Language.English;
                        PlayerPrefs.SetInt(LANG_KEY, (int)savedLang);
                        PlayerPrefs.Save();
                    }
                }

                _currentLanguage.Value = savedLang;
            }

            // A UniRx ReactiveProperty sends its current value to a new subscriber, so fallback
            // fonts are applied at once and then on later changes.
            _currentLanguage.Subscribe(LanguageFontFallbacks.Apply);
        }

        /// <summary>
        /// Only checks whether the SteamDeck environment variable equals 1.
        /// </summary>
        private static bool IsConsoleLikePlatform() =>
            System.Environment.GetEnvironmentVariable("SteamDeck") == "1";
        
        private static void Reset()
        {
            _localizationTagHandlers.Clear();
            _cachedGameKeyTokens.Clear();
        }

        public static void Initialize(IGameOptions options, ILocalizationTagHandler[] tagHandlers)
        {
            bool hasLocalFile = CustomLanguageLoader.IsAvailable;
            // If CustomLanguage requested but file missing or on console, fallback to English
            if (options.Language.Value == Language.CustomLanguage)
            {
                if (IsConsoleLikePlatform() || !hasLocalFile)
                {
                    // This fallback runs before the subscription below is created.
                    options.SetLanguage(Language.English);
                }
            }

            options.Language.Subscribe(language =>
            {
                _currentLanguage.Value = language;
            
                // Every language the options emit is written to PlayerPrefs and saved immediately.
                PlayerPrefs.SetInt(LANG_KEY, (int)language);
                PlayerPrefs.Save();
            });
            
            // Handlers are appended, so a second Initialize adds them again alongside a second
            // subscription.
            _localizationTagHandlers.AddRange(tagHandlers);
        }

        public static void SetLocalizationContainer(ILocalizationContainer localizationContainer)
        {
            _localizationContainer = localizationContainer;
        }

        public static string ToLocalizationToken(this string source)
        {
            // For example Main Menu becomes main_menu.
            return source.Replace(' ', '_').ToLowerInvariant();
        }
        
        public static string Localized<T>(this T value, bool createNewTokenIfNotExists = false, Language? language = null, params object[] arguments) where T : struct, Enum
        {
            var token = GetLocalizationToken(value);
            return token.Localized(createNewTokenIfNotExists, language, arguments);
        }
        
        public static string LocalizedDescription<T>(this T value, bool createNewTokenIfNotExists = false, Language? language = null, params object[] arguments) where T : struct, Enum
        {
            // Same as Localized except the token is requested in its description form.
            var token = GetLocalizationToken(value, true);
            return token.Localized(createNewTokenIfNotExists, language, arguments);
        }
        
        public static string Localized(this string token, params object[] arguments)
        {
            return token.Localized(false, null, arguments);
        }

        public static string LocalizedDescription(this string token, params object[] arguments)
        {
            // Lowercases and appends _desc without replacing spaces, for example Sword becomes
            // sword_desc.
            return (token.ToLower() + "_desc").Localized(false, null, arguments);
        }
        
        public static bool TryGetLocalized(this string token, out string localized)
        {
            // Uses only the current language and does no tag expansion or formatting.
            return LocalizationContainer.TryGetLocalized(token, _currentLanguage.Value, out localized);   
        }

        public static string Localized(this string token, bool createNewTokenIfNotExists = false, Language? language = null,  params object[] arguments)
        {
            // Newlines are stripped so multi-line tokens match, for example hello\nworld becomes
            // helloworld.
            if (token.Contains('\n'))
            {
                token = token.Replace("\n", String.Empty);
            }

            // An explicit language wins over the current one.
            var localized = LocalizationContainer.GetLocalized(token, language ?? _currentLanguage?.Value ?? EDITOR_LANGUAGE, createNewTokenIfNotExists);
            
            // Tags are expanded before formatting, so braces produced by a handler also take part
            // in string.Format.
            if (localized.Contains('<'))
                localized = HandleLocalizationTags(localized);
            
            // Formatting happens only when there are braces and arguments. If the format throws,
            // for example {1} with one argument, the raw token is returned instead of partial
            // text.
            if (localized.Contains('{') && arguments.Length > 0)
            {
                try
                {
                    localized = string.Format(localized, arguments);
                }
                catch (FormatException e)
                {
                    var lang = (language ?? _currentLanguage?.Value ?? EDITOR_LANGUAGE);
                    Debug.LogWarning($"[Localization] Malformed format string for token \"{token}\" ({lang}): {e.Message}");
                    return token;
                }
            }

            return localized;
        }
        
        /// <summary>
        /// Matches the shortest bracketed span, so nested brackets are not handled.
        /// </summary>
        private static readonly Regex _tagsRegex = new (@"<([^>]*)>");
        private static readonly List<ILocalizationTagHandler> _localizationTagHandlers = new();
        
        private static string HandleLocalizationTags(string source)
        {
            var matches = _tagsRegex.Matches(source);
            foreach (Match match in matches)
            {
                // Group 0 is the whole tag including its brackets.
                var tag = match.Groups[0].Value;
                var raw = tag.Replace("<", string.Empty).Replace(">", string.Empty);

                foreach (var handler in _localizationTagHandlers)
                {
                    if (!handler.TryHandleLocalizationTag(raw, out var result)) continue;
                    // Replace swaps every occurrence of the tag, so later handlers no longer find
                    // it and the first accepting handler decides. Tags no handler accepts stay in
                    // the text.
                    source = source.Replace(tag, result);
                }
            }

            return source;
        }
        
        private static readonly Dictionary<GameKey, string> _cachedGameKeyTokens = new();
        
        public static IDisposable AutoLocalize(this TextMeshProUGUI text, string token)
        {
            // The subscription fires at once with the current language and is disposed with the
            // text's GameObject through AddTo.
            return _currentLanguage.Subscribe((_) =>
            {
                Localize(text, token);
            }).AddTo(text);
        }
        
        public static void Localize(this TextMeshProUGUI text, string token)
        {
            text.text = token.Localized();
            // An attached glyph helper is refreshed after each text change.
            if (text.TryGetComponent(out GlyphHelper glyphHelper)) glyphHelper.TryUpdateGlyph(true);
        }

        internal static string GetGameKeyToken<T>(GameKey gameKey) where T : struct, Enum
        {
            // Results are cached per key. The key name is parsed case-insensitively against three
            // enums in order, and if none match the token is key_ followed by the key name.
            return _cachedGameKeyTokens.TryGetValue(gameKey, out var token)
                ? token
                : (_cachedGameKeyTokens[gameKey] =
                    Enum.TryParse<PPRHD_weapon_type>(gameKey.ToString(), true, out var wpType)
                        ? wpType.GetLocalizationToken()
                        : Enum.TryParse<PPRHD_Pencil_mode>(gameKey.ToString(), true, out var pType)
                            ? pType.GetLocalizationToken()
                            : Enum.TryParse<AbilityType>(gameKey.ToString(), true, out var abType)
                                ? abType.GetLocalizationToken()
                                : $"key_{gameKey}");
        }
    }
}
