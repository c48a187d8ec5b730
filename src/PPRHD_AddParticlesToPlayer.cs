/*
 * Spawns a copy of the Particles prefab parented to the player's camera, so it moves with the
 * view.
 */
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Serialization;

public class PPRHD_AddParticlesToPlayer : MonoBehaviour
{
    public GameObject Particles;
    public void AddParticlesToPlayer()
    {
        Instantiate(Particles, Singleton<PPRHD_player_locomotion_rb>.Instance.PlayerCamera.transform);
    }
}
