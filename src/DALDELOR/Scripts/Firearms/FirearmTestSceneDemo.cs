/*
 * Test-scene helper that raises the target frame rate, finds a WeaponHolder and can give it two
 * weapons at start. ChangeWeapon switches to the second weapon only when the first is current, and
 * to the first in every other case.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    public class FirearmTestSceneDemo : MonoBehaviour
    {
        [SerializeField] private WeaponBase weaponToAdd1;
        [SerializeField] private WeaponBase weaponToAdd2;
        [SerializeField] private bool addWeaponsOnStart;
        
        private WeaponHolder weaponHolder;

        private void Start()
        {
            Application.targetFrameRate = 250;
            weaponHolder = FindObjectOfType<WeaponHolder>();
            if (addWeaponsOnStart)
            {
                AddWeapons();
            }
        }

        public void ChangeWeapon()
        {
            if (weaponHolder.GetCurrentWeapon() == weaponToAdd1)
            {
                weaponHolder.SwitchToWeapon(weaponToAdd2);
                return;
            }
            
            weaponHolder.SwitchToWeapon(weaponToAdd1);
        }

        private void AddWeapons()
        {
            // The second weapon is added first and is equipped only if nothing is held. The first
            // is then added with immediate equip, so it ends up active.
            weaponHolder.AddWeapon(weaponToAdd2);
            weaponHolder.AddWeapon(weaponToAdd1, true);
        }
    }
}
