/*
 * Declares the survival mode at run time: type and config, player progress and stats, reactive
 * state, wave and timers, XP resource, a wave event stream, and actions for player death,
 * character choice, seeded map building and marking pickups or gold coins. Difficulty comes
 * through IDifficultyProvider.
 */
using Characters;
using Gameplay;
using Inventory;
using Progress;
using System;
using UniRx;
using UnityEngine;

namespace Survival
{
    public interface ISurvivalMode : IDifficultyProvider
    {
        bool IsEnabled { get; }
        SurvivalModeType Type { get; set; }
        SurvivalModeConfig Config { get; }
        PlayerProgressInfo ProgressInfo { get; }
        SurvivalModeStats Stats { get; }
        SurvivalModeResult Result { get; }
        IReadOnlyReactiveProperty<SurvivalModeState> State { get; }
        IReadOnlyReactiveProperty<int> CurrentWave { get; }
        IReadOnlyReactiveProperty<float> WaveTime { get; }
        IReadOnlyReactiveProperty<float> StateTime { get; }
        IGameResource XpResource { get; }
        int TotalWaves { get; }
        int EndlessRampWaves { get; }
        int WaveEnemiesLeft { get; }
        float BreakTimeLeft { get; }
        float[] MedalThresholds { get; }
        float MedalValue { get; }
        float GoldDropRate { get; }
        IObservable<SurvivalWaveEvent> WaveEvents { get; }

        void OnPlayerDie();
        /// <summary>
        /// The default null argument leaves the choice of character to the implementation.
        /// </summary>
        void SetCharacter(CharacterType? characterType = null);
        void BuildMap(int seed);
        int MapSeed { get; }
        void HighlightGoldCoin(GameObject coin);

        void MarkPickup(GameObject pickup, float duration, LevelStateTarget.Type icon);
    }
}
