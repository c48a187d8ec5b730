/*
 * A MonoBehaviour with empty Start and Update callbacks, so it adds no behaviour.
 */
using UnityEngine;

public class press_plate_logic : MonoBehaviour
{
    void Start()
    {
        
    }

    
    void Update()
    {
        
    }
}
