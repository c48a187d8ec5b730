/*
 * Stores one player profile's progress in serialized fields: saved games, level stats, survival
 * results and records, and difficulty and survival choices, with its services supplied by Zenject
 * injection. After injection, Construct loads the stored character and lore state into their
 * services. Save hands the profile to the profiles service along with CaptureServicesState, which
 * copies that state back into the fields. Most setters and mutators persist at once.
 * Save(SaveType, tag) keeps one saved game per type at the front of a newest-first list while its
 * screenshot and map assets are written asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters;
using Cysharp.Threading.Tasks;
using Difficulties;
using Extensions;
using Features;
using Lore;
using Saves;
using Scenes;
using StateMachine.States;
using Storage;
using Survival;
using UnityEngine;
using Unity.Profiling;
using UniRx;
using Zenject;

namespace Progress
{
	[Serializable]
	public class GameProfile : IGameProfile, IDifficultyProvider
	{
		[Inject]
		private IGameProfilesService _gameProfilesService;

		[Inject]
		private IGameProgress _gameProgress;

		[Inject]
		private IScreenshotMaker _screenshotMaker;

		[Inject]
		private IStorageService _storageService;

		[Inject]
		private ILevelsConfig _levelsConfig;

		[Inject]
		private ICharactersService _charactersService;

		[Inject]
		private ILoreService _loreService;

		[Inject]
		private DiContainer _diContainer;

		[Inject]
		private Options.DevOptions _devOptions;

		[SerializeField]
		private string _name;

		[SerializeField]
		private string _guid;

		[SerializeField]
		private bool _isCurrent;

		[SerializeField]
		private Characters.SerializedCharacters _serializedCharacters = new Characters.SerializedCharacters();

		[SerializeField]
		private GlobalProgressFlags _flags = new GlobalProgressFlags();

		[SerializeField]
		private List<string> _availableLevels = new List<string>();

		[SerializeField]
		private List<LevelStats> _levelStats = new List<LevelStats>();

		[SerializeField]
		private List<GlobalLevelStats> _globalLevelStats = new List<GlobalLevelStats>();

		[SerializeField]
		private List<SurvivalModeResult> _survivalModeResults = new List<SurvivalModeResult>();

		[SerializeField]
		private SurvivalModeResult _bestSurvivalModeResult;

		[SerializeField]
		private SurvivalBestStats _survivalBestStats = new SurvivalBestStats();

		[SerializeField]
		private SurvivalBestStats _survivalPreviousBestStats = new SurvivalBestStats();

		[SerializeField]
		private SurvivalRecordFlags _lastSurvivalRecordFlags;

		[SerializeField]
		private CharacterType _lastPlayedCharacter = CharacterType.None;

		[SerializeField]
		private SurvivalRecords _waveSurvivalRecords = new SurvivalRecords();

		[SerializeField]
		private ReactiveProperty<DifficultyType> _difficulty = new ReactiveProperty<DifficultyType>(DifficultyType.Normal);

		[SerializeField]
		private CharacterType _survivalSkin = CharacterType.Classic;

		[SerializeField]
		private SurvivalModeType _selectedSurvivalType;

		[SerializeField]
		private bool _survivalRandomMap;

		[SerializeField]
		private List<SavedGame> _savedProgresses = new List<SavedGame>();

		[SerializeField]
		private SurvivalUpgradesProgress _survivalUpgrades = new SurvivalUpgradesProgress();

		[SerializeField]
		private LoreService.State _loreState = default(LoreService.State);

		/// <summary>
		/// Emits the save type after each typed save has replaced older saves and persisted the
		/// profile.
		/// </summary>
		private Subject<SaveType> _onSave = new Subject<SaveType>();

		private Subject<string> _onLevelTimeSynced = new Subject<string>();
		/// <summary>
		/// True while at least one asset-saving routine is still running.
		/// </summary>
		private readonly ReactiveProperty<bool> _isSaving = new ReactiveProperty<bool>(false);

		/// <summary>
		/// These three values seed the best stats on the first non-wave survival result, so that
		/// run must beat 10 coins, 600 seconds or a score of 50000 to count as a record.
		/// </summary>
		private const float SurvivalFirstRecordTime = 600f;
		private const int SurvivalFirstRecordScore = 50000;
		private const int SurvivalFirstRecordCoins = 10;

		/// <summary>
		/// Counts running SaveAssetsRoutine calls, so overlapping saves keep IsSaving true until
		/// the last one ends.
		/// </summary>
		private int _saveAssetsInFlight;

		public string Name => _name;

		public string Guid => _guid;

		public bool IsCurrent => _isCurrent;

		public IObservable<SaveType> OnSave => _onSave;
		public IReadOnlyReactiveProperty<bool> IsSaving => _isSaving;

		public IObservable<string> OnLevelTimeSynced => _onLevelTimeSynced;

		public IEnumerable<SavedGame> SavedGameProgresses => _savedProgresses;

		public IEnumerable<string> AvailableLevels => _availableLevels;

		public IGlobalProgressFlags Flags => _flags;

		public SurvivalModeResult BestSurvivalModeResult => _bestSurvivalModeResult;

		public SurvivalModeResult LastSurvivalModeResult => _survivalModeResults.LastOrDefault();

		/// <summary>
		/// Recreates the object when the field is null, so callers never get null.
		/// </summary>
		public SurvivalBestStats SurvivalBestStats => _survivalBestStats ?? (_survivalBestStats = new SurvivalBestStats());

		public SurvivalBestStats SurvivalPreviousBestStats => _survivalPreviousBestStats ?? (_survivalPreviousBestStats = new SurvivalBestStats());

		public SurvivalRecordFlags LastSurvivalRecordFlags => _lastSurvivalRecordFlags;

		public SurvivalRecords WaveSurvivalRecords => _waveSurvivalRecords ?? (_waveSurvivalRecords = new SurvivalRecords());

		public IReadOnlyReactiveProperty<DifficultyType> CurrentDifficultyRx => _difficulty;

		public DifficultyType CurrentDifficulty
		{
			get => _difficulty.Value;
			// Saves on every assignment, even when the value is unchanged, while ReactiveProperty
			// notifies CurrentDifficultyRx subscribers only when the value differs.
			set
			{
				_difficulty.Value = value;
				Save();
			}
		}

		/// <summary>
		/// Reads Character.Current instead of a stored field, and the setter goes through the
		/// characters service without calling Save.
		/// </summary>
		public CharacterType CurrentCharacter
		{
			get => Character.Current.Type;
			set => _charactersService.SetCurrentCharacter(value);
		}

		public CharacterType SurvivalSkin
		{
			get => _survivalSkin;
			set
			{
				// Assigning the same value returns early and skips a redundant save.
				if (_survivalSkin == value) return;
				_survivalSkin = value;
				Save();
			}
		}

		public SurvivalModeType SelectedSurvivalType
		{
			get => _selectedSurvivalType;
			set
			{
				if (_selectedSurvivalType == value) return;
				_selectedSurvivalType = value;
				Save();
			}
		}

		public bool SurvivalRandomMap
		{
			get => _survivalRandomMap;
			set
			{
				if (_survivalRandomMap == value) return;
				_survivalRandomMap = value;
				Save();
			}
		}

		/// <summary>
		/// A fresh or reset profile holds None, so this stays false until OnLevelStarted records a
		/// character. For example, after a level played as Classic and a switch to another
		/// character, it becomes true.
		/// </summary>
		public bool CharacterWasChanged => _lastPlayedCharacter != CharacterType.None 
		                                && _lastPlayedCharacter != CurrentCharacter;

		public SurvivalUpgradesProgress SurvivalUpgrades => _survivalUpgrades;

		/// <summary>
		/// Only SetCurrentState(true) sets this, and SetCurrentState(false) leaves it pointing at
		/// this profile.
		/// </summary>
		public static IGameProfile Instance { get; private set; }

		public GameProfile(string name = "")
		{
			// A null or empty name leaves both name and guid at their defaults, while a non-empty
			// name also gets a new guid.
			if (!name.IsNullOrEmpty())
			{
				_name = name;
				_guid = Utils.GenerateGuid();
			}
		}

		/// <summary>
		/// Zenject calls this after filling the injected fields, so the services exist when this
		/// profile's stored state is pushed into them. The upgrades object can be null here, so it
		/// is recreated before it is injected.
		/// </summary>
		[Inject]
		private void Construct(IFeaturesAvailabilityService availabilityService)
		{
			_charactersService.Load(_serializedCharacters);
			_loreService.Load(_loreState);
			if (_survivalUpgrades == null)
			{
				_survivalUpgrades = new SurvivalUpgradesProgress();
			}
			_diContainer.Inject(_survivalUpgrades);
		}

		public void UnlockCharacter(CharacterType characterType)
		{
			// An already unlocked character returns early, so no extra save happens.
			if (IsCharacterUnlocked(characterType)) return;

			_charactersService.Unlock(characterType);
			Save();
		}

		public bool IsCharacterUnlocked(CharacterType characterType)
		{
			return _charactersService.IsCharacterUnlocked(characterType);
		}

		public IReadOnlyList<CharacterType> ConsumeNewlyUnlockedCharacters()
		{
			return _charactersService.ConsumeNewlyUnlockedCharacters();
		}

		public void SetCurrentState(bool isCurrent)
		{
			_isCurrent = isCurrent;

			if (isCurrent)
			{
				// Loads the first saved game, which is the newest because Save inserts at index 0.
				// This is null when the list is empty.
				Instance = this;
				_gameProgress.Load(_savedProgresses.FirstOrDefault());
			}
		}

		public void Save(SaveType saveType, string saveTag = "")
		{
			SavedGame savedGame;
			using (SaveProfilerMarkers.NewSavedGame.Auto())
			{
				savedGame = _diContainer.Instantiate<SavedGame>(new object[] { saveType, saveTag });
			}

			using (SaveProfilerMarkers.DeleteOldSave.Auto())
			{
				// The loop runs backward because TryDeleteSave removes entries from the list
				// during the loop. Each removal also deletes files and persists the profile. For
				// example, [LevelStart#5, LevelEnd#3] saved as LevelStart becomes [new,
				// LevelEnd#3].
				for (var i = _savedProgresses.Count - 1; i >= 0; i--)
				{
					if (_savedProgresses[i].SaveType == saveType)
					{
						TryDeleteSave(_savedProgresses[i].Id);
					}
				}
			}
			// Inserting at index 0 keeps the list newest-first, which GetLastSave and
			// SetCurrentState rely on.
			_savedProgresses.Insert(0, savedGame);

			if (saveType == SaveType.LevelStart)
			{
				// Clearing this stops the flag check in IsJustFinished from answering true after a
				// new level start.
				Flags.SetJustFinished(false);
			}

			// This is fire-and-forget: the profile is persisted right away, before the screenshot
			// and the map data finish.
			SaveAssetsRoutine(savedGame.ScreenshotName).Forget();
			Save();

			using (SaveProfilerMarkers.OnSaveEvent.Auto())
			{
				_onSave.OnNext(saveType);
			}
		}

		private async UniTaskVoid SaveAssetsRoutine(string screenshotName)
		{
			_saveAssetsInFlight++;
			_isSaving.Value = true;
			// The finally block decrements even if a task throws. With two overlapping saves the
			// counter goes 1, 2, 1 (still saving), then 0 (not saving).
			try
			{
				await UniTask.WhenAll(
					_screenshotMaker.TakeScreenshot(screenshotName),
					MapManager.Instance.SaveTask(screenshotName)
				);
			}
			finally
			{
				_saveAssetsInFlight = Mathf.Max(0, _saveAssetsInFlight - 1);
				_isSaving.Value = _saveAssetsInFlight > 0;
			}
		}

		public void OnLevelStarted(string levelName)
		{
			// This does not save. It records the character used by CharacterWasChanged and clears
			// the newly-unlocked list.
			Flags.OnLevelStarted(levelName);
			_lastPlayedCharacter = CurrentCharacter;
			_charactersService.ClearNewlyUnlockedCharacters();
		}

		public void OnLevelPassed(string levelName, int difficulty)
		{
			Flags.OnLevelPassed(levelName, difficulty);
		}

		public void OnNewSurvivalModeResult(SurvivalModeResult result)
		{
			// Wave results go only to their own records and skip the recent history and the
			// per-category bests.
			if (result.Type == SurvivalModeType.Waves)
			{
				WaveSurvivalRecords.Add(result);
				Save();
				return;
			}
			
			// Keeps at most the three newest results: with three stored, the oldest at index 0 is
			// dropped before the add.
			while (_survivalModeResults.Count >= 3)
			{
				_survivalModeResults.RemoveAt(0);
			}

			_survivalModeResults.Add(result);

			if (result.IsBetterThan(_bestSurvivalModeResult))
			{
				_bestSurvivalModeResult = result;
			}

			UpdatePerCategoryBests(result);
			Save();
		}

		private void UpdatePerCategoryBests(SurvivalModeResult result)
		{
			// The seeded values are set before the snapshot, so on the first run the previous-best
			// stats already hold them.
			if (_survivalBestStats == null) _survivalBestStats = new SurvivalBestStats();

			if (!_survivalBestStats.HasAny)
			{
				_survivalBestStats.HasAny = true;
				_survivalBestStats.Coins = SurvivalFirstRecordCoins;
				_survivalBestStats.Time = SurvivalFirstRecordTime;
				_survivalBestStats.Score = SurvivalFirstRecordScore;
				_survivalBestStats.FinalScore =
					SurvivalModeStats.CalculateFinalScore(SurvivalFirstRecordScore, SurvivalFirstRecordTime);
			}

			// The snapshot is taken before any update, so SurvivalPreviousBestStats shows the
			// values this run was measured against.
			_survivalPreviousBestStats = _survivalBestStats.Clone();

			var coins = result.Stats.Coins.Value;
			var time = result.Stats.Time.Value;
			var score = result.Stats.Score.Value;
			var final = result.Stats.FinalScore;

			// Each category is compared on its own with a strict greater-than, so ties are not
			// records. Against a coins best of 10, a result of 12 sets the Coins flag and stores
			// 12, while a time of 500 against 600 leaves Time false.
			_lastSurvivalRecordFlags = new SurvivalRecordFlags
			{
				Coins = coins > _survivalBestStats.Coins,
				Time = time > _survivalBestStats.Time,
				Score = score > _survivalBestStats.Score,
				FinalScore = final > _survivalBestStats.FinalScore
			};

			if (_lastSurvivalRecordFlags.Coins) _survivalBestStats.Coins = coins;
			if (_lastSurvivalRecordFlags.Time) _survivalBestStats.Time = time;
			if (_lastSurvivalRecordFlags.Score) _survivalBestStats.Score = score;
			if (_lastSurvivalRecordFlags.FinalScore) _survivalBestStats.FinalScore = final;
		}

		public void Save()
		{
			// Passing CaptureServicesState lets the service copy character and lore state into the
			// serialized fields as part of saving.
			_gameProfilesService.Save(this, CaptureServicesState);
		}

		private void CaptureServicesState()
		{
			using (SaveProfilerMarkers.ProfileState.Auto())
			{
				_serializedCharacters = _charactersService.Save();
				_loreState = _loreService.Save();
			}
		}

		public SavedGame GetSave(int saveId)
		{
			return _savedProgresses.Find(s => s.Id == saveId);
		}

		public SavedGame GetSave(LoadingInfo loadingInfo)
		{
			// A demo run with the dev option set takes the newest save of the configured type.
			// Otherwise a non-negative IntInfo is a save id and a negative one means the newest
			// save.
			if (loadingInfo.Mode == LoadMode.LevelDemo && _devOptions.LoadSaveForDemoRun)
			{
				return GetLastSave(_devOptions.SaveTypeForDemoRun);
			}
			
			return loadingInfo.IntInfo >= 0
				? GetSave(loadingInfo.IntInfo)
				: GetLastSave();
		}

		public SavedGame GetLastSave(SaveType saveType = SaveType.None)
		{
			// Because the list is newest-first, Find returns the newest save of that type. None
			// means any type, and the result is null when nothing matches.
			return saveType != SaveType.None
				? _savedProgresses.Find(s => s.SaveType == saveType)
				: _savedProgresses.FirstOrDefault();
		}

		public bool TryDeleteSave(int saveId)
		{
			var index = _savedProgresses.FindIndex(s => s.Id == saveId);
			if (index < 0) return false;

			DeleteSaveFiles(_savedProgresses[index]);
			_savedProgresses.RemoveAt(index);
			// Every successful delete persists the profile, so one typed Save can persist several
			// times.
			Save();
			return true;
		}

		private void DeleteSaveFiles(SavedGame save)
		{
			using (SaveProfilerMarkers.DeleteFiles.Auto())
			{
				_storageService.TryDeleteScreenshot(save.ScreenshotName);
				_storageService.TryDeleteMinimapTexture(save.ScreenshotName);
			}
		}

		public void ResetProgress()
		{
			// Snapshot the pre-reset profile before wiping it.
			_gameProfilesService.BackupProfile(this, null);

			// Screenshot and minimap files of every save are deleted before the list is cleared.
			foreach (var savedGame in _savedProgresses)
			{
				DeleteSaveFiles(savedGame);
			}
			_savedProgresses.Clear();

			// The fields go back to their initializer values. Name, guid, the current flag, the
			// selected survival type and the random-map choice are kept.
			_flags = new GlobalProgressFlags();
			_availableLevels.Clear();
			_levelStats.Clear();
			_globalLevelStats.Clear();
			_survivalModeResults.Clear();
			_bestSurvivalModeResult = null;
			_survivalBestStats = new SurvivalBestStats();
			_survivalPreviousBestStats = new SurvivalBestStats();
			_lastSurvivalRecordFlags = default;
			_waveSurvivalRecords = new SurvivalRecords();
			_difficulty.Value = DifficultyType.Normal;
			_lastPlayedCharacter = CharacterType.None;
			_survivalSkin = CharacterType.Classic;

			_charactersService.Load(new SerializedCharacters());
			_charactersService.ClearNewlyUnlockedCharacters();
			_loreService.Reset();

			// Recreated and injected the same way as in Construct, and followed by a single save
			// at the end.
			_survivalUpgrades = new SurvivalUpgradesProgress();
			_diContainer.Inject(_survivalUpgrades);
			_gameProgress.Reset();
			
			Save();
		}

		public void SetLevelStatsOnVictory(LevelStats victoryStats)
		{
			var levelName = victoryStats.LevelName;

			var stats = _levelStats.Find(s => s.LevelName == levelName);

			// On a repeat victory, better values are merged and the maximum values are refreshed.
			// On a first victory a copy is stored, so later changes to the caller's object do not
			// touch it.
			if (stats != null)
			{
				stats.OverwriteBetterStats(victoryStats);
				stats.SetMaxValues(victoryStats.SecretsMax, victoryStats.KillsMax, victoryStats.TimeMax, victoryStats.ScoreMax, victoryStats.LoreOnLevel);
			}
			else
			{
				stats = victoryStats.Copy();
				_levelStats.Add(stats);
			}

			// This only ever sets perfect to true and never clears it.
			if (stats.MeetsPerfectRequirements(victoryStats.ScoreMax, victoryStats.TimeMax, victoryStats.SecretsMax))
			{
				stats.SetPerfect(true);
			}

			// Resetting before the overwrite makes the global stats mirror the merged local stats.
			// ResetGlobalLevelStats saves here as well, so two saves happen.
			ResetGlobalLevelStats(levelName);
			GetGlobalLevelStats(levelName).OverwriteBetterStats(stats);

			Save();
		}

		public LevelStats GetLevelStats(string levelName)
		{
			return _levelStats.Find(s => s.LevelName == levelName);
		}

		// Adopts a leaderboard time as the best time if it's better.
		// Returns true when the stored stats actually changed and were persisted.
		public bool SyncBestTimeFromLeaderboard(string levelName, float seconds)
		{
			var local = GetLevelStats(levelName);
			// A level with no local stats is never finished here, so a leaderboard time creates no
			// entry for it.
			if (local == null) return false;

			var changedLocal = local.SetTimeIfBetter(seconds);
			var changedGlobal = GetGlobalLevelStats(levelName).SetTimeIfBetter(seconds);

			// Local and global are updated on their own, and a change to either one saves and
			// notifies subscribers.
			if (!(changedLocal || changedGlobal)) return false;

			Save();
			_onLevelTimeSynced.OnNext(levelName);
			return true;
		}

		public void SetLevelAsAvailable(string levelName)
		{
			// Only names that SceneManager recognizes as levels are added. Duplicates are skipped
			// and nothing is saved here.
			if (SceneManager.IsLevel(levelName))
			{
				_availableLevels.AddIfNotContains(levelName);
			}
		}

		public IEnumerable<LevelStats> GetAllLevelStats()
		{
			return _levelStats;
		}

		/// <summary>
		/// Even a read creates a missing entry and marks the level available each time it is
		/// called.
		/// </summary>
		public GlobalLevelStats GetGlobalLevelStats(string levelName)
		{
			var global = _globalLevelStats.Find(s => s.LevelName == levelName);

			if (global == null)
			{
				global = _globalLevelStats.AddAndGet(new GlobalLevelStats(levelName));
			}

			SetLevelAsAvailable(levelName);

			return global;
		}

		public void ResetGlobalLevelStats(string levelName)
		{
			GetGlobalLevelStats(levelName).Reset();
			Save();
		}

		public bool IsJustFinished()
		{
			// The flag wins first. Otherwise the newest save must be a LevelEnd on the last
			// non-menu configured level, and that level must be passed at difficulty 0. For
			// example, with Levels [Main_Menu, L1, L2] the level checked is L2.
			if (Flags.IsJustFinished()) return true;

			var last = GetLastSave();
			if (last == null) return false;

			var mainLevel = _levelsConfig.Levels.LastOrDefault(l => l != "Main_Menu");
			if (String.IsNullOrEmpty(mainLevel)) return false;

			var isFinished = Flags.IsLevelPassed(mainLevel, 0);
			var isSaveType = last.SaveType == SaveType.LevelEnd && last.CurrentLevel == mainLevel;

			return isFinished && isSaveType;
		}

		public bool AnyLevelFinished()
		{
			// True once any configured level has local stats.
			return _levelsConfig.Levels.Any(levelName => _levelStats.Exists(s => s.LevelName == levelName));
		}

		public bool AllLevelsFinishedOnCharacter(CharacterType characterType)
		{
			// A missing global entry or a missing character fails the check. Levels.Any() also
			// counts Main_Menu, so an empty list gives false while a list with only Main_Menu
			// gives true.
			foreach (var levelName in _levelsConfig.Levels)
			{
				if (levelName == "Main_Menu") continue;

				var global = _globalLevelStats.Find(s => s.LevelName == levelName);

				if (global == null) return false;

				if (!global.FinishedWithTheseCharacters.Contains(characterType)) return false;
			}

			return _levelsConfig.Levels.Any();
		}
		
		public bool AllLevelsRankUltimate()
		{
			foreach (var levelName in _levelsConfig.Levels)
			{
				if (levelName == "Main_Menu") continue;

				var global = _globalLevelStats.Find(s => s.LevelName == levelName);

				if (global == null) return false;

				if (!global.IsPerfect()) return false;
			}

			return _levelsConfig.Levels.Any();
		}
		
		public bool OneRankUltimate()
		{
			foreach (var levelName in _levelsConfig.Levels)
			{
				if (levelName == "Main_Menu") continue;

				var global = _globalLevelStats.Find(s => s.LevelName == levelName);

				// Unlike the all-level checks, a missing entry is skipped here instead of failing
				// the check.
				if (global == null) continue;

				if (global.IsPerfect()) return true;
			}

			return false;
		}



		public bool AllLevelsFinishedOnHardcore()
		{
			// Same rules as AllLevelsFinishedOnCharacter, but each level must be finished on
			// hardcore.
			foreach (var levelName in _levelsConfig.Levels)
			{
				if (levelName == "Main_Menu") continue;

				var global = _globalLevelStats.Find(s => s.LevelName == levelName);

				if (global == null) return false;

				if (!global.IsFinishedOnHardcore()) return false;
			}

			return _levelsConfig.Levels.Any();
		}

		public override string ToString()
		{
			return "Game profile " + Name;
		}
	}
}
