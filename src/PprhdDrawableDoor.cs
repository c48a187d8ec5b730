/*
 * A drawable door that can be drawn once and never erased. Drawing disables its collider, swaps
 * the old door for the new one, hides the button, spawns sparks and replaces the drawable tag
 * across the hierarchy.
 */
using UnityEngine;

public class PprhdDrawableDoor : PPRHD_DrawableObjectBase
{
    public GameObject DoorOld;
    public GameObject DoorNew;
    public GameObject button;
    private bool _drawnOnce;

    public override bool ShowUseButton => base.ShowUseButton && !_drawnOnce;

    public override void Draw(bool silent = false)
    {
        // _drawnOnce is set before base.Draw runs, so the door swaps its visuals even if the base
        // ignores the draw because the door is locked.
        if (_drawnOnce)
            return;
        _drawnOnce = true;
        
        GetComponent<Collider>().enabled = false;
        
        base.Draw(silent);
        DoorOld.SetActive(false);
        DoorNew.SetActive(true);
        button.SetActive(false);
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Sparks, DoorNew.GetComponentInChildren<Collider>().bounds.center, Vector3.up, 1f);
        transform.ReplaceTagRecursively("PPRHD_Drawable", "Untagged");
    }

    public override void Eraze()
    {
        // Once the door has been drawn, Eraze does nothing, so the new door stays.
        if (_drawnOnce)
            return;
        base.Eraze();
    }
}
