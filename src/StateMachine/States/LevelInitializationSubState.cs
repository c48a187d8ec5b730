/*
 * Steps of level initialization in declared order: character, progress, resources, level,
 * character state, pool prespawn, map texture, start, then Done.
 */
namespace StateMachine.States
{
    public enum LevelInitializationSubState
    {
        None,
        SettingCharacter,
        TryingToLoadProgress,
        TryingToResetResourcesAmount,
        TryingToLoadLevel,
        TryingToLoadCharacterState,
        PrespawningPool,
        LoadingMapTexture,
        StartingLevel,
        Done,
    }
}
