/*
 * Holds the survival mode's tunable data as one editor-created asset: enemy caps and pacing
 * curves, spawn placement, medal thresholds, reward text colours and gold coin drop rules.
 * GetMedalThresholds picks the wave medal tiers only for Waves mode with a waves config assigned,
 * and otherwise the final-score tiers. GetRewardsTextColor maps a difficulty to a colour from a
 * small list. The coin drop settings pair per-category weights and a jittered threshold with a
 * cooldown that GetCooldown shortens as run time grows.
 */
using System.Collections.Generic;
using Characters;
using Difficulties;
using Extensions;
using UnityEngine;

namespace Survival
{
    [CreateAssetMenu(fileName = "SurvivalModeConfig", menuName = "DALDELOR/SurvivalModeConfig")]
    public class SurvivalModeConfig : ScriptableObject
    {
        [Space]
        public SurvivalModeStatesConfig States;

        [Space]
        public SurvivalModeProgressConfig Progress;

        /// <summary>
        /// Waves may be left unassigned; GetMedalThresholds then falls back to the final-score
        /// tiers even in Waves mode.
        /// </summary>
        [Space]
        [Tooltip("Настройки и список волн для wave based режима.")]
        public SurvivalWavesConfig Waves;

        /// <summary>
        /// The final-score branch builds a new four-element array on every call, ordered Bronze,
        /// Silver, Gold, Platinum.
        /// </summary>
        public float[] GetMedalThresholds(SurvivalModeType type)
        {
            return type == SurvivalModeType.Waves && Waves != null
                ? Waves.MedalTiers.Thresholds
                : FinalScoreTiers.Thresholds;
        }

        [Space]
        public List<SurvivalSquad> Squads = new List<SurvivalSquad>();

        [Space]
        public float DifficultyDuration = 600;

        [Space]
        public int MaxAliveEnemies = 20;
        public int MaxAliveEnemiesMax = 100;
        public AnimationCurve MaxAliveEnemiesCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [Space]
        public float IntervalRateMultiplierMax = 5f;
        public AnimationCurve IntervalRateMultiplierCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [Space]
        public float MinSpawnDistanceToPlayer = 30f;
        public int FirstNearSpawnsCount = 8;
        public float NearSpawnRadius = 10f;
        public bool SpawnVFX = true;
        /// <summary>
        /// By default only the Survival character type is listed.
        /// </summary>
        public List<CharacterType> SurvivalCharacters = new List<CharacterType> { CharacterType.Survival };



        [Space]
        public SurvivalFinalScoreTierThresholds FinalScoreTiers = new SurvivalFinalScoreTierThresholds();

        [Space]
        public SurvivalGoldCoinDropConfig GoldCoinDrop = new SurvivalGoldCoinDropConfig();

        /// <summary>
        /// Story and Normal keep the default white TextColor; only Hardcore and Nightmare are
        /// tinted.
        /// </summary>
        [Space]
        [Tooltip("Цвет строки множителей в попапе сложности. Сами множители в конфигах сложностей. Сложность без строки = белый.")]
        public List<SurvivalDifficultyColor> RewardsTextColors = new List<SurvivalDifficultyColor>
        {
            new SurvivalDifficultyColor { Difficulty = DifficultyType.Story },
            new SurvivalDifficultyColor { Difficulty = DifficultyType.Normal },
            new SurvivalDifficultyColor { Difficulty = DifficultyType.Hardcore, TextColor = new Color(1f, 0.82f, 0f, 1f) },
            new SurvivalDifficultyColor { Difficulty = DifficultyType.Nightmare, TextColor = new Color(1f, 0.42f, 0f, 1f) },
        };

        /// <summary>
        /// Returns the first matching entry, so with duplicate entries for one difficulty the
        /// earlier one wins. A null list, null entries and unlisted difficulties all give white.
        /// </summary>
        public Color GetRewardsTextColor(DifficultyType difficulty)
        {
            if (RewardsTextColors == null) return Color.white;

            for (int i = 0; i < RewardsTextColors.Count; i++)
            {
                var entry = RewardsTextColors[i];
                if (entry != null && entry.Difficulty == difficulty) return entry.TextColor;
            }

            return Color.white;
        }
    }

    [System.Serializable]
    public class SurvivalDifficultyColor
    {
        public DifficultyType Difficulty;
        public Color TextColor = Color.white;
    }

    [System.Serializable]
    public class SurvivalGoldCoinDropConfig
    {
        [Tooltip("Эффект на выпавшую монетку (луч, искры, большое свечение). Вешается дочерним на монетку.")]
        public GameObject Fx;
        /// <summary>
        /// With the defaults (Cooldown 30, CooldownMin 10, MaximumCooldownDifficulty 600, linear
        /// curve), runTime 300 gives progress 0.5, factor 0.5 and a cooldown of 20. Past 600 s
        /// progress stays at 1, giving 10.
        /// </summary>
        public float GetCooldown(float runTime)
        {
            // The 0.0001 floor avoids dividing by zero when MaximumCooldownDifficulty is 0; any
            // positive runTime then clamps straight to progress 1.
            float progress = Mathf.Clamp01(runTime / Mathf.Max(0.0001f, MaximumCooldownDifficulty));
            // Clamping the curve output keeps an overshooting curve from extrapolating beyond the
            // two cooldown endpoints.
            float factor = Mathf.Clamp01(CooldownCurve.Evaluate(progress));
            // Taking Min with Cooldown means a CooldownMin set above Cooldown cannot raise the
            // cooldown over time. The outer Max stops a negative configured value from producing a
            // negative cooldown.
            return Mathf.Max(0f, Mathf.Lerp(Cooldown, Mathf.Min(Cooldown, CooldownMin), factor));
        }

        [Tooltip("Вес Light-врага в накопителе. 0 = категория не вносит вклад.")]
        public float LightWeight = 1f;

        [Tooltip("Вес Heavy-врага в накопителе.")]
        public float HeavyWeight = 5f;

        [Tooltip("Вес Special-врага в накопителе.")]
        public float SpecialWeight = 3f;

        [Tooltip("Вес Bosses-врага в накопителе.")]
        public float BossesWeight = 10f;

        [Tooltip("Базовый порог: когда сумма весов его перевалит — гарантированный дроп.")]
        public float Threshold = 10f;

        [Tooltip("Случайный разброс порога (±). 0 = порог всегда ровно Threshold; 2 = порог в [Threshold-2, Threshold+2].")]
        public float ThresholdJitter = 2f;

        [Tooltip("Кулдаун (сек) после дропа в начале забега. Во время кулдауна веса не копятся.")]
        public float Cooldown = 30f;

        [Tooltip("Кулдаун (сек), к которому он приходит к MaximumCooldownDifficulty.")]
        public float CooldownMin = 10f;

        [Tooltip("Время забега (сек), к которому кулдаун доходит до CooldownMin.")]
        public float MaximumCooldownDifficulty = 600f;

        [Tooltip("Кривая перехода Cooldown → CooldownMin. X: доля от MaximumCooldownDifficulty (0..1), Y: 0 = Cooldown, 1 = CooldownMin.")]
        public AnimationCurve CooldownCurve = AnimationCurve.Linear(0, 0, 1, 1);


        [Tooltip("Монетка, пролетевшая вниз столько метров без остановки (провалилась под пол или выпала под карту), сразу засчитывается игроку. 0 = выкл.")]
        public float FallRescueHeight = 10;
    }

    [System.Serializable]
    public class SurvivalFinalScoreTierThresholds
    {
        [Space]
        public Sprite BronzeSprite;
        public Sprite SilverSprite;
        public Sprite GoldSprite;
        public Sprite PlatinumSprite;
        /// <summary>
        /// Thresholds, Sprites and Colors share index order, so index i means the same tier in all
        /// three. Each read allocates a new array.
        /// </summary>
        public float[] Thresholds => new[] { Bronze, Silver, Gold, Platinum };

        public Sprite[] Sprites => new[] { BronzeSprite, SilverSprite, GoldSprite, PlatinumSprite };

        [Tooltip("Final score (мин * score) для бронзы.")]
        public float Bronze = 1000;
        [Tooltip("Final score (мин * score) для серебра.")]
        public float Silver = 5000;
        [Tooltip("Final score (мин * score) для золота.")]
        public float Gold = 20000;
        [Tooltip("Final score (мин * score) для платины.")]
        public float Platinum = 100000;
        [Space]
        public Color BronzeColor = new Color(0.80f, 0.50f, 0.20f, 1f);
        public Color SilverColor = new Color(0.75f, 0.75f, 0.75f, 1f);
        public Color GoldColor = new Color(1.00f, 0.85f, 0.10f, 1f);
        public Color PlatinumColor = new Color(0.55f, 0.85f, 1.00f, 1f);

        public Color[] Colors => new[] { BronzeColor, SilverColor, GoldColor, PlatinumColor };
    }
}
