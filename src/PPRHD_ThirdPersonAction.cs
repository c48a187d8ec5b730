/// <summary>
/// Lists five third-person actions, Shot through Hit, implicitly numbered 0 to 4.
/// </summary>
public enum PPRHD_ThirdPersonAction
{
	Shot,
	AltShot,
	Draw,
	Eraze,
	Hit
}
