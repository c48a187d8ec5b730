/*
 * After the player dies, the agent stops and turns to face the player's body every frame. Once,
 * after a random delay of 0.2–0.9 s, it may run Taunt, but only if it has a TauntState and a
 * RandomUtil.GetChance roll with TAUNT_CHANCE succeeds.
 */
using Extensions;
using Assets.Scripts.Utils;

namespace AI.States
{
    using System;
    using UnityEngine;

    [Serializable]
    public class PlayerDeadState : AIState
    {
        private const int TAUNT_CHANCE = 70;
        private const float MIN_TAUNT_DELAY = 0.2f;
        private const float MAX_TAUNT_DELAY = 0.9f;

        private bool _tauntTried;
        private float _tauntDelay;

        public override PPRHD_AI_State Type => PPRHD_AI_State.PlayerDead;

        public override void OnEnter(params object[] args)
        {
            base.OnEnter(args);

            Agent.Stop();
            _tauntDelay = UnityEngine.Random.Range(MIN_TAUNT_DELAY, MAX_TAUNT_DELAY);
        }

        public override void OnUpdate(float deltaTime)
        {
            // Turn to player forcibly
            var lookDirection = (Agent.PlayerBodyPosition - Position).WithY(0f);
            // The 0.01 squared threshold (0.1 units) skips turning when the player is almost
            // directly above or on top of the agent, where normalizing would be unstable.
            if (lookDirection.sqrMagnitude > 0.01f)
            {
                Agent.LookDirection = lookDirection.normalized;
                Agent.RotateAgent();
            }

            if (_tauntTried || StateTime < _tauntDelay)
                return;

            // Marked before the roll, so a failed roll is not repeated; OnEnter leaves this flag
            // unchanged.
            _tauntTried = true;

            if (Agent.GetState<TauntState>() != null && RandomUtil.GetChance(TAUNT_CHANCE))
            {
                RunState(PPRHD_AI_State.Taunt);
            }
        }
    }
}
