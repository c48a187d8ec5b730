/// <summary>
/// Members after None are numbered implicitly: GoombaKill is 1, Kill is 13 and SlidingUnderEnemy is
/// 25. Inserting a member shifts every later value.
/// </summary>
public enum PPRHD_Combos
{
    None = 0,
    GoombaKill, //kill an enemy by landing on it
    Parry, //block an attack
    GotHit, //self-explanatory, i assume
    KickedBombHit, //an enemy was killed by a pencil bomb kicked by player
    PencilBomb, //player activated a placed pencil bomb
    FireDot,
    Kick,
    AirKick,
    EnemyToBomb, //got kill by a bomb spawned by enemy
    RailgunLineshot, //killed multiple enemies with a standing still railgun hit or bounces
    Cheat,
    Kaboom,
    Kill, //just a regular kill
    MidKill,
    HeavyKill,
    AirKill,
    MultiKill,
    HitBullet,
    HitShotgun,
    HitLazer,
    HitRocket,
    HitNuke,
    WallKick,
    SuperGoombaKill, //jump, air dash, kill: combo
    SlidingUnderEnemy,
}
