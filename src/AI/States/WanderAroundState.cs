/*
 * Moves the agent between random points around its start position, waiting a random time at each
 * before picking the next. Point selection avoids the player: candidates within 5 units of the
 * player, or whose path has a corner within 3 units of it, are rejected, for up to 50 tries. An
 * optional timer ends the wander after a random total time, and player detection can switch state.
 * Save and Load persist only the radius and the wait range.
 */
using System;
using AI.Agents;
using AI.States;
using Extensions;
using UnityEngine;
using UnityEngine.AI;

namespace AI.States
{
    [Serializable]
    public class WanderAroundState : AIState
    {
        public float Radius = 10f;
        /// <summary>
        /// Minimum and maximum seconds of the random wait at each point.
        /// </summary>
        public Vector2 WaitAtPointTime = new Vector2(1, 3f);
        public bool IsTryingToDetectPlayer = true;
        public PPRHD_AI_State NextStateOnPlayerDetect = PPRHD_AI_State.Chase;

        public bool customMovingSpeed;
        public float customMovingSpeedAmount;
        
        public bool EndWanterAfterTimer;
        public Vector2 timeToWander = new Vector2(5f, 10f);
        
        public PPRHD_AI_State nextStateAfterWanderEnded = PPRHD_AI_State.Idle;
        
        
        private ManualTimer _wanderManualTimer;
        public override PPRHD_AI_State Type => PPRHD_AI_State.WanderAround;
        
        private Vector3 wanderAroundRandomPoint;
        private ManualTimer _wanderWaitOnPointTimer;
        public bool IsWanderFinished { get; private set; }

        private float _movingSpeed;


        public override void Construct(AIAgent agent)
        {
            base.Construct(agent);
            // The speed is fixed at construction, taken from the custom amount or from the agent's
            // moving speed.
            if (customMovingSpeed)
            {
                _movingSpeed = customMovingSpeedAmount;
                return;
            }
            _movingSpeed = Agent.MovingSpeed;
        }

        public override void OnEnter(params object[] args)
        {
            FindNewWanderPositionAndGo();
            if (EndWanterAfterTimer)
            {
                // A new total wander time is drawn on each entry, 5 to 10 seconds by default.
                _wanderManualTimer = new ManualTimer(UnityEngine.Random.Range(timeToWander.x,timeToWander.y));
                _wanderManualTimer.Restart();
            }
        }

        public override void OnUpdate(float deltaTime)
        {
            if (EndWanterAfterTimer)
            {
                _wanderManualTimer.Update();
                if (_wanderManualTimer.IsFinished.Value)
                {
                    // The rest of this update is skipped after the state switch.
                    RunState(nextStateAfterWanderEnded);
                    return;
                }
            }
            
            // A point counts as reached within 0.1 units, or when its x is positive infinity, so
            // the wait still runs and a new point is chosen afterwards. IsWanderFinished is true
            // only on the update that picks that new point.
            if (!(Vector3.Distance(Position, wanderAroundRandomPoint) > 0.1f) || float.IsPositiveInfinity(wanderAroundRandomPoint.x))
            {
                _wanderWaitOnPointTimer.Update();
                IsWanderFinished = false;
                if (_wanderWaitOnPointTimer.IsFinished.Value)
                {
                    IsWanderFinished = true;
                    FindNewWanderPositionAndGo();
                }
            }

            if (IsTryingToDetectPlayer)
            {
                Agent.TryDetectPlayer();
                if (Sensor.IsPlayerDetected && NextStateOnPlayerDetect != PPRHD_AI_State.None)
                {
                    Agent.RunState(NextStateOnPlayerDetect);
                }
            }
        }

        private void FindNewWanderPositionAndGo()
        {
            _wanderWaitOnPointTimer = new ManualTimer(UnityEngine.Random.Range(WaitAtPointTime.x, WaitAtPointTime.y));
            _wanderWaitOnPointTimer.Restart();
            Vector3 wanderCenter = Agent.StartPosition;
            // This tests the previous target, which is the zero vector on the first call. If it
            // lay more than 5 units from the player, the search is centred on the start position;
            // otherwise it is centred on a spot just ahead of the agent.
            if (Vector3.Distance(wanderAroundRandomPoint, Agent.Player.transform.position) > 5f)
            {
                int wanderPositionAttempts = 0;
                NavMeshPath path;
                // After the 50th try the loop breaks and keeps the last candidate, even if it
                // failed the checks.
                do
                {
                    wanderAroundRandomPoint = Agent.FindRandomPositionInRadius(wanderCenter, 1.5f, Radius, false);
                    path = new NavMeshPath();

                    wanderPositionAttempts++;
                    if (wanderPositionAttempts >= 50)
                    {
                        Debug.LogWarning("Failed to find a valid wander position after 50 attempts.");
                        break;
                    }
                }
                while (Vector3.Distance(wanderAroundRandomPoint, Agent.Player.transform.position) <= 5f || !IsPathValid(wanderAroundRandomPoint, path));
            }
            else
            {
                wanderAroundRandomPoint = Agent.FindRandomPositionInRadius(Agent.transform.position + Agent.transform.forward.WithY(0f), 1.5f, Radius, false);
            }

            // The agent is turned to face the point instantly before it starts walking.
            Agent.RotateAgentInstant(wanderAroundRandomPoint);
            Agent.GoToPosition(wanderAroundRandomPoint, _movingSpeed, true, true);
        }
        
        /// <summary>
        /// Validity is judged by the path status alone. Only a complete path passes, and only if
        /// none of its corners lies within 3 units of the player.
        /// </summary>
        private bool IsPathValid(Vector3 targetPosition, NavMeshPath path)
        {
            Agent.PathController.NavMeshAgent.CalculatePath(targetPosition, path);

            if (path.status != NavMeshPathStatus.PathComplete)
            {
                return false;
            }

            foreach (var point in path.corners)
            {
                if (Vector3.Distance(point, Agent.Player.transform.position) < 3f)
                {
                    return false;
                }
            }
            return true;
        }

        public override void OnExit()
        {
            base.OnExit();
            IsWanderFinished = false;
        }

        public override object Save()
        {
            return new Saved
            {
                Radius = Radius,
                WaitAtPointTimeMin = WaitAtPointTime.x,
                WaitAtPointTimeMax = WaitAtPointTime.y,
            };
        }

        /// <summary>
        /// Restores only the fields that Save writes; other settings keep their current values.
        /// </summary>
        public override void Load(string raw)
        {
            Saved saved = JsonSerializer.FromJson<Saved>(raw);
            Radius = saved.Radius;
            WaitAtPointTime.x = saved.WaitAtPointTimeMin;
            WaitAtPointTime.y = saved.WaitAtPointTimeMax;
        }
        
        [Serializable]
        public class Saved
        {
            public float Radius;
            public float WaitAtPointTimeMin;
            public float WaitAtPointTimeMax;
        }
    }
}
