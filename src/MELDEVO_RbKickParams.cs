/*
 * Holds three per-object kick flags; EnableCancelKick sets CancelKick from a bool.
 */
using UnityEngine;

public class MELDEVO_RbKickParams : MonoBehaviour
{
    public bool PlayerIsStaticWhenKickThisObject;
    public bool noRotateForce;
    public bool CancelKick;

    public void EnableCancelKick(bool enable)
    {
        CancelKick = enable;
    }
}
