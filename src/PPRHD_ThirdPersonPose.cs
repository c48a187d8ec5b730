/// <summary>
/// Eight third-person poses, numbered 0 (Melee) to 7 (RailGun) in declaration order.
/// </summary>
public enum PPRHD_ThirdPersonPose
{
	Melee,
	Pistol,
	Shotgun,
	RocketLauncher,
	Pencil,
	Nuke,
	MachineGun,
	RailGun
}
