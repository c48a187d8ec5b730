/*
 * Drives an aggressive enemy on top of PPRHD_AI_base: after detection it stores a target, chases
 * it, and enters Attack1 when the target is in AttackRadius, visible, within a 60-degree cone
 * ahead and the enemy is not jumping. Chase and Attack1 hooks run after the base state hooks, and
 * RunState carries every transition. Attack1 loops through an animation trigger, a performing wait
 * and a cooldown. PPRHD_AI_MeleeBase fills AttackAction with a sphere overlap, and
 * PPRHD_AI_MeleeCollider deals damage through a trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using DG.Tweening;
using Sigtrap.Relays;
using UnityEngine;
using UnityTimer;
using Random = UnityEngine.Random;

public class PPRHD_AI_AggroBase : PPRHD_AI_base
{
    [Header("Agro AI")] 
    public Transform TargetTransform;

    public bool StandStillOnAggro = false;

    /// <summary>
    /// Expression-bodied, so these are fixed at 5 and 3 and are not serialized or shown in the
    /// Inspector.
    /// </summary>
    public float ChaseDirectlyTargetRadius => 5f;
    
    public float ChaseOffsetMaxDistance => 3f;

    /// <summary>
    /// Added to the target position while chasing; Awake builds it from a random direction scaled
    /// by ChaseOffsetMaxDistance, with y cleared.
    /// </summary>
    protected Vector3 randomChaseOffsetAroundTarget = Vector3.zero; 
    
    [Header("Attack")] 
    
    public float AttackRadius = 10f;

    public float AttackCooldown = 1f;

    private float AttackStateSwitchDelayTimer;

    public float AttackStateSwitchDelayTime = 2.5f;
    
    /// <summary>
    /// AttackPerformingTimer runs up to AttackPerformingTime, then this one runs up to
    /// AttackCooldown, and both reset together; defaults of 1 and 1 give a cycle of about two
    /// seconds.
    /// </summary>
    protected float AttackCooldownTimer = 0;

    protected bool AttackStarted = false;
    
    public float AttackPerformingTime = 1f;
    
    protected float AttackPerformingTimer = 0;

    /// <summary>
    /// In cooldown, a valid target farther than this radius is approached; a nearer one makes the
    /// enemy hold position.
    /// </summary>
    public bool GetCloserToPlayerOnEachAttack = true;
    
    public float GetCloserToPlayerOnEachAttackRadius = 5f;

    private float WalkDirCountTimer;

    private Vector3 PosToMoveOnCooldown;

    private bool RandomCloseDirChoosen;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, so this only sets an
    /// Inspector default.
    /// </summary>
    private void Reset()
    {
        NextStateAfterPain = PPRHD_AI_State.Chase;
    }

    protected override void Awake()
    {
        base.Awake();

        // Per-instance speed spread: an Inspector speed of 4 becomes anything from 2.8 to 5.2.
        MovingSpeed *= Random.Range(0.7f, 1.3f);
        
        randomChaseOffsetAroundTarget = RandomUtil.NextDirectionV3() * ChaseOffsetMaxDistance;
        randomChaseOffsetAroundTarget.y = 0;
        
        // Standing enemies recover from pain straight into Attack1 and never step toward the
        // target during cooldowns.
        if (StandStillOnAggro)
        {
            NextStateAfterPain = PPRHD_AI_State.Attack1;
            GetCloserToPlayerOnEachAttack = false;
        }
        
        // AddOnce means only the first fall runs this, and it switches the enemy to mobile
        // behaviour for good.
        OnFall.AddOnce(() =>
        {
            StandStillOnAggro = false;
            NextStateAfterPain = PPRHD_AI_State.Chase;
            GetCloserToPlayerOnEachAttack = true;
        });
    }

    #region private methods

    protected override void StateHandler()
    {
        base.StateHandler();
        
        switch (CurrentState)
        {
            case PPRHD_AI_State.Chase:
                STATE_Chase_Update();
                break;
            case PPRHD_AI_State.Attack1:
                STATE_MainDefaultAttack_Update();
                break;
        }
    }

    public override void RunState(PPRHD_AI_State state, params object[] args)
    {
        // While in Pain with Chase as the follow-up and no target set, whatever state is requested
        // becomes Idle, since Chase would have nothing to follow.
        if (CurrentState == PPRHD_AI_State.Pain && NextStateAfterPain == PPRHD_AI_State.Chase)
        {
            if (TargetTransform == null)
            {
                state = PPRHD_AI_State.Idle;
            }
        }
        
        base.RunState(state, args);
    }

    protected override void EndStates(PPRHD_AI_State state)
    {
        base.EndStates(state);

        switch (CurrentState)
        {
            case PPRHD_AI_State.Chase:
                STATE_Chase_End();
                break;
            case PPRHD_AI_State.Attack1:
                STATE_MainDefaultAttack_End();
                break;
        }
    }

    protected override void StartStates(PPRHD_AI_State state)
    {
        base.StartStates(state);

        switch (state)
        {
            case PPRHD_AI_State.Chase:
                STATE_Chase_Start();
                break;
            case PPRHD_AI_State.Attack1:
                STATE_MainDefaultAttack_Start();
                break;
        }
    }

    protected override void AfterDetectionPlayerActions()
    {
        if (_sensor.IgnoreEverything)
        {
            return;
        }
        
        base.AfterDetectionPlayerActions();
        
        TargetTransform = player.transform;
    }

    /// <summary>
    /// Returns a point radius units ahead of the target's facing (Orientation.forward for the
    /// player), plus a random offset of up to radius in any direction, height included.
    /// </summary>
    private Vector3 FindRandomPositionInFrontOfPlayer(float radius)
    {
        Vector3 playerFrontPos = TargetTransform.position;

        if (TargetTransform == player.transform)
        {
            playerFrontPos += player.Orientation.forward * radius;
        }
        else
        {
            playerFrontPos += TargetTransform.forward * radius;
        }
        
        playerFrontPos += Random.insideUnitSphere * radius;

        return playerFrontPos;
    }
    
    #endregion
    
    #region AttacksActions

    public virtual void AttackAction()
    {
        
    }

    #endregion
    
    #region States

    protected virtual void STATE_Chase_Start()
    {
        if (!isPlayerDetectedFirstTime)
        {
            isPlayerDetectedFirstTime = true;
        }
    }

    /// <summary>
    /// TargetTransform must be non-null here; range is full 3D distance, and sight is a direct
    /// sensor cast with zero offsets.
    /// </summary>
    protected virtual bool CheckForMainDefaultAttack()
    {
        bool checkRange = Vector3.Distance(transform.position, TargetTransform.position) <= AttackRadius;
        
        bool checkSight = _sensor.CanHitObjectCastDirect(TargetTransform, 0f, 0f);

        Vector3 target = new Vector3(TargetTransform.position.x, transform.position.y,TargetTransform.position.z);
        
        Vector3 lookDirection3 = PPRHD_static_tools.GetDirectionAtoB(transform.position, target);

        bool checkFrontOfDirection = CheckObjectInFront(TargetTransform);
        
        if (checkRange && checkSight && checkFrontOfDirection && !isJumping)
        {
           return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Vector3.Angle is unsigned, so this passes targets within 60 degrees on either side; height
    /// counts, so with a level forward a target 1 up and 1 ahead measures 45 degrees.
    /// </summary>
    private bool CheckObjectInFront(Transform transform_)
    {
        Vector3 targetDir = transform_.position - transform.position;
        
        if(Vector3.Angle(transform.forward, targetDir) <= 60)
            return true;
        
        return false;
    }
    
    protected virtual void STATE_Chase_Update()
    {
        if (TargetTransform == null)
        {
            RunState(PPRHD_AI_State.Idle);
            return;
        }
        
        // targetPos keeps the offset from before the possible change below, while distOffset reads
        // the new one.
        Vector3 targetPos = TargetTransform.position + randomChaseOffsetAroundTarget;

        if (TargetTransform == player.transform)
        {
            // When GetChance(25) succeeds, the offset becomes a point ChaseOffsetMaxDistance
            // behind the player's facing, and it stays that way until rewritten.
            if (RandomUtil.GetChance(25))
            {
                randomChaseOffsetAroundTarget = player.transform.forward * -1 * ChaseOffsetMaxDistance;
            }
        }

        if (!_sensor.CanHitObjectCastDirect(TargetTransform, 0f, 0f))
        {
            GoToPosition(TargetTransform.position, MovingSpeed);
            return;
        }

        if (CheckForMainDefaultAttack())
        {
            RunState(PPRHD_AI_State.Attack1);
            return;
        }
        
        float dist = Vector3.Distance(transform.position, TargetTransform.position);
        
        float distOffset = Vector3.Distance(transform.position, TargetTransform.position + randomChaseOffsetAroundTarget);

        if (dist <= ChaseDirectlyTargetRadius)
        {
            GoToPosition(TargetTransform.position, MovingSpeed);
        }
        else
        {
            if (distOffset >= ChaseOffsetMaxDistance - ChaseDirectlyTargetRadius)
            {
                GoToPosition(targetPos, MovingSpeed);
            }
            else
            {
                GoToPosition(TargetTransform.position, MovingSpeed);
            }
        }
    }

    protected virtual void STATE_Chase_End()
    {
        
    }
    
    protected void STATE_MainDefaultAttack_Start()
    {
        _navMeshAgent.destination = SampleNavMeshPoint(3f, transform.position);
    }

    private void STATE_MainDefaultAttack_Update()
    {
        if (TargetTransform == null)
        {
            RunState(PPRHD_AI_State.Idle);
            return;
        }
        
        AttackStateSwitchDelayTimer = 0;

        // Flattened facing toward the target, refreshed every frame and used by the cooldown
        // rotation below.
        lookDirection = PPRHD_static_tools.GetDirectionAtoB(transform.position, TargetTransform.position);
        lookDirection.y = 0f;
        
        if (!AttackStarted)
        {
            AttackStarted = true;
            
            _navMeshAgent.destination = transform.position;
            _animator.SetTrigger("Attack");
        }
        else
        {
            if (AttackPerformingTimer >= AttackPerformingTime)
            {
                if (AttackCooldownTimer < AttackCooldown)
                {
                    AttackCooldownTimer += Time.deltaTime;
                    
                    // The enemy approaches and turns only while the attack is still valid;
                    // otherwise it waits out the cooldown where it is.
                    if (CheckForMainDefaultAttack())
                    {
                        if (GetCloserToPlayerOnEachAttack)
                        {
                            if (Vector3.Distance(TargetTransform.position, transform.position) > GetCloserToPlayerOnEachAttackRadius)
                            {
                                var lookRotation = Quaternion.LookRotation(lookDirection, Vector3.up);
                                // The Lerp factor Time.deltaTime * RotationSpeed turns a fraction
                                // per frame: RotationSpeed 10 at 60 fps covers about a sixth of
                                // the remaining angle each frame.
                                transform.rotation = Quaternion.Lerp(transform.rotation, lookRotation, Time.deltaTime * RotationSpeed);
                            
                                GoToPosition(TargetTransform.position, MovingSpeed);
                            }
                            else
                            {
                                _navMeshAgent.destination = transform.position;
                            }
                        }
                    }
                }
                else
                {
                    // Cycle over: the timers reset so the next update fires a new trigger; Chase
                    // resumes only if the attack is now invalid, the enemy is mobile and the
                    // sensor is not ignoring everything.
                    AttackPerformingTimer = 0;
                    AttackCooldownTimer = 0;
                    
                    AttackStarted = false;
                    
                    if (!CheckForMainDefaultAttack())
                    {
                        if (!StandStillOnAggro)
                        {
                            if (!_sensor.IgnoreEverything)
                            {
                                RunState(PPRHD_AI_State.Chase);
                            }
                        }
                    }
                }
            }
            else
            {
                AttackPerformingTimer += Time.deltaTime;
            }
        }
    }

    private void STATE_MainDefaultAttack_End()
    {
        
    }

    protected override void STATE_Pain_Start()
    {
        base.STATE_Pain_Start();
        
        // Retargets to the damage source unless it was this enemy; an attacker with
        // PPRHD_AI_Health in its children also replaces the sensor's obstacle layers.
        if (_health.LastAttacker != null && _health.LastAttacker != gameObject)
        {
            TargetTransform = _health.LastAttacker.transform;

            if (TargetTransform.GetComponentInChildren<PPRHD_AI_Health>())
            {
                _sensor.obstaclesLayer = LayerMask.GetMask("Default", "PPRHD_Dynamic");
            }
        }
    }

    #endregion
}

/// <summary>
/// Melee enemy whose AttackAction damages every health component found in one sphere in front of
/// MeleeTransformLocator.
/// </summary>
public class PPRHD_AI_MeleeBase : PPRHD_AI_AggroBase
{
    [Header("MeleeAttack")] 
    
    public float MeleeDamageAmount = 10;

    public Transform MeleeTransformLocator;
    
    public LayerMask MeleeAttackLayer;

    public float MeleeAttackRadius = 1f;
    
    public Vector2 MeleeAttackOffset = new Vector2(1.25f, 1f);

    public void Reset()
    {
        AttackRadius = 4f;
    }

    public override void AttackAction()
    {
        if (!MeleeTransformLocator)
        {
            MeleeTransformLocator = transform;
        }
        
        // The sphere centre is MeleeAttackOffset.x ahead of and .y above the locator; the defaults
        // give 1.25 ahead, 1 up and radius 1.
        var hitsAll = Physics.OverlapSphere(MeleeTransformLocator.position + MeleeTransformLocator.up * MeleeAttackOffset.y + MeleeTransformLocator.forward * MeleeAttackOffset.x, MeleeAttackRadius, MeleeAttackLayer);
        
        List<PPRHD_Health_Base> hits = new List<PPRHD_Health_Base>();
        
        for (int i = 0; i < hitsAll.Length; i++)
        {
            // Colliders map to their parent health; several colliders on one body give duplicates,
            // which Distinct collapses so each health is hit once.
            if(hitsAll[i].GetComponentInParent<PPRHD_Health_Base>())
            {
               hits.Add(hitsAll[i].GetComponentInParent<PPRHD_Health_Base>());
            }
        }

        hits = hits.Distinct().ToList();

        // Excludes this enemy's own health, so its own colliders inside the sphere never hurt it.
        hits.Remove(_health);
        
        for (int i = 0; i < hits.Count; i++)
        {
            float finalDamge = MeleeDamageAmount;
            
            // Other AI are skipped when GetChance(25) succeeds; otherwise damage is halved and set
            // to 1 when GetChance(50) succeeds, so 10 becomes 5 or 1. Other health types take full
            // damage.
            if (hits[i] is PPRHD_AI_Health)
            {
                if (RandomUtil.GetChance(25))
                {
                    continue;
                }
                
                finalDamge /= 2;
                
                if (RandomUtil.GetChance(50))
                {
                    finalDamge = 1;
                }
            }


            hits[i].Damage(new PPRHD_Damage(finalDamge, Vector3.zero, Vector3.zero, 0f, gameObject, null, false, PPRHD_damage_type.BulletGeneric));
        }
    }

    protected override void OnDrawGizmosSelected()
    {
        if (!MeleeTransformLocator)
        {
            MeleeTransformLocator = transform;
        }
        
        base.OnDrawGizmosSelected();
        
        Gizmos.DrawWireSphere(MeleeTransformLocator.position + MeleeTransformLocator.up * MeleeAttackOffset.y + MeleeTransformLocator.forward * MeleeAttackOffset.x, MeleeAttackRadius);
    }
}

/// <summary>
/// Trigger hitbox that damages health components on allowed layers, spawns hit particles by
/// material, and reports hits and predicted kills through relays.
/// </summary>
public class PPRHD_AI_MeleeCollider : MonoBehaviour
{
    public float damageAmount;
    
    public float forceAmount;

    public LayerMask LayerMask;

    public Relay<GameObject> OnKilledAnything = new Relay<GameObject>();

    public Relay<GameObject> OnDamagedAnything = new Relay<GameObject>();

    private AI.Agents.IAgent agent;
    private void Awake()
    {
        agent = GetComponentInParent<AI.Agents.IAgent>();
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        // Contact point on the other collider; dir points from it back to this hitbox and orients
        // the particles.
        Vector3 closesPoint = other.ClosestPoint(transform.position);
        
        Vector3 dir = PPRHD_static_tools.GetDirectionAtoB(closesPoint, transform.position);
        
        if (other.GetComponentInParent<PPRHD_Health_Base>())
        {
            if ((LayerMask.value & (1 << other.gameObject.layer)) == 0)
            {
                return;
            }
            
            // The player is spared while not truly grounded or while sliding, and is also spared
            // by a mad AggroEnemy.
            if (other.GetComponentInParent<PPRHD_Health_Base>() is PPRHD_Player_Health)
            {
                var loco = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
                
                if (!loco.IsRealGrounded || loco.IsSliding)
                {
                    return;
                }

                if (agent is AI.Behaviours.AggroEnemy aggroEnemy)
                {
                    if (aggroEnemy.IsMad)
                        return;
                }
            }
            
            var health = other.GetComponentInParent<PPRHD_Health_Base>();

            // Dispatched before the damage is applied, so listeners such as a one-hit deactivation
            // run first.
            OnDamagedAnything?.Dispatch(health.gameObject);

            // Damage scales with the agent's modifier: 10 with a ratio of 2 deals 20.
            var damage = damageAmount * agent.Modifiers.DamageOverrideRatio;

            // The kill prediction uses the health from before the hit: 15 health against 20 damage
            // gives -5, so OnKilledAnything fires.
            if (health.HealthAmount - damage <= 0)
            {
                OnKilledAnything?.Dispatch(health.gameObject);
            }

            var damageDir = PPRHD_static_tools.GetDirectionAtoB(agent.Position, other.transform.position);

            health.Damage(new PPRHD_Damage(
                damage, closesPoint, damageDir , forceAmount, agent.GameObject, other, false, PPRHD_damage_type.HighImpactForce));

            if (health is PPRHD_Entity_Health entity)
            {
                switch (entity.MyHitMaterial)
                {
                    case PPRHD_Entity_Health.PPRHD_hit_material.Flesh:
                        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHit, closesPoint, dir);
                        break;
                    case PPRHD_Entity_Health.PPRHD_hit_material.Paper:
                        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesPaperHit, closesPoint, dir);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the mask so the hitbox can damage AI as well as the player.
    /// </summary>
    public void EnableAIDamage()
    {
        LayerMask = LayerMask.GetMask("PPRHD_Player", "PPRHD_AI");
    }
}
