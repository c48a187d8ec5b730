/*
 * Drops loot when a corpse's health reports death. It may drop blood pieces when the Heal ability
 * is unlocked, then may drop one ammo pickup for a weapon the player owns that is running low.
 * Blood goes through the shared SpawnLoot path, with its chance roll and outward fling. Ammo is
 * spawned directly at the hit position with no launch force.
 */
using DALDELOR.Scripts.ToolsEngine;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using Extensions;
using UnityEngine;

public class PPRHD_LootDropper_Corpse : PPRHD_LootDropper_Entity
{
    /// <summary>
    /// Upper bound of the blood piece count roll; with the default of 1 the roll is Range(1, 1),
    /// which yields exactly one piece.
    /// </summary>
    public int BloodPieceMax = 1;

    protected override void SpawnLootOnKill(PPRHD_Damage damage)
    {
        if (RandomUtil.GetChance(100) && Singleton<PPRHD_player_ability_manager>.Instance.IsUnlocked(AbilityType.Heal))
        {
            SpawnLoot(PPRHD_ItemPickupType.blood, 100, 1, BloodPieceMax, damage.HitPosition);
        }

        DropAmmo(damage);
    }

    void DropAmmo(PPRHD_Damage pprhdDamage)
    {
        // Candidates are added only for weapons the player holds whose ammo ratio is at or below a
        // limit: half for shotgun and machine gun, a quarter for the rail gun.
        List<PPRHD_Explosion.AmmoResDrop> _list = new List<PPRHD_Explosion.AmmoResDrop>();

        if (Singleton<PPRHD_player_weapon_manager>.Instance.HasWeapon(PPRHD_weapon_type.Shotgun)
            && Singleton<PPRHD_player_weapon_manager>.Instance.WeaponAmmoStatus(PPRHD_weapon_type.Shotgun) <= 0.5f)
        {
            _list.Add(new PPRHD_Explosion.AmmoResDrop(PPRHD_ItemPickupType.shotgun_ammo_small, 0.7f, 1));
        }

        if (Singleton<PPRHD_player_weapon_manager>.Instance.HasWeapon(PPRHD_weapon_type.MachineGun)
            && Singleton<PPRHD_player_weapon_manager>.Instance.WeaponAmmoStatus(PPRHD_weapon_type.MachineGun) <= 0.5f)
        {
            _list.Add(new PPRHD_Explosion.AmmoResDrop(PPRHD_ItemPickupType.ammo_machinegun_mid, 0.1f, 1));
        }

        if (Singleton<PPRHD_player_weapon_manager>.Instance.HasWeapon(PPRHD_weapon_type.RailGun)
            && Singleton<PPRHD_player_weapon_manager>.Instance.WeaponAmmoStatus(PPRHD_weapon_type.RailGun) <= 0.25f)
        {
            _list.Add(new PPRHD_Explosion.AmmoResDrop(PPRHD_ItemPickupType.ammo_railgun_mid, 0.1f, 1));
        }

        if (_list.Count <= 0)
            return;

        // One candidate is picked at random from those listed, so owning several low weapons does
        // not raise the drop count.
        PPRHD_Explosion.AmmoResDrop _chosenOne = _list.RandomItem();

        // Even with a candidate chosen, ammo only drops on a 50% roll.
        if (RandomUtil.GetChance(50))
        {
            for (int i = 0; i < _chosenOne.amount; i++)
            {
                // Pickups get physics enabled but no force, so they fall where the hit landed; a
                // null spawn is passed over by the null-conditional.
                Singleton<PPRHD_Game>.Instance.SpawnPickup(_chosenOne.type, pprhdDamage.HitPosition)
                    ?.EnableRB(true);
            }
        }
    }
}
