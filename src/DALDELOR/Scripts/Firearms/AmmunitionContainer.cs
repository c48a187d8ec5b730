/*
 * Keeps an inspector-configured list of Ammo entries, reached through the Singleton Instance.
 * Adding, removing and lookup all go through FindAmmoByWeaponType, which scans the list in order
 * and returns the first entry whose type matches, so a later duplicate entry is never reached.
 * When no entry matches, it logs an error and returns null. Callers of GetAmmoForWeapon must
 * therefore handle a null result.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    public class AmmunitionContainer : Singleton<AmmunitionContainer>
    {
        [SerializeField] private List<Ammo> ammunition = new List<Ammo>();

        public void AddAmmoForWeapon(WeaponType weaponType, int addAmount)
        {
            Ammo ammo = FindAmmoByWeaponType(weaponType);
            ammo.AddAmmo(addAmount);
        }
        
        public void RemoveAmmoForWeapon(WeaponType weaponType, int removeAmount)
        {
            Ammo ammo = FindAmmoByWeaponType(weaponType);
            ammo.ConsumeAmmo(removeAmount);
        }

        public Ammo GetAmmoForWeapon(WeaponType weaponType)
        {
            return FindAmmoByWeaponType(weaponType);
        }

        private Ammo FindAmmoByWeaponType(WeaponType weaponToFind)
        {
            foreach (Ammo ammo in ammunition)
            {
                if (ammo.weaponType == weaponToFind)
                {
                    return ammo;
                }
            }
            
            Debug.LogError($"Cant find ammo for {weaponToFind.ToString()}, add it to AmmunitionContainer in inspector.");
            return null;
        }
    }
}
