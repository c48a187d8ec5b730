/*
 * Shows one interaction prompt icon for the prop currently inside this trigger. Awake finds six
 * icons by name and hides them. OnTriggerEnter remembers the latest prop_UI_interaction_syncer to
 * enter, and OnTriggerExit forgets it only if it is that same one. Each Update asks the prop for
 * its interaction type and shows the matching icon. It hides all icons first when the type
 * changes, and whenever the prop is gone, inactive or reports none.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static prop_UI_interaction_syncer;

public class interaction_checker_logic : MonoBehaviour
{

    /// <summary>
    /// These public fields are overwritten in Awake by GameObject.Find, which skips inactive
    /// objects, so each named icon must exist and be active at load or Awake throws.
    /// </summary>
    public GameObject leg_kick_ui_icon;
    public GameObject draw_interaction_icon;
    public GameObject destroy_interaction_icon;
    public GameObject use_interaction_icon;
    public GameObject eraze_interaction_icon;
    public GameObject sharp_interaction_icon;

    TextMeshProUGUI use_interaction_icon_text;

    /// <summary>
    /// Only one prop is tracked: a newer one entering replaces it, and the older one is not
    /// restored when the newer leaves.
    /// </summary>
    prop_UI_interaction_syncer object_in_trigger;
    /// <summary>
    /// The type whose icon is currently shown, used to detect a change and hide the old icon.
    /// </summary>
    interaction_type drawn_type = interaction_type.none;
    public List<prop_UI_interaction_syncer> objects_in_checker = new List<prop_UI_interaction_syncer>();

    void Awake()
    {
        leg_kick_ui_icon = GameObject.Find("leg_kick_interaction_icon");
        leg_kick_ui_icon.SetActive(false);

        draw_interaction_icon = GameObject.Find("draw_interaction_icon");
        draw_interaction_icon.SetActive(false);

        destroy_interaction_icon = GameObject.Find("destroy_interaction_icon");
        destroy_interaction_icon.SetActive(false);

        use_interaction_icon = GameObject.Find("use_interaction_icon");
        use_interaction_icon.SetActive(false);

        eraze_interaction_icon = GameObject.Find("eraze_interaction_icon");
        eraze_interaction_icon.SetActive(false);

        sharp_interaction_icon = GameObject.Find("sharp_interaction_icon");
        sharp_interaction_icon.SetActive(false);

        // The label under the use icon; hide_all_icons resets it to "Use".
        use_interaction_icon_text = use_interaction_icon.GetComponentInChildren<TextMeshProUGUI>();
    }


    void OnTriggerEnter(Collider other)
    {

        if (other.GetComponent<prop_UI_interaction_syncer>())
        {
            object_in_trigger = other.GetComponent<prop_UI_interaction_syncer>();
        }


    }

    void Update()
    {

        // Unity's null check also treats a destroyed prop as absent, so its icon is hidden.
        if (object_in_trigger && object_in_trigger.gameObject.activeSelf && object_in_trigger.GetMyInteractionType() != interaction_type.none)
        {

            // Hiding before switching stops the previous type's icon from staying visible next to
            // the new one.
            if (object_in_trigger.GetMyInteractionType() != drawn_type)
            {
                hide_all_icons();
                drawn_type = object_in_trigger.GetMyInteractionType();
            }
            // Runs every frame while a prop is present; setting an already active icon active
            // again changes nothing.
            draw_icon(object_in_trigger);
        }
        else
        {

            hide_all_icons();
            drawn_type = interaction_type.none;

        }
    }

    void draw_icon(prop_UI_interaction_syncer syncer)
    {

        switch (syncer.GetMyInteractionType())
        {
            case interaction_type.leg_kick:
                leg_kick_ui_icon.SetActive(true);
                break;
            case interaction_type.draw:
                draw_interaction_icon.SetActive(true);
                break;
            case interaction_type.destroy:
                destroy_interaction_icon.SetActive(true);
                break;

            case interaction_type.use:
                use_interaction_icon.SetActive(true);
                if (!object_in_trigger.UsableButton)
                {
                    var door = object_in_trigger.GetComponent<PPRHD_Door>();
                    if (door)
                    {

                    }
                }
                break;

            case interaction_type.erase:
                eraze_interaction_icon.SetActive(true);
                break;

            case interaction_type.sharpen:
                sharp_interaction_icon.SetActive(true);
                break;


            default:
                break;
        }
    }

    /// <summary>
    /// Turns every icon off and restores the use label, so the next draw starts from a clean state.
    /// </summary>
    void hide_all_icons()
    {
        leg_kick_ui_icon.SetActive(false);
        draw_interaction_icon.SetActive(false);
        destroy_interaction_icon.SetActive(false);
        use_interaction_icon.SetActive(false);
        eraze_interaction_icon.SetActive(false);
        sharp_interaction_icon.SetActive(false);
        use_interaction_icon_text.text = "Use";


    }
    /// <summary>
    /// A collider without the syncer gives null here, which only clears the field when nothing is
    /// tracked anyway.
    /// </summary>
    void OnTriggerExit(Collider other)
    {

        if (other.GetComponent<prop_UI_interaction_syncer>() == object_in_trigger)
        {
            object_in_trigger = null;

        }
    }
}
