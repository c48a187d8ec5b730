/*
 * Describes one enemy spawn group as an editor asset: its start time, duration, spawn mode and
 * enemy list. It has separate settings blocks for continuous, burst and respawn behaviour. A
 * negative Duration marks the squad as infinite.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Survival
{
    [CreateAssetMenu(fileName = "SurvivalSquad", menuName = "DALDELOR/Survival/SurvivalSquad")]
    public class SurvivalSquad : ScriptableObject
    {
        public float StartTime = 0f;
        public float Duration = 10f;
        public SpawnMode Mode;
        /// <summary>
        /// Zero counts as finite; only negative durations are infinite.
        /// </summary>
        public bool IsInfinite => Duration < 0;
        /// <summary>
        /// All three settings blocks are always created and serialized, whatever Mode is set to.
        /// </summary>
        public ContinuousSpawnSettings Continuous = new ContinuousSpawnSettings();
        public BurstSpawnSettings Burst = new BurstSpawnSettings();
        public RespawnSettings Respawn = new RespawnSettings();
        public List<SurvivalSquadEntry> Enemies = new List<SurvivalSquadEntry>();
    }

    [System.Serializable]
    public class ContinuousSpawnSettings
    {
        public float Interval = 1f;
    }

    [System.Serializable]
    public class BurstSpawnSettings
    {
        public float RandomJitter = 0f;
        public bool Repeat = true;
        public float RepeatInterval = 30f;
    }

    [System.Serializable]
    public class RespawnSettings
    {
        public float DelayJitter = 0f;
        public bool Enabled = true;
        public float Delay = 10f;
    }

    [System.Serializable]
    public class SurvivalSquadEntry
    {
        public PPRHD_EnemyType Type;
        /// <summary>
        /// Each entry defaults to one enemy of its type.
        /// </summary>
        public int Amount = 1;
    }
}
