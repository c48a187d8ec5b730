/// <summary>
/// Spawnable object kinds; Empty is zero, so it is the default value.
/// </summary>
public enum PPRHD_SpawnableObjects
{
    Empty = 0,
    ExplosiveBarrel = 10,
    RageBarrel = 20,
}
