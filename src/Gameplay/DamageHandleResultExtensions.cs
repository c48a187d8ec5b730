
/*
 * IsIgnored is true only for the four Ignored damage results matched by its pattern and false for
 * any other value.
 */
namespace Gameplay
{
    public static class DamageHandleResultExtensions
    {
        public static bool IsIgnored(this DamageHandleResult result) => result is
            DamageHandleResult.IgnoredMissEmitDisableCooldown
            or DamageHandleResult.IgnoredInvulnerabilityBuff
            or DamageHandleResult.IgnoredByOwner
            or DamageHandleResult.IgnoredByCooldown;
    }
}
