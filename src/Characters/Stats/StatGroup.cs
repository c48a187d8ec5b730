/*
 * Groups stats as movement or weapons, with None as the default.
 */
namespace Characters.Stats
{
    public enum StatGroup
    {
        None,
        Movement,
        Weapons
    }
}
