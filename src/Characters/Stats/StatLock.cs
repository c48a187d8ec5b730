/*
 * Serializable unlock condition in which Type names the kind of requirement, Value holds the enum
 * member or level as an int, and AdditionalValue holds a required stat level. The convenience
 * constructors cast their enum to int and chain to the general one. AllResolved checks a sequence
 * of locks against a game snapshot. GetValues builds Odin dropdown items from the enum chosen by
 * Type, and OnTypeChanged uses them to reset Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;

namespace Characters.Stats
{
    /// <summary>
    /// Стата достигнута (level > 0)
    /// Уровень персонажа достигнут
    /// Есть новое оружие
    /// </summary>
    
    [Serializable]
    public struct StatLock
    {
        public StatLockType Type;
        public int Value;
        public int AdditionalValue;

        private bool ShowAdditionalValue => Type == StatLockType.Stat;

        public StatLock(StatLockType type, object value, int additionalValue = 0)
        {
            Type = type;
            // Unboxing cast: a boxed value of any other type, such as a long, throws
            // InvalidCastException.
            Value = (int)value;
            AdditionalValue = additionalValue;
        }

        /// <summary>
        /// Level defaults to 1, so the stat must reach at least level 1.
        /// </summary>
        public StatLock(StatType type, int level = 1) : this(StatLockType.Stat, (int)type, level) { }
        public StatLock(PPRHD_weapon_type type) : this(StatLockType.Weapon, (int)type) { }
        public StatLock(AbilityType type) : this(StatLockType.Ability, (int)type) { }
        public StatLock(PPRHD_Pencil_mode type) : this(StatLockType.PencilMode, (int)type) { }

        private void OnTypeChanged()
        {
            var values = GetValues();
            // Resets Value to the first member of the newly chosen enum, or to 0 when the list is
            // empty.
            Value = values.Count > 0 ? (int)values.First().Value : 0;
        }
        
        private static StatLockType[] _statTypes = new[]{StatLockType.None, StatLockType.Weapon, StatLockType.Ability};
        private static StatLockType[] GetStatTypes()
        {
            return _statTypes;
        }

        private List<ValueDropdownItem> GetValues()
        {
            var type = Type switch
            {
                StatLockType.Stat => typeof(StatType),
                StatLockType.Weapon => typeof(PPRHD_weapon_type),
                StatLockType.Ability => typeof(AbilityType),
                _ => null
            };
            // Level and PencilMode have no enum list here and get a single None item with value 0.
            if (type == null) return new() { new("None", 0)  };
            return Enum.GetValues(type).Cast<object>().Select(i => new ValueDropdownItem(i.ToString(), (int)i)).ToList();
        }
        
        /// <summary>
        /// Returns false at the first unmet lock and true otherwise, so an empty sequence counts as
        /// resolved and an unknown Type is skipped as met.
        /// </summary>
        public static bool AllResolved(GameSnapshot gameSnapshot, IEnumerable<StatLock> locks)
        {
            foreach (var stat in locks)
            {
                switch (stat.Type)
                {
                    case StatLockType.Stat:
                        var statType = (StatType) stat.Value;
                        var characterStat = gameSnapshot.Character.GetStat(statType);
                        // Example: AdditionalValue 2 with an Available stat at level 3 passes; at
                        // level 1, or at any level in another state, the lock fails.
                        if (characterStat.State.Value == StatState.Available && stat.AdditionalValue <= characterStat.Level.Value)
                            continue;
                        break;
                    case StatLockType.Level:
                        if (gameSnapshot.Character.Level.Value >= stat.Value)
                            continue;
                        break;
                    case StatLockType.Weapon:
                        if (gameSnapshot.Weapons.Contains((PPRHD_weapon_type)stat.Value))
                            continue;
                        break;
                    case StatLockType.PencilMode:
                        if (gameSnapshot.PencilModes.Contains((PPRHD_Pencil_mode)stat.Value))
                            continue;
                        break;
                    case StatLockType.Ability:
                        if (gameSnapshot.Abilities.Contains((AbilityType)stat.Value))
                            continue;
                        break;
                    default:
                        continue;
                }

                return false;
            }

            return true;
        }
    }
}
