using System;
using System.Collections.Generic;
using System.Linq;
using AI.Agents;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace EncounterManager
{
    // Usually a wave starts with whole wave spawning enemies
    // Then enemies are present on the scene and all are killed to be considered wave done
    // The LinkToPrev boolean makes some wave entries seem to be spawning stuff to the previous one
    // Use it if you need more wave setups, but with the LinkToPrev enabled do not forget to change
    // spawners accordingly, otherwise enemies will spawn at the same place! WARNING: undefined behaviour
    [Serializable]
    public class Wave
    {
        public int Index;
        public string Id;
        public string Tag;
        public bool LinkToPrev = false;
        public int Amount;
        [EnemyTypePicker(40)] public PPRHD_EnemyType Type;
        public float DelayToSpawn;
        public float EachEnemySpawnDelay;

        public Color Color = Color.black;
        public bool StartNext = true;

        /// <summary>
        /// 100 means every spawned enemy must die; 50 means half.
        /// </summary>
        [Range(0, 100)] public float PercentageDied = 100;

        // Links
        public PPRHD_AI_Group SpawnGroup;

        // State
        private WaveState _state;
        private float _stateTime;

        // Events
        [HideInInspector]
        public UnityEvent OnWaveStart;
        [HideInInspector]
        public UnityEvent OnWaveEnd;
        
        [HideInInspector] public Encounter Parent;
        public bool I_AM_SELECTED = false;

        public static Action<Object, string> UnityEventInspectorWindowOpenCallback { get; set; }

        public void onS()
        {
            // The property path lets the inspector window open this wave's event. Parent must be
            // set and must list this wave.
            UnityEventInspectorWindowOpenCallback?.Invoke(Parent, $"waves.Array.data[{Parent.waves.IndexOf(this)}].OnWaveStart");
        }
        
        public void onE()
        {
            UnityEventInspectorWindowOpenCallback?.Invoke(Parent, $"waves.Array.data[{Parent.waves.IndexOf(this)}].OnWaveEnd");
        }

        // Wave can be completed when all enemies are spawned and all are killed, or when wave is empty
        public bool AllEnemiesSpawned { get; set; }

        // Enemies still waiting to be spawned (staggered spawn queue). Belongs to the Wave, not to the state machine.
        public int PendingSpawns { get; set; }

        public List<IAgent> SpawnedEnemies { get; } = new List<IAgent>();

        public WaveState State
        {
            get => _state;
            set
            {
                _state = value;
                // Any assignment, even of the same state, restarts the timer that delays and empty
                // waves measure.
                _stateTime = 0; // <-- reset
            }
        }

        /// <summary>
        /// Delayed means the delay has elapsed, and Active means the wave is done. Every other
        /// state gives false.
        /// </summary>
        public bool CurrentStateCanBeCompleted
        {
            get
            {
                // Not active / delayed wave
                if (State == WaveState.Delayed)
                {
                    return _stateTime >= DelayToSpawn;
                }

                if (State != WaveState.Active)
                    return false;

                // Wave spawners still spawning
                if (!AllEnemiesSpawned)
                {
                    return false;
                }

                // Empty wave
                if (Type == PPRHD_EnemyType.Empty)
                {
                    // Amount is read as seconds for Empty waves, so Amount 3 completes after more
                    // than 3 s.
                    return _stateTime > Amount; // Amount - wait time in empty wave
                }

                int enemyCount = SpawnedEnemies.Count;

                // One enemy counts once dead or at or below 100 - PercentageDied health;
                // PercentageDied 75 ends at 25 or less. Several count by share dead: 3 of 4 is
                // 75%.
                return enemyCount switch
                {
                    // There is no spawned enemies - way too quick kill or EnableUponDeath, or everything is despawned
                    0 => true,
                    // In case where only one enemy spawned
                    1 => SpawnedEnemies[0].Health is var health && (health.IsDead || health.HealthPercent <= (100 - PercentageDied)),
                    _ => (100f * SpawnedEnemies.Count(e => e.Health.IsDead) / SpawnedEnemies.Count) >= PercentageDied
                };
            }
        }

        /// <summary>
        /// Called by Encounter only for waves at its current index.
        /// </summary>
        public void OnUpdate(float deltaTime) => _stateTime += deltaTime;

        public List<PPRHD_AI_Health> GetSpawnedEnemiesHealths()
        {
            return SpawnedEnemies
                .Select(go => go.Health)
                .ToList();
        }
    }
}
