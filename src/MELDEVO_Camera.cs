/*
 * Scene-wide singleton that only holds camera-related transforms assigned in the inspector.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class MELDEVO_Camera : Singleton<MELDEVO_Camera>
{
    public Transform locatorFirstPersonItem;
    public Transform ShakeCamera;

    public Transform LocatorFirstPersonPosition;
    public Transform LocatorBob;
}
