/*
 * Identifies each upgradable stat and perk by integer value. After the first five sequential
 * members, values are set explicitly and grouped by numeric range, so each member's number stays
 * fixed regardless of where it is declared or whether new members are inserted.
 */
namespace Characters.Stats
{
    public enum StatType
    {
        None,
        MovementSpeed,
        KickDamage,
        SmthCool,
        JumpHeight,
        FlashLightUpgrade,
        /// <summary>
        /// These surv_ ammo cap, coin, heal and player members share values with the Stat_surv_
        /// members of Items.ItemType, so an integer cast between the two enums pairs them by name.
        /// </summary>
        surv_pencil_ammoCap = 5000,
        surv_pistol_ammoCap = 5001,
        surv_shotgun_ammoCap = 5002,
        surv_grenades_ammoCap = 5003,
        surv_machinegun_ammoCap = 5004,
        surv_railgun_ammoCap = 5005,
        surv_rocket_ammoCap = 5006,
        surv_coin_magnet = 999001,
        surv_pencil_heal = 999010,

        surv_player_speed = 100001,
        surv_player_maxhealth = 100002,
        surv_player_coinup = 100003,

        /// <summary>
        /// FlashlightLevel_Upgrade shares 123002 with ItemType.Stat_FlashlightLevel.
        /// </summary>
        FlashlightLevel_Upgrade = 123002,

        /// <summary>
        /// Most player, ability, clip, barrel, pencil bomb and eraser upgrades and perks use values
        /// in the 123000 range, not declared in value order; for example 123010 precedes 123011 and
        /// 123030.
        /// </summary>
        Player_Health_Max_Upgrade = 123010,
        Player_HeadJump_Damage_Upgrade = 123030,
        Player_Slide_Damage_Upgrade = 123031,
        Player_Kick_Damage_Upgrade = 123032,

        HealAbility_Healing_Perk = 123011,
        ObjectsPickup_Perk = 123012,

        NormalClips_Amount_Upgrade = 123071,
        NormalClips_MobDrops_Perk = 123072,
        NormalClips_SkillPointsInShop_Perk = 12373,

        Barrels_DropAmmo_Perk = 123021,
        Barrels_NoDamagePlayer_Perk = 123022,

        PencilBomb_Amount_Upgrade = 123092,
        PencilBomb_RegenSpeed_Upgrade = 123093,
        PencilBomb_NoDamagePlayer_Perk = 123094,
        PencilBomb_NukeAmmoDrop_Perk = 123095,
        PencilBomb_RegenByErase_Upgrade = 123096,
        PencilBomb_DamageOnCollision_Upgrade = 123097,

        PencilEraser_Damage_Upgrade = 123081,
        PencilEraser_Healing_Upgrade = 123082,

        /// <summary>
        /// Ammo maximum upgrades use 124001 to 124006, one per weapon from pistol to nuke.
        /// </summary>
        AmmoMax_Pistol_Upgrade = 124001,
        AmmoMax_Shotgun_Upgrade = 124002,
        AmmoMax_Chaingun_Upgrade = 124003,
        AmmoMax_Railgun_Upgrade = 124004,
        AmmoMax_Rockets_Upgrade = 124005,
        AmmoMax_Nuke_Upgrade = 124006,

        /// <summary>
        /// Weapon perks use the 322000 range: 3220xx for alternate fire, 3221xx for akimbo.
        /// </summary>
        Weapon_Pistol_Fire2_Perk = 322001,
        Weapon_Rocket_Fire2_Perk = 322005,

        Weapon_Pistol_Akimbo_Perk = 322101,
        Weapon_Shotgun_Akimbo_Perk = 322102,
        Weapon_Machinegun_Akimbo_Perk = 322103,
        Weapon_Railgun_Akimbo_Perk = 322104,
        Weapon_Rocket_Akimbo_Perk = 322105,
        Weapon_Nuke_Akimbo_Perk = 322106,

        GoldCoin_Shop_Mp = 666001,

        /// <summary>
        /// Survival unlocks and modifiers use 777001 to 777011; survival akimbo uses 7771xx and
        /// survival rocket alternate fire 777205.
        /// </summary>
        Survival_Pencil_Unlock = 777001,
        Survival_Shotgun_Unlock = 777002,
        Survival_Machinegun_Unlock = 777003,
        Survival_Railgun_Unlock = 777004,
        Survival_Rocket_Unlock = 777005,
        Survival_Nuke_Unlock = 777006,

        Survival_SlowMotion = 777007,
        Survival_InfiniteSlide = 777008,
        Survival_QuickSwap = 777009,
        Survival_Barrels = 777010,
        Survival_PencilSharpers = 777011,

        Survival_Pistol_Akimbo = 777101,
        Survival_Shotgun_Akimbo = 777102,
        Survival_Machinegun_Akimbo = 777103,
        Survival_Railgun_Akimbo = 777104,
        Survival_Rocket_Akimbo = 777105,
        Survival_Nuke_Akimbo = 777106,

        Survival_Rocket_Fire2 = 777205
    }
}
