/// <summary>
/// Contract for gore objects: their gore type, a destroying flag, and teardown calls.
/// </summary>
public interface PPRHD_GoreObject
{
	public PPRHD_GoreType GoreObjectType { get; set; }
    
    public bool IsDestroying { get; set; }

    public void StartDestroying();
    public void OnDestroy();
}
