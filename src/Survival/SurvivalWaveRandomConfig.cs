/*
 * Holds the tunable rules that random survival waves are built from: a difficulty budget that
 * ramps from first to last wave along a curve, a rhythm of boss and breather waves, a cap on
 * distinct enemy types, leader shares, limits on shielded enemies, and per-type and forced enemy
 * entries. Difficulty is counted in percent per enemy, so 100 is one ordinary enemy. Wave-number
 * predicates build on each other: breather checks call the boss check, and both the after-breather
 * check and the rhythm scale call the breather check. OnValidate clamps the values entered in the
 * inspector into the ranges these helpers assume.
 */
namespace Survival
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(fileName = "SurvivalWaveRandomConfig", menuName = "DALDELOR/Survival/SurvivalWaveRandomConfig")]
    public class SurvivalWaveRandomConfig : ScriptableObject
    {
        [Tooltip("Сложность первой волны: сумма Difficulty % всех врагов волны. 1200% = двенадцать врагов по 100%")]
        public int FirstWaveDifficulty = 1200;

        [Tooltip("Сложность волны в конце рампы, между ними по кривой")]
        public int LastWaveDifficulty = 15000;

        [Tooltip("Как растёт сложность. X = прогресс рампы от первой волны (0) до последней (1), Y = доля пути от First до Last. Прямая = линейно, Y выше 1 = сложнее Last")]
        public AnimationCurve DifficultyCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [Tooltip("За сколько волн сложность доходит до максимума. 0 = по числу волн или порогу Platinum")]
        public int RampWaves = 0;

        [Tooltip("Случайный разброс сложности волны в процентах")]
        [Range(0, 50)] public int DifficultyJitterPercent = 10;

        [Tooltip("Один босс на каждой N волне из тех чей From Wave уже наступил. Босс идёт поверх бюджета волны. 0 = без боссов")]
        public int BossEveryWaves = 10;

        [Tooltip("Каждая N волна передышка: маленький бюджет и мало типов. На босс-волне передышки нет. 0 = без передышек")]
        public int BreatherEveryWaves = 6;

        [Tooltip("Бюджет передышки в процентах от обычного")]
        [Range(10, 100)] public int BreatherDifficultyPercent = 40;

        [Tooltip("Сколько разных типов максимум в передышке. Боссы и Forced не считаются")]
        public int BreatherMaxTypes = 2;

        [Tooltip("Лидер передышки из Heavy в пределах своего Max: пара тяжёлых вместо толпы")]
        public bool BreatherHeavyLead = true;

        [Tooltip("Бюджет волны сразу после передышки в процентах от обычного")]
        [Range(100, 200)] public int AfterBreatherDifficultyPercent = 140;

        [Tooltip("Сколько разных типов максимум в первой волне. Боссы и Forced не считаются")]
        public int MaxTypesFirstWave = 3;

        [Tooltip("Сколько разных типов максимум в конце рампы, между ними по прямой")]
        public int MaxTypesLastWave = 6;

        [Tooltip("Лидер волны забирает от стольких процентов бюджета. Лидером может быть только тип с Lead Max")]
        [Range(0, 100)] public int LeadShareMin = 30;

        [Tooltip("И до стольких процентов бюджета. 0 = без лидера")]
        [Range(0, 100)] public int LeadShareMax = 60;

        [Tooltip("Шанс типа с Shielded попасть в волну в процентах от обычного типа. 100 = как все, 0 = только когда больше некого")]
        [Range(0, 100)] public int ShieldedWeightPercent = 60;

        [Tooltip("Сколько щитовых волн может идти подряд, следующая будет без щитовых. 0 = без лимита")]
        public int MaxShieldWavesInRow = 2;

        [Tooltip("Волна щитовая когда враги с Shielded дают столько процентов её сложности")]
        [Range(1, 100)] public int ShieldWaveSharePercent = 33;

        public List<SurvivalRandomEnemy> Enemies = new();

        [Tooltip("Враги которые точно добавляются поверх рандома на своих волнах. Бюджет сложности, min max и From Wave на них не действуют")]
        public List<SurvivalForcedEnemy> Forced = new();

        /// <summary>
        /// Linear scan that returns the first non-null entry with the given type, so a duplicate
        /// entry later in the list is ignored; returns null when no entry matches.
        /// </summary>
        public SurvivalRandomEnemy Find(PPRHD_EnemyType type)
        {
            foreach (var entry in Enemies)
                if (entry != null && entry.Type == type)
                    return entry;
            return null;
        }

        /// <summary>
        /// Доля сложности для прогресса рампы 0..1 по кривой.
        /// </summary>
        public float EvaluateCurve(float progress)
        {
            // A missing curve or one with no keys falls back to identity, so progress 0.5 yields a
            // share of 0.5.
            if (DifficultyCurve == null || DifficultyCurve.length <= 0)
                return progress;
            return DifficultyCurve.Evaluate(progress);
        }

        public int GetDifficulty(PPRHD_EnemyType type)
        {
            var entry = Find(type);
            // Types with no entry in Enemies count as one ordinary enemy (100).
            return entry != null ? entry.Difficulty : 100;
        }

        /// <summary>
        /// Сложность готовой волны: сумма Difficulty всех её врагов.
        /// </summary>
        public int GetWaveDifficulty(SurvivalWave wave)
        {
            // Sums Amount times per-type difficulty, with negative amounts counted as zero; for
            // example, 3 enemies at 150 plus 2 at 100 gives 650.
            var result = 0;
            if (wave == null || wave.Enemies == null)
                return result;
            foreach (var entry in wave.Enemies)
                if (entry != null)
                    result += Mathf.Max(0, entry.Amount) * GetDifficulty(entry.Type);
            return result;
        }

        public bool IsShielded(PPRHD_EnemyType type)
        {
            var entry = Find(type);
            return entry != null && entry.Shielded;
        }

        /// <summary>
        /// Волна щитовая когда враги со Shielded дают хотя бы ShieldWaveSharePercent сложности.
        /// </summary>
        public bool IsShieldWave(IReadOnlyList<SurvivalSquadEntry> enemies)
        {
            // A null list, or one whose shielded enemies add nothing, is never a shield wave.
            if (enemies == null)
                return false;
            var total = 0;
            var shielded = 0;
            foreach (var entry in enemies)
            {
                if (entry == null)
                    continue;
                var add = Mathf.Max(0, entry.Amount) * GetDifficulty(entry.Type);
                total += add;
                if (IsShielded(entry.Type))
                    shielded += add;
            }
            // Compares in integers instead of dividing: with total 900, shielded 300 and share 33,
            // 30000 >= 29700, so the wave is shielded.
            return shielded > 0 && shielded * 100 >= total * ShieldWaveSharePercent;
        }

        public bool IsBossWave(int waveNumber)
        {
            // With the default value of 10, waves 10, 20 and 30 are boss waves; a value of 0 turns
            // bosses off and also avoids a modulo by zero.
            return BossEveryWaves > 0 && waveNumber % BossEveryWaves == 0;
        }

        public bool IsBreatherWave(int waveNumber)
        {
            // A boss wave takes precedence: with 10 and 6, waves 6, 12, 18 and 24 are breathers,
            // but wave 30 is a boss wave.
            return BreatherEveryWaves > 0 && waveNumber % BreatherEveryWaves == 0 && !IsBossWave(waveNumber);
        }

        /// <summary>
        /// Волна сразу после передышки.
        /// </summary>
        public bool IsAfterBreatherWave(int waveNumber)
        {
            // Wave 7 follows breather 6, but wave 31 does not get the boost, because wave 30 is a
            // boss wave and not a breather.
            return waveNumber > 1 && IsBreatherWave(waveNumber - 1);
        }

        /// <summary>
        /// Множитель бюджета на ритм: на передышке меньше, на волне после неё больше.
        /// </summary>
        public float GetRhythmScale(int waveNumber)
        {
            // With the defaults this gives 0.4 on a breather and 1.4 on the wave after it; every
            // other wave keeps the full budget.
            if (IsBreatherWave(waveNumber))
                return BreatherDifficultyPercent / 100f;
            if (IsAfterBreatherWave(waveNumber))
                return AfterBreatherDifficultyPercent / 100f;
            return 1f;
        }

        /// <summary>
        /// Лимит разных типов на волне: первая волна, конец рампы, между ними прямая. На передышке свой лимит.
        /// </summary>
        public int GetMaxTypes(int waveNumber, float progress)
        {
            // Breathers use their own cap, and that cap is at least 1.
            if (IsBreatherWave(waveNumber))
                return Mathf.Max(1, BreatherMaxTypes);
            // Mathf.Lerp clamps progress to 0..1, and RoundToInt rounds halves to even: with 3 and
            // 6 at progress 0.5, the lerp gives 4.5, which rounds to 4; the result is never below
            // 1.
            return Mathf.Max(1, Mathf.RoundToInt(Mathf.Lerp(MaxTypesFirstWave, MaxTypesLastWave, progress)));
        }

        /// <summary>
        /// Unity calls this when inspector values change, and it keeps every count and interval at
        /// or above the floor that the helpers rely on.
        /// </summary>
        private void OnValidate()
        {
            FirstWaveDifficulty = Mathf.Max(1, FirstWaveDifficulty);
            LastWaveDifficulty = Mathf.Max(1, LastWaveDifficulty);
            RampWaves = Mathf.Max(0, RampWaves);
            BossEveryWaves = Mathf.Max(0, BossEveryWaves);
            BreatherEveryWaves = Mathf.Max(0, BreatherEveryWaves);
            BreatherMaxTypes = Mathf.Max(1, BreatherMaxTypes);
            MaxTypesFirstWave = Mathf.Max(1, MaxTypesFirstWave);
            MaxTypesLastWave = Mathf.Max(1, MaxTypesLastWave);
            // Keeps the leader share range ordered so that the upper bound is never below the
            // lower bound.
            LeadShareMax = Mathf.Max(LeadShareMin, LeadShareMax);
            MaxShieldWavesInRow = Mathf.Max(0, MaxShieldWavesInRow);
            foreach (var entry in Enemies)
            {
                if (entry == null)
                    continue;
                entry.FromWave = Mathf.Max(1, entry.FromWave);
                // Min is clamped first so that the next line can raise Max to at least the
                // corrected Min.
                entry.Min = Mathf.Max(1, entry.Min);
                entry.Max = Mathf.Max(entry.Min, entry.Max);
                entry.LeadMax = Mathf.Max(0, entry.LeadMax);
                entry.Difficulty = Mathf.Max(1, entry.Difficulty);
            }
            foreach (var entry in Forced)
            {
                if (entry == null)
                    continue;
                entry.Amount = Mathf.Max(1, entry.Amount);
                entry.FirstWave = Mathf.Max(1, entry.FirstWave);
                entry.EveryWaves = Mathf.Max(0, entry.EveryWaves);
            }
        }
    }

    /// <summary>
    /// An enemy group added on top of the random roll on a fixed schedule of waves.
    /// </summary>
    [Serializable]
    public class SurvivalForcedEnemy
    {
        public PPRHD_EnemyType Type = PPRHD_EnemyType.Bomber;
        [Tooltip("Сколько штук добавить поверх рандома")]
        public int Amount = 4;
        [Tooltip("Первая волна где они точно будут")]
        public int FirstWave = 1;
        [Tooltip("Дальше каждые N волн. 0 = только на First Wave")]
        public int EveryWaves = 4;

        /// <summary>
        /// Стоит ли добавить этих врагов на этой волне.
        /// </summary>
        public bool IsOn(int waveNumber)
        {
            // A wave before FirstWave, or a non-positive Amount or FirstWave, never qualifies.
            if (Amount <= 0 || FirstWave <= 0 || waveNumber < FirstWave)
                return false;
            // With FirstWave 1 and EveryWaves 4, the group appears on waves 1, 5, 9 and so on.
            if (EveryWaves > 0)
                return (waveNumber - FirstWave) % EveryWaves == 0;
            return waveNumber == FirstWave;
        }
    }

    /// <summary>
    /// Per-type rules that the random roll reads: whether the type is eligible, the first wave it
    /// can appear on, its count range, its cost, its leader cap and its shield flag.
    /// </summary>
    [Serializable]
    public class SurvivalRandomEnemy
    {
        public PPRHD_EnemyType Type;
        [Tooltip("Участвует в рандоме")]
        public bool Enabled = true;
        [Tooltip("С какой волны тип может начать появляться")]
        public int FromWave = 1;
        [Tooltip("Меньше этого рандом тип в волну не кладёт")]
        public int Min = 1;
        [Tooltip("Больше этого рандом тип в волну не кладёт, если он не лидер волны")]
        public int Max = 5;
        [Tooltip("Сложность одного врага в процентах. 100 = обычный враг, из этих процентов складывается сложность волны")]
        public int Difficulty = 100;
        [Tooltip("Сколько может быть когда тип лидер волны, можно больше Max. 0 = лидером не бывает")]
        public int LeadMax = 0;
        [Tooltip("Щит или броня которую надо сломать. Такие выпадают реже и не идут много волн подряд")]
        public bool Shielded = false;

        /// <summary>
        /// Only types with a positive LeadMax can be chosen as wave leader.
        /// </summary>
        public bool CanLead => LeadMax > 0;

        public int GetCap(bool lead)
        {
            // A leader may use the larger of its two caps, so with Max 5 and LeadMax 12 it can
            // reach 12, while a LeadMax below Max never lowers the cap.
            return lead ? Mathf.Max(Max, LeadMax) : Max;
        }
    }
}
