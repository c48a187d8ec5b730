/*
 * Names what can lock a stat: level, another stat, weapon, ability, or pencil mode.
 */
namespace Characters.Stats
{
    public enum StatLockType
    {
        None,
        Level,
        Stat,
        Weapon,
        Ability,
        PencilMode
    }
}
