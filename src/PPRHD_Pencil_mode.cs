/// <summary>
/// Pencil modes with explicit values. None of them is zero, so an unset field holds no named mode.
/// </summary>
public enum PPRHD_Pencil_mode
{
    Vandalism = 10,
    RealityHacker = 20,
    Bombs = 100,
    Lootbox = 110,
    Door = 1_000,
    JumpPad = 1_010,
}
