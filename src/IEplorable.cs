/// <summary>
/// Marks an object whose explored flag can be read and set from outside.
/// </summary>
public interface IEplorable
{
    public bool IsExplored { get; set; }
}
