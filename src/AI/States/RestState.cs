/*
 * Stops the agent, then, once StateTime exceeds Duration (strictly), runs nextState on the next
 * update.
 */
namespace AI.States
{
    using System;
    using UnityEngine;

    public class RestState : AIState
    {
        public PPRHD_AI_State nextState = PPRHD_AI_State.Chase;
        public float Duration = 3f;
        public override PPRHD_AI_State Type => PPRHD_AI_State.Rest;

        public override void OnEnter(params object[] args)
        {
            Agent.Stop();
        }

        public override void OnUpdate(float deltaTime)
        {
            if (StateTime > Duration)
                RunState(nextState);
        }

    }
}
