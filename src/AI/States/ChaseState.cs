/*
 * Moves an aggro enemy toward its target and hands over to NextStateIfChaseFinished once within
 * minimalDistance. Normally it heads for a point randomly offset around the target. That point is
 * chosen again when its timer runs out, when it is reached, or when it drifts off the target's
 * direction. When minChaseTimer is 0 or below, it follows the target directly instead. A NavMesh
 * path check runs at set intervals: if no complete path ends near the target for long enough, the
 * agent wanders around the last reachable point until a path is found again. The state also owns a
 * looping FMOD chase sound, which starts on entry and stops on exit, death and destroy.
 */
using System;
using AI.Agents;
using AI.Behaviours;
using Assets.Scripts.Utils;
using Extensions;
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine.AI;
using Sequence = DG.Tweening.Sequence;
using Vector3 = UnityEngine.Vector3;

namespace AI.States
{
    [Serializable]
    public class ChaseState : AIState

    {
        /// <summary>
        /// Created once in OnAgentStart and reused on each entry. It is released only on death or
        /// destroy.
        /// </summary>
        private FMOD.Studio.EventInstance chaseSoundEventInstance;

        /// <summary>
        /// Limits the random barks in OnUpdate: a bark plays only after this 0.7 s timer has
        /// finished, and the timer then restarts.
        /// </summary>
        private ManualTimer _chaseSoundTimer; 
        /// <summary>
        /// Lifetime of the current chase point, set from minChaseTimer in Construct.
        /// </summary>
        private ManualTimer _chaseDirTimer;

        /// <summary>
        /// Interval between re-rolls of the straightForward flag in direct chase mode.
        /// </summary>
        private const float MOVE_MODE_SWITCH_TIME = 1f;
        /// <summary>
        /// Seconds after which a wander point that has not been reached is given up.
        /// </summary>
        private const float WANDER_POINT_TIMEOUT = 3f;

        /// <summary>
        /// Reused for reachability checks and for checking wander points, so the path is allocated
        /// only once.
        /// </summary>
        private NavMeshPath _reachPath;
        private float _reachCheckTimer;
        private float _unreachableTime;
        /// <summary>
        /// Last corner of the most recent path toward the target, or the agent's position when no
        /// path was built. It is the centre for wandering while the target is unreachable.
        /// </summary>
        private Vector3 _edgePoint;
        private Vector3 _wanderPoint;
        private bool _hasWanderPoint;
        private float _wanderPauseTimer;
        private float _wanderPointTime;
        private bool _straightForward;
        private ManualTimer _moveModeTimer;

        public bool IsChaseFinished { get; private set; }

        public bool IsAtMinDistance { get; private set; }

        public bool IsTargetUnreachable { get; private set; }

        /// <summary>
        /// State run by OnUpdate when the agent gets within minimalDistance of the target.
        /// </summary>
        public PPRHD_AI_State NextStateIfChaseFinished = PPRHD_AI_State.None;

        /// <summary>
        /// When set, OnEnter runs this state right after its own setup, so the chase loop has
        /// already started by then.
        /// </summary>
        public PPRHD_AI_State AutoSwitchStateHack = PPRHD_AI_State.None;

        public float speedBoostMp = 2;

        /// <summary>
        /// Sets the chase point lifetime and also selects the mode: 0 or less switches to direct
        /// chasing.
        /// </summary>
        public float minChaseTimer = 2.2f;
        public float minimalDistance = 2f;
        public float RandomSoundChance = 0.5f;
        public bool ConstantRotateTowardsPlayer;
        public bool speedBost;
        /// <summary>
        /// Radius of the random horizontal offset added to each chase point. With 0 the agent aims
        /// at the exact position.
        /// </summary>
        public float randomOffsetRadius;
        [SerializeField][FormerlySerializedAs("chaseSound")][EventRef] public string chaseSoundLoop;
        public float reachCheckInterval = 0.3f;
        /// <summary>
        /// Counted in whole check intervals. With 0.3 and 1.0, the target is marked unreachable
        /// after the fourth failed check in a row (1.2 s).
        /// </summary>
        public float unreachableConfirmTime = 1f;
        /// <summary>
        /// Largest distance between the path's last corner and the target at which the target still
        /// counts as reachable.
        /// </summary>
        public float reachTolerance = 2.5f;
        public float unreachableWanderRadius = 4f;
        public float unreachableWanderSpeedMp = 0.5f;
        /// <summary>
        /// Minimum (x) and maximum (y) of the random pause in seconds between wander points.
        /// </summary>
        public Vector2 unreachableWanderPause = new Vector2(0.3f, 1.2f);

        private Vector3 _movingPosition;

        private float _movingSpeed;

        public override PPRHD_AI_State Type => PPRHD_AI_State.Chase;

        protected Transform TargetTransform => Agent.TargetTransform;
        private AggroEnemy Agent => base.Agent as AggroEnemy;

        /// <summary>
        /// The timers are built here because their lengths depend on serialized values.
        /// </summary>
        public override void Construct(AIAgent agent)
        {
            base.Construct(agent);
            _chaseDirTimer = new ManualTimer(minChaseTimer);
            _chaseSoundTimer = new ManualTimer(0.7f);
            _moveModeTimer = new ManualTimer(MOVE_MODE_SWITCH_TIME);
        }

        public override void OnAgentStart()
        {
            base.OnAgentStart();
            // Only an empty-string name skips creating the instance. The start and stop calls
            // check isValid before using it.
            if(chaseSoundLoop != "")
            chaseSoundEventInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(chaseSoundLoop, Agent.transform);

        }

        public override void OnEnter(params object[] args)
        {
            if (TargetTransform == null)
            {
                // Fallback in case targetTransform not assigned
                Agent.TargetTransform = Player.transform;
            }

            // Stays idle when no target could be assigned, not even the player.
            if (TargetTransform == null)
            {
                RunState(PPRHD_AI_State.Idle);
                return;
            }

            ChangeMovingPosition();
            IsAtMinDistance = false;
            IsChaseFinished = false;

            IsTargetUnreachable = false;
            _unreachableTime = 0f;
            _hasWanderPoint = false;
            // The first reachability check comes after a random part of the interval, so agents
            // that enter together do not all build paths on the same frame.
            _reachCheckTimer = UnityEngine.Random.Range(0f, reachCheckInterval);

            _straightForward = RandomUtil.NextBool();
            _moveModeTimer.Restart();

            // The speed is read once per entry, so changes to Agent.MovingSpeed apply only on the
            // next entry. With the boost on, 3 × 2 gives 6.
            _movingSpeed = Agent.MovingSpeed;
            if (speedBost)
            {
                _movingSpeed = _movingSpeed * speedBoostMp;
            }
            if (chaseSoundEventInstance.isValid())
                chaseSoundEventInstance.start();
            GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.ChasePlayer), Agent.transform.position);

            if (AutoSwitchStateHack != PPRHD_AI_State.None)
            {
                RunState(AutoSwitchStateHack);
            }
        }

        public override void OnUpdate(float deltaTime)
        {
            _chaseSoundTimer.Update();
            if (RandomUtil.GetChance(RandomSoundChance))
            {
                if (_chaseSoundTimer.IsFinished.Value)
                {
                    _chaseSoundTimer.Restart();
                    GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.ChasePlayer), Agent.transform.position);
                }
            }

            if (ConstantRotateTowardsPlayer)
            {
                // Faces the override target when there is one, otherwise the player.
                Agent.RotateAgentInstant(Agent.HasTargetOverride ? Agent.TargetTransform : Agent.Player.transform);
            }
            // Keeps the loop sound's 3D position on the agent.
            chaseSoundEventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(Position));

            if (TargetTransform == null)
            {
                Agent.TargetTransform = Player.transform;
            }
            if (TargetTransform == null)
            {
                // Fallback if targetTransform is still null
                RunState(PPRHD_AI_State.Idle);
                return;
            }

            var agentPosition = Agent.transform.position;
            var toTargetDelta = TargetTransform.position - agentPosition;
            var toTargetDistance = toTargetDelta.magnitude;
            // This check comes before reachability, so reaching minimalDistance ends the chase
            // even while the agent is wandering.
            IsAtMinDistance = toTargetDistance <= minimalDistance;
            if (IsAtMinDistance)
            {
                Agent.Stop();
                Agent.RunState(NextStateIfChaseFinished);
                GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.ChasePlayer), Agent.transform.position);

                return;
            }

            UpdateReachability(deltaTime);
            // While unreachable, wandering controls all movement for the frame.
            if (IsTargetUnreachable)
            {
                UpdateUnreachable(deltaTime);
                return;
            }

            // Direct mode re-rolls the straightForward flag every MOVE_MODE_SWITCH_TIME seconds.
            // It heads for the override target, or for the player's position when there is no
            // override.
            if (minChaseTimer <= 0)
            {
                _moveModeTimer.Update();
                if (_moveModeTimer.IsFinished.Value)
                {
                    _straightForward = RandomUtil.NextBool();
                    _moveModeTimer.Restart();
                }
                Agent.GoToPosition(Agent.HasTargetOverride ? TargetTransform.position : Player.Position, _movingSpeed, _straightForward);
                return;
            }
            _chaseDirTimer.Update();
            // IsChaseFinished means the current chase point's timer ran out, not that the chase
            // ended.
            IsChaseFinished = _chaseDirTimer.IsFinished.Value;

            var parkingDelta = _movingPosition - agentPosition;
            // Horizontal angle between the direction to the target and the direction to the chase
            // point.
            var toTargetAngle = Vector3.Angle(toTargetDelta.WithY(0), parkingDelta.WithY(0));

            // The chase point is picked again when its timer expires, when it is within
            // minimalDistance, or when it lies more than 45° off the target direction. For
            // example, a target stepping sideways until the angle reaches 60° triggers a new
            // point.
            if (IsChaseFinished || parkingDelta.magnitude <= minimalDistance || toTargetAngle > 45f)
            {
                if (RandomUtil.GetChance(RandomSoundChance))
                {
                    GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.ChasePlayer), Agent.transform.position);
                }
                ChangeMovingPosition();
            }
            Agent.GoToPosition(_movingPosition, _movingSpeed, _straightForward);
        }

        // Reachability helpers

        private void UpdateReachability(float deltaTime)
        {
            // Skipped while the path controller is disabled, off the NavMesh or jumping. The
            // unreachable flag and the failure time stay as they were.
            if (!PathController.Enabled || !PathController.IsOnNavMesh || HasFlag(AgentFlag.Jumping))
            {
                return;
            }

            _reachCheckTimer -= deltaTime;
            if (_reachCheckTimer > 0f)
            {
                return;
            }
            // Path checks run at most once per reachCheckInterval.
            _reachCheckTimer = reachCheckInterval;

            // A success clears the failure time. If the agent was in unreachable mode, it leaves
            // that mode with a fresh chase point.
            if (TryGetReachPoint(out _edgePoint))
            {
                _unreachableTime = 0f;
                if (IsTargetUnreachable)
                {
                    IsTargetUnreachable = false;
                    ChangeMovingPosition();
                }
                return;
            }

            // Failures add up in interval steps, not in real elapsed time.
            _unreachableTime += reachCheckInterval;
            if (!IsTargetUnreachable && _unreachableTime >= unreachableConfirmTime)
            {
                IsTargetUnreachable = true;
                // Entering unreachable mode makes the agent pick a wander point right away, with
                // no pause first.
                _hasWanderPoint = false;
                _wanderPauseTimer = 0f;
            }
        }

        /// <summary>
        /// Snaps the target onto the NavMesh and builds a path to it. It reports the target as
        /// reachable only for a complete path whose last corner is within reachTolerance of the
        /// real target. For example, a target 4 m above its nearest NavMesh point fails with the
        /// default 2.5.
        /// </summary>
        private bool TryGetReachPoint(out Vector3 edgePoint)
        {
            edgePoint = Position;

            if (_reachPath == null)
            {
                _reachPath = new NavMeshPath();
            }

            var targetPosition = TargetTransform.position;
            if (!PathController.TrySamplePosition(targetPosition, out var targetNavMeshPoint))
            {
                return false;
            }

            if (!PathController.CalculatePath(targetNavMeshPoint, _reachPath) || _reachPath.corners.Length == 0)
            {
                return false;
            }

            edgePoint = _reachPath.corners[_reachPath.corners.Length - 1];
            return _reachPath.status == NavMeshPathStatus.PathComplete
                && Vector3.Distance(edgePoint, targetPosition) <= reachTolerance;
        }

        private void UpdateUnreachable(float deltaTime)
        {
            // When the agent is farther than unreachableWanderRadius from the edge point on the
            // horizontal plane, it first walks back to that point.
            if ((_edgePoint - Position).WithY(0).magnitude > unreachableWanderRadius)
            {
                _hasWanderPoint = false;
                Agent.GoToPosition(_edgePoint, _movingSpeed, straightForward: true);
                return;
            }

            // During a pause the agent stands still and turns toward the target.
            if (_wanderPauseTimer > 0f)
            {
                _wanderPauseTimer -= deltaTime;
                FaceTarget();
                return;
            }

            if (!_hasWanderPoint)
            {
                // If no point can be picked, the agent pauses and tries again after the pause.
                _hasWanderPoint = TryPickWanderPoint(out _wanderPoint);
                _wanderPointTime = 0f;
                if (!_hasWanderPoint)
                {
                    PauseWander();
                    return;
                }
            }

            _wanderPointTime += deltaTime;
            // A wander leg ends on arrival within 0.5 m or after WANDER_POINT_TIMEOUT seconds, and
            // a pause follows.
            if ((_wanderPoint - Position).WithY(0).magnitude <= 0.5f
                || _wanderPointTime > WANDER_POINT_TIMEOUT)
            {
                PauseWander();
                return;
            }

            // Wandering is slower than chasing, for example 6 × 0.5 = 3.
            Agent.GoToPosition(_wanderPoint, _movingSpeed * unreachableWanderSpeedMp, straightForward: true);
        }

        private void PauseWander()
        {
            Agent.Stop();
            _hasWanderPoint = false;
            // Random pause between unreachableWanderPause.x and unreachableWanderPause.y seconds.
            _wanderPauseTimer = UnityEngine.Random.Range(unreachableWanderPause.x, unreachableWanderPause.y);
        }

        private bool TryPickWanderPoint(out Vector3 point)
        {
            // Up to four tries. Each takes a random horizontal offset of 1 to
            // unreachableWanderRadius from the edge point, snaps it to the NavMesh within 2 units,
            // and accepts it only if a complete path leads there.
            for (var i = 0; i < 4; i++)
            {
                var offset = RandomUtil.NextDirectionV3().WithY(0).normalized
                    * UnityEngine.Random.Range(1f, unreachableWanderRadius);
                if (PathController.TrySamplePosition(_edgePoint + offset, out point, 2f)
                    && PathController.CalculatePath(point, _reachPath)
                    && _reachPath.status == NavMeshPathStatus.PathComplete)
                {
                    return true;
                }
            }

            point = default;
            return false;
        }

        private void FaceTarget()
        {
            var toTarget = (TargetTransform.position - Position).WithY(0);
            // Skips a target directly above or below, where the horizontal direction has zero
            // length.
            if (toTarget.sqrMagnitude <= 0f)
            {
                return;
            }

            Agent.LookDirection = toTarget.normalized;
            Agent.RotateAgent();
        }

        /// <summary>
        /// With no argument, or the zero vector, the new point is the target's current position.
        /// The offset is added in both cases, the movement mode is re-rolled and the point's timer
        /// restarts.
        /// </summary>
        private void ChangeMovingPosition(Vector3 position = default)
        {
            var offset = RandomUtil.NextDirectionV3().WithY(0).normalized * randomOffsetRadius;
            if (position == default)
            {
                _movingPosition = TargetTransform.position;
                if (TargetTransform == Player.transform)
                    _movingPosition = Player.transform.position;
            }
            else
            {
                _movingPosition = position;
            }
            _movingPosition += offset;
            _straightForward = RandomUtil.NextBool();

            _chaseDirTimer.Restart();
        }

        public override void OnExit()
        {
            IsAtMinDistance = false;
            IsTargetUnreachable = false;
            // Stops the loop but does not release it, so it can start again on the next entry.
            if (chaseSoundEventInstance.isValid())
                chaseSoundEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            base.OnExit();
        }

        public virtual bool CheckForAttack(Transform target)
        {
            // An attack needs a direct sensor cast to the target to succeed and the agent not to
            // be jumping.
            return Sensor.CanHitObjectCastDirect(target, 0, 0) && !Agent.Flags.Has(AgentFlag.Jumping);
        }

        public override void OnAgentDied()
        {
            if (chaseSoundEventInstance.isValid())
            {
                // Release frees the event instance after the fade-out stop.
                chaseSoundEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                chaseSoundEventInstance.release();
            }
            base.OnAgentDied();
        }

        public override void OnAgentDestroy()
        {
            if (chaseSoundEventInstance.isValid())
            {
                chaseSoundEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                chaseSoundEventInstance.release();
            }
            base.OnAgentDestroy();
        }
    }
}
