/*
 * Makes the agent hop to a random nearby point. On entry it looks for a grounded NavMesh point
 * about DashDistance away with a clear path. It then disables path following and tweens the
 * transform along a jump arc. On completion it re-enables path following, warps to the landing
 * point and either re-enters itself or runs nextState with nextStateTag. If no point is found,
 * nextState runs at once. OnExit kills a running tween; if the agent was still airborne, physics
 * takes over so it drops instead of snapping to the NavMesh.
 */
using System;
using AI;
using AI.Agents;
using AI.Behaviours;
using AI.States;
using DG.Tweening;
using Player;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

public class JumpMovementState : AIState
{
    public float JumpPower = 5f;
    public float DashDistance = 5f;
    public float DashDuration = .1f;
    public bool CancelableByDamage;
    public bool runThisStateForever;
    
    public bool spawnBombOnJump;
    public int projectileId;

    [Inject]
    Player.IPlayerCamera _playerCamera;
    
    public PPRHD_AI_State nextState;
    public string nextStateTag = "";
    private Tween _tween;
    private int _layerMask;

    public override PPRHD_AI_State Type => PPRHD_AI_State.JumpToPositionState;
    
    protected AggroEnemy Agent => base.Agent as AggroEnemy;
    
    /// <summary>
    /// Only pain and fall states may interrupt the hop.
    /// </summary>
    public override bool CanBeInterrupted(AIState other)
    {
        bool flag = other is PainState || other is AI.States.FallState;
        if (flag)
        {
            return true;
        }

        return false;
    }

    public override void OnAgentStart()
    {
        base.OnAgentStart();
        // Mask for the obstacle sphere cast in CanJumpToPoint.
        _layerMask = LayerMask.GetMask("Default", "PPRHD_Dynamic");
    }

    public override void OnEnter(params object[] args)
    {
        base.OnEnter(args);
        if (!TryJump())
        {
            RunState(nextState);
        }
    }

    private bool TryJump()
    {
        if (!TryGetPosition(out var position))
        {
            return false;
        }

        Agent.Stop();
        
        Animator.SetTrigger("Dash");
        GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Jump), Agent.transform.position);
        PathController.Enabled = false;

        if (spawnBombOnJump)
        {
            Instantiate(Agent.Aggro.projectiles[projectileId], Agent.transform.position, Quaternion.identity);
        }

        // The Jumping flag is set only with CancelableByDamage; the later TryClear calls tolerate
        // its absence.
        if (CancelableByDamage)
        {
            Agent.Flags.Set(AgentFlag.Jumping);
        }
        
        _tween = Transform.DOJump(position, JumpPower, 1, DashDuration, false)
            .OnComplete(()=>
            {
                PathController.Enabled = true;
                Agent.Flags.TryClear(AgentFlag.Jumping);
                // Puts the path controller at the point the tween reached before any further
                // movement.
                PathController.Warp(position);
                Agent.Stop();
                if (runThisStateForever)
                {
                    // Re-entering this state with its own Tag chains another random hop.
                    RunState(Type, Tag);
                }
                else
                {
                    RunState(nextState, nextStateTag);
                }
                GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Land), Agent.transform.position);
            })
            .SetLink(Agent.gameObject)
            .SetEase(Ease.Linear);
        
        return true;
    }

    /// <summary>
    /// Tries at most two random flat directions at DashDistance, each sampled onto grounded NavMesh
    /// within 3 units. A clear sphere cast accepts the point. A failed sample ends the search at
    /// once; two blocked tries return false with position set to -Vector3.one.
    /// </summary>
    public bool TryGetPosition(out Vector3 position)
    {
        for (var i = 0; i < 2; i++)
        {
            var randomDirection = UnityEngine.Random.insideUnitCircle.normalized;
            var dir = new Vector3(randomDirection.x, 0, randomDirection.y) * DashDistance;
            if (!Agent.TrySampleNavMeshPointAlsoGrounded(3f, Position + dir, out position))
            {
                return false;
            }

            if (CanJumpToPoint(position))
            {
                return true;
            }
        }

        position = -Vector3.one;
        return false;
    }

    private bool CanJumpToPoint(Vector3 point)
    {
        var dir = point - Position;
        var hit = default(RaycastHit);
        // A 1-unit sphere swept from one unit above the agent toward the point over its full
        // distance; any hit on Default or PPRHD_Dynamic rejects the hop.
        return !EasyRaycastVisualizer3D.SphereCast(Position+Vector3.up, 1f, dir, ref hit, dir.magnitude, _layerMask);
    }

    public override void OnExit()
    {
        // Captured before Kill, because killing the tween changes what IsActive reports.
        var wasMidJump = _tween != null && _tween.IsActive() && !_tween.IsComplete() && !Agent.IsGrounded;
        if (_tween != null && _tween.IsActive())
        {
            _tween.Kill(false);
        }
        _tween = null;
        Agent.Flags.TryClear(AgentFlag.Jumping);

        if (wasMidJump)
        {
            DropFromJump();
        }
        else
        {
            PathController.Enabled = true;
            if (Agent.TrySampleNavMeshPointAlsoGrounded(3f, Transform.position, out var point))
            {
                PathController.Warp(point);
            }
        }
        base.OnExit();
    }

    private void DropFromJump()
    {
        // When the agent is entering Fall, the rigidbody is left for that state to handle.
        if (Agent.EnteringState?.Type == PPRHD_AI_State.Fall)
        {
            return;
        }
        // The rigidbody goes non-kinematic with rotation frozen and velocity zeroed, so the drop
        // starts from where the hop stopped without leftover motion.
        Rigidbody.isKinematic = false;
        Rigidbody.freezeRotation = true;
        Rigidbody.linearVelocity = Vector3.zero;
        Health.WaitForLandingAfterPush();
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
    }
}
