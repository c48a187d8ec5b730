namespace Gameplay
{
    /// <summary>
    /// Type of player buff
    /// </summary>
    public enum PlayerBuffType
    {
        /// <summary>
        /// None is 0, and every real buff is nonzero, so a default field holds no buff.
        /// </summary>
        None,

        /// <summary>
        /// Damage of every weapon increased
        /// </summary>
        Damage,

        /// <summary>
        /// Fire rate of every weapon is decreased
        /// </summary>
        FireRate,

        /// <summary>
        /// All weapons become Akimbo
        /// </summary>
        Akimbo,

        /// <summary>
        /// Player will not get damaged by any means.
        /// If player has OneShotKill debuff - that has higher priority
        /// </summary>
        Invulnerability
    }
}
