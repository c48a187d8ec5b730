/*
 * Performs a melee strike over a time window. AttackAction first checks for cancellation and a
 * wall to the target, then starts a per-frame check. That check gathers healths in an overlap
 * sphere in front of the agent, or in a custom trigger collider, filters them, and damages each
 * one with a clear line from the agent. It reschedules itself every frame through a zero-delay
 * Timer until a hit lands or the attackDuration timer sets hitDetected. Hits can push the player
 * back and start a jumpscare. IsTriggered and OnEnter use MeleeAttackRadius to judge reach.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AI.Agents;
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using AI.States;
using UnityTimer;

public class MeleeAttackState : AttackState
{
    [Header("Melee")]
    public float meleeColliderRadius = 1;
    /// <summary>
    /// Any positive value overrides the computed reach in MeleeAttackRadius; -1 leaves it unused.
    /// </summary>
    public float customMeeleeAttackRadius = -1;
    public float DamageAmount = 10;
    /// <summary>
    /// x is the forward and y the upward offset from TransformLocator for the overlap sphere
    /// centre.
    /// </summary>
    public Vector2 AttackOffset = new Vector2(1.25f, 1);

    public Transform TransformLocator;
    public bool useCustomCollider;
    
    [SerializeField] private string customColliderName = "attackCollider";
    
    public float OppositeForce;
    public float OppositeForceTime = .5f;

    [Tooltip("Maximum duration in seconds to continuously check for collision during attack")]
    public float attackDuration = 1f;
    
    [Tooltip("Player in the air or in a slide is not hit, checked every frame of the attack")]
    public bool IgnoreAirbornePlayer = true;

    private TriggerMonitor attackCollider;
    public LayerMask AttackLayer;
    
    /// <summary>
    /// Reused buffer for OverlapSphereNonAlloc, so at most 20 colliders are seen per check.
    /// </summary>
    private Collider[] colliders = new Collider[20];
    /// <summary>
    /// Deduplicates healths so an entity with several colliders is damaged once per check.
    /// </summary>
    private readonly HashSet<PPRHD_Health_Base> collidedHealths = new();
    private static int _mobMask;
    private Timer continuousAttackTimer;
    private bool hitDetected;

    /// <summary>
    /// Lazily caches the PPRHD_AI mask; 0 means it has not been looked up yet.
    /// </summary>
    private static int MobMask => _mobMask switch
    {
        0 => _mobMask = LayerMask.GetMask("PPRHD_AI"),
        _ => _mobMask
    };

    public override void Construct(AIAgent agent)
    {
        base.Construct(agent);

        if (!TransformLocator)
        {
            TransformLocator = Agent.transform;
        }
        
        if (useCustomCollider)
        {
            // The custom trigger is looked up by name among the agent's children.
            var attackColliderParent = agent.transform.Find(customColliderName);
            if (attackColliderParent)
            {
                attackCollider = attackColliderParent.GetComponent<TriggerMonitor>();
            }
        }

        
        if (attackCollider)
        {
            // The mob layer is added so the trigger also reports AI agents, which IsAllowedTarget
            // then filters.
            attackCollider.collisionMask = AttackLayer | MobMask;
        }
        
    }

    private Vector3 AttackPosition => TransformLocator.position +
                                      TransformLocator.up * AttackOffset.y +
                                      TransformLocator.forward * AttackOffset.x;

    /// <summary>
    /// Default reach is half the sphere radius plus the forward offset: radius 1 and offset 1.25
    /// give 1.75. With a custom collider the radius alone is used, and a positive
    /// customMeeleeAttackRadius overrides both.
    /// </summary>
    protected virtual float MeleeAttackRadius()
    {
        float result = 0;

        if (!useCustomCollider)
        {
            result = (meleeColliderRadius / 2) + AttackOffset.x;
        }
        else
        {
            result = meleeColliderRadius;
        }

        if (customMeeleeAttackRadius > 0)
        {
           result = customMeeleeAttackRadius; 
        }
        
        return result;
    }

    public override void OnEnter(params object[] args)
    {
        if (!(Agent.TargetTransform == null))
        {
            if (Agent.DistanceToTarget() > MeleeAttackRadius())
            {
                RunState(PPRHD_AI_State.Chase);
            }
        }
        
        base.OnEnter(args);
    }

    public override void AttackAction()
    {
        if (AttackActionCancelCheck())
            return;

        if (IsTargetBehindWall())
            return;

        base.AttackAction();

        // Cancel any ongoing burst timer and start a fresh one
        continuousAttackTimer?.Cancel();
        // hitDetected means both "hit landed" and "window over"; either one stops the per-frame
        // loop.
        hitDetected = false;

        // Run the first check per-frame during the attack window (multi-check mode)
        ContinuousAttackCheck();

        // Timer fires after attackDuration to end the attack window
        continuousAttackTimer = Timer.Register(attackDuration, () => { hitDetected = true; }, null, false, false, Agent);
    }
    private void ContinuousAttackCheck()
    {
        // Hit already landed this window — stop checking
        if (hitDetected)
            return;

        var amountOfColliders = 0;

        var mob = Agent.TargetOverride;
        if (!useCustomCollider)
        {
            // Override targets sit on the mob layer, so the mob mask is added only when one
            // exists.
            var mask = mob ? AttackLayer | MobMask : AttackLayer.value;
            amountOfColliders = Physics.OverlapSphereNonAlloc(AttackPosition, meleeColliderRadius, colliders, mask);
        }
        else
        {
            amountOfColliders = attackCollider.GetCollidingObjects().Length;
            colliders = attackCollider.GetCollidingObjects();
        }
        
        collidedHealths.Clear();

        for (var index = 0; index < amountOfColliders; index++)
        {
            // A candidate needs a Health in its parents that is not the agent's own, must pass the
            // mob filter, and must not be a dodging player; mad agents also skip the player.
            if (IsAllowedTarget(colliders[index], mob) &&
                colliders[index].TryGetComponentInParent(out PPRHD_Health_Base health) &&
                health != Health &&
                !IsDodgingPlayer(health))
            {
                if (Agent.IsMad && health is PPRHD_Player_Health)
                {
                    continue;
                }

                collidedHealths.Add(health);
            }
        }

        if (collidedHealths.Count > 0)
        {
            foreach (var health in collidedHealths)
            {
                // Each candidate also needs an unobstructed line from the agent's pivot over
                // Default and PPRHD_Dynamic; a blocked one is skipped without ending the window.
                var linecast = EasyRaycastVisualizer3D.Linecast(
                    Agent.transform.position, health.transform.position,
                    LayerMask.GetMask("Default", "PPRHD_Dynamic"),
                    QueryTriggerInteraction.UseGlobal,
                    true);
                if (linecast.collider)
                {
                    continue;
                }

                hitDetected = true;

                var damage = DamageAmount * Agent.Modifiers.DamageMp;
                // Player hits carry zero origin and direction; other targets are pushed along the
                // flattened agent-to-target line.
                var playerTarget = health is PPRHD_Player_Health;

                health.Damage(new PPRHD_Damage(
                    damage,
                    playerTarget ? Vector3.zero : Agent.CenterPosition,
                    playerTarget ? Vector3.zero : (health.transform.position - Agent.transform.position).WithY(0).normalized,
                    0,
                    Agent.transform.transform.gameObject,
                    null,
                    false,
                    PPRHD_damage_type.BulletGeneric));

                OppositeForceApply(health);

                // Only player hits during Attack1, with no jumpscare already running, start one;
                // destroyItSelfOnHit then kills the agent with 999 damage and no gibs or corpse.
                if (playJumpscareOnHit && health is PPRHD_Player_Health && Agent.CurrentStateType == PPRHD_AI_State.Attack1
                     && !Player.PlayerCamera.IsJumpScared && !PPRHD_Game.OverworlderHealDamageActive)
                {
                    PPRHD_player_camera.Instance.StartJumpscare(JumpScareType);
                    if (destroyItSelfOnHit)
                    {
                        var dmg = new PPRHD_Damage(999);
                        dmg.NoGibsOrCorpse = true;
                        Agent.Health.Damage(dmg);
                    }
                }
            }
            // Every visible candidate is damaged in the same check before the window closes and
            // the end timer is cancelled.
            if (hitDetected)
            {
                continuousAttackTimer?.Cancel();
                return;
            }
        }

        // No hit this frame — re-run the check on the next frame during the attack window
        Timer.Register(0f, ContinuousAttackCheck, null, false, false, Agent);
    }


    protected bool IsTargetBehindWall()
    {
        var targetMob = Agent.TargetOverride;
        var point = targetMob ? targetMob.CenterPosition : Player.transform.position;

        return Physics.Linecast(
            Agent.CenterPosition,
            point,
            LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Doors", "PPRHD_Explosives")
        );
    }

    /// <summary>
    /// Colliders outside the mob layer always pass; mob colliders pass only inside the override
    /// target's hierarchy, so other AI agents are never hit.
    /// </summary>
    private static bool IsAllowedTarget(Collider collider, AIAgent mob)
    {
        var colliderIsNotMob = (MobMask & (1 << collider.gameObject.layer)) == 0;
        if (colliderIsNotMob)
        {
            return true;
        }

        return mob && collider.transform.IsChildOf(mob.transform);
    }
    private bool IsDodgingPlayer(PPRHD_Health_Base health)
    {
        // With IgnoreAirbornePlayer, a player who is not really grounded or is sliding counts as
        // dodging for that frame.
        return IgnoreAirbornePlayer && health is PPRHD_Player_Health && (!Player.IsRealGrounded || Player.IsSliding);
    }

    private  void OppositeForceApply(PPRHD_Health_Base health)
    {
        // Knockback applies only to the player and only with a positive OppositeForce, as an
        // impulse lasting OppositeForceTime.
        if (health is PPRHD_Player_Health && OppositeForce > 0)
        {
            var direction = PPRHD_player_locomotion_rb.Instance.OppositeForceDirection(Agent.transform.position);
            PPRHD_player_locomotion_rb.Instance.AddForceToPlayerNoControl(direction * OppositeForce, ForceMode.Impulse, OppositeForceTime);
        }
    }

    public override void OnExit()
    {
        continuousAttackTimer?.Cancel();
        // Any per-frame check still queued returns at once after this.
        hitDetected = true; // prevent any lingering collider callbacks from triggering damage

        base.OnExit();
    }

    public override void DrawGui(GameObject editorGameObject)
    {
        base.DrawGui(editorGameObject);
        // Draws the overlap sphere at the same place AttackPosition computes from
        // TransformLocator.
        Gizmos.DrawWireSphere(editorGameObject.transform.position +
                              editorGameObject.transform.up * this.AttackOffset.y +
                              editorGameObject.transform.forward * this.AttackOffset.x,
            this.meleeColliderRadius);
    }

    public override bool IsTriggered()
    {
        // Jumpscare attacks are blocked while a jumpscare is playing; otherwise the target must be
        // within reach and the agent not already attacking, falling or jumping.
        if (playJumpscareOnHit && Player.PlayerCamera.IsJumpScared)
        {
            return false;
        }
        return Agent.TargetTransform
               && Agent.DistanceToTarget() <= this.MeleeAttackRadius()
               && this.Agent.CurrentStateType != this.Type
               && this.Agent.CurrentStateType != PPRHD_AI_State.Fall
               && !this.Agent.Flags.Has(AgentFlag.Jumping);
    }
}
