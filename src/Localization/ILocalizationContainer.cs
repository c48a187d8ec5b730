/*
 * Looks up localized strings by token and language, optionally creating missing tokens, and lists
 * tokens by prefix or all English pairs.
 */
using System.Collections.Generic;

namespace Localization
{
    public interface ILocalizationContainer
    {
        Language[] Languages { get; }
        string GetLocalized(string token, Language language, bool createNewTokenIfNotExists);
        bool TokenExists(string token);
        bool TryGetLocalized(string token, Language language, out string localized);
        List<string> GetAllTokensWithPrefix(string prefix, bool onlyWithNumbers = false);
        List<KeyValuePair<string, string>> GetAllEnglishTokens();
    }
}
