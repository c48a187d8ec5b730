/// <summary>
/// Snapshot kinds: None by default, or Pause.
/// </summary>
public enum Snapshot
{
   None,
   Pause
}
