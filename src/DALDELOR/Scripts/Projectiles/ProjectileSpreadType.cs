/*
 * Serializable spread orders: random, ascending, or all at once.
 */
namespace DALDELOR.Scripts.Projectiles
{
    [System.Serializable]
    public enum ProjectileSpreadType
    {
        Random,
        Ascending,
        AtOnce
    }
}
