/// <summary>
/// Int-backed states idle (100) and equip (200); the default value 0 matches neither.
/// </summary>
public enum PPRHD_WPN_State : int
{
	idle = 100,
	equip = 200
}
