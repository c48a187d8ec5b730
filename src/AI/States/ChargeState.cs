/*
 * Charge wind-up for an aggro enemy. It triggers once the agent has spent more than Delay seconds
 * in Chase. On entry it falls back to Chase if a direct sensor cast to the target fails; otherwise
 * it stops the agent and plays the start sound. While active it keeps the agent facing the target
 * and switches to Ram once StateTime exceeds Duration.
 */
using System;
using AI.Agents;
using AI.Behaviours;
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

namespace AI.States
{
    public class ChargeState : TriggerableAIState
    {
        public float Delay = 4;
        public float Duration = 3;
        public string chargeStartSound;

        public override PPRHD_AI_State Type => PPRHD_AI_State.Charge;
        protected AggroEnemy Agent => base.Agent as AggroEnemy;

        public override void OnEnter(params object[] args)
        {
            if (Agent.TargetTransform != null)
            {
                if (!Sensor.CanHitObjectCastDirect(Agent.TargetTransform, 0, 0))
                {
                    RunState(PPRHD_AI_State.Chase);
                    return;
                }
            }

            Agent.Stop();

            if (!chargeStartSound.IsNullOrEmpty())
            {
                GameSounds.Instance.PlayOneShot(chargeStartSound, Agent.transform.position);
            }
        }
        public override void OnUpdate(float deltaTime)
        {
            if(StateTime > Duration)
            {
                RunState(PPRHD_AI_State.Ram);
                return;
            }

            if (Agent.TargetTransform != null)
            {
                Agent.RotateAgentInstant(Agent.TargetTransform);
            }
        }
        public override bool IsTriggered()
        {
            // Both conditions read the current state's timer. With Delay 4, the charge becomes
            // available only after more than 4 s of continuous Chase.
            return Agent.CurrentStateType == PPRHD_AI_State.Chase && Agent.CurrentState.Value.StateTime > Delay;
        }
    }
}
