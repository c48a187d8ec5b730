/*
 * An empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

public class prop_death_cause_corpse_spawner : MonoBehaviour
{
    
}
