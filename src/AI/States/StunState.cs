/*
 * Keeps the agent stunned. On entry it sets the IsStunned flag, fires the Pain trigger, halts the
 * agent's path and aggroes its AggroStareState if it has one. Once StunTime has passed, it leaves
 * for NextState as soon as the agent is grounded. If the agent instead hangs in the air without
 * moving, it first snaps the agent back onto the NavMesh. A NextState of Chase with no target
 * becomes Idle.
 */
using System;
using AI.Agents;
using AI.Behaviours;
using AI.States;
using UnityEngine;
using static PPRHD_AI_State;
namespace AI.States
{
    [Serializable]
    public class StunState : AIState
    {
        public float StunTime = 3f;
        public float StuckTime = 1.5f;
        public float StuckMoveThreshold = 0.3f;
        public float StuckSnapRadius = 5f;
        public int StuckSnapSamples = 8;
        public PPRHD_AI_State NextState;
        
        private float timer;
        private AIAgent.AirStuckDetector _airStuck;
        
        public override PPRHD_AI_State Type => Stun;
        public override bool CanBeRestarted => false;

        public override void Construct(AIAgent agent)
        {
            base.Construct(agent);
            // The detector copies the thresholds once at construction, so later edits to StuckTime
            // or StuckMoveThreshold do not reach it.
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
            SetFlag(AgentFlag.IsStunned);
            Animator.SetTrigger("Pain");

            if (StunTime >= 0.5f)
            {
                Agent.FallIndicator.SetActive(true);
            }
            
            // While the sensor ignores everything, entry skips halting and aggro, and OnUpdate
            // returns early, so the timer never runs.
            if (Agent.Sensor.IgnoreEverything)
            {
                return;
            }
            if (PathController.IsOnNavMesh)
            {
                // Setting the destination to the current position stops the agent where it stands.
                PathController.Destination = Position;
            }

            if (Agent.GetState<AggroStareState>() != null)
            {
                Agent.GetState<AggroStareState>().MakeMeAggroed();
            }
        }

        public override void OnUpdate(float deltaTime)
        {
            if (Agent.Sensor.IgnoreEverything)
            {
                return;
            }
            
            timer += deltaTime;
            if (timer < StunTime)
            {
                return;
            }

            if (Agent.IsGrounded || TryUnstuckFromAir(deltaTime))
            {
                timer = 0f;
                // The direct cast assumes the agent is an AggroEnemy.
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
            {
                return false;
            }

            Agent.RestoreNavMeshControl(StuckSnapRadius, StuckSnapSamples);
            return true;
        }

        public override void OnExit()
        {
            Agent.FallIndicator.SetActive(false);
            ClearFlag(AgentFlag.IsStunned);
            base.OnExit();
        }
        
    }
}
