/*
 * Declares the game-wide contract: a reactive pause flag, level stats, slow-motion control, a
 * new-game hook and a fight flag.
 */
using UniRx;

public interface IGame
{
    IReadOnlyReactiveProperty<bool> IsPausedRx { get; }
    bool IsPaused => IsPausedRx.Value;
    Progress.LevelStats LevelStats { get; }
    void RunSlowMo(float timeScale = 0.2f, float duration = 0f);
    void StopSlowMo(float duration = 0f);
    void OnNewGameStarted();
    ReactiveProperty<bool> IsFight { get; }
}
