/*
 * Holds the serializable state of the current run: level names, progress flags, a snapshot of the
 * character and a snapshot of the current level. Save first fires subscriber callbacks, then
 * copies player health and armor from the scene into Character.Current, snapshots the character,
 * and snapshots the level only while the current level is also the level to load. The level
 * snapshot comes from one JSON string deserialized twice, giving two independent objects. One
 * stays here; CopyTo hands the other to the destination, such as a SavedGame. Load overwrites this
 * object from a SavedGame. The level hooks update the current and next level and forward the
 * events to the game profile.
 */
using Sirenix.OdinInspector;
using System;
using Storage;
using UnityEngine;
using Zenject;
using UniRx;
using Characters;
using Saves;
using Extensions;
using Scenes;
using StateMachine;
using StateMachine.States;

namespace Progress
{
    [Serializable]
    public class GameProgress : IGameProgress
    {
        [Inject] private IJsonSerializer _jsonSerializer;
        [Inject] private ISceneManager _sceneManager;
        [Inject] private ILevelsConfig _levelsConfig;
        [Inject] private IGameProfile _gameProfile;
        [Inject] private IGameStateMachine _gameStateMachine;

        [SerializeField] private ProgressFlags _flags = new ProgressFlags();
        [SerializeField] private string _currentLevel;
        [SerializeField] private string _levelToLoad;
        [SerializeField] private Character _serializedCharacter;
        [SerializeField] private LevelProgress _serializedLevel;
        /// <summary>
        /// Not serialized, so JSON copies never carry it; it holds the second level copy only from
        /// SaveLevel until the next CopyTo, and most state changes clear it so an outdated copy is
        /// never handed out.
        /// </summary>
        [NonSerialized] private LevelProgress _levelCopyForSavedGame;

        /// <summary>
        /// The int payload is only a signal; SubscribeOnSave ignores it.
        /// </summary>
        private Subject<int> _onSave = new Subject<int>(); 
        
        public string CurrentLevel => _currentLevel;

        public string LevelToLoad
        {
            // Falls back in order: explicit level to load, then current level, then
            // GetLevelName(1), which is the first entry of the levels list (empty string if the
            // list is empty).
            get => _levelToLoad.IsNullOrEmpty() ? _currentLevel.IsNullOrEmpty() 
                    ? _levelsConfig.GetLevelName(1) 
                    : CurrentLevel
                : _levelToLoad;
            private set => _levelToLoad = value;
        }

        public IProgressFlags Flags => _flags;

        public float PlayerHealth => Character.Current.Health;
        public float PlayerArmor => Character.Current.Armor;

        public void Save()
        {
            using var _ = SaveProfilerMarkers.GameProgress.Auto();
            using (SaveProfilerMarkers.OnSaveCallbacks.Auto())
            {
                // Callbacks run before any state is read, so anything subscribers write is
                // included in the snapshots below.
                _onSave.OnNext(0);
            }
            var level = _sceneManager.CurrentLevel;
            // Health and armor are pushed into Character.Current before Character.Current.Save(),
            // so the snapshot carries the in-scene values.
            Character.Current.Health = level.Player.HealthAmount.Value;
            Character.Current.Armor = level.Player.Armor.Value;
            using (SaveProfilerMarkers.Character.Auto())
            {
                _serializedCharacter = Character.Current.Save();
            }
            SaveLevel();
        }

        private void SaveLevel()
        {
            // Cleared first so that an early return leaves no copy, and CopyTo then does a plain
            // copy.
            _levelCopyForSavedGame = null;
            // After OnLevelStarted, LevelToLoad falls back to CurrentLevel and the check passes.
            // After OnLevelPassed, for example current "L2" and next "L3", it fails and no level
            // snapshot is taken.
            if (CurrentLevel != LevelToLoad)
            {
                return;
            }

            var level = _sceneManager.CurrentLevel;

            using (SaveProfilerMarkers.LevelTargets.Auto())
            {
                // Lets the level write its targets into its own state before it is serialized.
                level.Save();
            }

            using (SaveProfilerMarkers.CopyLevel.Auto())
            {
                // One JSON string deserialized twice gives two independent objects, so later
                // changes to the kept snapshot never reach the copy given to a saved game.
                var json = _jsonSerializer.ToJson((LevelProgress)level, false);
                _serializedLevel = _jsonSerializer.FromJson<LevelProgress>(json);
                _levelCopyForSavedGame = _jsonSerializer.FromJson<LevelProgress>(json);
            }
        }

        /// <summary>
        /// Copies all serialized state to the destination, but gives it the independent level copy
        /// instead of sharing _serializedLevel. The copy is consumed, so a second call without a
        /// new Save falls back to a plain copy.
        /// </summary>
        public void CopyTo(GameProgress destination)
        {
            var serializedLevelForGame = _serializedLevel;
            var serializedLevelCopy = _levelCopyForSavedGame;
            _levelCopyForSavedGame = null;
            // Without both snapshots, everything is copied as is, including whatever
            // _serializedLevel holds.
            if (serializedLevelForGame == null || serializedLevelCopy == null)
            {
                _jsonSerializer.CopyOverwrite(this, destination);
                return;
            }

            // Nulled so the JSON copy leaves the destination's level empty; the finally block
            // restores it even if the copy throws.
            _serializedLevel = null;
            try
            {
                _jsonSerializer.CopyOverwrite(this, destination);
            }
            finally
            {
                _serializedLevel = serializedLevelForGame;
            }

            // The destination takes the separate copy, so the two objects never share one level
            // instance.
            destination._serializedLevel = serializedLevelCopy;
        }

        public void LoadCharacter()
        {
            Character.Current.Load(_serializedCharacter);
        }

        public void Reset()
        {
            var json = _jsonSerializer.ToJson(new GameProgress(), false);
            _jsonSerializer.FromJsonOverwrite(json, this);
            _levelCopyForSavedGame = null;
            ResetLevelProgress(_currentLevel);
        }

        public void OnLevelStarted(string levelName, LoadMode mode)
        {
            _currentLevel = levelName;
            // Clearing this makes LevelToLoad resolve to the level just started, which SaveLevel's
            // equality check depends on.
            LevelToLoad = string.Empty;

            _gameProfile.OnLevelStarted(levelName);

            // Health and armor are restored only when level initialization reports that a save is
            // being loaded.
            if (_gameStateMachine.Get<LevelInitializationState>().IsLoadingSave())
            {
                _sceneManager.CurrentLevel.Player.LoadHealthAndArmor();
            }
        }

        public void OnLevelPassed(ILevelInfo levelInfo)
        {
            // A final level routes to the main menu marker; otherwise NextLevel, which may be
            // empty.
            LevelToLoad = 
                levelInfo.IsFinalLevel ? "Main_Menu" 
                : levelInfo.NextLevel;

            // Only a real, non-empty next level is unlocked; the "Main_Menu" marker never is.
            if (!LevelToLoad.IsNullOrEmpty() && !levelInfo.IsFinalLevel)
            {
                _gameProfile.SetLevelAsAvailable(LevelToLoad);
            }

            _gameProfile.OnLevelPassed(_currentLevel, levelInfo.NewGameDifficulty);
            // Drops the snapshot of the level just passed, so it is not offered again by
            // TryGetSavedLevel.
            ResetLevelProgress(_currentLevel);
        }

        public void OnMainMenuLoaded()
        {
            // Removes the marker once the menu is reached, so the getter falls back to the current
            // level again.
            if (LevelToLoad == "Main_Menu")
            {
                LevelToLoad = string.Empty;
            }
        }

        public void SetData<T>(T data)
        {
            Character.Current.SetData(data);
        }

        public T GetData<T>()
        {
            return Character.Current.GetData<T>();
        }

        #region Saves
        public IDisposable SubscribeOnSave(Action callback)
        {
            // Dispose the returned subscription to stop receiving save notifications.
            return _onSave.Subscribe(_ => callback.Invoke());
        }

        public void Load(SavedGame save)
        {
            if (save == null)
            {
                return;
            }

            var serialized = save.GetSerializedProgress(_jsonSerializer);
            // _levelCopyForSavedGame is not serialized, so it is cleared by hand to avoid handing
            // out a copy from before the load.
            _jsonSerializer.FromJsonOverwrite(serialized, this);
            _levelCopyForSavedGame = null;
        }

        public bool TryGetSavedLevel(string levelName, out LevelProgress savedLevel)
        {
            // Returns the snapshot only if it belongs to the named level; a missing snapshot gives
            // null and false.
            savedLevel = _serializedLevel?.LevelName == levelName
                ? _serializedLevel
                : null;

            return savedLevel != null;
        }

        public void ResetLevelProgress(string levelName)
        {
            // Leaves a snapshot of any other level untouched.
            if (_serializedLevel?.LevelName == levelName)
            {
                _serializedLevel = null;
                _levelCopyForSavedGame = null;
            }
        }

        public void ResetTransientPlayerState()
        {
            // The null-conditional chain tolerates a missing character or ability set.
            var abilities = Character.Current?.Abilities?.Abilities;
            if (abilities != null)
            {
                foreach (var ability in abilities)
                {
                    ability.IsRunning = false;
                    ability.CustomLevel = 0;
                }
            }

            _serializedLevel?.ResetTransientPlayerState();
            // Dropped so the next CopyTo cannot hand out a copy taken before this reset.
            _levelCopyForSavedGame = null;
        }

        #endregion
    }
}
