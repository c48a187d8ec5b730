/// <summary>
/// Four movement directions plus None, which is zero and therefore the default value.
/// </summary>
public enum Direction
{
    None = 0,
    Left = 1,
    Right = 2,
    Up = 3,
    Down = 4,
}
