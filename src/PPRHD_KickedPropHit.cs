/*
 * Plain data record pairing a kicked object, the object it hit, and the kind of hit.
 */
using UnityEngine;


public struct PPRHD_KickedPropHit
{
    public GameObject Kicked;
    public GameObject Target;
    public PPRHD_KickedPropHitType Type;
}
