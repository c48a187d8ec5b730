/*
 * Serializable projectile shooting patterns: cone, spread, or random.
 */
namespace DALDELOR.Scripts.Projectiles
{
    [System.Serializable]
    public enum ProjectileShootingType
    {
        Cone,
        Spread,
        Random
    }
}
