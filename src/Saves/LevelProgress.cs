/*
 * Keeps the saved state of one level and moves it between the live scene and the save data. Scene
 * objects carrying ToBeSaved report being enabled, disabled or destroyed through the OnToBeSaved
 * callbacks. Those callbacks keep the serialized lists of disabled, destroyed and runtime-spawned
 * GUIDs up to date, while _currentTargets tracks the live instances. Save captures stats, music,
 * level states, the level script, difficulty, the player and each live target into serialized
 * fields. TryLoadFromSave overwrites those fields from the stored level and replays them in a
 * fixed order. Injection through Construct registers the instance as the scene manager's current
 * level, and Dispose clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using Gameplay;
using Player;
using Progress;
using GarleRix.Scripting;
using Scenes;
using Storage;
using UnityEngine;
using Zenject;

namespace Saves
{
    /// <summary>
    /// Fields marked SerializeField are the persisted state that the JSON serializer round-trips,
    /// while the [Inject] fields are filled by Zenject.
    /// </summary>
    [Serializable]
    public class LevelProgress : ILevelProgress, IDisposable
    {
        public bool IsSpawningTargetsOnLoad => _isSpawningTargetsOnLoad;

        public string LevelName => levelName;
        public ILevelInfo Info => _levelInfo;
        public LevelStats LevelStats => _levelStats;
        /// <summary>
        /// The global stats are looked up from the profile by level name on every access and are
        /// not cached.
        /// </summary>
        public GlobalLevelStats GlobalLevelStats => _gameProfile.GetGlobalLevelStats(levelName);
        public IPlayer Player => _player;
        public int SerializedDifficulty => _serializedDifficulty;

        /// <summary>
        /// Construct needs _sceneManager and _gameProfile, so it can only run after these are
        /// injected.
        /// </summary>
        [Inject] private IGameProgress _gameProgress;
        [Inject] private IGameProfile _gameProfile;
        [Inject] private IGameMusic _gameMusic;
        [Inject] private ISceneManager _sceneManager;
        [Inject] private IJsonSerializer _jsonSerializer;
        [Inject] private IPlayer _player;
        [Inject] private IPlayerCamera _playerCamera;
        [Inject] private IToBeSavedContainer _toBeSavedContainer;
        [Inject] private ILevelStates _levelStates;
        [Inject] private DiContainer _diContainer;
        [Inject] private ILevelInfo _levelInfo;
        [Inject] private IMapManager _mapManager;

        /// <summary>
        /// disabled and destroyed hold GUIDs, and spawned pairs the GUID of a runtime-created
        /// object with its container prefab id so SpawnTargets can re-create it on load.
        /// </summary>
        [SerializeField] private string levelName;
        [SerializeField] private List<string> disabled = new List<string>();
        [SerializeField] private List<string> destroyed = new List<string>();
        [SerializeField] private List<SpawnedInfo> spawned = new List<SpawnedInfo>();
        [SerializeField] private int _serializedDifficulty;
        [SerializeField] private IPlayer.Serialized serializedPlayer;
        [SerializeField] private GameMusic.State _musicState;
        [SerializeField] private Gameplay.LevelStates.Saved _states;
        [SerializeField] private List<SavedTargetData> savedTargets = new List<SavedTargetData>();
        [SerializeField] private Progress.LevelStats _levelStats;
        [SerializeField] private SLevelScriptState _levelScript = new SLevelScriptState();

        /// <summary>
        /// These lists hold live scene references and are filled as objects report in, so they
        /// start empty for every instance.
        /// </summary>
        private readonly List<ToBeSaved> _currentTargets = new List<ToBeSaved>();
        private readonly List<IdentifiedObject> _currentObjects = new List<IdentifiedObject>();
        /// <summary>
        /// DestroyedTargetData is one shared instance, and LoadTargets passes it to every target
        /// whose GUID is listed as destroyed.
        /// </summary>
        private static SavedTargetData DisabledTargetData { get; } = new SavedTargetData(SaveTargetState.Disabled);
        private static SavedTargetData DestroyedTargetData { get; } = new SavedTargetData(SaveTargetState.Destroyed);

        /// <summary>
        /// This is true only while SpawnTargets runs, so OnToBeSavedEnabled does not record the
        /// re-created objects as new spawns.
        /// </summary>
        private bool _isSpawningTargetsOnLoad;
        /// <summary>
        /// This is non-null only during the target step of Save, and IsActualSavable then answers
        /// from this snapshot instead of scanning the lists.
        /// </summary>
        private HashSet<string> _actualGuidsDuringSave;

        /// <summary>
        /// Creates fresh per-run stats for the name, and services arrive later through injection.
        /// </summary>
        public LevelProgress(string levelName)
        {
            this.levelName = levelName;
            _levelStats = new LevelStats(levelName);
        }

        /// <summary>
        /// Runs after Zenject has injected the fields; it registers this level with the scene
        /// manager, then seeds the run stats from the global ones.
        /// </summary>
        [Inject]
        private void Construct()
        {
            _sceneManager.CurrentLevel = this;
            LoadGlobalLevelStats();
        }

        /// <summary>
        /// Copies the global stats into the run stats first, so that ResetOnLevelStart then clears
        /// only what belongs to a single run.
        /// </summary>
        private void LoadGlobalLevelStats()
        {
            _levelStats.CopyFrom(GlobalLevelStats);
            _levelStats.ResetOnLevelStart();
        }

        /// <summary>
        /// This is the reverse of LoadGlobalLevelStats: run stats overwrite the global ones, and
        /// the profile is saved immediately.
        /// </summary>
        public void ApplyGlobalLevelStats()
        {
            GlobalLevelStats.CopyFrom(_levelStats);
            _gameProfile.Save();
        }

        public void OnLevelStarted()
        {
            // A negative CurrentStateIndex is taken to mean that no state has been applied yet, so
            // the level states are loaded with null saved data.
            if (_levelStates.CurrentStateIndex.Value < 0)
            {
                _levelStates.Load(null);
            }
        }

        public void Dispose()
        {
            _sceneManager.CurrentLevel = null;
        }
        
        /// <summary>
        /// An object without a GUID that is enabled outside a load counts as a runtime spawn. If
        /// its name maps to a container id, it gets a new GUID and is recorded in spawned so the
        /// next load re-creates it. A name without an id returns early, and such an object is never
        /// tracked. Every other path tracks the target and removes its GUID from disabled.
        /// </summary>
        public void OnToBeSavedEnabled(ToBeSaved toBeSaved)
        {
            if (toBeSaved.Guid.IsNullOrEmpty() && !_isSpawningTargetsOnLoad)
            {
                if (!_toBeSavedContainer.TryGetId(toBeSaved.name, out int id))
                {
                    return;
                }

                _toBeSavedContainer.TryGetPrefab(id, out ToBeSaved prefab);
                var newGuid = toBeSaved.GenerateNewGuid();

                spawned.Add(new SpawnedInfo
                {
                    Guid = newGuid,
                    Id = id
                });
            }

            _currentTargets.AddIfNotContains(toBeSaved);
            disabled.RemoveIfContains(toBeSaved.Guid);
        }

        /// <summary>
        /// Objects without a GUID are ignored; a disabled target stays in _currentTargets so it is
        /// still saved.
        /// </summary>
        public void OnToBeSavedDisabled(ToBeSaved toBeSaved)
        {
            if (toBeSaved.Guid.IsNullOrEmpty())
            {
                return;
            }

            _currentTargets.AddIfNotContains(toBeSaved);
            disabled.AddIfNotContains(toBeSaved.Guid);
        }

        /// <summary>
        /// The GUID moves out of disabled and spawned and into destroyed, so a load neither
        /// re-creates the object nor treats it as alive.
        /// </summary>
        public void OnToBeSavedDestroy(ToBeSaved toBeSaved)
        {
            if (toBeSaved.Guid.IsNullOrEmpty())
            {
                return;
            }

            _currentTargets.RemoveIfContains(toBeSaved);
            disabled.RemoveIfContains(toBeSaved.Guid);
            spawned.RemoveAll(s => s.Guid == toBeSaved.Guid);
            destroyed.Add(toBeSaved.Guid);
        }

        /// <summary>
        /// AddIfNotContains stops the same object from being registered twice.
        /// </summary>
        public void RegisterObject(IdentifiedObject identifiedObject)
        {
            _currentObjects.AddIfNotContains(identifiedObject);
        }

        public void UnregisterIdentifiedObject(string guid)
        {
            if (TryGetObjectIndex(guid, out int index))
            {
                _currentObjects.RemoveAt(index);
            }
        }

        public bool TryGetObject(string guid, out IdentifiedObject identifiedObject)
        {
            identifiedObject = TryGetObjectIndex(guid, out int index)
                ? _currentObjects[index]
                : null;

            return identifiedObject != null;
        }

        /// <summary>
        /// A linear search that skips null entries, which includes Unity objects that have been
        /// destroyed; index is -1 when nothing matches.
        /// </summary>
        public bool TryGetObjectIndex(string guid, out int index)
        {
            for (var i = 0; i < _currentObjects.Count; i++)
            {
                var identifiedObject = _currentObjects[i];
                if (identifiedObject == null || identifiedObject.Guid != guid)
                {
                    continue;
                }

                index = i;
                return true;
            }

            index = -1;
            return false;
        }

        /// <summary>
        /// The stars are set on the run stats before the profile receives them.
        /// </summary>
        public void OnWin(LevelRank rank)
        {
            _levelStats.SetStars(rank.Stars);
            _gameProfile.SetLevelStatsOnVictory(_levelStats);
        }

        /// <summary>
        /// Returns without changes when the profile has no save for this level name.
        /// </summary>
        public void TryLoadFromSave()
        {
            if (!_gameProgress.TryGetSavedLevel(levelName, out var savedLevel))
            {
                return;
            }
            
            // From here on, this instance's serialized fields hold the saved values that the steps
            // below apply.
            _jsonSerializer.CopyOverwrite(savedLevel, this);

            _player.Load(serializedPlayer);

            SLevelScript levelScript = SLevelScript.Main;
            // BeginRestore runs before targets are spawned and loaded, and FinishRestore runs only
            // after spawners are notified. When there is no Main script or BeginRestore returns
            // false, FinishRestore is skipped.
            bool levelScriptStateApplied = levelScript != null && levelScript.BeginRestore(_levelScript);

            SpawnTargets();
            LoadTargets();
            NotifySpawnersAfterLoad();

            if (levelScriptStateApplied)
                levelScript.FinishRestore();

            // Level states and music are applied last, after every target has its saved data.
            _levelStates.Load(_states);
            _gameMusic.Load(_musicState);
        }

        /// <summary>
        /// Runs after LoadTargets so each spawner is notified with its target's data already
        /// loaded; null entries are skipped.
        /// </summary>
        private void NotifySpawnersAfterLoad()
        {
            for (int i = 0; i < _currentTargets.Count; i++)
            {
                ToBeSaved target = _currentTargets[i];
                if (target == null)
                    continue;

                if (target.TryGetComponent(out PPRHD_AI_Spawner spawner))
                {
                    spawner.NotifyLoadedFromSave();
                }
            }
        }

        /// <summary>
        /// Converts the rounded stored position and rotation back to float vectors for the player
        /// and camera.
        /// </summary>
        public void Load(SharedCameraPosition sharedCameraPosition)
        {
            _player.SetInitialPosition(sharedCameraPosition.Position.FromRoundedPosition());
            _playerCamera.Rotation = sharedCameraPosition.Rotation.ToFloatVector();
        }

        /// <summary>
        /// Returns the T component of the first live target with this GUID that is not listed as
        /// destroyed, or null.
        /// </summary>
        public T GetSavable<T>(string guid) where T : class
        {
            foreach (var target in _currentTargets)
            {
                if (target.Guid != guid || destroyed.Contains(target.Guid))
                {
                    continue;
                }

                if (target.TryGetComponent(out T savable))
                {
                    return savable;
                }
            }

            return null;
        }

        public IEnumerable<T> GetSavables<T>(IEnumerable<string> guids) where T : class
        {
            // GUIDs that match no target yield null, so the output keeps the same length and order
            // as the input.
            return guids.Select(GetSavable<T>);
        }

        public IEnumerable<string> FilterActualSavables(IEnumerable<string> guids)
        {
            // Deferred LINQ, so the filter sees the state at the moment of enumeration, not at the
            // moment of the call.
            return guids.Where(IsActualSavable);
        }

        /// <summary>
        /// Outside a save, a GUID is actual only if it is tracked and not destroyed. For example, a
        /// GUID present in _currentTargets and also in destroyed returns false.
        /// </summary>
        private bool IsActualSavable(string guid)
        {
            if (_actualGuidsDuringSave != null)
            {
                return _actualGuidsDuringSave.Contains(guid);
            }

            return !destroyed.Contains(guid)
                   && _currentTargets.Exists(t => t.Guid == guid);
        }

        private HashSet<string> CollectActualGuids()
        {
            var actualGuids = new HashSet<string>();
            foreach (var target in _currentTargets)
            {
                // ReferenceEquals skips only real null references, so destroyed Unity objects
                // still add their GUID; ExceptWith then removes destroyed GUIDs.
                if (ReferenceEquals(target, null))
                {
                    continue;
                }

                actualGuids.Add(target.Guid);
            }

            actualGuids.ExceptWith(destroyed);
            return actualGuids;
        }

        /// <summary>
        /// Maps each target to its GUID and keeps each actual GUID once, in input order.
        /// </summary>
        public List<string> FilterActualSavables<T>(IEnumerable<T> targets)
        {
            var savables = new List<string>();
            foreach (var savable in targets)
            {
                var guid = GetSavableGuidIfActual(savable);
                if (IsActualSavable(guid) && !savables.Contains(guid))
                {
                    savables.Add(guid);
                }
            }

            return savables;
        }

        /// <summary>
        /// Accepts either a Component or a GameObject, using the GameObject's transform as the
        /// component to search.
        /// </summary>
        public string GetSavableGuidIfActual<T>(T target)
        {
            Component component = target as Component;
            if (component == null)
            {
                GameObject gameObject = target as GameObject;
                component = gameObject != null ? gameObject.transform : null;
            }

            // Returns "" when there is no component, no ToBeSaved, or the GUID is not actual.
            if (component == null || !component.TryGetComponent(out ToBeSaved toBeSaved) || !IsActualSavable(toBeSaved.Guid))
            {
                return "";
            }

            return toBeSaved.Guid;
        }

        /// <summary>
        /// Each spawned record whose id still has a prefab is instantiated through the DiContainer
        /// so it is injected. It is placed at the saved position and rotation when its saved data
        /// has them, otherwise at the prefab defaults, and is then given its recorded GUID. Records
        /// without a prefab are skipped but stay in spawned.
        /// </summary>
        private void SpawnTargets()
        {
            _isSpawningTargetsOnLoad = true;

            foreach (var spawnedInfo in spawned)
            {
                if (_toBeSavedContainer.TryGetPrefab(spawnedInfo.Id, out ToBeSaved prefab))
                {
                    SavedTargetData spawnedData = savedTargets.Find(s => s.Guid == spawnedInfo.Guid);
                    if (ToBeSaved.TryGetSavedOrientation(
                            _jsonSerializer,
                            spawnedData?.Data,
                            out var position,
                            out var rotation))
                    {
                        _diContainer
                            .InstantiatePrefabForComponent<ToBeSaved>(prefab, position, rotation, null)
                            .SetGuid(spawnedInfo.Guid);
                    }
                    else
                    {
                        _diContainer.InstantiatePrefabForComponent<ToBeSaved>(prefab).SetGuid(spawnedInfo.Guid);
                    }
                }
            }

            _isSpawningTargetsOnLoad = false;
        }

        private void LoadTargets()
        {
            // Runs from the end, so the index stays valid if loading a target removes it from
            // _currentTargets.
            for (var i = _currentTargets.Count - 1; i >= 0; i--)
            {
                ToBeSaved target = _currentTargets[i];
                if (destroyed.Contains(target.Guid))
                {
                    target.Load(DestroyedTargetData);
                    continue;
                }

                // savedData is null when the target had nothing saved, and it is still passed to
                // Load.
                SavedTargetData savedData = savedTargets.Find(s => s.Guid == target.Guid);
                // A disabled target is deactivated before its data is loaded.
                if (disabled.Contains(target.Guid))
                {
                    target.Deactivate();
                }

                target.Load(savedData);
            }
        }

        public void Save()
        {
            // GlobalLevelStats.MergeCollectibles folds this run's collectibles into the global
            // stats as part of every save.
            using (SaveProfilerMarkers.GlobalStats.Auto())
            {
                GlobalLevelStats.MergeCollectibles(_levelStats);
            }

            using (SaveProfilerMarkers.Music.Auto())
            {
                _musicState = _gameMusic.Save();
            }

            using (SaveProfilerMarkers.LevelStates.Auto())
            {
                _states = _levelStates.Save();
            }

            // When there is no Main script, an empty state is stored in its place.
            _levelScript = SLevelScript.Main?.Capture() ?? new SLevelScriptState();

            _serializedDifficulty = _levelInfo.NewGameDifficulty;

            using (SaveProfilerMarkers.Player.Auto())
            {
                serializedPlayer = _player.Save();
            }

            using (SaveProfilerMarkers.Targets.Auto())
            {
                // The snapshot is taken before any target's Save runs, so IsActualSavable answers
                // from one consistent set throughout. The finally block clears it even if a target
                // throws, and null targets and null results are dropped.
                _actualGuidsDuringSave = CollectActualGuids();
                try
                {
                    savedTargets = _currentTargets
                        .Where(t => t != null)
                        .Select(t => t.Save())
                        .Where(s => s != null)
                        .ToList();
                }
                finally
                {
                    _actualGuidsDuringSave = null;
                }
            }
        }

        /// <summary>
        /// Changes only the stored player snapshot, and does nothing before the first save or load
        /// has filled it.
        /// </summary>
        public void ResetTransientPlayerState()
        {
            if (serializedPlayer != null)
            {
                serializedPlayer.IsCrouching = false;
            }
        }
    }
}
