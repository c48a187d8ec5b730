using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toggles all direct children together. The object itself stays active, so the coroutine keeps
/// running while the children are hidden.
/// </summary>
public class GlitchFlicker : MonoBehaviour
{
    public float minActiveTime = 1.0f;  // Minimum time the children stay active
    public float maxActiveTime = 5.0f;  // Maximum time the children stay active
    public float minInactiveTime = 1.0f;  // Minimum time the children stay inactive
    public float maxInactiveTime = 5.0f;  // Maximum time the children stay inactive

    void Start()
    {
        // Started only in Start, so once this object has been disabled and re-enabled the flicker
        // does not resume.
        StartCoroutine(ToggleGameObject());
    }

    IEnumerator ToggleGameObject()
    {
        while (true)
        {
            // Activate the children
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
            
            // Wait for a random time between minActiveTime and maxActiveTime
            float activeTime = Random.Range(minActiveTime, maxActiveTime);
            yield return new WaitForSeconds(activeTime);

            // Deactivate the children
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }

            // Wait for a random time between minInactiveTime and maxInactiveTime
            float inactiveTime = Random.Range(minInactiveTime, maxInactiveTime);
            yield return new WaitForSeconds(inactiveTime);
        }
    }
}
