/*
 * Declares one player profile: identity, saves and save events, unlocked characters, survival
 * results and settings, and per-level stats and completion queries. It extends
 * IDifficultyProvider, so the profile also carries the current difficulty. Saving can be observed
 * through the OnSave stream and the IsSaving reactive flag, so listeners can react while a save is
 * running.
 */
using Characters;
using Survival;
using System;
using System.Collections.Generic;
using UniRx;

namespace Progress
{
	public interface IGameProfile : IDifficultyProvider
	{
		string Name { get; }
		string Guid { get; }
		bool IsCurrent { get; }

		IObservable<SaveType> OnSave { get; }
		IReadOnlyReactiveProperty<bool> IsSaving { get; }
		IObservable<string> OnLevelTimeSynced { get; }

		IEnumerable<SavedGame> SavedGameProgresses { get; }
		IEnumerable<string> AvailableLevels { get; }
		IGlobalProgressFlags Flags { get; }

		void OnNewSurvivalModeResult(SurvivalModeResult result);
		SurvivalModeResult BestSurvivalModeResult { get; }
		SurvivalModeResult LastSurvivalModeResult { get; }
		SurvivalBestStats SurvivalBestStats { get; }
		SurvivalBestStats SurvivalPreviousBestStats { get; }
		SurvivalRecordFlags LastSurvivalRecordFlags { get; }
		SurvivalRecords WaveSurvivalRecords { get; }

		CharacterType CurrentCharacter { get; set; }
		CharacterType SurvivalSkin { get; set; }
		SurvivalModeType SelectedSurvivalType { get; set; }
		bool SurvivalRandomMap { get; set; }
		bool CharacterWasChanged { get; }
		SurvivalUpgradesProgress SurvivalUpgrades { get; }
		void UnlockCharacter(CharacterType characterType);
		bool IsCharacterUnlocked(CharacterType characterType);
		IReadOnlyList<CharacterType> ConsumeNewlyUnlockedCharacters();

		void OnLevelStarted(string levelName);
		/// <summary>
		/// Difficulty is passed as an int here, while the profile's current difficulty is a
		/// DifficultyType.
		/// </summary>
		void OnLevelPassed(string levelName, int difficulty);
		void Save();
		/// <summary>
		/// The tag defaults to an empty string and the signature does not exclude SaveType.None.
		/// </summary>
		void Save(SaveType saveType, string saveTag = "");

		SavedGame GetSave(int saveId);
		/// <summary>
		/// Looks a save up from a loading state's info instead of by numeric id.
		/// </summary>
		SavedGame GetSave(StateMachine.States.LoadingInfo loadingInfo);
		/// <summary>
		/// With no argument the type is SaveType.None, the enum's first member.
		/// </summary>
		SavedGame GetLastSave(SaveType saveType = SaveType.None);
		/// <summary>
		/// Reports the outcome as a bool, so callers must check it rather than assume the save was
		/// removed.
		/// </summary>
		bool TryDeleteSave(int saveId);

		void ResetProgress();

		void SetLevelStatsOnVictory(LevelStats victoryStats);
		LevelStats GetLevelStats(string levelName);
		/// <summary>
		/// Returns a bool so callers can tell whether the leaderboard time was taken.
		/// </summary>
		bool SyncBestTimeFromLeaderboard(string levelName, float seconds);
		void SetLevelAsAvailable(string levelName);
		GlobalLevelStats GetGlobalLevelStats(string levelName);
		void ResetGlobalLevelStats(string levelName);


		bool IsJustFinished();
		bool AnyLevelFinished();
		bool AllLevelsFinishedOnCharacter(CharacterType characterType);
		bool AllLevelsRankUltimate();
		bool OneRankUltimate();
		bool AllLevelsFinishedOnHardcore();
	}
}
