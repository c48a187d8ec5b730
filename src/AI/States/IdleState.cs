/*
 * Waits until something should wake the agent: a target override, a detected player when
 * IsTryingToDetectPlayer is set, or autoSwitchToNext alone. Any of these runs nextState, and
 * nothing happens while the sensor ignores everything.
 */
namespace AI.States
{
    using System;
    using AI.Behaviours;
    using UnityEngine;

    [Serializable]
    public class IdleState : AIState
    {
        public PPRHD_AI_State nextState = PPRHD_AI_State.Chase;
        public bool IsTryingToDetectPlayer = true;
        public bool autoSwitchToNext;
        public override PPRHD_AI_State Type => PPRHD_AI_State.Idle;

        public override void OnUpdate(float deltaTime)
        {
            if (Agent.Sensor.IgnoreEverything)
                return;

            if (Agent is AggroEnemy { HasTargetOverride: true })
            {
                RunState(nextState);
                return;
            }

            if (IsTryingToDetectPlayer)
            {
                Agent.TryDetectPlayer();
                if (Agent.Sensor.IsPlayerDetected)
                {
                    RunState(nextState);
                }
            }

            if (autoSwitchToNext)
                RunState(nextState);
        }
    }
}
