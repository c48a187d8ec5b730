/*
 * Declares the progress of a running game: current and pending level, flags, and carried player
 * health and armor. It loads from a SavedGame, copies into a GameProgress, resets, reacts to level
 * and menu events, and stores typed data read back by type.
 */
using StateMachine.States;
using System;
using Saves;
using Scenes;

namespace Progress
{
    public interface IGameProgress
    {
        string CurrentLevel { get; }
        string LevelToLoad { get; }
        IProgressFlags Flags { get; }
        
        //payload для loading state, teleportation 
        float PlayerHealth { get; }
        float PlayerArmor { get; }

        void Save();
        void CopyTo(GameProgress destination);
        void Load(SavedGame save);
        void Reset();
        void OnLevelStarted(string levelName, LoadMode mode);
        void OnLevelPassed(ILevelInfo levelInfo);
        void OnMainMenuLoaded();
        void SetData<T>(T data);
        T GetData<T>();
        /// <summary>
        /// Returns an IDisposable; disposing it is how a subscriber stops receiving save callbacks.
        /// </summary>
        IDisposable SubscribeOnSave(Action callback);
        void LoadCharacter();
        bool TryGetSavedLevel(string levelName, out LevelProgress savedLevel);
        void ResetLevelProgress(string levelName);
        void ResetTransientPlayerState();
    }
}
