/*
 * A MonoBehaviour with empty Start and Update callbacks, so it adds no behaviour.
 */
using UnityEngine;

public class prop_player_charge_super_punch : MonoBehaviour
{
    void Start()
    {
        
    }

    
    void Update()
    {
        
    }
}
