/*
 * Small survival data types: player level and XP progress, spawn mode, enemy categories, medal
 * tiers, mode states, wave event types, mode types and record flags.
 */
using System;
using UnityEngine;

namespace Survival
{
    public struct PlayerProgressInfo
    {
        public int Level;
        public bool IsMaxLevel;
        public int CurrentXp;
        public int NextLevelXp;
    }
    
    public enum SpawnMode
    {
        Continuous,
        Burst,
    }

    public enum SurvivalEnemyCategory
    {
        None,
        Light,
        Heavy,
        Special,
        Bosses,
    }

    public enum SurvivalMedalTier
    {
        Bronze,
        Silver,
        Gold,
        Platinum,
    }

    public enum SurvivalModeState
    {
        None,
        Prepare,
        Fight,
        LevelUp,
        Result,
        Break,
    }

    public enum SurvivalWaveEventType
    {
        Started,
        Cleared,
        LastEnemies,
        Victory,
    }

    public enum SurvivalModeType
    {
        Classic,
        Waves
    }

    /// <summary>
    /// Serializable struct with one bool per record kind: coins, time, score, final score and
    /// waves.
    /// </summary>
    [Serializable]
    public struct SurvivalRecordFlags {
        public bool Coins;
        public bool Time;
        public bool Score;
        public bool FinalScore;
        public bool Waves;
    }
}
