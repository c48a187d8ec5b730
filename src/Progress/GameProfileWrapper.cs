/*
 * Presents whichever profile IGameProfilesService reports as current as a single IGameProfile, so
 * callers can hold one reference while the active profile changes. Each member reads Current again
 * on every access and forwards to it, and the wrapper keeps no state besides the injected service.
 * Only a few members tolerate there being no current profile.
 */
using System;
using System.Collections.Generic;
using Characters;
using Difficulties;
using Survival;
using Zenject;
using UniRx;
using StateMachine.States;


namespace Progress
{
    public class GameProfileWrapper : IGameProfile
    {
        /// <summary>
        /// Because this is looked up on every access, switching the current profile in the service
        /// takes effect on the next call.
        /// </summary>
        private IGameProfile Profile => _gameProfilesService.Current;

        /// <summary>
        /// Zenject fills this after construction, and every member that reads Profile depends on
        /// it.
        /// </summary>
        [Inject] private IGameProfilesService _gameProfilesService;

        public string Name => Profile.Name;
        public string Guid => Profile.Guid;

        public bool IsCurrent => Profile.IsCurrent;
        
        /// <summary>
        /// Returns the stream of the profile that is current at the moment of access. A
        /// subscription made then keeps listening to that profile even after the service switches
        /// to another one.
        /// </summary>
        public IObservable<SaveType> OnSave => Profile.OnSave;
        public IReadOnlyReactiveProperty<bool> IsSaving => Profile.IsSaving;
        public IObservable<string> OnLevelTimeSynced => Profile.OnLevelTimeSynced;
        
        public IEnumerable<SavedGame> SavedGameProgresses => Profile.SavedGameProgresses;
        public IEnumerable<string> AvailableLevels => Profile.AvailableLevels;

        public IGlobalProgressFlags Flags => Profile.Flags;

        public void OnNewSurvivalModeResult(SurvivalModeResult result)
        {
            Profile.OnNewSurvivalModeResult(result);
        }

        public SurvivalModeResult BestSurvivalModeResult => Profile.BestSurvivalModeResult;
        public SurvivalModeResult LastSurvivalModeResult => Profile.LastSurvivalModeResult;
        public SurvivalBestStats SurvivalBestStats => Profile.SurvivalBestStats;
        public SurvivalBestStats SurvivalPreviousBestStats => Profile.SurvivalPreviousBestStats;
        public SurvivalRecordFlags LastSurvivalRecordFlags => Profile.LastSurvivalRecordFlags;
        /// <summary>
        /// This uses a null-conditional, as SurvivalUpgrades does, so it yields null when there is
        /// no current profile instead of calling into one.
        /// </summary>
        public SurvivalRecords WaveSurvivalRecords => Profile?.WaveSurvivalRecords;

        public CharacterType CurrentCharacter
        {
            get => Profile.CurrentCharacter;
            // A setter writes into the profile that is current at call time, so a value set before
            // a profile switch stays with the old profile.
            set => Profile.CurrentCharacter = value;
        }

        public CharacterType SurvivalSkin
        {
            get => Profile.SurvivalSkin;
            set => Profile.SurvivalSkin = value;
        }

        public SurvivalModeType SelectedSurvivalType
        {
            get => Profile.SelectedSurvivalType;
            set => Profile.SelectedSurvivalType = value;
        }

        public bool SurvivalRandomMap
        {
            get => Profile.SurvivalRandomMap;
            set => Profile.SurvivalRandomMap = value;
        }

        public bool CharacterWasChanged => Profile.CharacterWasChanged;

        public SurvivalUpgradesProgress SurvivalUpgrades => Profile?.SurvivalUpgrades;

        public IReadOnlyReactiveProperty<DifficultyType> CurrentDifficultyRx => Profile.CurrentDifficultyRx;

        public DifficultyType CurrentDifficulty
        {
            get => Profile.CurrentDifficulty;
            set => Profile.CurrentDifficulty = value;
        }

        public void UnlockCharacter(CharacterType characterType)
        {
            Profile.UnlockCharacter(characterType);
        }

        public bool IsCharacterUnlocked(CharacterType characterType)
        {
            return Profile.IsCharacterUnlocked(characterType);
        }

        public IReadOnlyList<CharacterType> ConsumeNewlyUnlockedCharacters()
        {
            return Profile.ConsumeNewlyUnlockedCharacters();
        }
        
        public void OnLevelStarted(string levelName)
        {
            Profile.OnLevelStarted(levelName);
        }

        public void OnLevelPassed(string levelName, int difficulty)
        {
            Profile.OnLevelPassed(levelName, difficulty);
        }

        public bool IsJustFinished()
        {
            // Returns false rather than calling through when no profile is current. Current is
            // read twice, once for the check and once for the call.
            return Profile != null && Profile.IsJustFinished();
        }

        public bool AnyLevelFinished()
        {
            // Follows the same null rule as IsJustFinished.
            return Profile != null && Profile.AnyLevelFinished();
        }

        public bool AllLevelsFinishedOnCharacter(CharacterType characterType)
        {
            // This method and the rank checks below call straight into Profile with no null guard.
            return Profile.AllLevelsFinishedOnCharacter(characterType);
        }
        
        public bool AllLevelsRankUltimate()
        {
            return Profile.AllLevelsRankUltimate();
        }

        public bool OneRankUltimate()
        {
            return Profile.OneRankUltimate();
        }
        
        public bool AllLevelsFinishedOnHardcore()
        {
            return Profile.AllLevelsFinishedOnHardcore();
        }

        public void Save()
        {
            // The save goes to whichever profile is current when this runs.
            Profile.Save();
        }

        /// <summary>
        /// The tag defaults to an empty string and is passed on unchanged along with the save type.
        /// </summary>
        public void Save(SaveType saveType, string saveTag = "")
        {
            Profile.Save(saveType, saveTag);
        }

        public SavedGame GetSave(int saveId)
        {
            return Profile.GetSave(saveId);
        }
        
        public SavedGame GetSave(LoadingInfo loadingInfo)
        {
            return Profile.GetSave(loadingInfo);
        }

        public SavedGame GetLastSave(SaveType saveType = SaveType.None)
        {
            return Profile.GetLastSave(saveType);
        }
        
        public bool TryDeleteSave(int saveId)
        {
            return Profile.TryDeleteSave(saveId);
        }

        public void ResetProgress()
        {
            Profile.ResetProgress();
        }
        public void SetLevelStatsOnVictory(LevelStats victoryStats)
        {
            Profile.SetLevelStatsOnVictory(victoryStats);
        }
        public LevelStats GetLevelStats(string levelName)
        {
            return Profile.GetLevelStats(levelName);
        }
        /// <summary>
        /// The level name and the time in seconds are forwarded, and the profile's boolean result
        /// is returned as it is.
        /// </summary>
        public bool SyncBestTimeFromLeaderboard(string levelName, float seconds)
        {
            return Profile.SyncBestTimeFromLeaderboard(levelName, seconds);
        }
        
        public void SetLevelAsAvailable(string levelName)
        {
            Profile.SetLevelAsAvailable(levelName);
        }
        
        public GlobalLevelStats GetGlobalLevelStats(string levelName)
        {
            return Profile.GetGlobalLevelStats(levelName);
        }

        public void ResetGlobalLevelStats(string levelName)
        {
            Profile.ResetGlobalLevelStats(levelName);
        }
    }
}
