/*
 * Hides this object's renderer at start unless SeenInPlayMode is ticked.
 */
using UnityEngine;

public class ColliderTriggerZoneThings : MonoBehaviour
{
    public bool SeenInPlayMode = false;

    void Start()
    {
        gameObject.GetComponent<Renderer>().enabled = SeenInPlayMode;
    }

    void Update()
    {
        
    }
}
