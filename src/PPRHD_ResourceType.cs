/// <summary>
/// Resource kinds, with None as 0 and the default. The keys at 30 to 32 and the ammo at 100 to 500
/// share values with PPRHD_ItemPickupType members.
/// </summary>
public enum PPRHD_ResourceType
{
    None = 0,
    coins = 999_001,
    ammo_pistol = 999_002,
    ammo_shotgun = 999_003,
    ammo_machinegun = 100,
    ammo_railgun = 200,
    ammo_grenades = 300, //assault grenades
    ammo_rockets = 400,
    ammo_nuke = 500,
    blood = 999_004,
    ink = 10,
    secrets = 1_000,
    key_blue = 30,
    key_red = 31,
    key_yellow = 32,

    gold_coins = 999_005,
}
