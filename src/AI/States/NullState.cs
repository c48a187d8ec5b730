/*
 * A state with no behaviour; entering it only stops the agent's movement.
 */
namespace AI.States
{
    using System;
    using UnityEngine;

    [Serializable]
    public class NullState : AIState
    {
        public override PPRHD_AI_State Type => PPRHD_AI_State.None;

        public override void OnEnter(params object[] args)
        {
            Agent.Stop();
        }
    }
}
