/*
 * Runs a fight as waves grouped by Index. Each Update ticks every wave of the current group,
 * activating delayed waves and completing active ones once their rules allow. When a whole group
 * is complete, its events fire once and the next Index starts if StartNext is set; otherwise the
 * encounter ends. Enemies spawn all at once, through a coroutine, or through a queue drained at
 * SPAWNS_PER_SECOND whose pending counts are mirrored into each SpawnGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI.Agents;
using Assets.Scripts.Utils;
using Extensions;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using Sigtrap.Relays;
using GarleRix.Scripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;
using Zenject;

namespace EncounterManager
{
    // Main structure holding many Waves.
    public class Encounter : MELDEVO_ScriptingEntity_base, ISerializationCallbackReceiver
    {
        // Rate of staggered spawns per second. The rest of a queued wave is trickled in over subsequent frames
        // instead of spawning all at once.
        private const float SPAWNS_PER_SECOND = 60f;

        [Inject] private IGameGlobal _gameGlobal;
        [Inject] private PPRHD_EnemyManager _enemyManager;
        [Inject] private PPRHD_player_locomotion_rb _playerLocomotionRb;

        public static Action EncounterViewerOpenCallback { get; set; }
        public Relay OnEncounterEndedEvent { get; } = new Relay();
        public Relay<Wave> OnWaveCompletedEvent { get; } = new Relay<Wave>();
        /// <summary>
        /// Several entries can share one Index. OnBeforeSerialize gives a LinkToPrev wave its
        /// predecessor's Index, and Update ticks those waves as one group.
        /// </summary>
        public List<Wave> waves;
        // State
        [HideInInspector] public List<PPRHD_AI_Health> CurrentWaveSpawnedEnemiesHealths = new List<PPRHD_AI_Health>();
        [SerializeField] private int _currentWaveIndex = 0; // Index of the waves currently ticking
        [SerializeField] private bool _isEncounterRunning = false;

        // Public Events
        [SLevelScript(Category = "Encounters")] public UnityEvent OnEncounterEnded;
        /// <summary>
        /// The unlinked wave with this Index switches the music region. The default of -1 matches
        /// no wave, because indices are numbered from 0.
        /// </summary>
        [SerializeField] private int _waveNumberToMusicDrop = -1;
        [SLevelScript(Category = "Encounters")] public UnityEvent<int> OnWaveStarted;
        [SLevelScript(Category = "Encounters")] public UnityEvent<string> OnWaveStartedByTag;
        public UnityEvent<int> OnSpecificWaveStarted;
        public UnityEvent<string> OnSpecificWaveStartedByTag;
        [SLevelScript(Category = "Encounters")] public UnityEvent OnEncounterStarted;
        [SerializeField] private Music _musicToStart;
        [SerializeField] private bool _stopMusicIfEncounterEnded = false;
        [SerializeField] private bool _saveOnEncounterEnded = true;
        [SerializeField] private bool endComboOnEncounterEnded = false;
        public UnityEvent<int> OnSpecificWaveCompleted;
        public UnityEvent<string> OnSpecificWaveCompletedByTag;
        [SLevelScript(Category = "Encounters")] public UnityEvent<int> OnWaveCompleted;
        [SLevelScript(Category = "Encounters")] public UnityEvent<string> OnWaveCompletedByTag;
        
        [SerializeField] private bool _useVFX = true;

        // Set once the current wave group's completion has been dispatched; cleared by StartWave.
        private bool _waveGroupCompletionDispatched;

        /// <summary>
        /// Spawn credit grows by SPAWNS_PER_SECOND each second and one unit is spent per spawn. It
        /// is reset to zero when the queue is empty, so idle time never builds up spawns.
        /// </summary>
        private float _spawnBudget;
        /// <summary>
        /// These waves still have staggered spawns waiting. Only the head wave spawns until its
        /// PendingSpawns reaches zero.
        /// </summary>
        private readonly Queue<Wave> _spawnQueue = new Queue<Wave>();
        
        private void DuplicateLast()
        {
            if (waves != null && waves.Count > 0)
            {
                Wave lastWave = waves[waves.Count - 1];
                Wave newWave = lastWave.CopyUsingJson(); 

                // OnBeforeSerialize rewrites this Index and the Id anyway.
                newWave.Index = lastWave.Index + 1;
                
                // I'm tired of Coloring myself because I mess up and duplicate...
                if (!newWave.LinkToPrev)
                {
                    newWave.Color = RandomUtil.GetRandomColor8();
                }
                
                waves.Add(newWave);
            }
        }
        
        [SLevelScript(Category = "Encounters")]
        public void StartEncounter()
        {
            if (_isEncounterRunning || waves == null || waves.Count == 0)
            {
                Debug.LogWarning("Encounter cannot start: Already running or no waves set.");
                return;
            }

            _isEncounterRunning = true;
            // Wave 0 starts before OnEncounterStarted fires, so its undelayed waves have already
            // spawned a first enemy and raised their start events by then.
            StartWave(0);
            OnEncounterStarted.Invoke();

            if (_musicToStart != Music.None)
            {
                PPRHD_Music.Instance.Play(_musicToStart);
            }
        }

        protected override void Update()
        {
            // This runs before the running check, so queued spawns keep draining after the
            // encounter has ended.
            UpdateSpawnQueue();

            if (!_isEncounterRunning)
            {
                return;
            }

            Wave currentWave = null;

            // A group is done only when waveCompletedCount reaches waveCount. currentWave is the
            // group's first wave in list order.
            int waveCount = 0;
            int waveCompletedCount = 0;
            
            foreach (Wave wave in waves.Where(w => w.Index == _currentWaveIndex))
            {
                waveCount++;

                if (currentWave == null)
                {
                    currentWave = wave;
                }

                // Time is added before the state check, so delay and empty-wave timers include
                // this frame.
                wave.OnUpdate(Time.deltaTime);

                switch (wave.State)
                {
                    case WaveState.Completed:
                        waveCompletedCount++;
                        break;
                    // A delayed wave is activated once _stateTime reaches DelayToSpawn. It is not
                    // counted as completed, so the group cannot finish on this frame.
                    case WaveState.Delayed:
                        if (wave.CurrentStateCanBeCompleted)
                        {
                            ActivateAndSpawnWave(wave);
                        }

                        break;
                    // The wave's own end events fire once here. From the next frame it only counts
                    // under Completed. Active waves that cannot complete yet fall through without
                    // being counted.
                    case WaveState.Active when wave.CurrentStateCanBeCompleted:
                        waveCompletedCount++;
                        wave.State = WaveState.Completed;
                        wave.OnWaveEnd?.Invoke();
                        OnSpecificWaveCompleted.Invoke(wave.Index);
                        OnSpecificWaveCompletedByTag.Invoke(wave.Tag);
                        break;
                }
            }

            // Example: a group of three with two completed gives 3 > 2, so the method returns.
            // Once completion has been dispatched, the flag stops later frames from repeating it,
            // for example while StartNext is off.
            if (waveCount > waveCompletedCount || _waveGroupCompletionDispatched)
            {
                return;
            }

            int nextWaveIndex = _currentWaveIndex + 1;
            Wave nextWave = waves.FirstOrDefault(w => w.Index == nextWaveIndex);

            if (currentWave != null)
            {
                OnWaveCompleted.Invoke(currentWave.Index);
                OnWaveCompletedByTag.Invoke(currentWave.Tag);
                OnWaveCompletedEvent.Dispatch(currentWave);
                _waveGroupCompletionDispatched = true;
            }

            // The encounter ends when there is no next group. It also ends when no wave holds the
            // current Index, since 0 of 0 counts as complete and currentWave is null.
            if (currentWave != null && nextWave != null)
            {
                // With StartNext off, the encounter stays running but idle until StartWave is
                // called from outside.
                if(currentWave.StartNext) 
                    StartWave(nextWaveIndex);
            }
            else
            {
                _isEncounterRunning = false;
                
                OnEncounterEnded.Invoke();
                OnEncounterEndedEvent.Dispatch();

                if (_stopMusicIfEncounterEnded)
                {
                    PPRHD_Music.Instance.Stop();
                }

                if (endComboOnEncounterEnded)
                {
                    PPRHD_ComboMeter.Instance.ManualStopCombo();
                }
                
                // The save is skipped if the player is dead, and it is named after this GameObject
                // with an "_ended" suffix.
                if (_saveOnEncounterEnded && !_playerLocomotionRb.Health.IsDead)
                {
                    _gameGlobal.AutoSave(gameObject.name + "_ended");
                }
            }
        }

        /// <summary>
        /// Starts the whole group of the first wave with a matching Tag. An unknown tag only logs
        /// an error.
        /// </summary>
        public void StartWave(string tag)
        {
            Wave wave = waves.FirstOrDefault(w => w.Tag == tag);
            if (wave == null)
            {
                Debug.LogError($"Wave with tag {tag} not found.");
                return;
            }

            StartWave(wave.Index);
        }

        public void StartWave(int index)
        {
            // These are set even when no wave holds this Index, and a running encounter then ends
            // on its next Update.
            _currentWaveIndex = index;
            _waveGroupCompletionDispatched = false;

            Wave[] wavesToStart = waves.Where(w => w.Index == index).ToArray();

            if (wavesToStart.Length == 0)
            {
                return;
            }

            foreach (Wave wave in wavesToStart)
            {
                // Assigning State resets the wave's timer, so DelayToSpawn is counted from this
                // call.
                if (wave.DelayToSpawn > 0)
                {
                    wave.State = WaveState.Delayed;
                }
                else
                {
                    ActivateAndSpawnWave(wave);
                }
            }
        }

        private void ActivateAndSpawnWave(Wave wave)
        {
            wave.State = WaveState.Active;
            // Clearing AllEnemiesSpawned keeps the wave from completing until spawning finishes.
            wave.AllEnemiesSpawned = false;

            // Placeholder / Empty wave - no spawning needed.
            if (wave.Type == PPRHD_EnemyType.Empty)
            {
                // An Empty wave spawns nothing, and its completion treats Amount as the number of
                // seconds to wait.
                wave.AllEnemiesSpawned = true;
                return;
            }

            CurrentWaveSpawnedEnemiesHealths = new List<PPRHD_AI_Health>();

            // A coroutine needs an active, enabled component. Otherwise QueueEnemiesSpawn spawns
            // everything at once.
            if (wave.EachEnemySpawnDelay > 0f && isActiveAndEnabled)
            {
                StartCoroutine(SpawnEnemiesWithDelay(wave));
            }
            else
            {
                QueueEnemiesSpawn(wave);
            }

            // Per-wave start events fire for every activated wave. Group start events, OnWaveStart
            // and the music drop fire only for a wave not linked to a previous one.
            OnSpecificWaveStarted.Invoke(wave.Index);
            OnSpecificWaveStartedByTag.Invoke(wave.Tag);

            if (!wave.LinkToPrev)
            {
                OnWaveStarted.Invoke(wave.Index);
                OnWaveStartedByTag.Invoke(wave.Tag);
                wave.OnWaveStart?.Invoke();

                if (wave.Index == _waveNumberToMusicDrop)
                {
                    PPRHD_Music.Instance.UpdateRegionParam(GameMusic.Region.SLOW1);
                }
            }
        }

        private void SpawnAllEnemiesAtOnce(Wave wave)
        {
            for (int i = 0; i < wave.Amount; i++)
            {
                SpawnSingleEnemy(wave);
            }

            wave.AllEnemiesSpawned = true;
        }

        /// <summary>
        /// Example: Amount 5 adds 4 to PendingSpawns, reserves 4 on the SpawnGroup, enqueues the
        /// wave and spawns the first enemy now, leaving the queue to spawn the other 4. Amount 1
        /// leaves PendingSpawns at 0, so the wave is done after this one spawn.
        /// </summary>
        private void QueueEnemiesSpawn(Wave wave)
        {
            // Update does not run on a disabled component, so the queue would not drain and the
            // whole wave is spawned here instead.
            if (!isActiveAndEnabled)
            {
                wave.AllEnemiesSpawned = true;
                SpawnAllEnemiesAtOnce(wave);
                return;
            }

            if (wave.Amount <= 0)
            {
                wave.AllEnemiesSpawned = true;
                return;
            }

            // Reserve now so the spawn group knows this wave still has enemies coming
            wave.PendingSpawns += wave.Amount - 1;
            if (wave.PendingSpawns <= 0)
            {
                // Nothing left to queue
                wave.PendingSpawns = 0;
                wave.AllEnemiesSpawned = true;
            }
            else
            {
                ReserveSpawns(wave, wave.Amount - 1);

                // A wave queued again is not enqueued twice. Its pending counts add up instead.
                if (!_spawnQueue.Contains(wave))
                {
                    _spawnQueue.Enqueue(wave);
                }
            }

            // Spawn first enemy this frame - wave recognized
            SpawnSingleEnemy(wave);
        }

        /// <summary>
        /// Tells the SpawnGroup that enemies are still coming. A wave with no group is skipped.
        /// </summary>
        private static void ReserveSpawns(Wave wave, int count)
        {
            if (wave.SpawnGroup != null)
            {
                wave.SpawnGroup.AddPendingSpawns(count);
            }
        }

        private static void ReleaseSpawns(Wave wave, int count)
        {
            if (wave.SpawnGroup != null)
            {
                wave.SpawnGroup.RemovePendingSpawns(count);
            }
        }

        /// <summary>
        /// Returns the reservations of queued waves while the queue cannot drain, and OnEnable
        /// reserves the same counts again. Nothing is released while the scene is unloading.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            // Release any still-pending reservations, unless the scene is unloading.
            if (!gameObject.scene.isLoaded)
            {
                return;
            }

            foreach (Wave wave in _spawnQueue)
            {
                ReleaseSpawns(wave, wave.PendingSpawns);
            }
        }

        protected virtual void OnEnable()
        {
            // Re-reserves spawns for the waves still sitting in the queue.
            foreach (Wave wave in _spawnQueue)
            {
                ReserveSpawns(wave, wave.PendingSpawns);
            }
        }

        /// <summary>
        /// Example at 60 per second: a 0.05 s frame adds 3 credits and spawns 3 enemies. A 0.01 s
        /// frame adds 0.6, spawns none and carries that credit to the next frame.
        /// </summary>
        private void UpdateSpawnQueue()
        {
            if (_spawnQueue.Count == 0)
            {
                _spawnBudget = 0f;
                return;
            }

            _spawnBudget += Time.deltaTime * SPAWNS_PER_SECOND;

            while (_spawnBudget >= 1f && _spawnQueue.Count > 0)
            {
                _spawnBudget -= 1f;

                Wave wave = _spawnQueue.Peek();
                // The count drops before spawning, so a wave that reaches zero is dequeued and
                // marked done in the same pass that spawns its last enemy.
                wave.PendingSpawns--;

                if (wave.PendingSpawns <= 0)
                {
                    wave.PendingSpawns = 0;
                    wave.AllEnemiesSpawned = true;
                    _spawnQueue.Dequeue();
                }

                try
                {
                    SpawnSingleEnemy(wave);
                }
                finally
                {
                    // One reservation is released on each pass, even if spawning throws, which
                    // keeps the group's count in step with PendingSpawns.
                    ReleaseSpawns(wave, 1);
                }
            }
        }

        /// <summary>
        /// Example: Amount 3 with a 0.5 s delay spawns at 0, 0.5 and 1.0 s. AllEnemiesSpawned is
        /// set only after the last spawn, with no wait after it.
        /// </summary>
        private IEnumerator SpawnEnemiesWithDelay(Wave wave)
        {
            for (int i = 0; i < wave.Amount; i++)
            {
                SpawnSingleEnemy(wave);

                if (i < wave.Amount - 1)
                {
                    yield return new WaitForSeconds(wave.EachEnemySpawnDelay);
                }
            }

            wave.AllEnemiesSpawned = true;
        }

        private void SpawnSingleEnemy(Wave wave)
        {
            float stationaryRadius = _enemyManager.GetStationaryRadius(wave.Type);
            
            // Types with a positive stationary radius take a free spawner for that radius, and
            // other types take a random spawner.
            PPRHD_AI_Spawner spawner = stationaryRadius > 0f
                ? wave.SpawnGroup.GetFreeSpawner(stationaryRadius)
                : wave.SpawnGroup.RandomSpawner;
            
            // Without a spawner the enemy is skipped, but callers still count it as spawned.
            if (spawner == null)
            {
                Debug.LogError($"Wave {wave.Index} has no spawners.");
                return;
            }

            PPRHD_AI_Spawner.PPRHD_AI_SpawnState spawnState = PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Chase;
            if (wave.Type == PPRHD_EnemyType.SpawnPool)
            {
                spawnState = PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Idle;
            }

            Transform target = PPRHD_player_locomotion_rb.Instance.transform;
            List<IAgent> spawned = spawner.SpawnEnemies(wave.Type, 1, false,
                spawnState, 0f, null, 0f,
                target, false, false);

            if (spawned.Count > 0)
            {
                if (_useVFX)
                {
                    PPRHD_VFX_tools.SpawnEnemySpawnVfx(spawned[0]);
                }

                // Only enemies that actually spawned are recorded, so SpawnedEnemies can end up
                // smaller than Amount.
                wave.SpawnedEnemies.AddRange(spawned);
            }

            CurrentWaveSpawnedEnemiesHealths = wave.GetSpawnedEnemiesHealths();
        }

        #region ISerializationCallbackReceiver

        /// <summary>
        /// Renumbers the waves in list order. An unlinked wave takes the next Index, with an Id
        /// equal to it. A linked wave copies its predecessor's Index and Color and gets a sub-Id.
        /// Example: [A, B linked, C linked, D] gives Ids 0, 0_2, 0_3 and 1.
        /// </summary>
        public void OnBeforeSerialize()
        {
            if (waves == null || waves.Count == 0)
                return;

            int index = 0;
            Wave prevWave = null;
            int nextWaveIndex = 0;
            for (var i = 0; i < waves.Count; i++)
            {
                var wave = waves[i];

                if (wave.LinkToPrev)
                {
                    // A linked first wave is unlinked, and because prevWave is still null it is
                    // then numbered as an ordinary wave.
                    if (i == 0)
                    {
                        Debug.LogError("First wave cannot be linked to previous wave.");
                        wave.LinkToPrev = false;
                    }

                    if (prevWave != null)
                    {
                        wave.Index = prevWave.Index;
                        wave.Id = $"{prevWave.Index}_{++nextWaveIndex + 1}";
                        wave.Color = prevWave.Color;
                        continue;
                    }
                }

                wave.Index = index++;
                wave.Id = wave.Index.ToString();
                prevWave = wave;
                nextWaveIndex = 0;
                
                if (wave.Color == Color.clear)
                {
                    wave.Color = RandomUtil.GetRandomColor8(); // random color for debug inspector style
                }
            }
        }

        public void OnAfterDeserialize()
        {
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor.
        /// </summary>
        private void Reset()
        {
            Color = RandomUtil.GetRandomColor8();
        }

        public Color Color = Color.red;

        #endregion
    }
}
