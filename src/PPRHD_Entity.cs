/// <summary>
/// Exposes a settable string tag that identifies an entity.
/// </summary>
public interface PPRHD_Entity
{
    public string MELDEVO_EntityTag { get; set; }
}
