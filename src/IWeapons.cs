/*
 * Declares the contract for a weapon holder and a serializable snapshot of its state. The contract
 * covers looking up held or configured weapons by type, equipping, toggling double barrel, picking
 * up, checking ownership, finding a slot, and a pick-up relay. The snapshot stores the equipped
 * weapon, the available weapons, the unlocked pencil modes and the double-barrel weapons.
 */
using System.Collections.Generic;
using System.Linq;
using Sigtrap.Relays;
using UnityEngine;

public interface IWeapons
{
    T Get<T>() where T : PPRHD_WPN_Base;
    PPRHD_WPN_Base EquippedWeapon { get; }
    PPRHD_WPN_Base Get(PPRHD_weapon_type weaponType);
    PPRHD_WPN_Base GetConfig(PPRHD_weapon_type weaponType);
    void Equip(PPRHD_weapon_type weaponType, bool fromSave);
    void ToggleDoubleBarrel(PPRHD_weapon_type weaponType);
    IEnumerable<PPRHD_weapon_type> AvailableWeapons { get; }
    IEnumerable<PPRHD_weapon_type> AllPossibleWeapons { get; }
    PPRHD_WPN_Base PickUp(PPRHD_weapon_type weaponType);
    bool HasWeapon(PPRHD_weapon_type weaponType);
    int GetWeaponSlot(PPRHD_weapon_type weaponType);
    Relay OnWeaponPickedUp { get; }
    
    [System.Serializable]
    public class Serialized
    {
        /// <summary>
        /// Private fields marked SerializeField are stored by Unity while staying read-only to
        /// other code through the getters below.
        /// </summary>
        [SerializeField] private PPRHD_weapon_type _equippedWeapon;
        [SerializeField] private PPRHD_weapon_type[] _availableWeapons;
        [SerializeField] private PPRHD_Pencil_mode[] _unlockedPencilModes;
        [SerializeField] private PPRHD_weapon_type[] _doubleBarrelWeapons;
        
        public PPRHD_weapon_type EquippedWeapon => _equippedWeapon;
        public IEnumerable<PPRHD_weapon_type> AvailableWeapons => _availableWeapons;
        public IEnumerable<PPRHD_Pencil_mode> UnlockedPencilModes => _unlockedPencilModes;
        /// <summary>
        /// Unlike the other getters, this one guards against a null field and yields an empty
        /// sequence instead.
        /// </summary>
        public IEnumerable<PPRHD_weapon_type> DoubleBarrelWeapons => _doubleBarrelWeapons ?? System.Array.Empty<PPRHD_weapon_type>();
        
        public Serialized(PPRHD_weapon_type equippedWeapon = PPRHD_weapon_type.None,
            IEnumerable<PPRHD_weapon_type> availableWeapons = null,
            IEnumerable<PPRHD_Pencil_mode> unlockedPencilModes = null,
            IEnumerable<PPRHD_weapon_type> doubleBarrelWeapons = null)
        {
            _equippedWeapon = equippedWeapon;
            // ToArray copies the caller's sequence, so later changes to it do not reach the
            // snapshot; a null argument gives an empty array.
            _availableWeapons = availableWeapons?.ToArray() ?? new PPRHD_weapon_type[0];
            _unlockedPencilModes = unlockedPencilModes?.ToArray() ?? new PPRHD_Pencil_mode[0];
            _doubleBarrelWeapons = doubleBarrelWeapons?.ToArray() ?? new PPRHD_weapon_type[0];
        }
        
        /// <summary>
        /// Resets only the equipped weapon and the available list; pencil modes and double-barrel
        /// entries are kept.
        /// </summary>
        public void RemoveAllWeapons()
        {
            _equippedWeapon = PPRHD_weapon_type.None;
            _availableWeapons = new PPRHD_weapon_type[0];
        }
    }
}
