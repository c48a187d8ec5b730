/*
 * Holds one weapon type's ammunition count and its cap. After every add or consume, the count is
 * clamped back into the range from zero to that cap.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    [System.Serializable]
    public class Ammo
    {
        public WeaponType weaponType;
        [SerializeField] private int maxAmmoAmount;
        [SerializeField] private int currentAmmoAmount;
        
        public int GetMaxAmmo()
        {
            return maxAmmoAmount;
        }

        public int GetCurrentAmmo()
        {
            return currentAmmoAmount;
        }

        public bool IsEmpty()
        {
            return currentAmmoAmount <= 0;
        }
        
        public void AddAmmo(int amountToAdd)
        {
            currentAmmoAmount += amountToAdd;
            // Clamping after the sum throws away any excess. With a max of 30 and a current of 28,
            // adding 5 leaves 30.
            currentAmmoAmount = Mathf.Clamp(currentAmmoAmount, 0, maxAmmoAmount);
        }
        
        public void ConsumeAmmo(int amountToRemove)
        {
            currentAmmoAmount -= amountToRemove;
            // Consuming more than is left stops at 0. IsEmpty then reports true.
            currentAmmoAmount = Mathf.Clamp(currentAmmoAmount, 0, maxAmmoAmount);
        }
    }
}
