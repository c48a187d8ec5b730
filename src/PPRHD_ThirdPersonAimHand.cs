/// <summary>
/// None comes first, so it is value 0 and the enum's default.
/// </summary>
public enum PPRHD_ThirdPersonAimHand
{
	None,
	Right,
	Left
}
