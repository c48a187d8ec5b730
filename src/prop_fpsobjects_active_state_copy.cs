/*
 * Mirrors this component's active state onto another object: on while this is active and enabled,
 * off when it is disabled.
 */
using UnityEngine;

public class prop_fpsobjects_active_state_copy : MonoBehaviour
{
    public GameObject fps_object_to_copy;

    void Update()
    {
        // Update runs only while the component is active and enabled, so this always sets true;
        // OnDisable handles the off case.
        fps_object_to_copy.SetActive(isActiveAndEnabled);
    }

    void OnDisable()
    {
        if (fps_object_to_copy != null)
            fps_object_to_copy.SetActive(false);
    }
}
