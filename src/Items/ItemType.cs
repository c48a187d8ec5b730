/*
 * Identifies items by explicit integer value, grouped by range: 10xx for weapons and the pencil
 * bomb mode, 90xx for bonuses, several ranges for stats, and 2000xx for shop items.
 */
namespace Items
{
    public enum ItemType
    {
        None = 0,
        Weapon_Pencil = 1001,

        PencilMode_Bombs = 1002,

        /// <summary>
        /// Firearm values step by 10, from 1010 to 1060.
        /// </summary>
        Weapon_Pistol = 1010,
        Weapon_Shotgun = 1020,
        Weapon_Grenades = 1030,
        Weapon_MachineGun = 1040,
        Weapon_RailGun = 1050,
        Weapon_RocketLauncher = 1060,

        /// <summary>
        /// Bonus pickups use the 9000 range.
        /// </summary>
        Bonus_Ammo25 = 9001,
        Bonus_tier1_ammo = 9010,
        Bonus_tier2_ammo = 9020,
        Bonus_tier3_ammo = 9030,
        Bonus_heal_25 = 9040,
        Bonus_ammo_restore = 9050,

        ////Survival mode stat upgrades

        Stat_surv_pencil_ammoCap = 5000,
        Stat_surv_pistol_ammoCap = 5001,
        Stat_surv_shotgun_ammoCap = 5002,
        Stat_surv_grenades_ammoCap = 5003,
        Stat_surv_machinegun_ammoCap = 5004,
        Stat_surv_railgun_ammoCap = 5005,
        Stat_surv_rocket_ammoCap = 5006,

        /// <summary>
        /// Survival stat values in this block match StatType's surv_ members exactly, so an integer
        /// cast between the enums keeps the name.
        /// </summary>
        Stat_surv_coin_magnet = 999001,
        Stat_surv_pencil_heal = 999010,

        Stat_surv_player_speed = 100001,
        Stat_surv_player_maxhealth = 100002,
        Stat_surv_player_coinup = 100003,

        /// <summary>
        /// Stat_FlashlightLevel matches StatType.FlashlightLevel_Upgrade at 123002; 123001 has no
        /// StatType counterpart.
        /// </summary>
        Stat_KickStaminaRestoringSpeed = 123001,
        Stat_FlashlightLevel = 123002,

        //ShopCategoryItemsGroup
        Shop_heal = 200001,
        Shop_armor = 200002,

        Shop_Ammo_Shotgun = 200010,
        Shop_Ammo_Chaingun = 200011,
        Shop_Ammo_Railgun = 200012,
        Shop_Ammo_Rocket = 200013,
        Shop_Ammo_Nuke = 200014,
        Shop_Ammo_Pistol = 200015,
        Shop_Weapon_Pistol = 200016,

        Shop_Gold_Clip = 200020,
    }
}
