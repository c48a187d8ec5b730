/*
 * One row of the translation table: a token name plus its per-language texts, starting with an
 * empty English entry. A missing or empty text counts as untranslated, and the lookup then returns
 * the token itself. SetLocalization updates an existing language entry or appends one, and
 * GetExportString flattens the row to tab-separated text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Extensions;
using UnityEngine;

namespace Localization
{
    [System.Serializable]
    public class LocalizationToken
    {
        [SerializeField] private string _token;
        public string Token => _token; 

        [SerializeField] private List<Localization> _localizations = new () {new Localization(Language.English, String.Empty)};
        
        public LocalizationToken(string token)
        {
            _token = token;
        }
        
        public bool TryGetLocalized(Language language, out string localized)
        {
            // Takes the first entry for the language.
            var localization = _localizations.Find(l => l.Language == language);
            if (localization == null || localization.Localized.IsNullOrEmpty())
            {
                localized = _token;
                return false;
            }
            
            localized = localization.Localized;
            return true;
        }

        public void SetLocalization(Language language, string localized)
        {
            var localization = _localizations.Find(l => l.Language == language);
            if (localization != null)
            {
                localization.SetLocalized(localized);
                return;
            }
            
            // New languages are appended, so export columns follow insertion order rather than
            // enum order.
            _localizations.Add(new Localization(language, localized));
        }

        public string GetExportString()
        {
            // Two tabs after the token leave an empty column, and every text is followed by a tab,
            // for example token hi with English Hello gives hi, tab, tab, Hello, tab.
            var result = new StringBuilder(_token + "\t\t");
            foreach (var localization in _localizations)
            {
                result.Append(localization.Localized + "\t");
            }
            return result.ToString();
        }
    }
}
