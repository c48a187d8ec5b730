using UnityEngine;

/// <summary>
/// The meter the spawner adds to an enemy it spawns as a damage doll.
/// </summary>
public class DpsMeter : MonoBehaviour
{
    public bool DamageDoll;
}
