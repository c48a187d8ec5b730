/// <summary>
/// Four usable interaction kinds, Use (0) through Erase (3); Use is the default value.
/// </summary>
public enum PPRHD_UsableType
{
	Use,
	Destroy,
	Draw,
	Erase
}
