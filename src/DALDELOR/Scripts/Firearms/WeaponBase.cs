/*
 * Base for held weapons. It exposes primary, secondary and special input as relays, so subclasses
 * and other components react by listening. Each method passes the input type on unchanged.
 */
using UnityEngine;
using Sigtrap.Relays;

namespace DALDELOR.Scripts.Firearms
{
    public class WeaponBase : MonoBehaviour
    {
        /// <summary>
        /// FirearmBase uses this value to find its Ammo entry in AmmunitionContainer.
        /// </summary>
        [SerializeField] protected WeaponType weaponType;
        public Relay<WeaponInputs.WeaponInputType> OnPrimaryAction = new ();
        public Relay<WeaponInputs.WeaponInputType> OnSecondaryAction = new ();
        public Relay<WeaponInputs.WeaponInputType> OnSpecialAction = new ();
        
        public void PrimaryAction(WeaponInputs.WeaponInputType inputType)
        {
            OnPrimaryAction?.Dispatch(inputType);
        }
        
        public void SecondaryAction(WeaponInputs.WeaponInputType inputType)
        {
            OnSecondaryAction?.Dispatch(inputType);
        }
        
        public void SpecialAction(WeaponInputs.WeaponInputType inputType)
        {
            OnSpecialAction?.Dispatch(inputType);
        }
    }
}
