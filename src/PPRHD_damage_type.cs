/// <summary>
/// Implicit values 0–4 (HighImpactForce through PlayerMelee) mix with explicit codes; every value
/// is distinct, unset is -1.
/// </summary>
public enum PPRHD_damage_type
{
	HighImpactForce,
	BulletGeneric,
	Explosion,
	Fire,
	PlayerMelee,
	PlayerLegKickImpact = 41,
    ShotgunPellet = 6902,
    Lazer = 5,
	WallHit = 1001,
	Eraser = 101,
	ExplosionDetonation = 102,
	KickedObjectImpact = 103,
	Grenade = 104,
	Scissors = 105,
	PlayerJumpOn = 106,
	unset = -1
}
