/*
 * Supported languages with explicit values: None is -1, below English at 0, and CustomLanguage is
 * last at 12.
 */
namespace Localization
{
    public enum Language
    {
        None = -1,
        English = 0,
        Russian = 1,
        Polish = 2,
        Japanese = 3,
        Korean = 4,
        Portuguese = 5,
        German = 6,
        ChineseS = 7,
        ChineseT = 8,
        French = 9,
        Turkish = 10,
        Spanish = 11,
        CustomLanguage = 12
    }
}
