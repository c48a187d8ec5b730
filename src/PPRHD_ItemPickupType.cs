/// <summary>
/// Pickup kinds with explicit values. None is 0 and the default, while Empty is -1, so the two are
/// distinct and an unset field reads as None. The keys use 30 to 32, the same values as the keys in
/// PPRHD_ResourceType, so a cast between the enums maps keys directly. The weapon values 100, 200,
/// 300, 400 and 500 cast to the matching ammo resources.
/// </summary>
public enum PPRHD_ItemPickupType
{
    None = 0,
    Empty = -1,
    
    // HEALTH & COINS
    health = 69_001,
    health_small = 310,
    health_shard = 311,
    coin = 69_002,
    gold_coin = 69_010,
    coin_blood = 103,

    // AMMO
    pistol_ammo = 42_001,
    pistol_ammo_small = 42_010,
    shotgun_ammo = 42_002,
    shotgun_ammo_small = 42_020,

    // WEAPONS
    wpn_pistol = 322_001,
    wpn_shotgun = 322_002,
    wpn_pencil = 444_444,

    wpn_machinegun = 100,
    ammo_machinegun_mid = 101,

    wpn_railgun = 200,
    ammo_railgun_mid = 201,

    wpn_grenades = 300, //assault grenades
    ammo_grenades_small = 302, //assault grenades

    wpn_rocketlauncher = 400,
    ammo_rocketlauncher_small = 402,

    wpn_nuke = 500,
    ammo_nuke = 502,

    // BLOOD
    blood = 66_601,

    //ABILITIES
    ability_heal = 77_001,
    ability_targets = 77_002,
    ability_stungrenades = 77_003,
    ability_firegrenades = 77_004,
    ability_scissors = 77_005,

    //pencil
    pencilAbility_reality = 80_001,
    pencilAbility_vandalism = 80_010,
    pencilAbility_bombs = 80_020,

    //keys
    key_blue = 30,
    key_red = 31,
    key_yellow = 32,
    armorDefault = 33,

    //buffs
    buff_damage  = 90_001,
    buff_fire_rate = 90_002,
    buff_akimbo = 90_003,
    buff_invulnerability = 90_004,
    buff_random = 90_005,

}
