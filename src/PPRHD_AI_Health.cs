/*
 * Extends the shared entity health component with enemy-specific reactions to hits, death and
 * corpse spawning. Damage first lets base.Damage accept or ignore the hit. It then applies the
 * pencil shield, the explosion scaling, critical colliders and double damage in Fall or Stun, and
 * chooses between stun, fall and a pain pushback. A pushback hands the agent's Rigidbody to
 * physics, and timers then poll until the agent can go back to the NavMesh. A death goes through
 * CheckForDeath and RegisterDeath, and DeathEnd picks gibs or a gore pack from the last damage
 * type. Agent is fetched in Start, so most methods expect Start to have run on an object that
 * carries an IAgent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using Extensions;
using FMODUnity;
using UnityEngine;
using DALDELOR.Scripts.ToolsEngine;
using AI.Agents;
using GarleRix.Scripting;
using Sigtrap.Relays;
using UnityEngine.Serialization;
using UnityTimer;
using Random = UnityEngine.Random;

public class PPRHD_AI_Health : PPRHD_Entity_Health
{
    /// <summary>
    /// When set, RegisterDeath adds 2.2 to the player's PPRHD_invincibility_frames each time this
    /// enemy's death is registered.
    /// </summary>
    [Header("AI")] [SerializeField] public bool bossHealth;

    public bool pinnableCorpse;
    /// <summary>
    /// Base value for the pain roll in Damage. It is multiplied by Agent.Modifiers.PainChanceMp,
    /// and a matching damage modifier's AddPainChance is added to it.
    /// </summary>
    public float PainChance;
    public float PainTime = 1f;
    public bool FinalBlow;
    public PPRHD_Data_DamageModifier FinalBlowModifier;
    /// <summary>
    /// Scales the horizontal pain pushback in Damage, which is HitDirection with y set to 0, times
    /// HitForce / 2, times this value. A flat unit direction with HitForce 10 and a multiplier of 1
    /// gives an impulse of 5.
    /// </summary>
    [FormerlySerializedAs("pushBackMultiplier")] public float pushBackOnPainMultiplier = 1;
    /// <summary>
    /// Read only by the 0.25 s timer after a pain push: if the agent is still airborne, true runs
    /// Fall and false starts polling for the landing.
    /// </summary>
    public bool fallOnExplosions = true;

    /// <summary>
    /// Explosion damage from any attacker other than this object is multiplied by 0.25, so 40
    /// becomes 10; self-caused explosions keep the full amount.
    /// </summary>
    public bool ignoreHalfExplosionDamage;
    
    /// <summary>
    /// Forced to true when the pencil shield breaks.
    /// </summary>
    public bool kickableIfNormal = true;
    public float kickOppositeDamage;
    public float kickOppositeForce = 1f;
    public float kickOppositeForceTime = 0.5f;

    /// <summary>
    /// When true, PlayerLegKickImpact hits skip the pain roll in Damage.
    /// </summary>
    public bool kickableIfFall = true;

    public bool trowableOnSlide = true;
    public float slideOppositeDamage;
    public float slideOppositeForce = 1f;
    public float slideOppositeForceTime = 0.5f;

    public bool jumpableOn = true;
    public float JumpableOnDamage;

    /// <summary>
    /// Starting shield value, copied into _pencilShield in Awake. A value of 0 means the enemy has
    /// no shield.
    /// </summary>
    public float PencilShield;
    /// <summary>
    /// Remaining shield. Each Eraser hit subtracts its DamageAmount, so the value can end up below
    /// zero.
    /// </summary>
    private float _pencilShield = 1;
    /// <summary>
    /// If assigned, Start re-enables it when the shield is positive; if empty, Start instantiates
    /// one and sizes it to the graphics.
    /// </summary>
    public GameObject _pencilShieldGraphics;
    public bool CanBeKickedIntoOtherAis;
    /// <summary>
    /// When true, breaking the shield halves Agent.MovingSpeed and sets _slowed, which is exposed
    /// through Slowed.
    /// </summary>
    private bool slowdownWhenPencilShiledOff; 
    private bool _slowed;
    public bool Slowed => _slowed;

    public bool SpawnOnlyRBCorses;

    #region Critical Hit

    public float CriticalHitMp = 0.5f;

    /// <summary>
    /// One hit region: a collider, the multiplier a critical hit applies on it, and the damage
    /// types that can trigger that critical.
    /// </summary>
    [Serializable]
    public class DamageCollider
    {
        public Collider Collider;
        public float DamageMultiplier;
        public List<PPRHD_damage_type> Weaknesses;
    }

    /// <summary>
    /// Damage checks every entry against damage.HitCollider. Two matching entries for the same
    /// collider compound, so 10 damage with multiplier 2 listed twice becomes 40.
    /// </summary>
    public List<DamageCollider> DamageColliders;

    #endregion

    /// <summary>
    /// Instance relays. OnPain fires after the Pain state starts, OnHitByMelee on PlayerMelee
    /// damage, OnHitWall when a wall raycast gives a non-zero point, and OnPencilShieldDown when
    /// the shield breaks. OnThrownInAir plays the get-hit sound.
    /// </summary>
    public Relay OnPain = new Relay();
    public Relay OnHitByMelee = new Relay();
    public Relay OnHitWall = new Relay();
    public Relay OnJumpedOn = new Relay();
    public Relay OnThrownInAir = new Relay();
    public Relay OnPencilShieldDown = new Relay();

    /// <summary>
    /// Static events shared by every enemy. OnEnemyDead is raised from RegisterDeath.
    /// OnEnemyDamaged is raised only when the damage has an attacker and does not come from an
    /// enemy.
    /// </summary>
    public static event Action<PPRHD_Damage, PPRHD_AI_Health> OnEnemyDead;
    public static event Action<PPRHD_Damage, PPRHD_AI_Health> OnEnemyDamaged;
    /// <summary>
    /// Carries the already doubled damage amount.
    /// </summary>
    public static Relay<float> OnDoubleDamage = new Relay<float>();

    /// <summary>
    /// Makes GibAI spawn gibs or a gore pack at most once.
    /// </summary>
    private bool corpseSpawned;
    /// <summary>
    /// Shared by the pain-push timer and the landing poll. A new pain push cancels it, and so does
    /// OnDestroy.
    /// </summary>
    private Timer _pushOnDamageCooldownTimer;
    /// <summary>
    /// True for 0.25 s after a pain push; during that time random pain rolls cannot trigger another
    /// pain, though ForcePain still can.
    /// </summary>
    private bool isBeingPushed;

    /// <summary>
    /// Assigned in Start from an IAgent on the same GameObject.
    /// </summary>
    public IAgent Agent { get; private set; }

    private void PlayGetHitSound() =>
        GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.GetHit),
            transform.position);

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor, filling in hit flash,
    /// squash scale and flesh material defaults.
    /// </summary>
    private void Reset()
    {
        FlashAmount = 0.5f;
        GraphicsScaleOnHit = new Vector3(1.25f, .75f, 1);;
        MyHitMaterial = PPRHD_hit_material.Flesh;
    }

    /// <summary>
    /// Copies the shield in Awake so that Start, which runs later, already sees the starting value.
    /// </summary>
    private void Awake()
    {
        _pencilShield = PencilShield;
    }

    /// <summary>
    /// base.Start runs first because rb, Graphics and the OnDamaged relay used below come from the
    /// base component.
    /// </summary>
    protected override void Start() {
        base.Start();
        Agent = GetComponent<IAgent>();
        // Adds an anti-tunneling component to the Rigidbody's object if it has none, so fast
        // pushes are handled by it.
        if (rb != null && !rb.TryGetComponent(out PPRHD_AntiTunneling antiTunneling))
        {
            rb.gameObject.AddComponent<PPRHD_AntiTunneling>();
        }

        // Fire damage plays no hit sound; every other damage type reported through OnDamaged plays
        // the agent's GetHit sound.
        OnDamaged.AddListener(dmg =>
        {
            if (dmg.DamageType == PPRHD_damage_type.Fire) {
                return;
            }

            PlayGetHitSound();
        });

        OnThrownInAir.AddListener(PlayGetHitSound);

        // The shield visual is needed only while shield remains.
        if (_pencilShield > 0)
        {
            if (!_pencilShieldGraphics)
            {
                _pencilShieldGraphics = Instantiate(PPRHD_VFX_tools.Data.pencilShiled, transform.position,
                    Quaternion.identity);
                // Uses the graphics' measured size as the shield's scale. If the x size is under
                // 1, it falls back to a uniform 3.
                Vector3 x = PPRHD_static_tools.ObjectSize(Graphics.gameObject, out Vector3 scaleOfInitialSize);
                if (x.x < 1)
                {
                    x = Vector3.one;
                    x *= 3f;
                }

                _pencilShieldGraphics.transform.localScale = x;
                // Assigning parent keeps the world scale set above. The visual is then centered on
                // the agent's CenterTransform.
                _pencilShieldGraphics.transform.parent = Agent.CenterTransform;
                _pencilShieldGraphics.transform.localPosition = Vector3.zero;
                // A freshly instantiated visual is already active, so only an existing one needs
                // SetActive.
                return;
            }

            _pencilShieldGraphics.SetActive(true);
        }
    }

    protected override void Update()
    {
        base.Update();
        // Any enemy at or below y = -200 is treated as out of bounds and killed.
        if (transform.position.y <= -200)
        {
            KillOutOfBounds();
        }
    }

    /// <summary>
    /// Kills the AI if it falls outside of bounds
    /// </summary>
    private void KillOutOfBounds()
    {
        if (IsDead)
        { 
            return;
        }
        // Massive damage with the player as attacker. The first collider is used as the hit
        // collider, or null when the enemy has none.
        var damage = new PPRHD_Damage(9999999, Vector3.zero, Vector3.up, 0,
            PPRHD_player_locomotion_rb.Instance.gameObject, MyColliders.Count > 0 ? MyColliders[0] : null);
        // DeathEnd skips GibAI for this kill, so no gibs or corpse appear.
        damage.NoGibsOrCorpse = true;
        LastAttacker = damage.Attacker;
        lastDamage = damage;
        // Sets health to zero and registers the death directly. Damage and the FinalBlow check in
        // CheckForDeath are not called from here.
        HealthAmount = 0;
        RegisterDeath(damage);
        Die(damage);
    }

    public override void Damage(PPRHD_Damage damage)
    {
        // Impacts from kicked objects are dropped before even the base handling runs.
        if (damage.DamageType == PPRHD_damage_type.KickedObjectImpact)
        {
            return;
        }
        
        // base.Damage may mark the hit as ignored; everything below reacts only to accepted hits.
        base.Damage(damage);
        if (damage.IsIgnored)
        {
            return;
        }

        // Decides whether player feedback, critical-hit feedback and OnEnemyDamaged happen further
        // down.
        bool isFromEnemy = IsFromEnemy(damage);
        // Set by a shield break or a critical hit; either one triggers the Fall state and the
        // knockback below.
        bool AnyPartWasHitBefore = false;

        if (_pencilShield > 0)
        {
            // While the shield holds, any non-Eraser hit returns here and skips every reaction
            // below.
            if (damage.DamageType != PPRHD_damage_type.Eraser)
            {
                return;
            }

            // With a shield of 3, two Eraser hits of 1 leave 1 and only spark. The third hit
            // brings it to 0 and breaks it.
            _pencilShield -= damage.DamageAmount;

            // If no shield visual exists, the shield still reaches zero and stops blocking, but
            // none of the break feedback runs.
            if (_pencilShield <= 0 && _pencilShieldGraphics)
            {
                Color kontur = Color.cyan;
                kontur.a = 0.2f;
                PPRHD_player_feedback.Instance.flash_screen(kontur, 1, -1);
                PPRHD_player_feedback.Instance.ShakeBig();
                PPRHD_player_feedback.Instance.freeze_frame(.4f);
                // The particles are placed 2 units in front of the camera and parented to it, so
                // they stay in view.
                Vector3 playerLook = PPRHD_player_camera.Instance.transform.position +
                                     PPRHD_player_camera.Instance.transform.forward * 2;
                var particlesObj = PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Spawn, playerLook, Vector3.up);
                particlesObj.transform.parent = PPRHD_player_camera.Instance.transform;

                // play sound
                GameSounds.Instance.PlayOneShot("event:/SFX/Pencil/DestroyPencilShield", transform.position);
                // A shield break is handled like a critical hit: the enemy falls and is knocked
                // back below.
                AnyPartWasHitBefore = true;
                _pencilShieldGraphics.SetActive(false);

                kickableIfNormal = true;
                OnPencilShieldDown?.Dispatch();
                if (slowdownWhenPencilShiledOff)
                {
                    _slowed = true;
                    Agent.MovingSpeed /= 2;
                }
            }
            else
            {
                if (_pencilShieldGraphics)
                {
                    PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ElectricSparkOnce, damage.HitPosition,
                        damage.HitDirection);
                    PPRHD_player_feedback.Instance.ShakeSmall();
                }
            }
        }

        // Knockback is cancelled for an agent in JumpAttack; AddForceOnDamage also ignores hits in
        // that state.
        if (Agent != null)
            if (this.Agent.CurrentState == PPRHD_AI_State.JumpAttack)
                damage.HitForce = 0;

        if (ignoreHalfExplosionDamage && damage.DamageType == PPRHD_damage_type.Explosion &&
            damage.Attacker != gameObject)
        {
            damage.DamageAmount *= 0.25f;
        }

        // Melee hits stop here, so they skip criticals, double damage, pain, screen shake and
        // OnEnemyDamaged.
        if (damage.DamageType == PPRHD_damage_type.PlayerMelee)
        {
            OnHitByMelee?.Dispatch();
            return;
        }

        // A critical needs all three: a hit on this collider, a damage type in its weaknesses, and
        // a projectile that can be critical. With 10 damage and multiplier 3 the damage becomes
        // 30, and a HitForce of 5 becomes 35.
        foreach (var dCol in DamageColliders)
        {
            if (damage.HitCollider == dCol.Collider && dCol.Weaknesses.Any(x => x == damage.DamageType) &&
                damage.UsedProjectile && damage.UsedProjectile.canBeCritical)
            {
                damage.DamageAmount = CriticalHit(damage, dCol, !isFromEnemy);
                damage.HitForce += damage.DamageAmount;
                AnyPartWasHitBefore = true;
            }
        }

        // Fallen or stunned enemies take double damage from hits not in the excluded types, unless
        // the hit opts out with NoDoubleDamage; 15 becomes 30.
        if (damage.DamageAmount > 0 && (Agent.CurrentState == PPRHD_AI_State.Fall ||
                                        Agent.CurrentState == PPRHD_AI_State.Stun)
                                    && !damage.NoDoubleDamage
                                    && damage.DamageType != PPRHD_damage_type.BulletGeneric
                                    && damage.DamageType != PPRHD_damage_type.Fire
                                    && damage.DamageType != PPRHD_damage_type.PlayerLegKickImpact
                                    && damage.DamageType != PPRHD_damage_type.Eraser
                                    )
        {
            damage.DamageAmount *= 2;
            OnDoubleDamage?.Dispatch(damage.DamageAmount);

            // Only one double-damage particle is active at a time; a new one spawns only once the
            // previous one is gone or inactive.
            if (!(doubleDamageParticle && doubleDamageParticle.activeInHierarchy)
                && damage.DamageType != PPRHD_damage_type.PlayerLegKickImpact)
            {
                doubleDamageParticle = PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.DoubeDamageParticles, CenterTransform.position, damage.HitDirection, MyColliders[0].bounds.size.magnitude);
            }

            if (!isFromEnemy)
            {
                PlayDoubleDamageFeedback(damage);
            }
        }

        // Eraser knockback pushes along the player's facing, tilted slightly up, with strength
        // HitForce. Other hits use HitDirection * HitForce * CriticalHitMp plus up * HitForce / 4.
        // HitForce 20 and Mp 0.5 give 10 along the direction and 5 up. The same vector is also
        // applied as torque.
        if (AnyPartWasHitBefore)
        {
            Agent.RunState(PPRHD_AI_State.Fall);
            if (damage.DamageType == PPRHD_damage_type.Eraser)
            {
                Agent.Rigidbody.AddForce(
                    (PPRHD_player_locomotion_rb.Instance.Orientation.forward + Vector3.up * .25f).normalized *
                    damage.HitForce, ForceMode.Impulse);
                Agent.Rigidbody.AddTorque(
                    (PPRHD_player_locomotion_rb.Instance.Orientation.forward + Vector3.up * .25f).normalized *
                    damage.HitForce, ForceMode.Impulse);
            }
            else
            {
                Agent.Rigidbody.AddForce(
                    (damage.HitDirection * (damage.HitForce * CriticalHitMp)) + Vector3.up * (damage.HitForce / 4),
                    ForceMode.Impulse);
                Agent.Rigidbody.AddTorque(
                    (damage.HitDirection * (damage.HitForce * CriticalHitMp)) + Vector3.up * (damage.HitForce / 4),
                    ForceMode.Impulse);
            }
        }

        // Blood decals are rolled for flesh enemies only.
        if (RandomUtil.GetChance(85) && MyHitMaterial == PPRHD_hit_material.Flesh)
        {
            SpawnDecalsOnHit(damage);
        }

        bool fallWhenInJumpByShot = IsFallWhenInJumpByShot(damage);
        var state = Agent.CurrentState;
        // The modifier is null when no DamageModifiers asset is set or it has no entry for this
        // damage.
        var modifier = DamageModifiers && DamageModifiers.TryGet(damage, out var dm) ? dm : null;
        // The stun roll is skipped for a shot at an airborne fallen enemy. Stun is used when the
        // agent has that state, Fall otherwise. Setting the flag afterwards makes a successful
        // stun skip the pain roll.
        if (!fallWhenInJumpByShot && modifier != null && RandomUtil.GetChance(modifier.StunChance))
        {
            if (Agent.AllStates.Any(x => x.Type == PPRHD_AI_State.Stun))
                Agent.RunState(PPRHD_AI_State.Stun);
            else
                Agent.RunState(PPRHD_AI_State.Fall);
            fallWhenInJumpByShot = true;
        }

        bool kickableIfFallCondition =
            kickableIfFall && damage.DamageType == PPRHD_damage_type.PlayerLegKickImpact;

        // True for a jump-on while the player is sliding; such hits skip the pain roll.
        bool playerJumpOnNotSliding = damage.DamageType == PPRHD_damage_type.PlayerJumpOn &&
                                      PPRHD_player_locomotion_rb.Instance.IsSliding
            ;

        if (!fallWhenInJumpByShot && !kickableIfFallCondition && !playerJumpOnNotSliding)
        {
            // For example, PainChance 30, PainChanceMp 1.5 and AddPainChance 10 give 55.
            var painChance = PainChance * Agent.Modifiers.PainChanceMp;
            if (modifier != null)
            {
                painChance += modifier.AddPainChance;
            }
            // By operator precedence ForcePain always causes pain. The random roll causes pain
            // only when no push is in progress.
            if (damage.ForcePain || RandomUtil.GetChance(painChance) && !isBeingPushed)
            {
                Agent.RunState(PPRHD_AI_State.Pain);
                // The last boss gets the Pain state and OnPain but no physical push.
                if (!Agent.IsMeLastBossPublic)
                {
                    isBeingPushed = true;
                    // Hands the agent to physics: path following off, Rigidbody dynamic, rotation
                    // frozen so the push does not tip it.
                    Agent.PathController.Enabled = false;
                    Agent.Rigidbody.isKinematic = false;
                    Agent.Rigidbody.freezeRotation = true;
                    Agent.Rigidbody.AddForce(
                        damage.HitDirection.WithY(0) * damage.HitForce / 2 * pushBackOnPainMultiplier,
                        ForceMode.Impulse
                    );

                    // Cancelling the previous timer means only the latest push's callback runs.
                    _pushOnDamageCooldownTimer?.Cancel();
                    // After 0.25 s, a grounded agent returns to the NavMesh unless it is in Fall.
                    // An airborne one either runs Fall or starts the landing poll.
                    _pushOnDamageCooldownTimer = Timer.Register(
                        duration: 0.25f,
                        onComplete: () =>
                        {
                            isBeingPushed = false;
                            if (Agent.IsGrounded)
                            {
                                if (Agent.CurrentState != PPRHD_AI_State.Fall)
                                {
                                    ReturnAgentToNavMesh();
                                }
                            }
                            else if (fallOnExplosions)
                            {
                                Agent.RunState(PPRHD_AI_State.Fall);
                            }
                            else
                            {
                                // Returns before unfreezing rotation; WaitForLandingTick unfreezes
                                // it once the agent lands.
                                WaitForLandingAfterPush();
                                return;
                            }

                            Agent.Rigidbody.freezeRotation = false;
                        }
                    );
                }

                OnPain?.Dispatch();
            }
        }

        if (damage.DamageType != PPRHD_damage_type.Fire && !isFromEnemy)
        {
            if (damage.UsedWeapon && damage.UsedWeapon.myWeaponType == PPRHD_weapon_type.MachineGun)
            {
                PPRHD_player_feedback.Instance.ShakeMid(0.1f);
            }
            else
            {
                PPRHD_player_feedback.Instance.ShakeSmall();
            }
        }
        
        if (damage.Attacker && !isFromEnemy)
        {
            OnEnemyDamaged?.Invoke(damage, this);
        }
    }

    private GameObject doubleDamageParticle;
    private GameObject blockParticle;
    
    /// <summary>
    /// The shake strength depends on whether the hit would bring Agent.Health to zero. A lethal
    /// shotgun pellet shakes at 1 and other lethal hits at 5. Non-lethal hits shake at 2, and a
    /// non-sliding jump-on also adds a freeze and slow-motion.
    /// </summary>
    private void PlayDoubleDamageFeedback(PPRHD_Damage damage)
    {
        if (Agent.Health.HealthAmount - damage.DamageAmount <= 0)
        {
            if (damage.DamageType == PPRHD_damage_type.ShotgunPellet)
            {
                PPRHD_player_feedback.Instance.ContShakeStart(1, 0.15f);
            }
            else
            {
                PPRHD_player_feedback.Instance.ContShakeStart(5, 0.15f);
            }
            PPRHD_player_feedback.Instance.freeze_frame_than_slowmo(0.3f, 0.25f, 0.25f, true);
        }
        else
        {
            PPRHD_player_feedback.Instance.ContShakeStart(2, 0.15f);
            if (damage.DamageType == PPRHD_damage_type.PlayerJumpOn &&
                !PPRHD_player_locomotion_rb.Instance.IsSliding)
            {
                PPRHD_player_feedback.Instance.freeze_frame_than_slowmo(0.15f, 0f, .5f, true);
            }
        }
    }

    /// <summary>
    /// True only when the damage type is listed in FallWhenInJumpByShot and the agent is in Fall
    /// and airborne. Damage then skips the stun roll and pain.
    /// </summary>
    private bool IsFallWhenInJumpByShot(PPRHD_Damage damage)
    {
        return DamageModifiers
               && DamageModifiers.FallWhenInJumpByShot.Contains(damage.DamageType)
               && Agent.CurrentState == PPRHD_AI_State.Fall
               && !Agent.IsGrounded;
    }

    /// <summary>
    /// Created on first use and reset for each landing wait.
    /// </summary>
    private AIAgent.AirStuckDetector _landingStuck;

    /// <summary>
    /// Restores NavMesh control once the Rigidbody is grounded (or the AI falls).
    /// </summary>
    public void WaitForLandingAfterPush()
    {
        _landingStuck ??= new AIAgent.AirStuckDetector();
        _landingStuck.Reset(Agent.Position);

        WaitForLandingTick();
    }

    /// <summary>
    /// Re-registers itself every 0.1 s while the agent is airborne, storing each timer in the
    /// shared field so OnDestroy cancels the latest one.
    /// </summary>
    private void WaitForLandingTick()
    {
        _pushOnDamageCooldownTimer = Timer.Register(
            duration: 0.1f,
            onComplete: () =>
            {
                if (!Agent.IsGrounded)
                {
                    // Path following already enabled on a kinematic body means control was
                    // restored elsewhere, so polling stops.
                    if (Agent.PathController.Enabled && Agent.Rigidbody.isKinematic)
                        return;

                    // The under-floor and stuck checks run only for a live AIAgent that is not in
                    // Fall. An agent in Fall keeps polling until it is grounded.
                    if (!IsDead &&
                        Agent is AIAgent airborne &&
                        Agent.CurrentState != PPRHD_AI_State.Fall)
                    {
                        if (airborne.IsUnderFloor())
                        {
                            airborne.RestoreNavMeshControl(
                                radius: 5f, samples: 8);
                            return;
                        }
                        // A true result from the detector, given the current position and the 0.1
                        // s tick, also restores NavMesh control.
                        if (_landingStuck.Update(Agent.Position, 0.1f))
                        {
                            airborne.RestoreNavMeshControl(
                                radius: 5f, samples: 8);
                            return;
                        }
                    }

                    WaitForLandingTick();
                    return;
                }

                // Landed. An agent in Fall keeps its state; any other returns to the NavMesh.
                if (Agent.CurrentState != PPRHD_AI_State.Fall)
                {
                    ReturnAgentToNavMesh();
                }

                Agent.Rigidbody.freezeRotation = false;
            }
        );
    }

    /// <summary>
    /// An AIAgent uses its own NavMesh return with radius 5 and 8 samples. Other agents only
    /// re-enable path following and make the body kinematic.
    /// </summary>
    private void ReturnAgentToNavMesh()
    {
        if (Agent is AIAgent aiAgent)
        {
            aiAgent.ReturnToNavMesh(radius: 5f, samples: 8);
        }
        else
        {
            Agent.PathController.Enabled = true;
            Agent.Rigidbody.isKinematic = true;
        }
    }

    #region Critical Hit

    /// <summary>
    /// Performs a damage calculation, and returns critical hit damage
    /// </summary>
    private float CriticalHit(PPRHD_Damage damage, DamageCollider damageCollider, bool playerFeedback)
    {
        // The effect spawns one unit back along the hit direction from the collider and faces back
        // toward the shot.
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.CriticalHitVfx,
            damageCollider.Collider.transform.position + (damage.HitDirection * -1), damage.HitDirection * -1);
        if (playerFeedback)
        {
            GameSounds.Instance.PlayOneShot("event:/SFX/Player/CriticalHit", Vector3.zero);
            PPRHD_player_feedback.Instance.ShakeMid(1);
            PPRHD_player_feedback.Instance.freeze_frame(0.2f);
        }

        // For example, 12 damage on a collider with multiplier 2.5 returns 30.
        return damage.DamageAmount * damageCollider.DamageMultiplier;
    }

    #endregion

    public override void CheckForDeath(PPRHD_Damage damage)
    {
        // With FinalBlow enabled, a hit that would be lethal starts the FinalBlow state and
        // returns before any death handling. Once the agent is in that state, later lethal hits
        // fall through.
        if (HealthAmount - damage.DamageAmount <= 0 && FinalBlow &&
            Agent.CurrentState != PPRHD_AI_State.FinalBlow)
        {
            Agent.RunState(PPRHD_AI_State.FinalBlow);
            return;
        }

        // The death is registered before base.CheckForDeath runs, and only while IsDead is still
        // false.
        if (HealthAmount <= 0 && !IsDead)
        {
            RegisterDeath(damage);
        }

        base.CheckForDeath(damage);
    }

    public override void Die(PPRHD_Damage damage)
    {
        // The save target is marked destroyed before the base death logic runs.
        MarkSaveTargetDestroyed();
        base.Die(damage);
    }

    /// <summary>
    /// Calls an event about enemy dead and counts kills
    /// </summary>
    private void RegisterDeath(PPRHD_Damage damage)
    {
        OnEnemyDead?.Invoke(damage, this);
        PPRHD_Game.Instance.CountKill();
        if (bossHealth)
        {
            PPRHD_player_locomotion_rb.Instance.Health.PPRHD_invincibility_frames += 2.2f;
        }
    }

    protected override void AddForceOnDamage(PPRHD_Damage damage)
    {
        // Agents in JumpAttack take no force from damage at all.
        if (this.Agent.CurrentState == PPRHD_AI_State.JumpAttack)
            return;

        // This changes the shared damage object, so code that reads HitForce afterwards sees the
        // scaled value.
        damage.HitForce *= CriticalHitMp;
        
        // An airborne enemy hit by a generic bullet has its velocity cleared and gets an upward
        // impulse of 2 to 3 at the hit point.
        if (!Agent.IsGrounded && damage.DamageType == PPRHD_damage_type.BulletGeneric)
        {
            Agent.Rigidbody.linearVelocity = Vector3.zero;
            Agent.Rigidbody.AddForceAtPosition(Vector3.up * Random.Range(2f, 3f), damage.HitPosition, ForceMode.Impulse);
        }

        // A fallen enemy hit by HighImpactForce spins about a random downward-tilted axis instead
        // of the hit direction.
        var hitDirection = Agent.CurrentState == PPRHD_AI_State.Fall &&
                           damage.DamageType == PPRHD_damage_type.HighImpactForce
            ? Random.insideUnitSphere.WithY(-0.5f).normalized
            : damage.HitDirection;
        Agent.Rigidbody.AddTorque(damage.HitForce * hitDirection, ForceMode.Impulse);
        // Torque uses the full scaled force and push uses half of it. HitForce 20 with Mp 0.5
        // gives torque 10 and push 5.
        Agent.Rigidbody.AddForce(damage.HitDirection * (damage.HitForce * .5f), ForceMode.Impulse);
    }

    /// <summary>
    /// Run "hit the wall" action
    /// </summary>
    public void MeleeDamage(float wallDamageAmount)
    {
        // Hitting a wall while already fallen is a critical and always deals 35, whatever amount
        // was passed in.
        var critical = false;
        if (Agent.CurrentState == PPRHD_AI_State.Fall)
        {
            critical = true;
            wallDamageAmount = 35;
        }

        // A WallHit damage with the agent itself as attacker and a hit force of 10. Its position
        // and direction are filled in once the wall is reached.
        var WallDamage = new PPRHD_Damage(wallDamageAmount, transform.position, Vector3.zero, 10, Agent.GameObject,
            null, false, PPRHD_damage_type.WallHit);
        // Double damage for a wall hit is allowed only when the agent was already in Fall or Stun.
        if (Agent.CurrentState != PPRHD_AI_State.Fall && Agent.CurrentState != PPRHD_AI_State.Stun)
        {
            WallDamage.NoDoubleDamage = true;
        }

        Agent.RunState(PPRHD_AI_State.Fall);
        if (Agent.Health.MyHitMaterial == PPRHD_hit_material.Flesh)
        {
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHit, transform.position + Vector3.up,
                Vector3.up);
        }

        // Waits for one report that the kicked body reached a wall. The damage is applied only
        // when that callback runs, never here.
        RBKickedByPlayerReachedWall.AddOnce((_raycastHit) =>
        {
            WallDamage.HitPosition = _raycastHit.point;
            WallDamage.PositionOfGettingDamage = _raycastHit.point;
            WallDamage.HitDirection = _raycastHit.normal;
            if (wallDamageAmount != 0)
            {
                if (Agent.Health.MyHitMaterial == PPRHD_hit_material.Flesh)
                {
                    PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHitBig, _raycastHit, DecalAndParticlesScale);
                }
            }

            Damage(WallDamage);
            // A zero point still applies the damage, but the wall relay, blood stain and screen
            // feedback are skipped.
            if (_raycastHit.point != Vector3.zero)
            {
                OnHitWall?.Dispatch();
                if (wallDamageAmount != 0 && MyHitMaterial == PPRHD_hit_material.Flesh)
                {
                    PPRHD_VFX_tools.PrintBloodDecalBigStain(_raycastHit.point, _raycastHit.normal, DecalAndParticlesScale);
                }

                if (!critical)
                {
                    PPRHD_player_feedback.Instance.ShakeSmall();
                }
                else
                {
                    GameSounds.Instance.PlayOneShot("event:/SFX/Player/CriticalHit",
                        PPRHD_player_camera.Instance.transform.position);
                    PPRHD_player_feedback.Instance.ShakeSmall();
                    PPRHD_player_feedback.Instance.freeze_frame_than_slowmo(0.1f, 1, 0.5f);
                }
            }
        });
    }

    /// <summary>
    /// A wall hit from a normal state deals 25.
    /// </summary>
    public void MeleeDamage() => MeleeDamage(25);

    protected override void DeathEnd()
    {
        GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Death),
            Agent.Position);

        // Kills flagged NoGibsOrCorpse, such as out-of-bounds deaths, skip gibbing.
        if (!lastDamage.NoGibsOrCorpse)
        {
           GibAI();
        }

        if (Agent.EnemyType != PPRHD_EnemyType.Facehugger)
        {
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.DeathConfirmationMarker, transform.position + Vector3.up, transform.forward);
        }

        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    private void GibAI()
    {
        // Guards against a second call spawning a second set of gibs.
        if (corpseSpawned)
        {
            return;
        }

        corpseSpawned = true;

        switch (lastDamage.DamageType)
        {
            case PPRHD_damage_type.Fire:
                // Fire first tries the gore-pack spawn called with true and falls back to plain
                // gibs.
                if (!SpawnGorePack(true))
                {
                    SpawnAIGibs();
                }
                return;
            case PPRHD_damage_type.ShotgunPellet:
                // A 30 roll goes straight to gibs without trying a gore pack; otherwise gibs spawn
                // only if the gore pack fails.
                if (RandomUtil.GetChance(30) || !SpawnGorePack())
                {
                    SpawnAIGibs();
                }
                return;
            case PPRHD_damage_type.WallHit:
                if (RandomUtil.GetChance(30) || !SpawnGorePack())
                {
                    SpawnAIGibs(true);
                }
                return;
            case PPRHD_damage_type.HighImpactForce:
                if (RandomUtil.GetChance(15) || !SpawnGorePack())
                {
                    SpawnAIGibs(true);
                }
                return;
            case PPRHD_damage_type.PlayerMelee:
                if (RandomUtil.GetChance(15) || !SpawnGorePack())
                {
                    SpawnAIGibs(true);
                }
                return;
            case PPRHD_damage_type.PlayerJumpOn:
                // Jump-on kills replace the hit direction with a random horizontal one raised by
                // 0.35 to 0.75 up. They then fall through to the general choice below.
                var randomUp = RandomUtil.GetRandomDirectionRelativeTo(0f, 360f);
                lastDamage.HitDirection =
                    (randomUp + Vector3.up * Random.Range(0.35f, 0.75f)).normalized;
                break;
        }

        // Overdamaged kills always gib; other kills try a gore pack first.
        if (WasOverdamaged)
        {
            SpawnAIGibs();
        }
        else if(!SpawnGorePack())
        {
            SpawnAIGibs();
        }
    }

    private void SpawnDecalsOnHit(PPRHD_Damage damage)
    {
        if (damage.DamageType == PPRHD_damage_type.Fire)
        {
            return;
        }

        // Casts up to 100 units from one unit above the pivot along the hit direction, jittered by
        // up to 0.25 per axis. It hits only the Default layer and ignores triggers.
        var pos = transform.position;
        var randomiser = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        var direction = damage.HitDirection + randomiser * 0.25f;
        Ray ray = new Ray(transform.position + Vector3.up, direction);
        if (!EasyRaycastVisualizer3D.Raycast(ray, out var hit3D, 100, LayerMask.GetMask("Default"),
            QueryTriggerInteraction.Ignore, true))
        {
            return;
        }

        // For shotgun pellets, the first 50 roll decides whether anything prints and the second
        // chooses a decal over a spray. Other types print a decal on a 10 roll and a spray
        // otherwise.
        if (damage.DamageType == PPRHD_damage_type.ShotgunPellet)
        {
            if (RandomUtil.GetChance(50))
            {
                if (RandomUtil.GetChance(50))
                {
                    PPRHD_VFX_tools.PrintBloodDecal(hit3D.point, hit3D.normal);
                    return;
                }

                PPRHD_VFX_tools.PrintBloodDecalSpray(hit3D.point, hit3D.normal);
            }
        }
        else
        {
            if (RandomUtil.GetChance(10))
            {
                PPRHD_VFX_tools.PrintBloodDecal(hit3D.point, hit3D.normal);
                return;
            }

            PPRHD_VFX_tools.PrintBloodDecalSpray(hit3D.point, hit3D.normal);
        }
    }

    /// <summary>
    /// Queued by QueueFireDeathSpread and consumed only in SpawnAIGibs, so a death that ends with a
    /// gore pack does not spread fire.
    /// </summary>
    private StatusEffectPreset _fireDeathSpreadPreset;
    private float _fireDeathSpreadRadius;

    public void QueueFireDeathSpread(StatusEffectPreset preset, float radius)
    {
        _fireDeathSpreadPreset = preset;
        _fireDeathSpreadRadius = radius;
    }

    private void TryFireDeathSpread()
    {
        if (_fireDeathSpreadPreset == null)
        {
            return;
        }

        // The status manager may be absent, and then null is passed on.
        TryGetComponent(out MELDEVO_StatusEffectManager manager);
        MELDEVO_StatusEffectSpread.FireDeathBurstAndSpread(CenterTransform.position, MyColliders,
            _fireDeathSpreadRadius, _fireDeathSpreadPreset, manager);
        // Cleared so the spread runs at most once.
        _fireDeathSpreadPreset = null;
    }

    private void SpawnAIGibs(bool DirectionForce = false)
    {
        SpawnGibs(DirectionForce);
        TryFireDeathSpread();
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    public override void SpawnDeathWave(PPRHD_Damage damage)
    {
        // The death wave spawns only for a grounded agent that is not in Fall.
        if (Agent.IsGrounded && Agent.CurrentState != PPRHD_AI_State.Fall)
        {
            base.SpawnDeathWave(damage);
        }
    }

    private void OnDestroy()
    {
        // Stops pending push or landing callbacks from touching the agent after the object is
        // destroyed.
        _pushOnDamageCooldownTimer?.Cancel();
    }

    public float GetCurrentPencilShield()
    {
        // Can be zero or negative after the shield breaks.
        return _pencilShield;
    }

    [SLevelScript(Category = "Enemies")]
    public void ForceFall()
    {
        Agent.RunState(PPRHD_AI_State.Fall);
    }
}
