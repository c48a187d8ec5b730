/// <summary>
/// Three display states, with no as zero and therefore the default.
/// </summary>
public enum PPRHD_HackDisplayPower
{
    no = 0,
    good = 1,
    bad = 2,
}
