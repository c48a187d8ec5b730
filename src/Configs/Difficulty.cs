using System;
using System.Collections.Generic;
using Characters;
using Characters.Stats;
using Difficulties;
using Extensions;
using Localization;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Configs
{
    public class Difficulty : ConfigScriptableObject<Difficulty>, IConfig
    {
        [SerializeField] private DifficultyType _type;
        [SerializeField] private bool _isAvailable;
        [SerializeField] private Sprite _sprite;
        public float EnemyDamageMp = 1;

        // Множитель замедления времени у игрока. 1 — как задано, 0.5 — вдвое слабее,
        // 0 — без замедления: абилка, колесо оружия, слоумо от убийств и урона.
        // Хитстопы и пауза не меняются.
        [Tooltip("Сила замедления времени у игрока: абилка, колесо оружия, слоумо от убийств и урона. " +
                 "1 — как задано, 0.5 — вдвое слабее, 0 — без замедления. " +
                 "Хитстопы и пауза не меняются")]
        public float PlayerSlowMoMp = 1;

        public EnemyModifiers Enemies = new EnemyModifiers();

        [Tooltip("Для своего типа врага заменяют отмеченные множители, остальные берутся из общих")]
        public List<EnemyModifiersOverride> EnemyOverrides = new List<EnemyModifiersOverride>();

        // Множитель задержки, через которую hazard surface (кислота, огонь, слизь)
        // накладывает эффект на игрока. 1 — как задано, 0.5 — вдвое быстрее.
        [Tooltip("Множитель задержки, через которую hazard surface (кислота, огонь, слизь) " +
                 "накладывает эффект на стоящего в ней игрока. 1 — как задано, 0.5 — вдвое быстрее")]
        [Min(0.05f)]
        public float HazardDelayMp = 1;

        // Темп прыжков рыб PPRHD_Fish: прыжок, пауза наверху, падение в воду и пауза
        // после.
        [Tooltip("Скорость цикла рыб PPRHD_Fish: прыжок, пауза наверху, падение и пауза после. " +
                 "1 — как задано, 1.5 — в полтора раза быстрее")]
        [Min(0.05f)]
        public float FishSpeedMp = 1;

        [Tooltip("Множитель пауз рыб PPRHD_Fish под водой: intervalOffset и пауза после падения. " +
                 "Пауза наверху не меняется. Действует вместе с FishSpeedMp, " +
                 "0.5 при FishSpeedMp 1.5 даёт треть исходной паузы")]
        [Min(0)]
        public float FishPauseMp = 1;

        // Дроп по весу: порог накопления делится на этот множитель.
        // 1 — как задано, 2 — золото чаще вдвое.
        [Tooltip("Во сколько раз чаще падают золотые монеты в сюрвайвале. " +
                 "Порог веса и кулдаун дропа делятся на это число.")]
        [Min(0.01f)]
        public float SurvivalGoldDropRate = 1;

        [Tooltip("Множитель каждого начисления очков в сюрвайвале. Влияет на final score, " +
                 "медали классики, рекорды и лидерборд.")]
        [Min(0)]
        public float SurvivalScoreMultiplier = 1;

        private const float MIN_SLOW_MO_TIME_SCALE = 0.01f;

        public DifficultyType Type => _type;
        object IConfig.Type => Type;
        public bool IsEnabled => _isAvailable;
        public Sprite Sprite => _sprite;
        public string Localized => _type.Localized();
        public string LocalizedDescription => _type.LocalizedDescription();
        public AnimationCurve SomeCurve;
        public static Difficulty Current => DifficultiesService.Instance.CurrentDifficultyConfig;

        // Смешивает модификаторы одного типа врага: общие Enemies, урон текущей
        // сложности и переопределения этого типа.
        public void GetEnemyModifiers(PPRHD_EnemyType enemyType, EnemyModifiers result)
        {
            // The order matters. Common modifiers come first, then this difficulty's damage, then
            // overrides for this enemy type. Every matching override is applied in list order, so
            // a later one wins. Clamp runs last, so it sees the final values.
            result.CopyFrom(Enemies);
            result.DamageMp = EnemyDamageMp;
            for (int i = 0; i < EnemyOverrides.Count; i++)
            {
                EnemyModifiersOverride modifiersOverride = EnemyOverrides[i];
                if (modifiersOverride != null && modifiersOverride.Enemy == enemyType)
                {
                    modifiersOverride.ApplyTo(result);
                }
            }

            result.Clamp();
            // Shows how far the overrides moved damage from the difficulty value. With
            // EnemyDamageMp 2 and an override DamageMp of 3, the ratio is 1.5. An EnemyDamageMp of
            // 0 or less gives 1 instead of dividing.
            result.DamageOverrideRatio = EnemyDamageMp > 0 ? result.DamageMp / EnemyDamageMp : 1;
        }

        // Масштабирует силу slow-mo у игрока: абилки, колеса оружия, слоумо от
        // убийств и урона.
        public static float ApplyPlayerSlowMo(float timeScale)
        {
            // Values of 0 or less, and of 1 or more, are not a slow-down and pass through
            // unchanged.
            if (timeScale <= 0 || timeScale >= 1)
            {
                return timeScale;
            }

            // Works without the service as well, and then behaves as multiplier 1.
            Difficulty difficulty = DifficultiesService.Instance?.CurrentDifficultyConfig;
            float slowMoWeaken = difficulty != null ? Mathf.Max(0, difficulty.PlayerSlowMoMp) : 1;
            // A negative multiplier counts as 0. With timeScale 0.2 and PlayerSlowMoMp 0.5, the
            // result is 1 - 0.8 * 0.5 = 0.6. With a multiplier of 2, the result is 1 - 1.6, which
            // is clamped to 0.01, so time never fully stops.
            return Mathf.Clamp(1 - (1 - timeScale) * slowMoWeaken, MIN_SLOW_MO_TIME_SCALE, 1);
        }
    }
}
