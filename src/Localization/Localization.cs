/*
 * Serializable pair of a language and its translated text, kept in a token's translation list. The
 * text can be replaced later, but the language is fixed at construction.
 */
using UnityEngine;

namespace Localization
{
    [System.Serializable]
    public class Localization
    {
        [SerializeField] private Language _language;
        [SerializeField] private string _localized;

        public Language Language => _language; 
        public string Localized => _localized;
        
        public Localization(Language language, string localized)
        {
            _language = language;
            _localized = localized;
        }

        public void SetLocalized(string localized)
        {
            _localized = localized;
        }
    }
}
