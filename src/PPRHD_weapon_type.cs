/// <summary>
/// None is 0; Shotgun and MachineGun follow Pistol implicitly as 690002 and 690003.
/// </summary>
public enum PPRHD_weapon_type
{
    None,
	Pistol = 690001,
	Shotgun,
	MachineGun,
    RailGun = 400,
    Grenades = 500,
    RocketLauncher = 600,
    Nuke = 700,
    Pencil = 4200001
}
