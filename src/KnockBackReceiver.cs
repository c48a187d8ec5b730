using UnityEngine;

/// <summary>
/// Marks an object that explosions and kicks may knock back.
/// </summary>
public class KnockBackReceiver : MonoBehaviour
{
}
