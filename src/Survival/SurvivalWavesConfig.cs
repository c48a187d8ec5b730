/*
 * Holds the wave settings for a survival run: spawn timing and pacing, a limit on live enemies
 * that ramps across the waves, medal thresholds, and a choice between a hand-made Waves list and
 * random generation through SurvivalWaveRandomConfig. IsRandom, IsEndless and WaveCount derive the
 * run length from that choice, and a random wave count of zero makes the run endless.
 */
namespace Survival
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(fileName = "SurvivalWavesConfig", menuName = "DALDELOR/Survival/SurvivalWavesConfig")]
    public class SurvivalWavesConfig : ScriptableObject
    {
        [Tooltip("Пауза перед первой волной (сек). 0 = первая волна стартует сразу.")]
        public float FirstWaveDelay = 3f;
        [Tooltip("Пауза между волнами (сек). 0 = следующая волна стартует сразу после зачистки.")]
        public float BreakDuration = 10f;
        [Tooltip("Вся волна спавнится сразу на старте, интервал и лимит живых тогда не действуют.")]
        public bool SpawnWholeWave = true;
        [Tooltip("Враги волны идут со всех сторон: спавнеры делятся на секторы вокруг игрока, и волна раскладывается по ним поровну. Выкл = как в классике, из спавнеров в кадре камеры.")]
        public bool SpawnFromAllSides = true;
        [Tooltip("Один враг каждые N секунд. Не действует при SpawnWholeWave.")]
        public float SpawnInterval = 1f;
        [Tooltip("Сколько врагов волны может быть живо одновременно на первой волне. 0 = без лимита. Не действует при SpawnWholeWave.")]
        public int MaxAliveEnemies = 20;
        [Tooltip("Лимит живых на последней волне, между ними линейно. В бесконечном на последней волне разгона сложности. 0 = как на первой. Не действует при SpawnWholeWave.")]
        public int MaxAliveEnemiesLastWave = 0;
        [Tooltip("Когда все заспавнены и живых осталось столько или меньше, на них вешаются маркеры. 0 = выкл.")]
        public int MarkLastEnemiesCount = 3;

        public int GetMaxAliveEnemies(int waveNumber)
        {
            // A non-positive first-wave limit means no limit and is returned as 0.
            if (MaxAliveEnemies <= 0)
                return 0;
            // Endless runs have no last wave, so the ramp length from
            // SurvivalWaveGenerator.RampLength stands in as the end of the interpolation.
            var last = IsEndless ? SurvivalWaveGenerator.RampLength(RandomConfig, this, 0) : WaveCount;
            // Skipping the lerp when there is one wave or fewer also avoids dividing by zero in
            // the next step.
            if (MaxAliveEnemiesLastWave <= 0 || last <= 1)
                return MaxAliveEnemies;
            // Waves past the last one are clamped to the final limit: with 20 and 40 over 11
            // waves, wave 6 gives progress 0.5 and a limit of 30.
            var progress = Mathf.Clamp01((float)(waveNumber - 1) / (last - 1));
            return Mathf.RoundToInt(Mathf.Lerp(MaxAliveEnemies, MaxAliveEnemiesLastWave, progress));
        }

        [Space]
        [Tooltip("Волны каждого забега генерируются случайно по Random Config, список Waves тогда не используется")]
        public bool UseRandomWaves;

        [Tooltip("Правила случайных волн: min max, From Wave и сложность врагов")]
        public SurvivalWaveRandomConfig RandomConfig;

        [Tooltip("Сколько случайных волн в забеге, после последней победа. 0 = бесконечно, волны идут пока игрок жив")]
        public int RandomWaveCount;

        /// <summary>
        /// Random generation needs both the flag and an assigned RandomConfig; without the config,
        /// the Waves list is used.
        /// </summary>
        public bool IsRandom => UseRandomWaves && RandomConfig != null;
        public bool IsEndless => IsRandom && RandomWaveCount <= 0;

        /// <summary>
        /// Endless random runs report 0 waves.
        /// </summary>
        public int WaveCount => IsRandom ? Mathf.Max(0, RandomWaveCount) : Waves.Count;

        [Space]
        public List<SurvivalWave> Waves = new();
        [Space]
        public SurvivalWaveMedalThresholds MedalTiers = new();
    }

    [Serializable]
    public class SurvivalWaveMedalThresholds
    {
        public int Bronze = 5;
        public int Silver = 10;
        public int Gold = 15;
        public int Platinum = 20;

        /// <summary>
        /// Builds a new array on every access, ordered Bronze, Silver, Gold, Platinum.
        /// </summary>
        public float[] Thresholds => new[]
        {
            (float)Bronze,
            (float)Silver,
            (float)Gold,
            (float)Platinum
        };
    }
}
