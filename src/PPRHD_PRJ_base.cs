/*
 * A projectile that flies forward each step and steers toward a homing target if it has one. In
 * raycast mode it sweeps sphere casts over the path travelled since the last frame. In collision
 * mode it relies on physics contacts plus a sphere cast against geo walls. Every hit goes through
 * OnCollided, which filters by layer and target, handles a player parry, damages health, pushes
 * rigidbodies and spawns effects, then either ricochets off armor or destroys the shot with an
 * optional explosion. A parry turns the shot toward the camera aim with lead on enemies, raises
 * its damage, and makes it burst with a radial blast on contact. The static hit buffers and the
 * blast set are shared by all instances.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using Sirenix.OdinInspector;
using DALDELOR.Scripts;
using Gameplay;
using UnityEngine.Serialization;
using Assets.Scripts.Utils;
using Extensions;
using UnityEngine;
using UnityTimer;
using DALDELOR.Scripts.ToolsEngine;

/// <summary>
/// Start, OnCollided, SpawnExplosion, OnHitHealth, OnHitRB, Parry and OnDestroy are virtual, so
/// subclasses can replace any step of the hit path.
/// </summary>
public class PPRHD_PRJ_base : MonoBehaviour, ICollisionsReceiver
{
    [Header("Base")]
    public PPRHD_damage_type DamageType;

    /// <summary>
    /// Start multiplies this by the random scale factor, and Parry multiplies it by 10.
    /// </summary>
    public float damageAmount = 1f;
    /// <summary>
    /// Units per second. Zero or less stops movement and homing, and makes UpdateRaycasts cast up
    /// and down instead of ahead.
    /// </summary>
    public float speed = 15f;
    public float forceAmount = 1f;
    /// <summary>
    /// Start shrinks aim help to 0.01, forces collision mode and empties the aim-help mask for
    /// these shots. SpawnHitEffects also picks the AI muzzle particles.
    /// </summary>
    public bool AIProjectile = false;
    /// <summary>
    /// OnCollided drops any collider whose layer is not in this mask. Parry and SetMobTarget
    /// rewrite it.
    /// </summary>
    public LayerMask whatToCollide;
    public LayerMask whatToCollideAimHelp;
    
    [SerializeField] private bool _canBeParried = false;
    public bool CanBeParried => _canBeParried;
    
    /// <summary>
    /// When true, OnCollisionEnter forwards contacts. CheckGeo also runs, but only while
    /// _useRaycast is false.
    /// </summary>
    [SerializeField] private bool _useCollision = false;
    
    /// <summary>
    /// When true, UpdateRaycasts sweeps the travelled path every frame and CheckGeo is skipped.
    /// </summary>
    [SerializeField] private bool _useRaycast = true;

    /// <summary>
    /// Cleared by Parry, TryRicochet, and UpdateMovement once the target is within
    /// stopHominWhenDistanceIs.
    /// </summary>
    public Transform HomingTarget { get; private set; }

    /// <summary>
    /// Filled from the singleton in Start. OnCollided, Parry, TryRicochet and the parry helpers
    /// dereference it.
    /// </summary>
    protected PPRHD_player_locomotion_rb Player { get; private set; } = null;

    /// <summary>
    /// Start hides this, and UpdateMovement shows it once the shot is farther than
    /// DistanceFromStartPointToUnhide from startPoint. It must be assigned, since both dereference
    /// it.
    /// </summary>
    [FormerlySerializedAs("GraphicsToUnhide")]
    public GameObject GraphicsToUnhideWithDistance;
    
    public PPRHD_WPN_Base weaponFiredMe;

    public bool canBeCritical = false;

    public bool dealAOEDamageOnDeath = false;
    public bool SpawnExplosionOnCollision = true;
    [Tooltip("the blast breaks any enemy armor and hits past reflect and eraser only rules but bosses keep theirs")]
    public bool ExplosionStripsArmor;
    public StatusEffectPreset StatusEffectToApplyOnExplosion;
    public float ExplosionDamageToPlayer = 1f;

    public PPRHD_Explosion.PPRHD_ExplosionScale ExplosionScale;
    public bool monoShakeForExplosion = false;
    public float destroyAfterThisTime = -1;
    public bool destroyOnHit = true;
    public float DistanceFromStartPointToUnhide = 2;
    public float DecalProjectileScale = 1f;
    public float AOERadius = 1.2f;
    public PPRHD_damage_type ExplosionDamageType = PPRHD_damage_type.Explosion;
    public float ExplosionDamage = 10;
    public float shakeMp = 1;
    public bool spawnDeathWaveOnHit = false;
    public float deathWaveRadius = 6f;
    public float deathWaveSpeed = 15f;
    public float deathWaveDamage = 10f;
    public bool spawnVfxMuzzle = true;
    public bool spawnDecal = true;
    public GameObject customDecal;
    public GameObject customHitVfx;
    public float customHitVfxScale = 1f;
    public bool onlyHorizontal = false;
    /// <summary>
    /// Any value of zero or less, such as the default -1, keeps homing on until the target changes.
    /// </summary>
    public float stopHominWhenDistanceIs = -1f;
    [FormerlySerializedAs("rotateSpeed")]
    public float homingRotateSpeed = 200f;

    [FormerlySerializedAs("currentRadius")]
    public float AimHelpRadius = 1.5f;
    
    /// <summary>
    /// When locked, AimHelpCast accepts only colliders under _aimHelpTarget. A locked but null or
    /// destroyed target makes every aim-help cast miss.
    /// </summary>
    private bool _isAimHelpLocked = false;
    private Transform _aimHelpTarget = null;
    
    /// <summary>
    /// Shared by all projectiles. SphereCastNonAlloc fills at most 16 entries, so hits beyond that
    /// are dropped.
    /// </summary>
    private static readonly RaycastHit[] AimHelpHits = new RaycastHit[16];
    
    public Rigidbody RigidBody { get; private set; }
    
    public bool IsUsingRigidbody => RigidBody != null;

    protected Vector3 startPoint;
    [HideInInspector] public GameObject owner;

    /// <summary>
    /// While _hasMobTarget is set, OnCollided ignores AI-layer colliders outside _mobTarget's
    /// hierarchy. If the target is destroyed, every AI-layer hit is ignored.
    /// </summary>
    private Transform _mobTarget;
    private bool _hasMobTarget;
    /// <summary>
    /// The health object last damaged, so OnCollided does not also push a rigidbody on that same
    /// object.
    /// </summary>
    protected GameObject hitObject = null;

    public bool IsMeParried;
    public bool randomScale = false;
    public Vector2 randomScaleAmount = new Vector2(.5f, 1.25f);
    [Header("Base")]
    public Transform TransformToDetachOnDeath;
    [EventRef] public string hitSound;
    [EventRef] public string loopSound;
    private EventInstance _loopSoundInstance;
    
    public bool ifParriedSpawnExplosionOnCollision;
    public bool ifParriedAOE;
    [FormerlySerializedAs("StatisEffectToApplyOnCollision")] public StatusEffectPreset StatusEffectToApplyOnCollision;

    // Ricochet: when armor signals it deflects a hit, the shot bounces up to 3 times
    private int _ricochetBounces;
    /// <summary>
    /// The armor transform of the latest bounce, handed to MELDEVO_Ricochet.IsSkipped so the shot
    /// does not hit it again on the way out.
    /// </summary>
    private Transform _ricochetSource;
    
    /// <summary>
    /// Start point of each sweep. Start sets it, and Update resets it after the casts, so each
    /// frame sweeps exactly the segment moved since the previous frame.
    /// </summary>
    private Vector3 _previousPosition;

    /// <summary>
    /// A null Rigidbody means movement is driven through the transform in Update instead of
    /// FixedUpdate.
    /// </summary>
    private void Awake() => RigidBody = GetComponent<Rigidbody>();

    /// <summary>
    /// AI settings are applied first so that everything after this sees the forced collision mode
    /// and the reduced aim help.
    /// </summary>
    protected virtual void Start()
    {
        if (AIProjectile)
        {
            AimHelpRadius = 0.01f;
            _useCollision = true;
            whatToCollideAimHelp = LayerMask.GetMask();
        }

        Player = Singleton<PPRHD_player_locomotion_rb>.Instance;

        // Only non-kinematic bodies get a velocity. It is raised to speed along forward only when
        // it is slower than that.
        if (IsUsingRigidbody && !RigidBody.isKinematic)
        {
            if (RigidBody.linearVelocity.magnitude < speed) RigidBody.linearVelocity = transform.forward * speed;
        }

        startPoint = transform.position;
        GraphicsToUnhideWithDistance.SetActive(false);

        if (randomScale)
        {
            // Scale and damage are each multiplied by a value taken from the randomScaleAmount
            // range.
            transform.localScale *= RandomUtil.Range(randomScaleAmount);
            damageAmount *= RandomUtil.Range(randomScaleAmount);
        }

        // UpdateRaycasts refreshes the loop's 3D attributes while raycast mode is on. OnCollided
        // and OnDestroy stop and release it.
        if (loopSound != "")
        {
            _loopSoundInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(loopSound, transform);
            _loopSoundInstance.start();
        }

        _previousPosition = transform.position;
    }

    /// <summary>
    /// Rigidbody-driven shots move in the physics step, and transform-driven shots move in Update.
    /// </summary>
    private void FixedUpdate()
    {
        if (IsUsingRigidbody) UpdateMovement();
    }

    /// <summary>
    /// Order matters: move, sweep from _previousPosition to the new position, check geo, then store
    /// the position as the start of the next sweep.
    /// </summary>
    private void Update()
    {
        if (!IsUsingRigidbody) UpdateMovement();
        UpdateRaycasts();
        CheckGeo();
        _previousPosition = transform.position;
    }

    /// <summary>
    /// Runs only in collision-only mode. A 0.1 radius sphere cast along this frame's path on the
    /// Default layer reports just colliders tagged geo.
    /// </summary>
    private void CheckGeo()
    {
        if (_useRaycast || !_useCollision) return;

        var start = _previousPosition;
        var delta = transform.position - start;
        var distance = delta.magnitude;
        var mask = LayerMask.GetMask("Default");
        if (Physics.SphereCast(start, 0.1f, delta.normalized, out RaycastHit hit, distance, mask)
            && hit.transform.CompareTag("geo"))
        {
            OnCollided(hit.collider, hit.point, hit.normal);
        }
    }

    /// <summary>
    /// The unhide check comes before the speed check, so it runs even for a shot that does not
    /// move.
    /// </summary>
    private void UpdateMovement()
    {
        if (!GraphicsToUnhideWithDistance.activeSelf &&
            Vector3.Distance(startPoint, transform.position) > DistanceFromStartPointToUnhide)
            GraphicsToUnhideWithDistance.SetActive(true);

        if (speed <= 0)
            return;
        
        if (HomingTarget)
        {
            // The vector's length is used as the distance. With onlyHorizontal its y is zeroed
            // first, so the cutoff then measures horizontal distance.
            var direction = this.DirectionTo(HomingTarget);
            if (onlyHorizontal) direction.y = 0;
            if (stopHominWhenDistanceIs > 0)
            {
                if (direction.magnitude <= stopHominWhenDistanceIs)
                {
                    // Dropping the target also skips movement for this one step.
                    HomingTarget = null;
                    return;
                }
            }
            // The maximum turn per step is homingRotateSpeed times the fixed step in radians. For
            // example, 200 × 0.02 gives 4 radians, more than π, so the default turns fully onto
            // the target in a single step.
            var target = Vector3.RotateTowards(transform.forward, direction.normalized,
                homingRotateSpeed * Time.fixedDeltaTime,
                0.0f);

            if (IsUsingRigidbody) RigidBody.rotation = Quaternion.LookRotation(target);
            else transform.rotation = Quaternion.LookRotation(target);
        }

        // The distance per step is speed × step along forward. For example, 15 × 0.02 moves 0.3
        // units per physics step.
        var deltaTime = IsUsingRigidbody ? Time.fixedDeltaTime : Time.deltaTime;
        var movement = speed * deltaTime * transform.forward;
        if (IsUsingRigidbody) RigidBody.position += movement;
        else transform.position += movement;
    }
    
    /// <summary>
    /// The path sweep comes first. If it finds nothing, a moving shot does a wide aim-help cast up
    /// to 2 units ahead, and a stationary shot tries up and then down. At most one hit reaches
    /// OnCollided per frame.
    /// </summary>
    private void UpdateRaycasts()
    {
        if (!_useRaycast) return;

        var hit = CheckCollision(_previousPosition, transform.position);
        if (!hit.transform)
        {
            if (speed > 0)
            {
                hit = CastAround(AimHelpRadius, transform.forward, true, predicate: collided =>
                {
                    return collided.root != null;
                });
                if (!hit.transform) CastAround(0.01f, transform.forward, false);
            }
            else
            {
                hit = CastAround(AimHelpRadius, Vector3.up, true);
                if (!hit.transform) hit = CastAround(AimHelpRadius, Vector3.down, true);
            }
        }

        if (hit.transform)
        {
            OnCollided(hit.collider, hit.point, hit.normal);
        }

        if (_loopSoundInstance.isValid())
        {
            _loopSoundInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }
        
        // The help-mask path goes through AimHelpCast, so it respects the lock, and it rejects
        // hits with obstacles between. The other path casts whatToCollide with no obstacle check.
        // A miss returns default, whose transform is null, and callers test that.
        RaycastHit CastAround(float radius, Vector3 direction, bool useHelpMask, float maxDistance = 2f, Predicate<Transform> predicate = null)
        {
            var hit = useHelpMask
                    ? AimHelpCast(transform.position, radius, direction, maxDistance, out var helpHit)
                    : Physics.SphereCast(transform.position, radius, direction, out helpHit, maxDistance, whatToCollide);
            
            if (!hit ||
                (predicate != null && !predicate(helpHit.transform)) ||
                (useHelpMask && PPRHD_player_camera.HasObstaclesBetween(transform.position, helpHit.point)))
                return default;

            return helpHit;
        }
    }

    /// <summary>
    /// Only the first contact's point and normal are used.
    /// </summary>
    public void OnCollisionEnter(Collision other)
    {
        if (_useCollision) OnCollided(other.collider, other.contacts[0].point, other.contacts[0].normal);
    }

    /// <summary>
    /// A wide aim-help sweep of AimHelpRadius over the segment comes first, discarded if obstacles
    /// lie between. A thin 0.01 cast on whatToCollide is the fallback.
    /// </summary>
    private RaycastHit CheckCollision(Vector3 start, Vector3 end)
    {
        var delta = end - start;
        var distance = delta.magnitude;
        delta.Normalize();
        
        if (AimHelpCast(start, AimHelpRadius, delta, distance, out var hit)
            && PPRHD_player_camera.HasObstaclesBetween(start, hit.point)
            )
        {
            hit = default;
        }

        if (!hit.transform)
        {
            Physics.SphereCast(start, 0.01f, delta, out hit, distance, whatToCollide);
            
        }
        
        return hit;
    }

    /// <summary>
    /// Locks aim help onto the target's hierarchy until TryRicochet clears it.
    /// </summary>
    public void LockAimHelpOn(Transform target)
    {
        _isAimHelpLocked = true;
        _aimHelpTarget = target;
    }

    /// <summary>
    /// Unlocked, this is a plain SphereCast on the aim-help mask. Locked, it gathers up to 16 hits,
    /// skips zero-distance hits (colliders overlapping at the origin), and keeps the nearest one
    /// under the target.
    /// </summary>
    private bool AimHelpCast(Vector3 origin, float radius, Vector3 direction, float distance, out RaycastHit hit)
    {
        if (!_isAimHelpLocked)
            return Physics.SphereCast(origin, radius, direction, out hit, distance, whatToCollideAimHelp);

        hit = default;
        if (!_aimHelpTarget) return false;

        var found = false;
        var count = Physics.SphereCastNonAlloc(origin, radius, direction, AimHelpHits, distance, whatToCollideAimHelp);
        for (var i = 0; i < count; i++)
        {
            var candidate = AimHelpHits[i];
            if (candidate.distance <= 0) continue;
            if (!candidate.collider.transform.IsChildOf(_aimHelpTarget)) continue;
            if (!found || candidate.distance < hit.distance)
            {
                hit = candidate;
                found = true;
            }
        }

        return found;
    }
    
    /// <summary>
    /// The gates run in order: ricochet skip, player-only destructible, layer mask, mob target,
    /// player or parry. Damage, push and effects follow, then a ricochet or the death of the shot.
    /// </summary>
    protected virtual void OnCollided(Collider other, Vector3 point, Vector3 normal)
    {
        // a ricochet bounce keeps skipping the armor it just left until the shot clears it
        if (_ricochetBounces > 0 && MELDEVO_Ricochet.IsSkipped(other, _ricochetSource))
            return;
        if (other.TryGetComponent<PPRHD_Destructible>(out var destructible) &&
            destructible.DestructibleOnlyByPlayer)
            return;

        // A layer number becomes a mask bit. For example, layer 8 gives 1<<8 = 256, which must be
        // set in whatToCollide.
        if ((1 << other.gameObject.layer & whatToCollide.value) == 0)
            return;

        if (_hasMobTarget &&
            (ParryMobLayers & (1 << other.gameObject.layer)) != 0 &&
            (!_mobTarget || !other.transform.IsChildOf(_mobTarget)))
            return;
          
        // Only point and normal are filled. The effect spawners read nothing else.
        RaycastHit hit = new()
        {
            point = point,
            normal = normal
        };

        // A parryable shot stops here without damaging the player when the player's health is set
        // to reflect projectiles.
        if (other.CompareTag("PPRHD_PlayerTag"))
        {
            // a parried shot that hit the player again does not bounce back in a loop
            if (IsMeParried)
                return;

            if (CanBeParried && Player.Health.reflectProjectiles)
            {
                Parry();
                return;
            }
        }

        var handleResult = DamageHandleResult.None;
        Armor ricochetArmor = null;
        if (other.TryGetComponentInParent(out PPRHD_Health_Base pprhdHealthBase, false))
        {
            hitObject = pprhdHealthBase.gameObject;
            var damage = new PPRHD_Damage(damageAmount, point, transform.forward, forceAmount, owner, other, false, DamageType);
            // A parried shot hits armor as an explosion would.
            damage.HitsArmorAsExplosion = IsMeParried;

            OnHitHealth(pprhdHealthBase, damage);
            // Read after OnHitHealth so the health's verdict and any deflecting armor decide what
            // happens next.
            handleResult = damage.LastHandleResult;
            ricochetArmor = damage.RicochetArmor;
        }
        else if (StatusEffectToApplyOnCollision != null &&
                 other.TryGetComponentInParent(out MELDEVO_StatusEffectManager statusEffectManager, false))
        {
            statusEffectManager.AddStatusEffect(StatusEffectToApplyOnCollision);
        }
        
        // Pushes the struck rigidbody unless it belongs to the same object whose health was just
        // damaged.
        if (other.TryGetComponentInParent(out Rigidbody rigidbody, false)
            && hitObject != rigidbody.gameObject)
        {
            OnHitRB(rigidbody);
        }

        // Hit effects spawn before the ricochet check, so a bouncing shot still leaves them.
        SpawnHitEffects(other, hit);

        if (other.TryGetComponentInParent(out PPRHD_MovableWall movableWall, false))
        {
            movableWall.OnBeingShot?.Dispatch();
        }

        // armor that deflects the hit makes the shot ricochet instead of detonating here
        if (ricochetArmor && TryRicochet(ricochetArmor, point))
            return;

        // If the damage was ignored for any reason other than Absorbed, the shot keeps flying.
        if (handleResult.IsIgnored() && handleResult != DamageHandleResult.Absorbed)
            return;

        Vector3? wallNormal;
        {
            // a parried shot bursts when it touches anything, not only when it kills
            if (IsMeParried && !TryGetComponent<PPRHD_Destructibe_Explosive>(out _))
            {
                // pprhdHealthBase is null when no health was hit, and ParryBlast accepts that.
                ParryBlast(point, normal, pprhdHealthBase);
            }

            // Only geo-tagged surfaces pass a normal on, which lets explosions orient to the wall.
            wallNormal = other.CompareTag("geo") ? normal : null;
            if (wallNormal.HasValue && destroyOnHit &&
                TryGetComponent<PPRHD_Destructibe_Explosive>(out var explosive))
            {
                explosive.SetSurface(point, normal);
            }
            // Destroy in Unity waits until the end of the frame, so the sound, explosion and
            // notify steps below still run.
            ProjectileDie();
            if (_loopSoundInstance.isValid())
            {
                _loopSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
                _loopSoundInstance.release();
            }

            // SpawnExplosion also destroys the projectile, even when destroyOnHit is false.
            if (SpawnExplosionOnCollision)
                SpawnExplosion(point, wallNormal);
            if (spawnDeathWaveOnHit)
                Singleton<PPRHD_Game>.Instance.SpawnDeathWave(point + normal, deathWaveRadius, deathWaveSpeed, deathWaveDamage);

            // Parry sets owner to the player, so parried shots also alert AI sensors within 20
            // units.
            if (owner == Player.gameObject)
                MELDEVO_AI_Sensor.NotifyNearbySensors(point, 20f, normal);
        }
    }

    /// <summary>
    /// Applies the damage type, armor stripping, optional status effect and wall surface to the
    /// explosion, detonates it, then destroys the projectile.
    /// </summary>
    protected virtual void SpawnExplosion(Vector3 point, Vector3? wallNormal)
    {
        var explosion = Singleton<PPRHD_Game>.Instance.SpawnExplosion(false, point, owner, ExplosionScale,
            ExplosionDamageToPlayer, ExplosionDamage, 50, false, 1f,
            monoShakeForExplosion, shakeMp);

        explosion.DamageType = ExplosionDamageType;
        explosion.StripsArmor = ExplosionStripsArmor;

        if (StatusEffectToApplyOnExplosion != null)
            explosion.StatusEffectToApply = StatusEffectToApplyOnExplosion;

        if (wallNormal != null)
            explosion.SetSurface(point, wallNormal.Value);

        explosion.DetonateExplosion();

        Destroy(gameObject);
    }

    /// <summary>
    /// Does nothing unless destroyOnHit is set. An explosive component takes over through Detonate,
    /// and this method then returns without calling Destroy here.
    /// </summary>
    protected void ProjectileDie()
    {
        if (destroyOnHit)
        {
            if (TryGetComponent<PPRHD_Destructibe_Explosive>(out var explosive))
            {
                explosive.Detonate();
                return;
            }

            if (TransformToDetachOnDeath)
            {
                // The detached transform outlives the shot: looping particles are switched off and
                // it is destroyed after 10 seconds.
                TransformToDetachOnDeath.transform.parent = null;

                if (TransformToDetachOnDeath.TryGetComponent<ParticleSystem>(out var p))
                {
                    var main = p.main;
                    main.loop = false;
                }

                Destroy(TransformToDetachOnDeath.gameObject, 10f);
            }

            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Tags the damage with its weapon and projectile, applies the collision status effect, then
    /// deals the damage.
    /// </summary>
    protected virtual void OnHitHealth(PPRHD_Health_Base pprhdHealthBase, PPRHD_Damage damage)
    {
        damage.UsedWeapon = weaponFiredMe;
        damage.UsedProjectile = this;

        if (StatusEffectToApplyOnCollision &&
            pprhdHealthBase.TryGetComponentInParent(out MELDEVO_StatusEffectManager statusEffectManager, false))
        {
            statusEffectManager.AddStatusEffect(StatusEffectToApplyOnCollision);
        }

        // A hit of zero or less on AI health is skipped when an explosion will follow the
        // collision.
        if (damage.DamageAmount <= 0)
        {
            if (SpawnExplosionOnCollision && pprhdHealthBase is PPRHD_AI_Health)
                return;
        }

        pprhdHealthBase.Damage(damage);
    }

    protected virtual void OnHitRB(Rigidbody other)
    {
        // VelocityChange ignores mass. For example, forceAmount 1 adds 1 unit per second along the
        // shot's forward.
        other.AddForce(transform.forward * forceAmount, ForceMode.VelocityChange);
    }

    private void SpawnHitEffects(Collider collider, RaycastHit raycastHit)
    {
        // Geo hits that will explode leave the effects to the explosion.
        if (ExplodesOnHit() && collider.CompareTag("geo")) return;

        if (customHitVfx)
        {
            PPRHD_VFX_tools.SpawnParticles(customHitVfx, raycastHit, customHitVfxScale);
        }
        else if (spawnVfxMuzzle)
        {
            if (AIProjectile)
                PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.PariclesMuzzleHitAI, raycastHit,
                    DecalProjectileScale);
            else
                PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.PariclesMuzzleHit, raycastHit, DecalProjectileScale);
        }

        // Geo gets paper particles unless a custom effect replaces them, and a decal if enabled.
        // Other colliders get blood particles unless a custom effect is set.
        if (collider.CompareTag("geo"))
        {
            if (!customHitVfx)
                PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesPaperHit, raycastHit,
                    DecalProjectileScale);

            if (spawnDecal)
            {
                if (customDecal)
                    PPRHD_VFX_tools.PrintDecal(customDecal, raycastHit.point, raycastHit.normal,
                        DecalProjectileScale);
                else PPRHD_VFX_tools.PrintDecal(PPRHD_VFX_tools.Data.BulletHitDecal, raycastHit.point, raycastHit.normal, DecalProjectileScale);
            }
        }
        else if (!customHitVfx)
        {
            var health = collider.GetComponentInParent<PPRHD_Health_Base>();
            // A damage record built only for the blood effect. It is never dealt, and health may
            // be null or not an entity health.
            var bloodDamage = new PPRHD_Damage(damageAmount, raycastHit.point, raycastHit.normal, forceAmount, Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject, null, false, DamageType);
            PPRHD_VFX_tools.SpawnParticlesAuto(bloodDamage, health as PPRHD_Entity_Health);
        }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this means: explosion on collision, or destroy-on-hit
    /// with an explosive component.
    /// </summary>
    private bool ExplodesOnHit() => SpawnExplosionOnCollision ||
                                    destroyOnHit && TryGetComponent<PPRHD_Destructibe_Explosive>(out _);

    /// <summary>
    /// Allows three bounces. On the fourth deflection this returns false and the shot dies
    /// normally.
    /// </summary>
    private bool TryRicochet(Armor armor, Vector3 point)
    {
        if (_ricochetBounces >= 3)
            return false;

        _ricochetBounces++;
        _ricochetSource = armor.transform;

        _isAimHelpLocked = false;
        _aimHelpTarget = null;
        HomingTarget = null;
        // Clears locks and homing so the bounce is not pulled back toward the old target, and
        // narrows aim help to at most 0.6.
        AimHelpRadius = Mathf.Min(AimHelpRadius, 0.6f);

        // The local speed keeps a dynamic body's current velocity magnitude. It stays 0 for
        // kinematic or transform shots, which keep moving through the speed field.
        var direction = armor.GetRicochetDirection(Player.transform.position);
        var speed = IsUsingRigidbody && !RigidBody.isKinematic
            ? RigidBody.linearVelocity.magnitude
            : 0f;

        // Moving to the hit point makes the next sweep start at the armor surface.
        transform.position = point;
        if (IsUsingRigidbody)
            RigidBody.position = point;

        // Reflect zeroes the velocity, so the saved magnitude is restored along the new direction
        // afterward.
        Reflect(direction);
        if (speed > 0f) RigidBody.linearVelocity = direction * speed;
        return true;
    }

    /// <summary>
    /// Freezing rotation keeps physics from turning the shot away from its new forward.
    /// </summary>
    public void Reflect(Vector3 direction)
    {
        transform.forward = direction;
        if (IsUsingRigidbody)
        {
            if (!RigidBody.isKinematic)
                RigidBody.linearVelocity = Vector3.zero;
            RigidBody.freezeRotation = true;
        }
    }
    
    /// <summary>
    /// Runs once: the IsMeParried guard makes repeat calls do nothing.
    /// </summary>
    public virtual void Parry()
    {
        if (IsMeParried)
            return;

        IsMeParried = true;
        whatToCollide = Player.AimingLayers;
        whatToCollideAimHelp = ParryMobLayers;
        AimHelpRadius = Player.Health.parryAimHelpRadius;
        _hasMobTarget = false;
        HomingTarget = null;
        // For example, speed 15 with a multiplier of 2 and parrySpeed 40 gives max(40, 30) = 40.
        // This must happen before GetParryDirection, which uses speed to predict the target's
        // position.
        speed = Mathf.Max(Player.Health.parrySpeed, speed * Player.Health.parrySpeedMultiplier);
        transform.forward = GetParryDirection();

        if (IsUsingRigidbody)
        {
            if (!RigidBody.isKinematic)
            {
                RigidBody.useGravity = false;
                RigidBody.linearVelocity = Vector3.zero;
            }
            RigidBody.freezeRotation = true;
        }

        canBeCritical = true;
        // For example, a base damage of 1 becomes 10, and the explosion damage set below becomes
        // 10 × 3.5 = 35.
        damageAmount *= 10f;
        forceAmount = Mathf.Max(forceAmount, Player.Health.parryBlastForce);
        owner = Player.gameObject;
        
        if (ifParriedSpawnExplosionOnCollision)
            SpawnExplosionOnCollision = true;
        ExplosionDamage = damageAmount * 3.5f;
        ExplosionDamageToPlayer = 0f;
        if (ifParriedAOE)
            dealAOEDamageOnDeath = true;

        if (TryGetComponent<PPRHD_Destructibe_Explosive>(out var explosive))
        {
            explosive.DamageAmountToPlayer = 0f;
            explosive.AttackerIsPlayer = true;
        }
        
        Singleton<PPRHD_player_locomotion_rb>.Instance.Health.Parry();
    }

    /// <summary>
    /// Set by SetMobTarget when it removes the player layer from the collision mask.
    /// </summary>
    public bool IgnoresPlayer { get; private set; }

    /// <summary>
    /// Cached on first use, with 0 used as the "not yet computed" marker.
    /// </summary>
    private static int ParryBlastLayers =>
        _parryBlastLayers == 0
            ? _parryBlastLayers = LayerMask.GetMask("PPRHD_AI", "PPRHD_Corpses", "PPRHD_Dynamic",
                "PPRHD_Kickable", "PPRHD_Explosives")
            : _parryBlastLayers;

    private static int ParryBlastObstacles =>
        _parryBlastObstacles == 0
            ? _parryBlastObstacles = LayerMask.GetMask("Default")
            : _parryBlastObstacles;

    /// <summary>
    /// Damages each health in the blast layers once and pushes loose rigidbodies, skipping this
    /// shot's own colliders, anything blocked by the Default layer, and the player.
    /// </summary>
    private void ParryBlast(Vector3 point, Vector3 normal, PPRHD_Health_Base directHit)
    {
        var player = Player.Health;
        var radius = player.parryBlastRadius;
        if (radius <= 0f) return;

        // The center is lifted 0.1 along the normal off the surface for both the visual and the
        // overlap.
        var center = point + normal * 0.1f;
        if (player.parryBlastSphere &&
            Instantiate(player.parryBlastSphere, center, Quaternion.identity)
                .TryGetComponent<MELDEVO_ParryBlastSphere>(out var visual))
            visual.Play(radius, parryBlastColor);

        var count = Physics.OverlapSphereNonAlloc(center, radius, ParryBlastHits, ParryBlastLayers,
            QueryTriggerInteraction.Ignore);
        // The set is static and shared, so it is cleared per blast and seeded with the direct hit
        // so that target is not damaged twice.
        ParryBlastDone.Clear();
        if (directHit) ParryBlastDone.Add(directHit);

        for (var i = 0; i < count; i++)
        {
            var col = ParryBlastHits[i];
            if (col.transform.IsChildOf(transform)) continue;

            var targetCenter = col.bounds.center;
            if (Physics.Linecast(center, targetCenter, ParryBlastObstacles, QueryTriggerInteraction.Ignore))
                continue;

            var delta = targetCenter - center;
            var distance = delta.magnitude;
            var direction = distance > 0.001f ? delta / distance : Vector3.up;

            const float centerMul = 1f;
            const float edgeMul = 0.5f;
            // Lerp clamps its factor, so the multiplier runs from 1 at the center to 0.5 at or
            // beyond the radius. For example, distance 3 in radius 6 gives 0.75.
            var blastMul = Mathf.Lerp(centerMul, edgeMul, distance / radius);
            // The push is tilted upward before normalizing.
            var blastDirection = (direction + Vector3.up * 0.35f).normalized;
            var hitPoint = col.ClosestPoint(center);

            var health = col.GetComponentInParent<PPRHD_Health_Base>();
            if (health is PPRHD_Player_Health) continue;

            // Corpses fall through and get only the physics push below.
            if (health && health is not PPRHD_Corpse)
            {
                if (!ParryBlastDone.Add(health)) continue;

                var blast = new PPRHD_Damage(player.parryBlastDamage * blastMul, hitPoint,
                    blastDirection, player.parryBlastForce,
                    Player.gameObject, col, false, PPRHD_damage_type.Explosion);
                blast.PositionOfGettingDamage = center;
                health.Damage(blast);
                continue;
            }

            var body = col.attachedRigidbody;
            // Kinematic or missing bodies are skipped, and each body is pushed once even when
            // several of its colliders overlap.
            if (body == null || body.isKinematic) continue;
            if (!ParryBlastDone.Add(body)) continue;
            body.AddForceAtPosition(blastDirection * (player.parryBlastForce * blastMul), hitPoint,
                ForceMode.VelocityChange);
        }
    }

    [SerializeField] [Tooltip("tint of the parry blast sphere, alpha 0 keeps the sphere material color, the button picks it from the projectile visuals")]
    public Color parryBlastColor = Color.clear;

    /// <summary>
    /// Static buffers shared by every projectile. The overlap reads at most 64 colliders.
    /// </summary>
    private static readonly Collider[] ParryBlastHits = new Collider[64];
    private static readonly HashSet<UnityEngine.Component> ParryBlastDone = new();

    private static readonly RaycastHit[] ParryAimHits = new RaycastHit[16];
    private static int _parryMobLayers;
    private static int _parryBlastLayers;
    private static int _parryBlastObstacles;

    private static int ParryMobLayers =>
        _parryMobLayers == 0 ? _parryMobLayers = LayerMask.GetMask("PPRHD_AI") : _parryMobLayers;

    /// <summary>
    /// Reach of the camera casts and the default aim point ahead of the camera.
    /// </summary>
    private const float ParryAimDistance = 200f;

    private Vector3 GetParryDirection()
    {
        var cam = Player.PlayerCamera.transform;
        var camOrigin = cam.position;
        var camForward = cam.forward;
        var targetPoint = camOrigin + camForward * ParryAimDistance;
        Collider mobTarget = null;

        // the reticle point stays the main aim - an enemy only takes the shot when
        // there is one right under it, it is never forced away from what was aimed at
        var reticleHit = CastFromCamera(camOrigin, camForward, 0f, Player.AimingLayers, out var aimedHit);
        if (reticleHit)
        {
            targetPoint = aimedHit.point;
            if ((1 << aimedHit.collider.gameObject.layer & ParryMobLayers) != 0)
                mobTarget = aimedHit.collider;
        }

        // shotgun style widening counts only enemies, and only without obstacles in the way
        if (mobTarget == null && CastFromCamera(camOrigin, camForward, Player.Health.parryAimHelpRadius,
                ParryMobLayers, out var mobHit) &&
            (!reticleHit || mobHit.distance < aimedHit.distance) &&
            !PPRHD_player_camera.HasObstaclesBetween(camOrigin, mobHit.point))
            mobTarget = mobHit.collider;

        if (mobTarget != null &&
            mobTarget.TryGetComponentInParent(out AI.Agents.IAgent agent, false))
        {
            // Lead time is distance over speed, with a floor of 0.01. For example, 20 units at
            // speed 40 gives 0.5 seconds of prediction.
            var travelTime = Vector3.Distance(transform.position, agent.CenterPosition) /
                             Mathf.Max(speed, 0.01f);
            targetPoint = agent.GetPredictedCenterPosition(travelTime);
        }

        var delta = targetPoint - transform.position;
        // If the aim point is not ahead along the camera forward, the shot flies straight along
        // the camera forward instead.
        return Vector3.Dot(delta, camForward) > 0.01f ? delta.normalized : camForward;
    }

    private bool CastFromCamera(Vector3 origin, Vector3 forward, float radius, int mask, out RaycastHit best)
    {
        // A radius of 0 uses a plain raycast, and any other radius a sphere cast. Both ignore
        // triggers.
        var count = radius > 0 ? Physics.SphereCastNonAlloc(origin, radius, forward, ParryAimHits,
            ParryAimDistance, mask, QueryTriggerInteraction.Ignore)
            : Physics.RaycastNonAlloc(origin, forward, ParryAimHits, ParryAimDistance, mask,
                QueryTriggerInteraction.Ignore);

        // the nearest hit that is not part of this projectile wins
        best = default;
        var any = false;
        for (var i = 0; i < count; i++)
        {
            var candidate = ParryAimHits[i];
            if (candidate.distance <= 0) continue;
            if (candidate.collider.transform.IsChildOf(transform)) continue;
            if (!any || candidate.distance < best.distance)
            {
                best = candidate;
                any = true;
            }
        }

        return any;
    }

    /// <summary>
    /// Adds the AI layers to the mask so OnCollided can accept the chosen mob while ignoring other
    /// AI colliders.
    /// </summary>
    public void SetMobTarget(Transform target, bool ignorePlayer = false)
    {
        _mobTarget = target;
        _hasMobTarget = true;
        whatToCollide |= ParryMobLayers;

        if (!ignorePlayer)
            return;

        // With ignorePlayer, the player layer is removed and explosion and explosive damage to the
        // player drop to 0.
        IgnoresPlayer = true;
        whatToCollide &= ~LayerMask.GetMask("PPRHD_Player");
        ExplosionDamageToPlayer = 0f;

        if (TryGetComponent<PPRHD_Destructibe_Explosive>(out var explosive))
            explosive.DamageAmountToPlayer = 0f;
    }
    
    /// <summary>
    /// Clearing every constraint frees the body for the homing rotation set in UpdateMovement.
    /// </summary>
    public void SetHomingTarget(Transform target)
    {
        HomingTarget = target;

        if (IsUsingRigidbody)
            RigidBody.constraints = RigidbodyConstraints.None;
    }

    private void OnDrawGizmosSelected()
    {
        // This gizmo scales by localScale magnitude, while OnDrawGizmos draws the unscaled radius.
        Gizmos.DrawWireSphere(transform.position, AimHelpRadius * transform.localScale.magnitude);
    }

    /// <summary>
    /// Plays the hit sound at every destruction, including the explosion path, then stops any loop
    /// still valid immediately.
    /// </summary>
    protected virtual void OnDestroy()
    {
        GameSounds.Instance.PlayOneShot(hitSound, transform.position);
        if (_loopSoundInstance.isValid())
        {
            _loopSoundInstance.stop(STOP_MODE.IMMEDIATE);
            _loopSoundInstance.release();
        }

    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, AimHelpRadius);
    }
}
