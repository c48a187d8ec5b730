namespace AI.States
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Stands still for Duration seconds of state time, then switches to nextState.
    /// </summary>
    public class RestState : AIState
    {
        public AI.States.MELDEVO_AI_State nextState = AI.States.MELDEVO_AI_State.Chase;
        public float Duration = 3f;
        public override AI.States.MELDEVO_AI_State Type => AI.States.MELDEVO_AI_State.Rest;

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
