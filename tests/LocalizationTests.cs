// Language and localization (LocalizationService over a LocalizationContainer, GameOptions' language).
using System.Collections.Generic;
using Extensions;
using Localization;
using Options;
using StateMachine;
using Storage;
using UnityEngine;
using Xunit;
using Zenject;

namespace Tests
{
    public class LocalizationTests : GameTest
    {
        /// <summary>
        /// Builds a token with an English text and, only when one is given, a Russian text; the
        /// fallback checks below depend on a token that has no Russian text.
        /// </summary>
        private static LocalizationToken Token(string token, string english, string russian = null)
        {
            var t = new LocalizationToken(token);
            t.SetLocalization(Language.English, english);
            if (russian != null)
                t.SetLocalization(Language.Russian, russian);
            return t;
        }

        // The options as the project installer binds them (GameOptions needs the serializer and the sounds).
        private static GameOptions Options()
        {
            var container = new DiContainer();
            container.Bind<JsonSerializer>(new object[0]);
            container.Bind(ScriptableObject.CreateInstance<GameSoundsContainer>());
            container.Bind<GameStateMachine>(new object[0]);
            container.Bind<GameSounds>(new object[0]);
            container.Bind<GameOptions>(new object[0]);
            var options = container.Resolve<GameOptions>();
            // GameSounds finds its buses over the next frames.
            Engine.Step(2);
            return options;
        }

        [Fact]
        public void Localized_FollowsTheOptionsLanguage_WithTagsAndArguments()
        {
            var container = ScriptableObject.CreateInstance<LocalizationContainer>();
            // The tokens go straight into the container's private list, so the service knows
            // exactly these four tokens and nothing else.
            SetField(container, "_tokens", new List<LocalizationToken>
            {
                Token("greeting", "Hello, {0}!", "Привет, {0}!"),
                Token("need_key", "Use the <key_card red> on the <b>door</b>"),
                Token("broken", "Score {0"),
                Token("english_only", "Only English"),
            });
            SetField(container, "_nonLocalizedTokens", new List<string>());
            LocalizationService.SetLocalizationContainer(container);
            GameOptions options = Options();
            // The tag handler is what turns the key_card tag into the size and sprite markup
            // asserted below, while the plain <b> tag passes through unchanged.
            LocalizationService.Initialize(options, new ILocalizationTagHandler[] { new SomeLocalizationTagsHandlers() });

            Assert.Equal("Hello, Ann!", "greeting".Localized("Ann"));
            Assert.Equal("Use the <size=200%><sprite=2></size> on the <b>door</b>", "need_key".Localized());
            // "broken" has an unclosed placeholder: formatting it with an argument gives back the
            // token's own name, but with no arguments the raw text comes back as it is.
            Assert.Equal("broken", "broken".Localized(7));
            Assert.Equal("Score {0", "broken".Localized());
            // An unknown token returns its own name, and TryGetLocalized returns false but still
            // hands out that name.
            Assert.Equal("no_such_token", "no_such_token".Localized());
            Assert.False("no_such_token".TryGetLocalized(out string missing));
            Assert.Equal("no_such_token", missing);

            // Changing the language through the options redirects later lookups and also stores
            // the language as an integer in PlayerPrefs under "language".
            options.SetLanguage(Language.Russian);
            Assert.Equal("Привет, Ann!", "greeting".Localized("Ann"));
            // english_only has no Russian text, so under Russian the token's name comes back
            // rather than the English text.
            Assert.Equal("english_only", "english_only".Localized());
            Assert.Equal((int)Language.Russian, PlayerPrefs.GetInt("language"));
            // A language passed in the call overrides the current language for that call only.
            Assert.Equal("Hello, Bob!", "greeting".Localized(false, Language.English, "Bob"));
            // The service is static, so switching back to English keeps the language set here from
            // carrying into other tests.
            options.SetLanguage(Language.English);
        }

        // NextLanguage cycles through every language the game offers and comes back to English; None is not a language.
        [Fact]
        public void NextLanguage_CyclesThroughTheLanguagesBackToEnglish()
        {
            GameOptions options = Options();
            options.SetLanguage(Language.English);
            var seen = new List<Language>();
            // The cap of 20 steps ends the loop even if the cycle never comes back to English; the
            // assertion then fails instead of the test hanging.
            do
            {
                options.NextLanguage();
                seen.Add(options.Language.Value);
            }
            while (options.Language.Value != Language.English && seen.Count < 20);

            Assert.Equal(Language.English, seen[seen.Count - 1]);
            Assert.DoesNotContain(Language.None, seen);
            Assert.Contains(Language.Russian, seen);
        }
    }
}
