/*
 * Difficulty levels from Story to Nightmare, with None as default.
 */
namespace Difficulties
{
    public enum DifficultyType
    {
        None,
        Story,
        Normal,
        Hardcore,
        Nightmare
    }
}
