/*
 * Asset describing one stat type for one game mode: its ordered per-level values and costs, plus
 * the locks that gate it. Level n reads Values[n-1], so MaxLevel equals the entry count and level
 * 0 means the stat is not taken.
 */
using Characters;
using Characters.Stats;
using Extensions;
using Localization;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Configs
{
    [CreateAssetMenu(fileName = "StatConfig", menuName = "DALDELOR/StatConfig")]
    public class StatConfig : ConfigScriptableObject<StatConfig>, IConfig
    {
        public const int MIN_LEVEL = 0;

        public StatType Type;
        public StatGroup Group;
        public GameMode Mode;
        public Sprite Sprite;
        public StatValue[] Values = new StatValue[0];
        public StatLock[] Locks = new StatLock[0];

        object IConfig.Type => Type;
        Sprite IConfig.Sprite => Sprite;
        public string Localized => Type.Localized();

        public string LocalizedDescription
        {
            get
            {
                var stat = Type.GetStat();
                return stat == null ? Type.LocalizedDescription() : stat.GetLocalizedDescription();
            }
        }

        public bool IsEnabled => true;
        public int MaxLevel => Values.Length;

        /// <summary>
        /// The level is clamped into 0..MaxLevel. Level 0 returns 1, and any other level reads
        /// Values[level-1]: asking for level 3 with two entries reads Values[1].
        /// </summary>
        public float GetValue(int level)
        {
            if (level > MaxLevel)
            {
                level = MaxLevel;
            }
            else if (level < MIN_LEVEL)
            {
                level = MIN_LEVEL;
            }

            if (level == 0)
            {
                return 1;
            }

            level -= 1;
            return Values[level].Value;
        }

        /// <summary>
        /// Returns -1 outside 1..MaxLevel. A positive customCost replaces the configured cost,
        /// while null or 0 keeps it.
        /// </summary>
        public int GetUpgradeCost(int level, int? customCost = null)
        {
            if (level < 1 || level > MaxLevel)
            {
                return -1;
            }

            if (customCost is > 0) return customCost.Value;

            return Values[level - 1].Cost;
        }
    }
}
