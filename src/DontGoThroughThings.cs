using UnityEngine;

/// <summary>
/// Marks a body kept from passing through thin colliders while it moves fast: an agent switches it on
/// while it falls and off again, a plugged socket object switches it off.
/// </summary>
public class DontGoThroughThings : MonoBehaviour
{
}
