namespace Gameplay
{
    /// <summary>
    /// Type of action did with Damage
    /// </summary>
    public enum DamageHandleResult
    {
        /// <summary>
        /// None is 0, the value of an unset result.
        /// </summary>
        None,
        Modified,
        Ignored,
        Reflected,
        Avoided,
        Absorbed,
        Immune,
        IgnoredByCooldown,
        IgnoredByOwner,
        IgnoredInvulnerabilityBuff,
        IgnoredMissEmitDisableCooldown
    }
}
