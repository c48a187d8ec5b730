/*
 * Central game service: it stores itself as the static Instance and polls hotkeys every frame.
 * Every load request is packed into a LoadingInfo and run through the state machine's
 * LoadingState, and every save goes through Save. Zenject fills the injected fields after the
 * constructor runs, so the constructor uses none of them.
 */
using System.Collections.Generic;
using System.Linq;
using Characters;
using Controls;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Extensions;
using Features;
using Progress;
using Saves;
using Sigtrap.Relays;
using Sirenix.Utilities;
using StateMachine;
using StateMachine.States;
using Survival;
using UniRx;
using UnityEngine.Profiling;
using Zenject;

namespace Core
{
    public class GameGlobal : IGameGlobal, System.IDisposable
    {
        public const bool CONSOLE_EDITION = false;

        [Inject] private IGameStateMachine _gameStateMachine;
        [Inject] private IGameProfile _gameProfile;
        [Inject] private IGameProgress _gameProgress;
        [Inject] private IInput _input;
        [Inject] private IFeaturesAvailabilityService _featuresAvailabilityService;
        [Inject] private Scenes.ISceneManager _sceneManager;
        [Inject] private ISteam _steam;

        private readonly CompositeDisposable _disposables = new();
        /// <summary>
        /// Starts as Campaign and changes only through OnSurvivalModeStarted and
        /// OnSurvivalModeFinished.
        /// </summary>
        private readonly ReactiveProperty<GameMode> _currentGameMode = new(GameMode.Campaign);
        private readonly Dictionary<GameKey, System.Action> _hotKeys;
        private string _lastLoadedSaveTag;
        
        public IReadOnlyReactiveProperty<GameMode> Mode => _currentGameMode;
        /// <summary>
        /// True as soon as the profile holds at least one saved progress entry.
        /// </summary>
        public bool IsStarted => _gameProfile.SavedGameProgresses.Any();
        public string LastLoadedSaveTag
        {
            get => _lastLoadedSaveTag;
            // A null or empty tag is stored without an event, while setting the same non-empty tag
            // again dispatches again.
            set
            {
                _lastLoadedSaveTag = value;
            
                if (!_lastLoadedSaveTag.IsNullOrEmpty())
                    OnSaveLoaded.Dispatch(_lastLoadedSaveTag);
            }
        }
        public Relay<string> OnSaveLoaded { get; } = new();
    
        public static IGameGlobal Instance { get; private set; }

        #region INITIALIZATION

        public GameGlobal()
        {
            // Each new GameGlobal replaces the previous Instance, and Dispose does not clear it.
            Instance = this;
            _hotKeys = new Dictionary<GameKey, System.Action>
            {
                { GameKey.QuickSave, QuickSave },
                { GameKey.QuickLoad, QuickLoad }
            };
            // Polls once per frame until Dispose disposes the subscription through _disposables.
            Observable.EveryUpdate().Subscribe(_ => CheckHotKeys()).AddTo(_disposables);
        }

        #endregion

        #region SAVES

        public void OnLevelPassed(ILevelInfo levelInfo)
        {
            // Stats are submitted before progress records the level, and the LevelEnd save comes
            // last.
            SubmitLevelToLeaderboards();
            _gameProgress.OnLevelPassed(levelInfo);
            Save(SaveType.LevelEnd);
        }

        private void SubmitLevelToLeaderboards()
        {
            var level = _sceneManager.CurrentLevel;
            // Nothing is submitted without a current level or while Steam is disconnected.
            if (level == null || !_steam.IsConnected.Value)
                return;
            
            var stats = level.LevelStats;
            if (stats == null || string.IsNullOrEmpty(stats.LevelName))
                return;
            
            // Both calls are fire-and-forget, so OnLevelPassed never waits for them or sees their
            // failures.
            _steam.SubmitLevelTime(stats.LevelName, stats.Time).Forget();
            _steam.SubmitLevelScore(stats.LevelName, stats.Score).Forget();
        }

        public void AutoSave(string saveTag)
        {
            Save(SaveType.AutoSave, saveTag);
        }

        public void QuickSave()
        {
            if (_featuresAvailabilityService.IsAvailable(FeatureType.QuickSaves))
                Save(SaveType.QuickSave);
        }

        public void QuickLoad()
        {
            if (_featuresAvailabilityService.IsAvailable(FeatureType.QuickSaves) == false)
                return;

            // Quick loads are ignored on survival maps, just as Save refuses to write there.
            if (_sceneManager.ActiveSceneIsSurvivalMode)
                return;

            var lastQuickSave = _gameProfile.GetLastSave(SaveType.QuickSave);
            // With no quick save yet, the key does nothing.
            if (lastQuickSave != null)
                LoadSave(lastQuickSave.Id);
        }
        #endregion
        
        #region LOADS

        public void NewGame()
        {
            var loadingInfo = new LoadingInfo(Scenes.LoadMode.NewGame);
            RunLoading(loadingInfo);
        }

        public void Continue()
        {
            // Needs at least one save, because a null result throws on .Id; SaveType.None is
            // passed to GetLastSave, as in LoadLastSave.
            var loadingInfo = new LoadingInfo(Scenes.LoadMode.Continue, _gameProfile.GetLastSave(SaveType.None).Id);
            RunLoading(loadingInfo);
        }

        public void LoadLastSave()
        {
            LoadSave(_gameProfile.GetLastSave(SaveType.None).Id);
        }

        public void RunSurvivalMode(SurvivalModeLoadingInfo info)
        {
            var loadingInfo = new LoadingInfo(Scenes.LoadMode.Survival, info);
            RunLoading(loadingInfo);
        }
        
        public void OnSurvivalModeStarted()
        {
            _currentGameMode.Value = GameMode.Survival;
        }

        public void OnSurvivalModeFinished()
        {
            _currentGameMode.Value = GameMode.Campaign;
        }

        public bool IsThisConsole()
        {
            // A Steam Deck counts only while Steam is connected.
            return _steam.IsConnected.Value && _steam.IsRunningOnSteamDeck;
        }

        public void LoadLevel(int levelNum, int newGameDifficulty = 0)
        {
            RunLoading(new LoadingInfo(Scenes.LoadMode.ByNum, levelNum, newGameDifficulty));
        }

        public void LoadLevel(string levelName, int newGameDifficulty = 0)
        {
            RunLoading(new LoadingInfo(Scenes.LoadMode.ByName, levelName, newGameDifficulty));
        }

        public void LoadSave(int saveId)
        {
            var loadingInfo = new LoadingInfo(Scenes.LoadMode.FromSave, saveId);
            RunLoading(loadingInfo);
        }

        public void RestartLevel()
        {
            // In survival mode, restart the survival map instead of the level.
            if (_currentGameMode.Value == GameMode.Survival || _sceneManager.ActiveSceneIsSurvivalMode)
            {
                // With no active scene name the restart falls back to the nexus survival map.
                var level = string.IsNullOrEmpty(_sceneManager.ActiveScene)
                    ? "endless_survival_nexus"
                    : _sceneManager.ActiveScene;
                // Rebuilds the run from live state: with no current character it uses Paperkid,
                // and with no SurvivalMode instance difficulty, type and seed all become 0, so the
                // map seed is 0.
                RunSurvivalMode(new SurvivalModeLoadingInfo
                {
                    Level = level,
                    Character = Character.Current != null ? (CharacterType)Character.Current.Type : CharacterType.Paperkid,
                    Difficulty = (Difficulties.DifficultyType)(SurvivalMode.Instance?.CurrentDifficulty ?? 0),
                    Type = (SurvivalModeType)(SurvivalMode.Instance?.Type ?? 0),
                    MapSeed = SurvivalMode.Instance?.MapSeed ?? 0
                });
                return;
            }

            // Outside survival, the restart keeps the current level's new-game difficulty, or 0
            // when there is no level.
            var difficulty = _sceneManager.CurrentLevel?.Info.NewGameDifficulty ?? 0;
            RunLoading(new LoadingInfo(Scenes.LoadMode.Restart, null, difficulty));
        }

        public void GoToMainMenu()
        {
            var loadingInfo = new LoadingInfo(Scenes.LoadMode.NonLevel, "Main_Menu");
            RunLoading(loadingInfo);
        }

        #endregion

        /// <summary>
        /// Skips SaveType.None and survival scenes; with callProgressSave false only the profile is
        /// written, not game progress.
        /// </summary>
        public void Save(SaveType saveType, string saveTag = "", bool callProgressSave = true)
        {
            // Never persist a save for a survival map.
            if (saveType == SaveType.None || _sceneManager.ActiveSceneIsSurvivalMode)
                return;

            using (SaveProfilerMarkers.Total.Auto())
            {
                var profile = _gameProfile;

                // The first save after a new game clears the new-game flag.
                if (profile.Flags.IsNewGameStarted())
                    profile.Flags.SetNewGameStarted(false);

                if (callProgressSave)
                    _gameProgress.Save();

                profile.Save(saveType, saveTag);
            }
        }

        private void RunLoading(LoadingInfo loadingInfo)
        {
            _gameStateMachine.Run<LoadingState>(loadingInfo);
        }

        private void CheckHotKeys()
        {
            // Every hotkey pressed in the same frame fires its action.
            _hotKeys.Where(key => _input.GetKeyDown(key.Key)).ForEach(key => key.Value());
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
