/*
 * Holds one inspector-set DrawState per object: no glow, draw or erase.
 */
using UnityEngine;

public class PPRHD_DrawableIndicator : MonoBehaviour
{
    public enum DrawState
    {
        NoGlow = 0,
        Draw = 10,
        Eraze = 20,
    }
    
#pragma warning disable FBD002
    public DrawState MyDrawState;
#pragma warning restore FBD002
}
