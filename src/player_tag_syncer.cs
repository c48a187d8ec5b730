/*
 * A MonoBehaviour with empty Start and Update callbacks, so it adds no behaviour.
 */
using UnityEngine;

public class player_tag_syncer : MonoBehaviour
{
    void Start()
    {
        
    }

    
    void Update()
    {
        
    }
}
