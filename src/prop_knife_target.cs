/*
 * Declares an empty component that adds no fields or behavior.
 */
using UnityEngine;

public class prop_knife_target : MonoBehaviour
{
}
