/// <summary>
/// Callback hook for pooled objects, invoked when an object is despawned.
/// </summary>
public interface IPoolablePPRHD
{
    public void OnDespawned();
}
