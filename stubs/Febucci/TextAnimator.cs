// Stand-in for Febucci Text Animator (TAnimCore, TextAnimator_TMP): passes the text, less its {appearance} tags, to the TMP_Text
// beside it and keeps how many characters are shown (TMP_Text.maxVisibleCharacters); no per-letter effects are animated.
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace Febucci.UI.Core
{
    public abstract class TAnimCore : MonoBehaviour
    {
        private static readonly Regex AppearanceTag = new Regex(@"\{/?[A-Za-z][A-Za-z0-9 =.,#_-]*\}");

        [SerializeField]
        private string[] _defaultAppearancesTags = Array.Empty<string>();
        [SerializeField]
        private string[] _defaultBehaviorsTags = Array.Empty<string>();

        /// <summary>
        /// Both default tag lists are only stored here and are never applied to the text, while the
        /// real Text Animator applies default appearances and behaviors to letters that carry no
        /// tags.
        /// </summary>
        public string[] DefaultAppearancesTags
        {
            get => _defaultAppearancesTags;
            set => _defaultAppearancesTags = value ?? Array.Empty<string>();
        }

        public string[] DefaultBehaviorsTags
        {
            get => _defaultBehaviorsTags;
            set => _defaultBehaviorsTags = value ?? Array.Empty<string>();
        }

        protected abstract TMP_Text TextComponent { get; }

        internal int CharactersCount => TextComponent != null ? TextComponent.textInfo.characterCount : 0;

        internal int VisibleCharacters
        {
            get => TextComponent != null ? Mathf.Min(TextComponent.maxVisibleCharacters, CharactersCount) : 0;
            set
            {
                if (TextComponent != null)
                {
                    TextComponent.maxVisibleCharacters = Mathf.Max(0, value);
                }
            }
        }

        public void SetText(string text, bool hideText = false)
        {
            var target = TextComponent;
            if (target == null)
            {
                return;
            }
            // Only {…} appearance tags are removed here, and no effect is played for them; the
            // real animator also parses <…> behavior tags out of the text, which this stub passes
            // to TMP_Text unchanged.
            target.text = AppearanceTag.Replace(text ?? string.Empty, string.Empty);
            VisibleCharacters = hideText ? 0 : CharactersCount;
        }

        public void SetTextToSource(string text)
        {
            SetText(text, false);
        }
    }
}

namespace Febucci.UI
{
    public class TextAnimator_TMP : Core.TAnimCore
    {
        private TMP_Text _text;

        protected override TMP_Text TextComponent => _text != null ? _text : _text = GetComponent<TMP_Text>();
    }
}

namespace Febucci.UI.Effects
{
    internal static class NamespaceMarker
    {
    }
}

namespace Febucci.UI.Core.Parsing
{
    internal static class NamespaceMarker
    {
    }
}
