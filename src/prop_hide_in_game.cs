/*
 * Hides the renderer on this object and on all its children a tenth of a second after Start,
 * leaving the objects themselves active.
 */
using UnityEngine;

public class prop_hide_in_game : MonoBehaviour
{
    private void Start()
    {
        Invoke(nameof(HideRenderers), 0.1f);
    }

    private void HideRenderers()
    {
        if (GetComponent<Renderer>())
        {
            GetComponent<Renderer>().enabled = false;
        }

        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer p in renderers)
        {
            p.enabled = false;
        }
    }
}
