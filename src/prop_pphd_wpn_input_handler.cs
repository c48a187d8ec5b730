/*
 * Declares an empty component with no fields or behavior of its own.
 */
using UnityEngine;

public class prop_pphd_wpn_input_handler : MonoBehaviour
{
}
