/*
 * Binds a TextMesh Pro label to a localization token so it re-renders whenever the language
 * changes. When no token is set, the token is derived from the label's current text. Awake
 * resolves the label first and then binds it. Injection adds a glyph helper when the localized
 * text contains an action glyph marker.
 */
using System;
using Controls.UI;
using Extensions;
using UnityEngine;
using TMPro;
using Zenject;

namespace Localization.UI
{
    public class LocalizedText : MonoBehaviour
    {
        [SerializeField, HideInInspector] private TextMeshProUGUI _text;
        [SerializeField, Multiline] private string _token;

        private bool IsTextMissing => _text == null;
        
        [Inject]
        private void Construct(DiContainer diContainer)
        {
            // The marker check uses the translation in the current language at injection time.
            if (_token.Localized().Contains("actionGlyph") && !_text.TryGetComponent(out GlyphHelper glyphHelper))
            {
                glyphHelper = _text.gameObject.AddComponent<GlyphHelper>();
                glyphHelper.Inject(diContainer);
            }
        }

        private void Awake()
        {
            OnValidate();
            
            // The binding lives as long as the label's GameObject.
            if (_text && !_token.IsNullOrEmpty()) _text.AutoLocalize(_token);
        }

        private void OnValidate()
        {
            if (_text) return;
            
            _text = GetComponentInChildren<TextMeshProUGUI>();
            // For example a label reading Start Game gets the token start_game.
            if (_token.IsNullOrEmpty()) _token = _text.text.ToLocalizationToken();
        }

        private void UpdateLocalization()
        {
            _text.Localize(_token);

            if (!Application.isPlaying) _text.TrySetDirty();
        }
    }
}
