/// <summary>
/// Exposes the current profile name as a read-only string.
/// </summary>
public interface ICoreGameSetup
{
    string ProfileName { get; }
}
