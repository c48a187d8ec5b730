/// <summary>
/// Kinds of object a kicked prop can hit, with implicit values starting at zero.
/// </summary>
public enum PPRHD_KickedPropHitType
{
    Enemy, 
    Explosive, 
    Prop
}
