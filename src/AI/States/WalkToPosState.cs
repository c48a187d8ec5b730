/*
 * Walks the agent to a point passed as the single Vector3 argument on entry, snapped with sampling
 * radius 5. With any other arguments the target is the current position. Within 0.25 units the
 * agent stops and switches to Chase or Idle, depending on player detection.
 */
using System;
using UnityEngine;

namespace AI.States
{
    [Serializable]
    public class WalkToPosState : AIState
    {
        public Vector3 destination;

        public override PPRHD_AI_State Type => PPRHD_AI_State.WalkToPos;
        public override void OnEnter(params object[] args)
        {
            destination = args.Length == 1 && args[0] is Vector3 position ? Agent.SampleNavMeshPoint(5f, position) : Agent.Position;
        }

        public override void OnUpdate(float deltaTime)
        {
            Agent.GoToPosition(destination, Agent.MovingSpeed);
            if (Vector3.Distance(Position, destination) <= 0.25f)
            {
                PathController.Destination = Position;
                RunState(Sensor.IsPlayerDetected ? PPRHD_AI_State.Chase : PPRHD_AI_State.Idle);
            }
        }
    }
}
