/*
 * Rewrites a TextMeshPro text so that each <actionGlyph name> tag becomes the sprite markup the
 * glyph provider returns for that action. The unformatted text is kept in _originalText.
 * LateUpdate compares the displayed text with the last value this component wrote, so text set by
 * other code is taken up as a new original and formatted. A change of input source reformats the
 * stored original one frame later, which requests the markup again for the new source.
 */
using System;
using Cysharp.Threading.Tasks;
using TMPro;
using UniRx;
using UnityEngine;
using System.Text.RegularExpressions;
using Zenject;

namespace Controls.UI
{
    public class GlyphHelper : BaseBehaviour
    {
        public bool debug;
        public const string GLYPH_TAG = "actionGlyph";
        private const string GLYPH_SEARCH_PATTERN = @"<actionGlyph\s+([^>]+)>";
        
        [Inject] private IGlyphProvider _glyphProvider;
        [Inject] private IInput _input;

        private TextMeshProUGUI _textMeshProUGUI;
        private string _lastAppliedText;
        private string _originalText;
        private bool _originalTextHasGlyphs;
        
        private string Text
        {
            get => _textMeshProUGUI ? _textMeshProUGUI.text : string.Empty;
            set
            {
                _lastAppliedText = value;
                if (_textMeshProUGUI)
                {
                    _textMeshProUGUI.text = value;
                }
            }
        }

        protected override void Construct()
        {
            this.Cache(out _textMeshProUGUI);
            _input.InputSource.SkipLatestValueOnSubscribe().Subscribe(OnInputSourceChanged).AddTo(this);
        }

        private void LateUpdate()
        {
            TryUpdateGlyph();
        }

        /// <summary>
        /// Stores text as the new original, records whether it contains any glyph tag and formats
        /// it at once; returns this for chaining.
        /// </summary>
        public GlyphHelper SetText(string text)
        {
            _originalText = text;
            _originalTextHasGlyphs = Regex.Match(text, GLYPH_SEARCH_PATTERN).Success;
            ApplyFormattedText();
            return this;
        }

        public void TryUpdateGlyph(bool force = false)
        {
            var currentText = Text;
            if (force || _lastAppliedText != currentText)
            {
                SetText(currentText);
            }
        }

        private async void OnInputSourceChanged(GameInputSource gameInputSource)
        {
            await UniTask.DelayFrame(1);
            ApplyFormattedText();
        }
        
        private void ApplyFormattedText() 
        {
            if (debug)
            {
                Debug.Log("me");
            }
            if (_originalTextHasGlyphs)
            {
                // Example: <actionGlyph Continue> captures Continue, which goes to GetGlyphTag.
                // The provider's sprite asset is attached afterwards so the returned markup can
                // resolve.
                Text = Regex.Replace(_originalText, GLYPH_SEARCH_PATTERN, match =>
                {
                    var actionKey = match.Groups[1].Value;
                    return _glyphProvider.GetGlyphTag(actionKey);
                });
                _glyphProvider.ApplySpriteAsset(_textMeshProUGUI);
                if (debug)
                {
                    Debug.Log(_textMeshProUGUI.text);
                }
            } else if (Text != _originalText)
            {
                // Without glyph tags, the original is written back only when the displayed text
                // differs from it.
                Text = _originalText;
            }
        }
    }
}
