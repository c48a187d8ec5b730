/*
 * When the required explosive destructible dies, a gas prefab spawns at the barrel's collider
 * centre and an optional sound plays there. Any rage clouds parented under the barrel are then
 * released.
 */
using UnityEngine;
using FMODUnity;

[RequireComponent(typeof(PPRHD_Destructibe_Explosive))]
public class PPRHD_RageBarrel : MonoBehaviour
{
    public MELDEVO_RageGas GasPrefab;

    [EventRef]
    public string GasSound;

    private void Awake()
    {
        // AddOnce ties the gas release to the death event a single time.
        GetComponent<PPRHD_Destructibe_Explosive>().OnDied.AddOnce(_ => ReleaseGas());
    }

    private void ReleaseGas()
    {
        var pos = GetCenter();

        if (GasPrefab)
        {
            Instantiate(GasPrefab, pos, Quaternion.identity);
        }

        if (!string.IsNullOrEmpty(GasSound))
        {
            GameSounds.Instance.PlayOneShot(GasSound, pos);
        }

        foreach (var cloud in GetComponentsInChildren<PPRHD_RageCloud>())
        {
            cloud.Release();
        }
    }

    /// <summary>
    /// Uses the first child collider's bounds centre, and falls back to the transform position when
    /// there is none.
    /// </summary>
    private Vector3 GetCenter()
    {
        var collider = GetComponentInChildren<Collider>();
        if (!collider)
        {
            return transform.position;
        }

        return collider.bounds.center;
    }
}
