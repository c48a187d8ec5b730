/*
 * Encounter wave lifecycle: Delayed, Active, Completed, with None default.
 */
namespace EncounterManager
{
    public enum WaveState
    {
        None,
        Delayed,
        Active,
        Completed
    }
}
