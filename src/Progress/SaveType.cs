/*
 * Enumerates why a save was made, from manual and quick saves to automatic checkpoints.
 */
namespace Progress
{
    public enum SaveType
    {
        None,
        Save,
        QuickSave,
        AutoSave,
        LevelStart,
        LevelEnd,
        AutoCheckpoint
    }
}
