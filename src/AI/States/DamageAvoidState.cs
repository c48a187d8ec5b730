/*
 * A dodge state that hops the agent sideways, relative to the player camera, when one of two
 * things happens. The first is that the player keeps aiming at one of the agent's colliders for
 * long enough, and AvoidOnPointing is set. The second is that an explosive is targeted and the
 * agent's health predicts the damage would be avoided; that case only sets a flag, which
 * IsTriggered consumes on its next check. TryAvoid picks a landing point, hands movement from the
 * path controller to a jump tween, and runs the follow-up state when the tween completes. OnExit
 * undoes the hand-off if the state is left mid-jump.
 */
namespace AI.States
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AI.Agents;
    using DG.Tweening;
    using Gameplay;
    using Player;
    using UnityEngine;
    using UniRx;
    using Zenject;
    using Random = UnityEngine.Random;

    [Serializable]
    public class DamageAvoidState : TriggerableAIState
    {
        /// <summary>
        /// Each list is ignored when empty, so an empty AvailableAtStates allows every state and an
        /// empty NotAvailableAtStates excludes none. By default only Chase allows the dodge, and
        /// Fall and DashMove never do.
        /// </summary>
        public List<string> animationsList = new();
        public float PointingDurationForTrigger = 0.2f;
        public float JumpDashHeight = 5f;
        public float DashDistance = 5f;
        public float DashDuration = 0.1f;
        public bool CancelableByDamage = false;
        public bool AvoidOnPointing = false;
        public bool TryReturnToPreviousState = false;
        public bool TryAvoidPredictedDamage = false;
        /// <summary>
        /// Set by the targeting callback and cleared on the next IsTriggered call, whether or not
        /// the dodge is allowed there, so a stale prediction never fires later.
        /// </summary>
        public bool AvoidOnNextTriggerCheck { get; set; }
        public PPRHD_AI_State NextState = PPRHD_AI_State.Chase;
        public string nextStateTag = "";
        public List<PPRHD_AI_State> AvailableAtStates = new List<PPRHD_AI_State>()
        {
            PPRHD_AI_State.Chase,
        };
        public List<PPRHD_AI_State> NotAvailableAtStates = new List<PPRHD_AI_State>()
        {
            PPRHD_AI_State.Fall,
            PPRHD_AI_State.DashMove,
        };

        [Inject] private IWeapons _weapons;
        [Inject] private IPlayerCamera _playerCamera;
        [Inject] private Controls.IInput _input;

        public override PPRHD_AI_State Type => PPRHD_AI_State.DamageAvoid;

        private Collider[] _agentColliders;
        private Tween _tween;
        /// <summary>
        /// Seconds of continuous aiming at any agent collider; reset when aiming stops or a dodge
        /// starts.
        /// </summary>
        private float _pointingDuration;
        private int _layerMask;

        public override void OnAgentStart()
        {
            base.OnAgentStart();

            _layerMask = LayerMask.GetMask("Default", "MELDEVO_Dynamic");
            // Colliders are cached once here, so the aiming check only covers colliders present at
            // agent start.
            _agentColliders = Agent.GetComponentsInChildren<Collider>();
            Agent.OnSomethingWasTargeted.AddListener(OnSomethingWasTargeted);
        }

        public override void OnAgentDestroy()
        {
            base.OnAgentDestroy();

            Agent.OnSomethingWasTargeted.RemoveListener(OnSomethingWasTargeted);
        }

        private void OnSomethingWasTargeted(GameObject something)
        {
            if (!IsTriggeringAllowed() || !TryAvoidPredictedDamage)
                return;

            // Only explosive destructibles map to a damage type; anything else leaves the value
            // null and is ignored.
            var somethingDamageType = something.GetComponent<PPRHD_Destructibe_Explosive>()
                ? PPRHD_damage_type.ExplosionDetonation
                : (PPRHD_damage_type?)null;
            if (!somethingDamageType.HasValue)
                return;

            var becomeActive = Agent.Health.GetPotentialDamageHandleResult(somethingDamageType.Value) == DamageHandleResult.Avoided;
            if (becomeActive)
            {
                AvoidOnNextTriggerCheck = true;
            }
        }

        public override bool IsTriggered()
        {
            // Triggering is refused here without clearing _pointingDuration; only the no-aim
            // branch and a successful dodge reset it.
            if (!IsTriggeringAllowed())
            {
                AvoidOnNextTriggerCheck = false;
                return false;
            }

            if (AvoidOnNextTriggerCheck)
            {
                AvoidOnNextTriggerCheck = false;
                return TryAvoid();
            }

            var hasAimedCollider = _agentColliders.Any(_playerCamera.IsPointedAt);
            if (!hasAimedCollider)
            {
                _pointingDuration = 0f;
                return false;
            }

            // Example: with a 0.2 s threshold at 60 fps, each frame adds about 0.0167 s, so aiming
            // must hold for about 12 frames. If TryAvoid then finds no landing point, the counter
            // keeps its value and a retry happens on every following frame.
            _pointingDuration += Time.deltaTime;
            return AvoidOnPointing && _pointingDuration >= PointingDurationForTrigger && TryAvoid();
        }

        private bool IsTriggeringAllowed()
        {
            // Blocks re-triggering while already dodging, then applies the allow list before the
            // deny list.
            if (Agent.CurrentStateType == Type)
                return false;

            if (AvailableAtStates.Count > 0 && !AvailableAtStates.Contains(Agent.CurrentStateType))
                return false;

            if (NotAvailableAtStates.Count > 0 && NotAvailableAtStates.Contains(Agent.CurrentStateType))
                return false;

            return true;
        }

        private bool TryAvoid()
        {
            if (!TryGetAvoidancePosition(out var position))
                return false;

            _pointingDuration = 0f;
            // Captured before Stop so that TryReturnToPreviousState can go back to the state the
            // agent was in before the dodge.
            var previousState = Agent.CurrentState.Value.Type;
            Agent.Stop();
            PathController.Enabled = false;

            GameSounds.Instance.PlayOneShot(
                Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Jump),
                Agent.transform.position);

            Animator.SetTrigger("Dash");

            if (CancelableByDamage)
            {
                // The Jumping flag is raised only when CancelableByDamage is set. It is cleared
                // both on landing and in OnExit.
                Agent.Flags.Set(AgentFlag.Jumping);
            }
            
            // The position is moved by the tween and not by navigation, so the path controller
            // stays disabled for the whole flight. SetLink ties the tween's life to the agent
            // object, and the callback still checks that the agent exists.
            _tween = Transform
                .DOJump(position, JumpDashHeight, 1, DashDuration)
                .SetLink(Agent.gameObject)
                .OnComplete(() =>
                {
                    if (Agent == null)
                        return;

                    PathController.Enabled = true;
                    Agent.Flags.Clear(AgentFlag.Jumping);
                    // Warp resynchronises the path controller with the spot the tween moved the
                    // transform to; it runs after the controller is re-enabled.
                    PathController.Warp(position);

                    var nextState = NextState;

                    GameSounds.Instance.PlayOneShot(
                        Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Land),
                        Agent.transform.position);

                    // Priority: return to the previous state, else NextState with its tag if
                    // nextStateTag is non-empty, else plain NextState.
                    if (TryReturnToPreviousState)
                        RunState(previousState);
                    else if (nextStateTag != "")
                        RunState(nextState, nextStateTag);
                    else
                        RunState(nextState);
                })
                .SetEase(Ease.Linear);


            // True means the jump started; the state change itself happens later in the completion
            // callback.
            return true;
        }

        /// <summary>
        /// Tries up to 20 candidates, 10 on each side of the camera, starting on a randomly chosen
        /// side. Each candidate yaws the side vector by up to 45° either way and uses a distance
        /// between half and all of DashDistance; the default of 5 gives 2.5 to 5 units. A candidate
        /// is kept only if it snaps to a grounded navmesh point and two sphere casts are clear: one
        /// near the ground and one at JumpDashHeight − 1, which is 4 units up by default, roughly
        /// the arc's peak.
        /// </summary>
        private bool TryGetAvoidancePosition(out Vector3 position)
        {
            const int numRepeats = 10;
            var targetPos = Position;
            var mask = LayerMask.GetMask("Default", "MELDEVO_Dynamic", "MELDEVO_Doors");

            var isRight = Random.value > 0.5f;
            var directions = new[] { isRight ? _playerCamera.Right : _playerCamera.Left, isRight ? _playerCamera.Left : _playerCamera.Right };
            var distance = DashDistance;

            foreach (var sideDirection in directions)
            {
                for (var i = 0; i < numRepeats; i++)
                {
                    var dir = Quaternion.AngleAxis(Random.Range(-45f, 45f), Vector3.up) * sideDirection;
                    dir.Normalize();

                    var randomDistance = Random.Range(distance * 0.5f, distance);
                    var randomPoint = targetPos + dir * randomDistance;

                    if (Agent.TrySampleNavMeshPointAlsoGrounded(0.25f, randomPoint, out var pointOnNavMesh) &&
                        HasLineOfSight(targetPos, pointOnNavMesh, 0.25f, mask) &&
                        HasLineOfSight(targetPos + Vector3.up * (JumpDashHeight - 1f), pointOnNavMesh + Vector3.up * (JumpDashHeight - 1f), 0.25f, mask))
                    {
                        position = pointOnNavMesh;
                        return true;
                    }
                }
            }


            // Placeholder only; callers must rely on the false return.
            position = -Vector3.one;
            return false;
        }

        /// <summary>
        /// Both ends are raised one unit before the cast. The result is true only when a sphere of
        /// the given radius reaches the target distance without hitting the obstacle mask.
        /// </summary>
        public static bool HasLineOfSight(Vector3 fromPos, Vector3 toPos, float radius, LayerMask obstacleMask)
        {
            var p1 = fromPos + Vector3.up; // eyePos
            var p2 = toPos + Vector3.up; // targetPos
            var direction = (p2 - p1).normalized;
            var distance = Vector3.Distance(p1, p2);

            return !Physics.SphereCast(p1, radius, direction, out _, distance, obstacleMask);
        }

        public override void OnExit()
        {
            // Killing the tween stops its completion callback, so leaving mid-jump does not warp
            // the agent or start another state.
            _tween?.Kill();
            PathController.Enabled = true;
            Agent.Flags.Clear(AgentFlag.Jumping);
            base.OnExit();
        }
    }
}
