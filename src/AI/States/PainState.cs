/*
 * A hit stagger lasting Health.PainTime scaled by the agent's PainTimeMp modifier. On entry it
 * raises InPain, plays the pain animation, shows the fall indicator for staggers over 2 s, holds
 * the agent in place and aggroes any stare state. After the time elapses, it leaves only once the
 * agent is grounded or the air-stuck detector has fired and navmesh control is restored. OnExit
 * raises PainStateJustEnded.
 */
namespace AI.States
{
    using System;
    using AI.Agents;
    using AI.Behaviours;
    using UnityEngine;

    [Serializable]
    public class PainState : AIState
    {
        public PPRHD_AI_State NextState;
        private float timer = 0f;
        private AIAgent.AirStuckDetector _airStuck;
        public override PPRHD_AI_State Type => PPRHD_AI_State.Pain;
        public override bool CanBeRestarted => true;
        /// <summary>
        /// Example: a PainTime of 1 with a modifier of 1.5 gives 1.5 s, which does not show the
        /// indicator.
        /// </summary>
        private float PainTime => Health.PainTime * Agent.Modifiers.PainTimeMp;

        public float StuckTime = 1.5f;
        public float StuckMoveThreshold = 0.3f;
        public float StuckSnapRadius = 5f;
        public int StuckSnapSamples = 8;

        public override void Construct(AIAgent agent)
        {
            base.Construct(agent);
            // The detector copies the stuck settings once here, so changing the fields after
            // Construct has no effect on it.
            _airStuck = new AIAgent.AirStuckDetector
            {
                StuckTime = StuckTime,
                MoveThreshold = StuckMoveThreshold,
            };
        }

        public override void OnEnter(params object[] args)
        {
            timer = 0f;
            _airStuck.Reset(Position);
            SetFlag(AgentFlag.InPain);
            Animator.SetTrigger("Pain");

            if (PainTime > 2f)
            {
                Agent.FallIndicator.SetActive(true);
            }

            if (Agent.Sensor.IgnoreEverything)
                return;

            // Setting the destination to the current position halts path movement without stopping
            // the agent entirely.
            if (PathController.IsOnNavMesh)
                PathController.Destination = Position;

            if (Agent.GetState<AggroStareState>() != null)
                Agent.GetState<AggroStareState>().MakeMeAggroed();
        }

        public override void OnUpdate(float deltaTime)
        {
            if (Agent.Sensor.IgnoreEverything)
                return;

            timer += deltaTime;
            if (timer < PainTime)
                return;

            // Past PainTime the state keeps checking every update until the agent lands or the
            // detector reports it stuck in the air.
            if (Agent.IsGrounded || TryUnstuckFromAir(deltaTime))
            {
                timer = 0f;

                // if agent dont have target to chase them instantly after pain
                if (((AggroEnemy)Agent).TargetTransform == null && NextState == PPRHD_AI_State.Chase)
                {
                    RunState(PPRHD_AI_State.Idle);
                    return;
                }

                RunState(NextState);
            }
        }

        private bool TryUnstuckFromAir(float deltaTime)
        {
            if (!_airStuck.Update(Position, deltaTime))
                return false;

            Agent.RestoreNavMeshControl(StuckSnapRadius, StuckSnapSamples);
            return true;
        }

        public override void OnExit()
        {
            Agent.FallIndicator.SetActive(false);

            if (!Agent.Flags.Has(AgentFlag.PainStateJustEnded))
                Agent.Flags.Set(AgentFlag.PainStateJustEnded);
            ClearFlag(AgentFlag.InPain);

            base.OnExit();
        }
    }
}
