/// <summary>
/// Gib kinds: Generic is zero and the default, and Meat is ten.
/// </summary>
public enum PPRHD_GibsType
{
    Generic = 0, 
    Meat 	= 10,
}
