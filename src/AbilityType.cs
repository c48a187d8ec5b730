/// <summary>
/// Ability identifiers numbered 0 through 12 in declaration order, with None as the zero default.
/// </summary>
public enum AbilityType {
	None = 0,
	Flashlight = 1,
	HandKnife = 2,
	Heal = 3,
	LegKick = 4,
	Targets = 5,
	Grenades = 6,
	Scissors = 7,
	FireGrenades = 8,
	Map = 9,
	
	Pencil_Use  = 10,
	Pencil_Erase = 11,
	Pencil_Bomb = 12
}
