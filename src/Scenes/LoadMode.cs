/*
 * Enumerates how a level load was requested, from new game and restart to saves and survival.
 */
namespace Scenes
{
    public enum LoadMode
    {
        None,
        NewGame,
        Restart,
        ByName,
        ByNum,
        NonLevel,
        LevelDemo,
        FirstScene,
        FromSave,
        Continue,
        SharedGameState,
        Survival,
    }
}
