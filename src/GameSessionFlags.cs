using AI.Agents;

/// <summary>
/// Flag container keyed by object; its Type enum defines only None.
/// </summary>
public class GameSessionFlags : FlagsContainer<object>
{
    public enum Type
    {
        None
    }
}
