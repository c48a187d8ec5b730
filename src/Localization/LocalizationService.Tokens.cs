using System;

namespace Localization
{
    public static partial class LocalizationService
    {
        /// <summary>
        /// The token of an enum value is its type and name, e.g. DifficultyType.Normal gives
        /// "difficultytype_normal", and "difficultytype_normal_desc" for its description.
        /// </summary>
        public static string GetLocalizationToken<T>(this T value, bool description = false) where T : struct, Enum
        {
            string token = $"{typeof(T).Name}_{value}".ToLocalizationToken();
            return description ? token + "_desc" : token;
        }
    }
}
