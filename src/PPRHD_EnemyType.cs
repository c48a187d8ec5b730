/// <summary>
/// Enemy kinds with explicit, non-sequential values written with digit separators, so each number
/// is fixed regardless of order. Empty is 999_999_999 rather than zero, so an unset PPRHD_EnemyType
/// field reads as Zombie, not Empty. The boss eyes and named bosses sit in the 9000 range,
/// alongside Janitor at 9100.
/// </summary>
public enum PPRHD_EnemyType
{
    Empty						= 999_999_999,
    SlowZombie					= 380,
    Zombie						= 0,
    DoodleBob					= 41_566,
    RedZombie					= 666_003,
    Berserker					= 350,
    CryingMan					= 410,
    Brute						= 400,
    MagAgent					= 48_565,
    ZombieShooter				= 381,
    Shooter						= 1,
    Shotgunner					= 101,
    CannibalRocket				= 110,
    Janitor						= 9100,
    Chaingunner					= 102,
    BombGuy						= 103,
    RocketGuy					= 104,
    Wizard 						= 105,
    Tarakan						= 666_001,
    Tarakan_Big					= 666_002,
    Facehugger					= 75_837,
    SpawnPool					= 74_653,
    CrossedTurret				= 93_898,
    
    Scientist					= 310,
    Meatling					= 320,
    Bomber						= 330,
    Mancubus					= 360,
    Ghost						= 370,
    MeatBall					= 390,
    GuardPistol					= 420,
    GuardShotgun				= 430,
    GuardRocket					= 450,
    Proto_Tank					= 460,
    
    BossEye						= 9000,
    BossEye2					= 9001,
    BossEye3					= 9002,
            
    Boss_Abomination			= 9200,
    Boss_Butcher				= 9201,
    Boss_HandyHelper			= 9202
}
