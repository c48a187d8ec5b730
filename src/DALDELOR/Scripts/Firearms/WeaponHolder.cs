/*
 * Owns the list of carried weapons and which one is current; only the current weapon receives
 * input. A weapon is shown or hidden by toggling its GameObject. Hiding the current weapon clears
 * currentWeapon, so SwitchToWeapon hides the old weapon before it assigns and shows the new one.
 * Start subscribes to WeaponInputs and takes the first listed weapon as current, and OnDestroy
 * removes that subscription.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Serialization;

namespace DALDELOR.Scripts.Firearms
{
    public class WeaponHolder : Singleton<WeaponHolder>
    {
        [SerializeField] private bool allowButtonWeaponSwitching;
        [SerializeField] private List<WeaponBase> weapons = new List<WeaponBase>();
        private WeaponBase currentWeapon;

        public WeaponBase GetCurrentWeapon()
        {
            return currentWeapon;
        }

        public void AddWeapon(WeaponBase weaponToAdd, bool isEquipNow = false)
        {
            // Duplicates are not checked. Adding a weapon that is already listed stores it twice,
            // and a later removal takes out only one copy.
            weapons.Add(weaponToAdd);
            
            // The weapon must already be in the list here, because SwitchToWeapon ignores weapons
            // that are not listed. The first weapon added to a holder with nothing current is
            // equipped even without isEquipNow.
            if (isEquipNow || currentWeapon == null)
            {
                SwitchToWeapon(weaponToAdd);
            }
        }

        public void RemoveWeapon(WeaponBase weaponToRemove, bool tryEquipSomethingElse = true)
        {
            if (!weapons.Contains(weaponToRemove))
            {
                Debug.LogError($"Tried to remove {weaponToRemove} but there is none.");
                return;
            }
            
            // Hiding clears currentWeapon when this weapon is current, so the same-weapon check in
            // SwitchToWeapon does not block the re-equip below.
            HideWeapon(weaponToRemove);
            weapons.Remove(weaponToRemove);

            // Removing a weapon that is not current still switches to weapons[0] when
            // tryEquipSomethingElse is true. With the flag false, or an empty list, nothing is
            // current after removing the current weapon.
            if (tryEquipSomethingElse && weapons.Count > 0)
            {
                SwitchToWeapon(weapons[0]);
            }
        }
        
        public void RemoveAllWeapons()
        {
            // When the loop reaches the current weapon, HideWeapon clears currentWeapon, so
            // nothing is current afterwards.
            foreach (WeaponBase weaponBase in weapons)
            {
                HideWeapon(weaponBase);
            }
            
            weapons.Clear();
        }

        public void SwitchToWeapon(WeaponBase weaponToEquip)
        {
            if (!HasWeapon(weaponToEquip))
            {
                return;
            }

            // Selecting the weapon that is already current returns early, so it is not hidden and
            // shown again.
            if (currentWeapon == weaponToEquip)
            {
                return;
            }
            
            HideCurrentWeapon();
            currentWeapon = weaponToEquip;
            ShowCurrentWeapon();
        }

        public bool HasWeapon(WeaponBase weaponToCheck)
        {
            return weapons.Contains(weaponToCheck);
        }

        private void Start()
        {
            Singleton<WeaponInputs>.Instance.OnWeaponInput.AddListener(HandleWeaponInput);
            
            EquipStartingWeapon();
        }

        private void EquipStartingWeapon()
        {
            if (weapons.Count > 0)
            {
                // The weapon is assigned directly rather than through SwitchToWeapon. Active
                // states stay as the scene set them, and no other weapon is hidden.
                currentWeapon = weapons[0];
            }
        }

        private void OnDestroy()
        {
            Singleton<WeaponInputs>.Instance.OnWeaponInput.RemoveListener(HandleWeaponInput);
        }

        private void ShowCurrentWeapon()
        {
            if (currentWeapon == null)
            {
                return;
            }

            ShowWeapon(currentWeapon);
        }
        
        private void HideCurrentWeapon()
        {
            
            if (currentWeapon == null)
            {
                return;
            }

            HideWeapon(currentWeapon);
        }

        private void ShowWeapon(WeaponBase weapon)
        {
            weapon.gameObject.SetActive(true);
        }
        
        private void HideWeapon(WeaponBase weapon)
        {
            // This keeps currentWeapon from pointing at a hidden weapon. RemoveWeapon and
            // RemoveAllWeapons depend on it.
            if (currentWeapon == weapon)
            {
                currentWeapon = null;
            }
            
            weapon.gameObject.SetActive(false);
        }

        private void HandleWeaponInput(WeaponInputs.WeaponInputAction action, WeaponInputs.WeaponInputType inputType)
        {
            // With no current weapon, every input is dropped. Otherwise the action goes to the
            // matching WeaponBase method, along with its input type.
            switch (action)
            {
                case WeaponInputs.WeaponInputAction.Primary:
                    if (currentWeapon != null)
                    {
                        currentWeapon.PrimaryAction(inputType);
                    }
                    break;
                case WeaponInputs.WeaponInputAction.Secondary:
                    if (currentWeapon != null)
                    {
                        currentWeapon.SecondaryAction(inputType);
                    }
                    break;
                case WeaponInputs.WeaponInputAction.Special:
                    if (currentWeapon != null)
                    {
                        currentWeapon.SpecialAction(inputType);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
