/*
 * Forwards a freeze-frame call, and a slowdown call at factor 0.5, to the player feedback
 * singleton as public methods an Animator event can reach.
 */
using UnityEngine;
using DALDELOR.Scripts.ToolsEngine;

public class MELDEVO_Ability_AnimatorMethodsReplicator : MonoBehaviour
{
    public void FreezeTime(float time)
    {
        Singleton<PPRHD_player_feedback>.Instance.freeze_frame(time);
    }
    public void SlowDownTime(float time)
    {
        Singleton<PPRHD_player_feedback>.Instance.slowdown_time(time,0.5f);
    }
}
