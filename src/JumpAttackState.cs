/*
 * Drives a leap attack toward a target. On entry it picks a landing point on the ground near
 * either the override target or the player's predicted position, and checks that point. It then
 * tweens the agent along a DOTween jump arc with path following turned off. When the tween
 * completes, the landing logic runs: an optional death wave, contact damage, sounds, then a wait
 * for grounding before nextState. OnExit kills any live tween and clears the Jumping flag. Unless
 * a Fall state is coming in, it also restores path following, and it always hands back the token.
 */
using System;
using AI;
using AI.Agents;
using AI.Behaviours;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Triggers;
using DG.Tweening;
using Extensions;
using JetBrains.Annotations;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.AI;

public class JumpAttackState : TriggerableAIState
{
    public float jumpDistanceMin = 25;
    public float jumpDistanceMax = 50;
    public bool CancelableByDamage;
    
    public PPRHD_AI_State nextState;
    
    private float _jumpSpeed = 10f;
    public bool useOffset;
    
    public float jumpTime = 1f;
    public string WarnSound;
    public string StartJumpSound;
    public string LandSound;

    public bool SpawnDeathWaveOnLanding = true;
    public float deathWaveRadius = 15f;
    public float deathWaveSpeed = 30f;
    public float deathWaveDamage = 10f;

    private float _prepearingTimeMax = .25f;
    /// <summary>
    /// Seconds that WaitForGroundedOrSnap polls IsGrounded before it snaps the agent onto the
    /// NavMesh anyway.
    /// </summary>
    private float _groundCheckTimeout = 2f;
    /// <summary>
    /// Radius around the landed agent used for the player overlap test and, added to the target's
    /// BodyRadius, for hitting the override target.
    /// </summary>
    private const float LANDING_HIT_RADIUS = 3f;

    /// <summary>
    /// Landing point; first the ground projection of the target, then replaced by the grounded
    /// NavMesh sample in FuturePositionJumpCheck before the tween reads it.
    /// </summary>
    private Vector3 _predictedPosition;
    private Vector3 _lastVelocity;
    /// <summary>
    /// True only while WaitForGroundedOrSnap is polling; OnExit and OnAgentDestroy clear it so the
    /// loop ends without running another state.
    /// </summary>
    private bool _isCheckinForGround;
    private Sequence _jumpTween;
    protected AggroEnemy Agent => base.Agent as AggroEnemy;
    public override PPRHD_AI_State Type => PPRHD_AI_State.JumpAttack;
    

    public override void OnEnter(params object[] args)
    {
        base.OnEnter(args);
        JumpAttack();
    }

    private void JumpAttack()

    {
        // Jump duration shrinks as attack tempo rises: jumpTime 1 with AttackTempoMp 2 gives a 0.5
        // second arc.
        var x = jumpTime / Agent.Modifiers.AttackTempoMp;

        var targetAgent = Agent.TargetOverride;
        var point = targetAgent ? targetAgent.Position : Player.transform.position;
        // Arc height is the vertical gap to the target, floored at 5: a target 2 units higher
        // gives a 5-unit arc, one 8 units higher gives 8.
        var verticalDistance = Mathf.Abs(point.y - Agent.transform.position.y);
        if (verticalDistance <= 5)
        {
            verticalDistance = 5;
        }

        // The override target is projected straight to ground; the player is first predicted one
        // fixed timestep ahead.
        _predictedPosition = targetAgent ? GroundPoint(targetAgent.Position) : PredictPlayerPositionOnGround();

        // A landing point off the NavMesh, behind a wall or outside the jump range skips the jump
        // and passes control straight to nextState.
        if (!FuturePositionJumpCheck())
        {
            RunState(nextState);
            return;
        }

        if (WarnSound != "")
        {
            GameSounds.Instance.PlayOneShot(WarnSound, Agent.transform.position);
        }

       
        GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Jump), Agent.transform.position);
        Agent.RotateAgentInstant(point);

        // Path following is off so it does not move the transform while the tween does;
        // OnJumpComplete or OnExit turns it back on.
        PathController.Enabled = false;
        Agent.Flags.Set(AgentFlag.Jumping);
        
        _jumpTween = Agent.transform.DOJump(_predictedPosition, verticalDistance, 1, x, false).SetLink(Agent.gameObject)
            .SetEase(Ease.Linear).OnComplete(() =>
            {
                OnJumpComplete();
            });
       
    }


    public override void OnExit()
    {
        _isCheckinForGround = false;
        // Killing with false does not fire OnComplete, so an interrupted jump applies no landing
        // damage and changes no state.
        if (_jumpTween != null && _jumpTween.IsActive())
        {
            _jumpTween.Kill(false);
        }
        _jumpTween = null;
        Agent.Flags.Clear(AgentFlag.Jumping);

        // When the next state is Fall, the path controller stays disabled and the agent is not
        // snapped back onto the NavMesh mid-air.
        var switchingToFall = Agent.EnteringState?.Type == PPRHD_AI_State.Fall;
        if (Agent != null && !PathController.Enabled && !switchingToFall)
        {
            // Snaps to a grounded NavMesh point within 5 units before path following resumes; if
            // none is found it resumes in place.
            if (Agent.TrySampleNavMeshPointAlsoGrounded(5, Agent.transform.position, out var point))
            {
                PathController.Warp(point);
            }
            PathController.Enabled = true;
        }
        base.OnExit();
        PPRHD_TokenBank.Instance.ReturnToken(Agent.TokenBankUser, TokenType);
    }

    public override bool IsTriggered()
    {
        // Needs a target strictly farther than jumpDistanceMin and at most jumpDistanceMax away
        // (25 < d <= 50 by default). The player must be really grounded unless there is an
        // override. The agent must not already be jumping, falling or in this state.
        var result = Agent.TargetTransform
                     && (Agent.HasTargetOverride || Player.IsRealGrounded)
                     && Vector3.Distance(Agent.transform.position, Agent.TargetTransform.position) > jumpDistanceMin
                     && Vector3.Distance(Agent.transform.position, Agent.TargetTransform.position) <= jumpDistanceMax
                     && Agent.CurrentStateType != Type && Agent.CurrentStateType != PPRHD_AI_State.Fall
                     && !Agent.Flags.Has(AgentFlag.Jumping);

        // Against the player with needToken set, the token bank decides; with a target override no
        // token is requested.
        if (result && needToken && !Agent.HasTargetOverride)
        {
            return PPRHD_TokenBank.Instance.AskForToken(Agent.TokenBankUser, TokenType);
        }
        return result;
    }

    public override void OnAgentDestroy()
    {
        _isCheckinForGround = false;
        base.OnAgentDestroy();
    }

    /// <summary>
    /// Polls once per frame for up to _groundCheckTimeout seconds. Touching ground hands off to
    /// nextState; after the timeout the agent is warped to a nearby grounded NavMesh point and
    /// nextState runs anyway.
    /// </summary>
    private async UniTaskVoid WaitForGroundedOrSnap()
    {
        _isCheckinForGround = true;
        for (var elapsed = 0f; elapsed < _groundCheckTimeout && _isCheckinForGround; elapsed += Time.deltaTime)
        {
            if (Agent == null)
            {
                _isCheckinForGround = false;
                return;
            }

            if (Agent.IsGrounded)
            {
                _isCheckinForGround = false;
                RunState(nextState);
                return;
            }

            await UniTask.Yield();
        }

        // The loop ended because the flag was cleared by exit or destroy, so no state change
        // happens here.
        if (!_isCheckinForGround)
        {
            return;
        }
        _isCheckinForGround = false;

        if (Agent == null)
        {
            return;
        }

        if (Agent.TrySampleNavMeshPointAlsoGrounded(5, Agent.transform.position, out var point))
        {
            PathController.Warp(point);
        }

        RunState(nextState);
    }

    /// <summary>
    /// True if any collider tagged PPRHD_PlayerTag lies within LANDING_HIT_RADIUS of the agent's
    /// pivot.
    /// </summary>
    private bool AgentHasCollidedWithPlayer()
    {
        foreach (var collider in
                 Physics.OverlapSphere(Agent.transform.position, LANDING_HIT_RADIUS))
        {
            if (collider.CompareTag("PPRHD_PlayerTag"))
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Hits the override target only when its position is within LANDING_HIT_RADIUS plus its
    /// BodyRadius (BodyRadius 1 allows up to 4 units), pushing along the flattened offset.
    /// </summary>
    private void TryDamageTargetOnLanding()
    {
        var target = Agent.TargetOverride;
        if (!target)
        {
            return;
        }

        var offset = target.Position - Agent.transform.position;
        if (offset.magnitude > LANDING_HIT_RADIUS + target.BodyRadius)
        {
            return;
        }

        target.Health.Damage(new PPRHD_Damage(
            10f * Agent.Modifiers.DamageOverrideRatio,
            Agent.CenterPosition,
            offset.WithY(0).normalized,
            0,
            Agent.gameObject,
            null,
            false, PPRHD_damage_type.BulletGeneric));
    }

    /// <summary>
    /// Rewrites _predictedPosition to the grounded NavMesh sample before the wall and range checks,
    /// so the tween lands on that corrected point.
    /// </summary>
    private bool FuturePositionJumpCheck()
    {
        if (!Agent.TrySampleNavMeshPointAlsoGrounded(3f, _predictedPosition, out var groundedPos))
        {
            return false;
        }

        _predictedPosition = groundedPos;
        
        if (Agent.IsWallBlocks(_predictedPosition + Vector3.up))
        {
            return false;
        }
        // Repeats IsTriggered's range bounds against the corrected landing point, since prediction
        // and sampling can move it in or out of range.
        if (Vector3.Distance(Agent.transform.position, _predictedPosition) <= jumpDistanceMin
                     || Vector3.Distance(Agent.transform.position, _predictedPosition) > jumpDistanceMax)
        {
            return false;
        }

        return true;
    }

    private Vector3 PredictPlayerPositionOnGround()
    {
        var probePosition = Agent.Player.PredictPosition(Time.fixedDeltaTime);
        return GroundPoint(probePosition);
    }

    /// <summary>
    /// Tries the NavMesh within 2 units first, then a 20-unit downward ray on Default starting 10
    /// units above. Failing both, it keeps the point but moves it to the agent's own height.
    /// </summary>
    private Vector3 GroundPoint(Vector3 source)
    {
        if (NavMesh.SamplePosition(source, out var navHit, 2, NavMesh.AllAreas))
        {
            return navHit.position;
        }

        if (Physics.Raycast(source + Vector3.up * 10, Vector3.down, out var hit, 20f, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore))
        {
            return hit.point;
        }

        source.y = Agent.transform.position.y;
        return source;
    }
    
    private void OnJumpComplete()
    {
        _jumpTween = null;
        // If another state has already replaced this one, the landing logic is skipped.
        if (Agent.CurrentStateType != Type)
        {
            return;
        }

        PathController.Enabled = true;

        // Mad agents skip the death wave and the player contact damage but can still hit the
        // override target below.
        if (SpawnDeathWaveOnLanding && !Agent.IsMad)
        {
            var waveOrigin = Agent.Health.Graphics.transform.position;
            var hitDown = default(RaycastHit);
            // The wave starts half a unit above ground found within 10 units below the graphics;
            // otherwise at the graphics position itself.
            if (EasyRaycastVisualizer3D.Raycast(
                new Ray(Agent.Health.Graphics.transform.position, Vector3.down),
                ref hitDown,
                10f,
                LayerMask.GetMask("Default")))
            {
                waveOrigin = hitDown.point + Vector3.up * .5f;
            }

            PPRHD_Game.Instance.SpawnDeathWave(
                waveOrigin,
                deathWaveRadius,
                deathWaveSpeed,
                deathWaveDamage * Agent.Modifiers.DamageOverrideRatio);
        }
        if (!Agent.IsMad)
        {
            if (AgentHasCollidedWithPlayer())
            {
                var damage = new PPRHD_Damage();
                damage.DamageAmount = 10f * Agent.Modifiers.DamageOverrideRatio;
                Player.Health.Damage(damage);
            }    
        }
        TryDamageTargetOnLanding();

        if (LandSound != "")
        {
            GameSounds.Instance.PlayOneShot(LandSound, Agent.transform.position);
        }
        
        GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Land),
            Agent.transform.position);
        Agent.Flags.Clear(AgentFlag.Jumping);

        // Already grounded agents continue at once; otherwise a fire-and-forget ground wait
        // decides when to leave.
        if (Agent.IsGrounded)
        {
            RunState(nextState);
            return;
        }

        WaitForGroundedOrSnap().Forget();
    }
}
