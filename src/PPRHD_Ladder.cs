/*
 * Marks the player as on a ladder while it is inside this trigger, stopping its motion and dash on
 * entry.
 */
using UnityEngine;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;

public class PPRHD_Ladder : MonoBehaviour
{
    private bool isPlayerAreadyOnLadder;

    private void Start()
    {
        // Doubles the x scale at start; for example, 1 becomes 2.
        transform.localScale = new Vector3(transform.localScale.x * 2, transform.localScale.y, transform.localScale.z);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("PPRHD_Player"))
        {
            // Guards against repeated enter events before an exit, so the stop and the dash cancel
            // run once per stay.
            if (isPlayerAreadyOnLadder) return;

            isPlayerAreadyOnLadder = true;

            Singleton<PPRHD_player_locomotion_rb>.Instance.StopNoKinematic();
            Singleton<PPRHD_player_locomotion_rb>.Instance.ManualStopDash();
            Singleton<PPRHD_player_locomotion_rb>.Instance.IsOnLadder = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("PPRHD_Player"))
        {
            isPlayerAreadyOnLadder = false;
            Singleton<PPRHD_player_locomotion_rb>.Instance.IsOnLadder = false;
        }
    }
}
