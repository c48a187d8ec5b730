/*
 * Holds buff and survival-drop settings in one ScriptableObject loaded lazily from Resources. For
 * finds a buff entry by type, while CanRollRandom and RollRandom choose among entries by
 * DropWeight. The pickup look, the HUD and PlayerBuffs read colors, durations, values, sounds and
 * timings from the same Buffs list. The HUD, the random pickup's color cycle and the weighted roll
 * all walk that list in its stored order, so reordering it changes what they show and pick.
 */
using System;
using System.Collections.Generic;
using Survival;
using UnityEngine;

namespace Gameplay
{
    /// <summary>
    /// Настройки бафов игрока: длительность, эффект, иконки, цвета, звуки и выпадение в сурвайвле.
    /// Ассет Resources/Configs/PlayerBuffsConfig.
    /// </summary>
    [CreateAssetMenu(fileName = "PlayerBuffsConfig", menuName = "DALDELOR/PlayerBuffsConfig")]
    public class PlayerBuffsConfig : ScriptableObject
    {
        /// <summary>
        /// One buff's settings; For matches entries on Type.
        /// </summary>
        [Serializable]
        public class Buff
        {
            public PlayerBuffType Type;
            [Tooltip("Иконка в HUD. Пусто — только надпись.")]
            public Sprite Icon;
            [Tooltip("Надпись поверх иконки в HUD, например x4.")]
            public string IconText;
            [Tooltip("Ключ локализации для лога подбора, когда этот баф выпал из случайного пикапа.")]
            public string PickupMessage;
            [Tooltip("Сколько секунд действует. Повторный подбор снова ставит полное время.")]
            public float Duration = 30f;
            [Tooltip("Damage — множитель урона игрока. FireRate — во сколько раз чаще стреляют пушки и быстрее играют их анимации выстрела. У остальных не используется.")]
            public float Value = 1f;
            [Tooltip("Цвет иконки, свечения по краям экрана, вспышки при подборе и самого пикапа.")]
            public Color Color = Color.white;
            [Tooltip("Вес в случайном бафе (пикап buff_random, он падает в сурвайвле). 0 — этот баф из него не выпадает.")]
            public float DropWeight = 1f;
        }

        /// <summary>
        /// Случайные бафы в сурвайвле: убитые враги копят вес по категории, при переходе порога падает
        /// пикап buff_random. Кулдаун после выпадения — Cooldown секунд.
        /// </summary>
        [Serializable]
        public class SurvivalDrop
        {
            [Tooltip("Случайный баф выпадает с врагов в сурвайвле. Частота умножается на множитель дропа золотой скрепки сложности (SurvivalGoldDropRate): веса растут, кулдауны делятся.")]
            public bool Enabled = true;
            [Tooltip("Вес Light-врага в накопителе.")]
            public float LightWeight = 1f;
            [Tooltip("Вес Heavy-врага в накопителе.")]
            public float HeavyWeight = 5f;
            [Tooltip("Вес Special-врага в накопителе.")]
            public float SpecialWeight = 3f;
            [Tooltip("Вес Bosses-врага в накопителе.")]
            public float BossesWeight = 10f;
            [Tooltip("Когда сумма весов убитых перевалит порог — выпадает баф.")]
            public float Threshold = 40f;
            [Tooltip("Случайный разброс порога (±).")]
            public float ThresholdJitter = 10f;
            /// <summary>
            /// X and Y bound a random range; equal values, as in the default of 15 and 15, give a
            /// fixed delay.
            /// </summary>
            [Tooltip("Кулдаун перед самым первым бафом забега (сек, случайно между X и Y, отсчёт с первого убийства). Дальше очки и обычный Cooldown.")]
            public Vector2 FirstCooldown = new Vector2(15f, 15f);
            [Tooltip("После выпадения веса не копятся столько секунд.")]
            public float Cooldown = 45f;
            [Tooltip("Сколько секунд выпавший случайный баф лежит, потом исчезает. 0 — лежит всегда.")]
            public float Lifetime = 25f;
            [Tooltip("Маркер-указатель на выпавший баф, пока он лежит.")]
            public bool Marker = true;

            /// <summary>
            /// Maps a killed enemy's category to the weight it adds; any other category adds
            /// nothing.
            /// </summary>
            public float WeightOf(SurvivalEnemyCategory category)
            {
                switch (category)
                {
                    case SurvivalEnemyCategory.Light:   return LightWeight;
                    case SurvivalEnemyCategory.Heavy:   return HeavyWeight;
                    case SurvivalEnemyCategory.Special: return SpecialWeight;
                    case SurvivalEnemyCategory.Bosses:  return BossesWeight;
                    default:                            return 0f;
                }
            }
        }

        /// <summary>
        /// Path inside a Resources folder, without extension.
        /// </summary>
        private const string ResourcePath = "Configs/PlayerBuffsConfig";

        private static PlayerBuffsConfig _instance;
        /// <summary>
        /// Marks that loading was tried; Resources.Load gives null for a missing asset, and that
        /// null is cached too, so the lookup is not repeated.
        /// </summary>
        private static bool _loaded;

        public static PlayerBuffsConfig Instance
        {
            get
            {
                if (!_loaded)
                {
                    _instance = Resources.Load<PlayerBuffsConfig>(ResourcePath);
                    _loaded = true;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Linear search of Buffs; with duplicate types the first entry wins, and null comes back
        /// when the config or the entry is missing.
        /// </summary>
        public static Buff For(PlayerBuffType type)
        {
            var config = Instance;
            if (config == null)
                return null;

            foreach (var buff in config.Buffs)
                if (buff.Type == type)
                    return buff;

            return null;
        }

        /// <summary>Есть ли вообще бафы с весом дропа больше нуля.</summary>
        public bool CanRollRandom()
        {
            // Same DropWeight test as the pickup's color cycle, so the two agree on which buffs
            // can drop.
            foreach (var buff in Buffs)
                if (buff.DropWeight > 0f)
                    return true;

            return false;
        }

        /// <summary>Случайный баф по весам DropWeight; PlayerBuffType.None, если ни одного с весом.</summary>
        public PlayerBuffType RollRandom()
        {
            // Negative weights count as zero both in the total and in the walk below.
            var total = 0f;
            foreach (var buff in Buffs)
                total += Mathf.Max(0f, buff.DropWeight);

            // With no positive weight there is nothing to roll, so None is returned before Random
            // is used.
            if (total <= 0f)
                return PlayerBuffType.None;

            var roll = UnityEngine.Random.value * total;
            // Walks the weights, subtracting each one until the roll falls inside a slot. Example:
            // weights 1 and 3 give total 4; a roll of 2.5 is not below 1, drops to 1.5, and is
            // below 3, so the second buff is picked.
            foreach (var buff in Buffs)
            {
                var weight = Mathf.Max(0f, buff.DropWeight);
                // Zero-weight entries are skipped so they can never be picked.
                if (weight <= 0f)
                    continue;

                if (roll < weight)
                    return buff.Type;

                roll -= weight;
            }

            return PlayerBuffType.None;
        }

        /// <summary>
        /// An empty list makes For return null and RollRandom return None.
        /// </summary>
        public List<Buff> Buffs = new List<Buff>();
        [Tooltip("За сколько секунд до конца иконка и свечение начинают мигать.")]
        public float WarnTime = 5f;
        [Tooltip("Прозрачность свечения по краям экрана.")]
        [Range(0f, 1f)]
        public float GlowAlpha = 0.1f;
        [Tooltip("Прозрачность цветной вспышки экрана при подборе.")]
        [Range(0f, 1f)]
        public float PickupFlashAlpha = 0.35f;
        /// <summary>
        /// FMOD event path played by PlayerBuffs on every pickup.
        /// </summary>
        [FMODUnity.EventRef]
        public string PickupSound = "event:/SFX/Player/PickupAmmoSuper";
        [Tooltip("Звук, когда баф кончился. Пусто — без звука.")]
        [FMODUnity.EventRef]
        public string EndSound = "";
        [Tooltip("Звук удара, который съела неуязвимость.")]
        [FMODUnity.EventRef]
        public string BlockedHitSound = "event:/SFX/Player/PickupArmor";
        public SurvivalDrop Drop = new SurvivalDrop();
    }
}
