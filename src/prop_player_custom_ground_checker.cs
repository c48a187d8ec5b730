/*
 * IsGrounded tests a capsule of radius 1 between this position and one unit below it, so it
 * reaches two units down. It reports whether any collider in LayerMask overlaps that capsule.
 */
using UnityEngine;

public class prop_player_custom_ground_checker : MonoBehaviour
{
    public LayerMask LayerMask;
    public bool IsGrounded()
    {
        return Physics.CheckCapsule(transform.position, transform.position + Vector3.down, 1f, LayerMask);
    }


    void Update()
    {
        
    }
}
