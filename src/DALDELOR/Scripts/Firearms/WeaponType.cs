/*
 * Firearm weapon types: Pistol is zero and the default, then SMG.
 */
namespace DALDELOR.Scripts.Firearms
{
    public enum WeaponType
    {
        Pistol,
        SMG
    }
}
