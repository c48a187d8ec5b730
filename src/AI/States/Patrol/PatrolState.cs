/*
 * Walks the agent along the spawner's patrol points and hands control to
 * nextStateAfterPlayerDetected as soon as the player is detected. Setup must run before OnEnter,
 * because it builds the point list once, in the same order PatrolSetup draws. Each update runs one
 * of two sub-states: moving to the current point, or waiting there for WaitAtPointTime while
 * turning to the point's facing. When the wait ends, the index advances to the next point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

namespace AI.States.Patrol
{
    [Serializable]
    public class PatrolState : AIState
    {
        public PPRHD_AI_State nextStateAfterPlayerDetected = PPRHD_AI_State.Chase;
        public float MovingSpeed = 2f;
        
        private PatrolSetup _setup;
        private List<PatrolPoint> _patrolPoints;
        
        private SubState _subState = SubState.None;
        private float _subStateTime ;
        
        private int _currentPointIndex = 0;
        private bool _movingBack = false;
        public override PPRHD_AI_State Type => PPRHD_AI_State.Patrol;

        public Transform GetSpawnTransform => _patrolPoints.Count > 0 ? _patrolPoints.First().transform : null;
        private PatrolPoint CurrentPoint => _patrolPoints[_currentPointIndex];

        public PatrolState Setup(PatrolSetup patrolSetup)
        {
            _setup = patrolSetup;
            // Every spawner transform gets a PatrolPoint component, reusing one that already
            // exists.
            _patrolPoints = _setup.Spawner.PatrolPoints.Select(p =>p.TryGetComponent(out PatrolPoint point) ? point : p.gameObject.AddComponent<PatrolPoint>()).ToList();
            if (patrolSetup.IncludeSpawnPoint || _patrolPoints.Count == 1)
            {
                // Index 0 creates a new child at the spawner's own position, because it is
                // parented with worldPositionStays false. It is placed first in both the hierarchy
                // and the list.
                var patrolPoint = _setup.CreatePoint(0);
                patrolPoint.transform.SetAsFirstSibling();
                _patrolPoints.Insert(0, patrolPoint);
            }

            if (_setup.Reversed)
            {
                _patrolPoints.Reverse();
            }
            
            
            return this;
        }
        

        public override void OnEnter(params object[] args)
        {
            if (_patrolPoints == null || _patrolPoints.Count == 0)
            {
                return;
            }
            _currentPointIndex = 0;
            SetSubState(SubState.MovingToPoint);
        }

        public override void OnUpdate(float deltaTime)
        {
            if (_patrolPoints == null || _patrolPoints.Count == 0)
            {
                return;
            }
            
            if (_patrolPoints.Count == 0)
            {
                return;
            }
            
            Agent.TryDetectPlayer();
            if (Agent.Sensor.IsPlayerDetected)
            {
                RunState(nextStateAfterPlayerDetected);
                return;
            }
            
            _subStateTime += deltaTime;
            // The target is the current point snapped by the agent's NavMesh sampling with radius
            // 1. distance measures from the agent to the target, and pointDistance measures how
            // far the agent's destination is from it.
            Vector3 sampledPosition = Agent.SampleNavMeshPoint(1, CurrentPoint.transform.position);
            float distance = Vector3.Distance(Agent.Position, sampledPosition);
            float pointDistance = Vector3.Distance(PathController.Destination, sampledPosition);
            
            float minDistance = 0.001f;

            switch (_subState)
            {
                case SubState.MovingToPoint:
                    if (distance.EqualsTo(0, minDistance))
                    {
                        Agent.Stop();
                        SetSubState(SubState.Waiting);
                        break;
                    }

                    // The move order is reissued only when the destination has drifted or the
                    // agent's speed differs from the scaled speed. For example, with MovingSpeed 2
                    // and a speed modifier of 1.5 the expected speed is 3.
                    if (pointDistance > minDistance || !PathController.Speed.EqualsTo(MovingSpeed * Agent.Modifiers.MoveSpeedMp, 1E-07f))
                    {
                        Agent.GoToPosition(sampledPosition, MovingSpeed);
                    }
                    break;
                
                case SubState.Waiting:
                    if (_subStateTime >= _setup.WaitAtPointTime)
                    {
                        SetNextPointIndex();
                        SetSubState(SubState.MovingToPoint);
                    }
                    else
                    {
                        // Each waiting update closes half of the remaining gap in Euler angles
                        // toward the point's rotation.
                        Agent.Transform.eulerAngles = Vector3.Lerp(Agent.Transform.eulerAngles, CurrentPoint.transform.eulerAngles, 0.5f);
                    }
                    break;
            }
        }

        /// <summary>
        /// Cycled routes wrap back to 0, while other routes bounce. With 4 points the order is 0,
        /// 1, 2, 3, then 2, 1, 0, then 1, 2, and so on.
        /// </summary>
        private void SetNextPointIndex()
        {
            if (_movingBack)
            {
                _currentPointIndex--;
                if (_currentPointIndex < 0)
                {
                    _currentPointIndex = 1;
                    _movingBack = false;
                }
            }
            else
            {
                _currentPointIndex++;
                if (_currentPointIndex == _patrolPoints.Count)
                {
                    if (_setup.Cycled)
                    {
                        _currentPointIndex = 0;
                    }
                    else
                    {
                        _currentPointIndex = _patrolPoints.Count - 2;
                        _movingBack = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resetting the timer here means each wait is measured from arrival.
        /// </summary>
        private void SetSubState(SubState state)
        {
            _subState = state;
            _subStateTime = 0f;
        }
        private enum SubState
        {
            None,
            MovingToPoint,
            Waiting,
        }
    }
}
