/*
 * Reports which interaction prompt a prop offers, based on the component references set on it.
 * GetMyInteractionType checks in a fixed order: a living, mortal Health gives destroy, and an
 * unmoved MovableByLeg gives leg_kick. An inactive WhitePaperObject gives none, and a Meat in the
 * normal paper mask state gives draw. Every other combination returns none.
 * interaction_checker_logic reads this each frame to pick its icon.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.SceneManagement;

public class prop_UI_interaction_syncer : MonoBehaviour
{
    public enum interaction_type
    {

        none,
        leg_kick,
        draw,
        erase,
        destroy,
        use,
        sharpen
    }



    public PPRHD_Health_Base Health;
    public PPRHD_DrawableObjectBase WhitePaperObject;
    public PPRHD_movable_by_leg MovableByLeg;
    public MELDEVO_button UsableButton;
    public PPRHD_Meat Meat;
    public PPRHD_Door Door;
    public MELDEVO_ai_corpse Corpse;

    void Awake()
    {
        
    }





    public interaction_type GetMyInteractionType()
    {
        // Order sets priority: a prop with both a living Health and an unmoved MovableByLeg shows
        // destroy.
        if (Health && !Health.IsDead && !Health.Immortal) return interaction_type.destroy;
        else if (MovableByLeg && !MovableByLeg.moved_already) return interaction_type.leg_kick;

        else if (WhitePaperObject && !WhitePaperObject.gameObject.activeSelf) return interaction_type.none;
        else if (Meat)
        {
            // Only the normal paper mask state offers drawing; dead, alive and any other state end
            // up as none.
            if (Meat.PPRHD_CurrentMeatObjectState == PPRHD_MeatFaceState.normal_paper_state_mask) return interaction_type.draw;
            else if (Meat.PPRHD_CurrentMeatObjectState == PPRHD_MeatFaceState.dead) return interaction_type.none;
            else if (Meat.PPRHD_CurrentMeatObjectState == PPRHD_MeatFaceState.alive) return interaction_type.none;

        }
        if (UsableButton || Door) {  }
        if (Corpse) { if (PPRHD_UI_manager.Instance.pencil_tutorial_hide_ui ) { }; return interaction_type.none; }


        return interaction_type.none;


    }

}
