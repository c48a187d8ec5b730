/*
 * Contract for top-level game flow: starting or continuing a game, loading levels and saves,
 * saving, restarting, returning to the main menu, and switching between campaign and survival. It
 * is disposable, and the active mode is observable through a reactive property.
 */
using System;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

public interface IGameGlobal : IDisposable
{
    bool IsStarted { get; }

    string LastLoadedSaveTag { get; set; }

    Sigtrap.Relays.Relay<string> OnSaveLoaded { get; }

    void NewGame();
    void Continue();

    /// <summary>
    /// Both overloads default newGameDifficulty to 0. They differ only in whether the level is
    /// chosen by number or by name.
    /// </summary>
    void LoadLevel(int levelNum, int newGameDifficulty = 0);
    void LoadLevel(string levelName, int newGameDifficulty = 0);
    void LoadSave(int saveId);

    void Save(Progress.SaveType saveType, string saveTag = "", bool callProgressSave = true);
    void RestartLevel();
    void GoToMainMenu();
    void OnLevelPassed(ILevelInfo levelInfo);
    void AutoSave(string saveTag);
    void LoadLastSave();

    IReadOnlyReactiveProperty<GameMode> Mode { get; }

    void RunSurvivalMode(Survival.SurvivalModeLoadingInfo info);

    void OnSurvivalModeStarted();
    void OnSurvivalModeFinished();
    bool IsThisConsole();
}
