/*
 * A short dash toward the agent's target. On entry it samples a navmesh point within 10 units of
 * TargetTransform and sphere-casts (radius 1, one unit above the feet) up to dashDistance toward
 * it; if there is no point or the path is blocked, it returns without moving. Otherwise it
 * disables path following, faces the point, tweens there in 0.25 s and runs nextState. IsTriggered
 * fires whenever the override target, or else the player, is within dashDistance, except during
 * JumpAttack or Attack2 or while the sensor ignores everything.
 */
namespace AI.States
{
    using System;
    using AI.Behaviours;
    using DG.Tweening;
    using UnityEngine;

    [Serializable]
    public class DashMoveState : TriggerableAIState
    {
        public PPRHD_AI_State nextState = PPRHD_AI_State.Chase;
        public float dashDistance = 10f;
        private Tween dashTween;
        public override PPRHD_AI_State Type => PPRHD_AI_State.DashMove;
        /// <summary>
        /// Hides the base Agent with a cast to AggroEnemy, which yields null for other agent types.
        /// </summary>
        public AggroEnemy Agent => base.Agent as AggroEnemy;

        public override void OnEnter(params object[] args)
        {
            TryDashAction();
        }

        private void TryDashAction()
        {
            if (!Agent.TrySampleNavMeshPointAlsoGrounded(10, Agent.TargetTransform.position, out var pointOnNavMesh))
                return;

            var dir = pointOnNavMesh - Position;
            if (EasyRaycastVisualizer3D.SphereCast(Position + Vector3.up, 1f, dir, out _, dashDistance, LayerMask.GetMask("Default", "MELDEVO_Dynamic"), QueryTriggerInteraction.Ignore))
                return;

            Agent.Stop();
            PathController.Enabled = false;
            Agent.Transform.forward = dir;
            Animator.SetTrigger("Dash");
            dashTween = Agent.transform.DOMove(pointOnNavMesh, 0.25f).SetLink(Agent.gameObject).OnComplete(() =>
            {
                // Cleared before RunState so that the OnExit it causes does not kill a tween that
                // is already completing.
                dashTween = null;
                RunState(nextState);
            });
        }

        public override void OnUpdate(float deltaTime)
        {
        }

        /// <summary>
        /// Killing the tween ends the movement if another state takes over mid-dash; path following
        /// is restored either way.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            dashTween?.Kill();
            dashTween = null;
            PathController.Enabled = true;
        }

        public override bool IsTriggered()
        {
            if (Agent.CurrentStateType == PPRHD_AI_State.JumpAttack ||
                Agent.CurrentStateType == PPRHD_AI_State.Attack2)
                return false;
            
            if (Agent.Sensor.IgnoreEverything)
                return false;

            var targetPos = Agent.HasTargetOverride
                ? Agent.TargetTransform.position
                : Agent.Player.transform.position;

            if (Vector3.Distance(Agent.Position, targetPos) <= dashDistance)
                return true;

            return false;
        }
    }
}
