using System.Collections.Generic;
using UnityEngine;

public class MELDEVO_destructible_object : PPRHD_level_object_base
{
    public List<MELDEVO_Action> MELDEVO_action_on_destroy = new List<MELDEVO_Action>();
    
    public List<GameObject> objects_to_disable = new List<GameObject>();
    public List<GameObject> objects_to_enable = new List<GameObject>();
    
    /// <summary>
    /// Disables first, then enables, so an object in both lists ends up active.
    /// MELDEVO_action_on_destroy is not run here.
    /// </summary>
    public void Destroy_object()
    {
        if (objects_to_disable.Count > 0)
        {
            foreach (var o in objects_to_disable)
            {
                o.SetActive(false);
            }   
        }
        if (objects_to_enable.Count > 0)
        {
            foreach (var o in objects_to_enable)
            {
                o.SetActive(true);
            }
        }
    }
}
