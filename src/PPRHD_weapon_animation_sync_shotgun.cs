/*
 * Ejects two shells from this object's transform through the linked shootable, passing zero and
 * then 0.1 on each axis as the third argument.
 */
using UnityEngine;

public class PPRHD_weapon_animation_sync_shotgun : PPRHD_weapon_animation_sync
{
    public PPRHD_WPN_Shootable _shootable;

    public void EjectShell()
    {
        _shootable.EjectShellFrom(this.transform, _shootable.Shell, Vector3.zero,10f);
        _shootable.EjectShellFrom(this.transform, _shootable.Shell, Vector3.one * 0.1f,10f);
    }
}
