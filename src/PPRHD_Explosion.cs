/*
 * Pooled explosion that, when detonated, sizes itself by scale class, plays sound, camera shake
 * and particles, and prints smoke decals. It then damages and pushes everything in a sphere that
 * has a clear line from the centre. Callers set it up with SetupExplosion and optionally
 * SetSurface, then call DetonateExplosion, or let OnEnable detonate it. A 3.5 second timer then
 * runs OnDespawned, which cancels timers, clears per-use state, restores the Inspector values
 * cached in Awake and hands the object back to the pool. AlreadyDamaged limits each object to one
 * hit per detonation, while ammoAlreadySpawnedFor limits drops per target until despawn.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using Characters.Stats;
using Extensions;
using FMODUnity;
using DALDELOR.Scripts;
using UnityEngine;

public class PPRHD_Explosion : MonoBehaviour, IPoolablePPRHD
{
    /// <summary>
    /// Each value sets transform scale in DetonateExplosion, and that scale feeds the damage
    /// radius; super_small uses a fixed 0.25 instead of a multiplier field.
    /// </summary>
    public enum PPRHD_ExplosionScale
    {
        small,
        medium,
        big,
        super_small
    }

    [Header("Gameplay")]
    public float DamageAmountToPlayer = 50f;

    /// <summary>
    /// Damage at the centre; it falls off linearly with distance for every non-player target.
    /// </summary>
    public float DamageAmountToEnemies = 50f;

    public float HitForce = 25f;

    /// <summary>
    /// Turns on ammo drops from hit enemies and lets the PencilBomb no-damage perk cancel damage to
    /// the player.
    /// </summary>
    public bool SpawnAmmo;

    public PPRHD_damage_type DamageType = PPRHD_damage_type.Explosion;

    /// <summary>
    /// Read in OnEnable, so it must be set before the object is activated.
    /// </summary>
    public bool DetonateOnEnable= false;

    public bool RandomDetonateTime = false;

    /// <summary>
    /// ExplosionMask picks colliders inside the sphere; ObstacleMask blocks a target when the
    /// linecast to it hits something.
    /// </summary>
    public LayerMask ExplosionMask, ObstacleMask;

    public PPRHD_ExplosionScale ExplosionScale = PPRHD_ExplosionScale.medium;

    /// <summary>
    /// Scaled by the transform's scale magnitude for damage, but used unscaled as the length of the
    /// decal rays.
    /// </summary>
    public float ExplosionRadiusDefault = 6f;

    public float ExplosionRadiusMultiplierSmall = 0.5f;

    public float ExplosionRadiusMultiplierBig = 2f;

    /// <summary>
    /// Any non-zero value replaces the computed damage radius outright.
    /// </summary>
    public float CustomRadius = 0f;

    /// <summary>
    /// Objects already hit in the current detonation; cleared at the end of DetonateExplosion and
    /// in OnDespawned.
    /// </summary>
    private List<GameObject> AlreadyDamaged = new List<GameObject>(); 
    
        

    /// <summary>
    /// Weighted drop entry whose weight is its chance; DropAmmo here spawns every entry in full and
    /// does not read the weight.
    /// </summary>
    public class AmmoResDrop : Extensions.IRandomizedByWeight
    {
        public float RandomWeight
        {
            get => chance;
        }

        public PPRHD_ItemPickupType type;
        public float chance=1;
        public int amount=1;

        public AmmoResDrop(PPRHD_ItemPickupType _type, float _chance, int _amount)
        {
            type = _type;
            chance = _chance;
            amount = _amount;
        }
    }

    public float DecalScale = 1f;

 

    
    /// <summary>
    /// Size passed to the smoke decals; reset to 1 each detonation, raised for medium and big, and
    /// replaced by DecalScale when that is not 1.
    /// </summary>
    private float explosionSmokeScale=1;
    public bool spawnedByPlayerKickingBomb = false;

    [Header("ShakeOptions")]
    public float shakeMp = 1f;


    //Damage options
    private GameObject WhoDetonatedExplosion=null;
    /// <summary>
    /// Health that caused this explosion; it is skipped so it takes no damage from its own blast.
    /// </summary>
    private PPRHD_Health_Base WhoExploded = null;

    public StatusEffectPreset StatusEffectToApply=null;
    public bool NoStatusEffectToPlayer = false;

    //VFX, SFX options
    [Header("Graphics")]
    public ParticleSystem VFX;
    public GameObject CustomVFX;
    /// <summary>
    /// Set by SetSurface and cleared in OnDespawned; while true, a single decal goes at the stored
    /// point and normal instead of the raycast search.
    /// </summary>
    private bool _hasSurface;
    private Vector3 _surfacePoint;
    private Vector3 _surfaceNormal;

    public CameraShake.PerlinShake.Params ExplostionShakeSmall;
    public CameraShake.PerlinShake.Params ExplostionShakeMid;
    public CameraShake.PerlinShake.Params ExplostionShakeBig;

    public bool ShakeMono = false;

    /// <summary>
    /// Only ever cancelled here, in OnDespawned.
    /// </summary>
    private UnityTimer.Timer shakeTimer = null;

    
    /// <summary>
    /// Healths that have already produced an ammo drop; it survives between detonations and is
    /// emptied only in OnDespawned.
    /// </summary>
    private HashSet<PPRHD_Health_Base> ammoAlreadySpawnedFor= new HashSet<PPRHD_Health_Base>();

    private UnityTimer.Timer _detonateTimer;
    private UnityTimer.Timer _despawnTimer;
    /// <summary>
    /// Default particle system kept so OnDespawned can restore VFX and re-enable it after a custom
    /// effect hid it.
    /// </summary>
    private ParticleSystem _originalVFX;
    private GameObject _spawnedCustomVFXInstance;

    // Опциональные начальные значения предиктов
    private bool _initial_spawnedByPlayerKickingBomb;
    private StatusEffectPreset _initial_StatusEffectToApply;
    private bool _initial_NoStatusEffectToPlayer;
    private float _initial_CustomRadius;
    private PPRHD_damage_type _initial_DamageType;
    private bool _initial_DetonateOnEnable;
    private bool _initial_RandomDetonateTime;
    private GameObject _initial_CustomVFX;
    private LayerMask _initial_ExplosionMask;
    /// <summary>
    /// Guards the restore in OnDespawned so prefab values are only written back once Awake has
    /// captured them.
    /// </summary>
    private bool _initialsCached;

    /// <summary>
    /// Passed to the damage only when the target is a non-boss AI health; reset to false on
    /// despawn.
    /// </summary>
    public bool StripsArmor { get; set; } 

    /// <summary>
    /// Awake runs once per instance, so these snapshots hold the prefab's Inspector values, and
    /// every pooled reuse starts from them again.
    /// </summary>
    private void Awake()
    {
        _originalVFX = VFX;
        _initial_spawnedByPlayerKickingBomb = spawnedByPlayerKickingBomb;
        _initial_StatusEffectToApply = StatusEffectToApply;
        _initial_NoStatusEffectToPlayer = NoStatusEffectToPlayer;
        _initial_CustomRadius = CustomRadius;
        _initial_DamageType = DamageType;
        _initial_DetonateOnEnable = DetonateOnEnable;
        _initial_RandomDetonateTime = RandomDetonateTime;
        _initial_CustomVFX = CustomVFX;
        _initial_ExplosionMask = ExplosionMask;
        _initialsCached = true;
    }
    
    /// <summary>
    /// With RandomDetonateTime the blast waits 0.3 to 0.7 seconds on a timer owned by this
    /// component. Otherwise it fires during activation, before any later SetupExplosion call can
    /// affect it.
    /// </summary>
    private void OnEnable()
    {
        if (DetonateOnEnable)
        {
            if (RandomDetonateTime)
            {
                _detonateTimer = UnityTimer.Timer.Register(UnityEngine.Random.Range(0.3f, 0.7f), () => { DetonateExplosion(); },null,false,false,this);
            }
            else
            {
                DetonateExplosion();
            }
        }
        
    }

    /// <summary>
    /// Only the player damage is difficulty-scaled; for example 50 with EnemyDamageMp 1.5 gives 75.
    /// These values are not reset on despawn, so an explosion that is not set up again keeps the
    /// previous use's settings.
    /// </summary>
    public void SetupExplosion(GameObject WhoDetonatedExplosion=null,
        PPRHD_Explosion.PPRHD_ExplosionScale scale = PPRHD_Explosion.PPRHD_ExplosionScale.medium,
        float DamageAmountToPlayer= 50, float DamageAmountToEnemies= 50, float HitForce= 50, 
        bool FallAI = false, float DecalScale = 1, bool ShakeMono = false, float shakeMp = 1, bool spawnAmmo=false, PPRHD_Health_Base whoExploded=null)
    {
        this.WhoDetonatedExplosion = WhoDetonatedExplosion;
        this.ExplosionScale = scale;
        this.DamageAmountToPlayer = DamageAmountToPlayer * Configs.Difficulty.Current.EnemyDamageMp;
        this.DamageAmountToEnemies = DamageAmountToEnemies;
        this.HitForce = HitForce;
        this.DecalScale = DecalScale;
        this.ShakeMono = ShakeMono;
        this.shakeMp = shakeMp;
        SpawnAmmo = spawnAmmo;

        WhoExploded = whoExploded;
    }
    
    /// <summary>
    /// Order matters: the scale set in the switch feeds the radius, and the smoke scale must be
    /// final before SpawnExplosionDecal runs. AlreadyDamaged is cleared only after the whole
    /// overlap loop.
    /// </summary>
    public void DetonateExplosion()
    {
        // Cancelling first means a repeated detonation restarts the 3.5 second countdown instead
        // of leaving two despawn timers running.
        _despawnTimer?.Cancel();
        _despawnTimer = UnityTimer.Timer.Register(3.5f, () => { OnDespawned(); },null,false,false,this);

        ParticleSystem particles = VFX;

        // The default VFX is hidden and the custom effect is spawned as a child. Its instance is
        // stored so OnDespawned can destroy it.
        if (CustomVFX)
        {
            VFX.gameObject.SetActive(false);
            var customRpm= PPRHD_VFX_tools.SpawnParticles(CustomVFX, transform.position, Vector3.up);
            customRpm.gameObject.transform.parent = transform;
            particles= customRpm.GetComponent<ParticleSystem>();
            particles.SetActive(true);
            _spawnedCustomVFXInstance = customRpm.gameObject;
        }

        // Nearby AI sensors hear the blast if the player caused it, or if the player stands within
        // 20 units of it.
        if ((WhoDetonatedExplosion != null && WhoDetonatedExplosion==PPRHD_player_locomotion_rb.Instance.gameObject)
            || Vector3.Distance(PPRHD_player_locomotion_rb.Instance.transform.position, transform.position) <= 20)
        {
            NotifyNearbyEnemies(transform.position);
        }

        explosionSmokeScale = 1;

        switch (ExplosionScale)
        {
            case PPRHD_ExplosionScale.super_small:
                transform.localScale = Vector3.one * 0.25f;
                if (!ShakeMono)
                {
                    CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(ExplostionShakeSmall, 0.5f, transform.position));
                }
                else
                {
                    CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(ExplostionShakeSmall, 1));
                }
                GameSounds.Instance.PlayOneShot("event:/SFX/Explosions/Small", transform.position);
                
                break;
            case PPRHD_ExplosionScale.small:
                transform.localScale = Vector3.one * ExplosionRadiusMultiplierSmall;
                if (!ShakeMono)
                {
                    CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(ExplostionShakeSmall, 1f, transform.position));
                }
                else
                {
                    CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(ExplostionShakeSmall, 1));
                }
                GameSounds.Instance.PlayOneShot("event:/SFX/Explosions/Small", transform.position);
                
                break;
            case PPRHD_ExplosionScale.medium:
                transform.localScale = Vector3.one;

                explosionSmokeScale = 1.5f;
                
                GameSounds.Instance.PlayOneShot("event:/SFX/Explosions/Medium", transform.position);

                if (!ShakeMono)
                {
                    CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(ExplostionShakeMid, 2f, transform.position));
                }
                else
                {
                    CameraShake.PerlinShake.Params shake = ExplostionShakeMid;
                    shake.strength.eulerAngles *= shakeMp;
                    CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(shake,2));
                }

                

                break;
            case PPRHD_ExplosionScale.big:
                transform.localScale = Vector3.one * ExplosionRadiusMultiplierBig;
                
                if (ShakeMono)
                {
                    CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(ExplostionShakeBig,3, transform.position));
                }
                else
                {
                    CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(ExplostionShakeBig,3));
                }

                explosionSmokeScale = 2.0f;
                GameSounds.Instance.PlayOneShot("event:/SFX/Explosions/Large", transform.position);
                
                break;
        }

        // Magnitude of a uniform scale s is s times the square root of 3. With the defaults,
        // medium gives 6 × 1.73 ≈ 10.4, small ≈ 5.2, big ≈ 20.8 and super_small ≈ 2.6.
        float radiusDefault = this.ExplosionRadiusDefault* transform.localScale.magnitude;

        if (CustomRadius != 0)
        {
            radiusDefault = CustomRadius;
        }

        particles.Play();

        if (DecalScale != 1)
        {
            explosionSmokeScale = DecalScale;
        }

        SpawnExplosionDecal();
        

        Collider[] col = Physics.OverlapSphere(transform.position, radiusDefault, (int) ExplosionMask);
        for (var index = 0; index < col.Length; index++)
        {
            Collider collider = col[index];
            // Aims one unit above the collider's pivot; a blocked line skips both the damage and
            // the impulse for this collider.
            if (!Physics.Linecast(transform.position, collider.transform.position + Vector3.up, (int) ObstacleMask))
            {
                if (collider.TryGetComponentInParent(out PPRHD_Health_Base health))
                {
                    
                    
                    // Several colliders can share one health, so the check on the health's
                    // GameObject lets each object take damage only once per blast.
                    if ((WhoExploded != null && health == WhoExploded) || AlreadyDamaged.Any(x => x == health.gameObject))
                    {
                        continue;
                    }
                    PPRHD_Damage damage = new();

                    if (WhoDetonatedExplosion != null)
                    {
                        damage.Attacker = WhoDetonatedExplosion;
                    }

                    damage.HitPosition = collider.ClosestPoint(transform.position);

                    // t is distance divided by twice the radius, so the edge still takes half
                    // damage. With 50 damage and a 10.4 radius, a hit 5.2 away gives t 0.25 and
                    // 37.5 damage.
                    damage.DamageAmount =
                        Mathf.Lerp(DamageAmountToEnemies, 0,
                            Vector3.Distance(transform.position, damage.HitPosition) / (radiusDefault * 2));

                    damage.HitForce = HitForce;
                    damage.HitDirection =
                        PPRHD_static_tools.GetDirectionAtoB(transform.position, collider.bounds.center);

                    damage.DamageType = DamageType;
                    damage.PositionOfGettingDamage = transform.position;
                    damage.HitCollider = collider;
                    // Recorded before damage is applied. This also stops the impulse below when
                    // the Rigidbody sits on the same object as the health.
                    AlreadyDamaged.Add(health.gameObject);

                    // The player takes the flat player amount, or 0 when this is an ammo bomb and
                    // the PencilBomb_NoDamagePlayer_Perk level is above 0.
                    if (health is PPRHD_Player_Health health_Player)
                    {
                        float multiplier = 1;

                        if (SpawnAmmo && StatExtensions.Level(StatType.PencilBomb_NoDamagePlayer_Perk)>0)
                        {
                            multiplier = 0;
                        }
                        
                        damage.DamageAmount = DamageAmountToPlayer* multiplier;
                        // Knockback on the player is kept horizontal; the vertical push comes from
                        // ManualJump instead.
                        damage.HitDirection = new Vector3(damage.HitDirection.x,0,damage.HitDirection.z);
                        
                        
                        // Jump strength is HitForce / 15, so the default 25 gives about 1.67.
                        PPRHD_player_locomotion_rb.Instance.ManualJump(HitForce / 15f);

                        if (PPRHD_player_locomotion_rb.Instance.ExtraSpeedConfig != null)
                        {
                            var speed = PPRHD_player_locomotion_rb.Instance.ExtraSpeedConfig.GetExplosionExtraSpeed(this.ExplosionScale);
                            if (speed > 0)
                            {
                                PPRHD_player_locomotion_rb.Instance.AddExtraSpeed(speed);    
                            }
                            
                        }
                        
                    }
                    else
                    {
                        DropAmmo(health,damage);
                    }
                    

                    // Armour stripping is limited to non-boss AI health, even when StripsArmor is
                    // set.
                    damage.StripsArmor = StripsArmor && health is PPRHD_AI_Health {bossHealth: false};
                    
                    
                    health.Damage(damage);

                    // The status manager must be on the same object as the health, and
                    // NoStatusEffectToPlayer exempts only the player.
                    if (health.TryGetComponent<MELDEVO_StatusEffectManager>(out var statusEffectManager) && StatusEffectToApply != null)
                    {
                        if (!(NoStatusEffectToPlayer && health is PPRHD_Player_Health))
                        {
                            statusEffectManager.AddStatusEffect(StatusEffectToApply);    
                        }
                    }

                    if (spawnedByPlayerKickingBomb && health is PPRHD_AI_Health enemyHealth)
                    {
                        PPRHD_Game.Instance.UpdateComboMeter(PPRHD_Combos.KickedBombHit, enemyHealth.bossHealth);
                    }
                    

                }
                else
                {
                    // Colliders without health still receive the status effect through a manager
                    // found in their parents.
                    if (StatusEffectToApply != null)
                    {
                        if (collider.TryGetComponentInParent<MELDEVO_StatusEffectManager>(out var statusEffectManager))
                        {
                            statusEffectManager.AddStatusEffect(StatusEffectToApply);    
                        }
                    }
                    
                }

                // Any Rigidbody whose object was not recorded as damaged gets an impulse of
                // HitForce. It is applied away from the centre, at the collider's closest point.
                if (collider.GetComponentInParent<Rigidbody>() &&
                    !AlreadyDamaged.Any(x => x == collider.GetComponentInParent<Rigidbody>().gameObject))
                {
                    collider.GetComponentInParent<Rigidbody>().AddForceAtPosition(
                        PPRHD_static_tools.GetDirectionAtoB(transform.position, collider.transform.position) *
                        HitForce, collider.ClosestPoint(transform.position), ForceMode.Impulse);
                }

            }
        }

        AlreadyDamaged.Clear();
    }

    /// <summary>
    /// Call before DetonateExplosion; the stored surface lasts until OnDespawned.
    /// </summary>
    public void SetSurface(Vector3 point, Vector3 normal)
    {
        _hasSurface = true;
        _surfacePoint = point;
        _surfaceNormal = normal;
    }

    private void SpawnExplosionDecal()
    {
        if (_hasSurface)
        {
            PPRHD_VFX_tools.PrintDecal(PPRHD_VFX_tools.Data.SmokeDecalPrefab.NextItem(), _surfacePoint, _surfaceNormal, explosionSmokeScale);
            return;
        }

        // Casts six axis rays against the Default layer in the order down, up, left, right,
        // forward, back. A decal goes at each hit, stopping after two.
        int printedDecals = 0;
        List<RaycastHit> hits = new();
        RaycastHit hit = EasyRaycastVisualizer3D.Raycast(transform.position, transform.up*-1,ExplosionRadiusDefault,LayerMask.GetMask("Default"));
        hits.Add(hit);
        
        RaycastHit hit2 = EasyRaycastVisualizer3D.Raycast(transform.position, transform.up,ExplosionRadiusDefault,LayerMask.GetMask("Default"));
        hits.Add(hit2);
        
        RaycastHit hit3 = EasyRaycastVisualizer3D.Raycast(transform.position, transform.right*-1,ExplosionRadiusDefault,LayerMask.GetMask("Default"));
        hits.Add(hit3);
        
        RaycastHit hit4 = EasyRaycastVisualizer3D.Raycast(transform.position, transform.right,ExplosionRadiusDefault,LayerMask.GetMask("Default"));
        hits.Add(hit4);
        
        RaycastHit hit5 = EasyRaycastVisualizer3D.Raycast(transform.position, transform.forward,ExplosionRadiusDefault,LayerMask.GetMask("Default"));
        hits.Add(hit5);
        
        RaycastHit hit6 = EasyRaycastVisualizer3D.Raycast(transform.position, transform.forward*-1,ExplosionRadiusDefault,LayerMask.GetMask("Default"));
        hits.Add(hit6);

        for (int i = 0; i < hits.Count; i++)
        {
            if (hits[i].collider != null)
            {
                
                PPRHD_VFX_tools.PrintDecal(PPRHD_VFX_tools.Data.SmokeDecalPrefab.NextItem(), hits[i].point, hits[i].normal, explosionSmokeScale);
                printedDecals++;

                if (printedDecals >= 2)
                {
                    return;
                }
            }
        }
    }

    private void NotifyNearbyEnemies(Vector3 position)
    {
        // Uses a fixed 20-unit radius, the same distance used for the player check before this
        // call.
        MELDEVO_AI_Sensor.NotifyNearbySensors(position, 20, Vector3.zero);
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Draws ExplosionRadiusDefault times the multiplier, so the drawn sphere ignores the
    /// square-root-of-3 factor and CustomRadius. super_small is not drawn.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;

        switch (ExplosionScale)
        {
            case PPRHD_ExplosionScale.small:
                Gizmos.DrawWireSphere(transform.position, ExplosionRadiusDefault * ExplosionRadiusMultiplierSmall);
                break;

            case PPRHD_ExplosionScale.medium:
                Gizmos.DrawWireSphere(transform.position, ExplosionRadiusDefault);
                break;

            case PPRHD_ExplosionScale.big:
                Gizmos.DrawWireSphere(transform.position, ExplosionRadiusDefault * ExplosionRadiusMultiplierBig);
                break;
        }
    }

    /// <summary>
    /// Runs once per health until despawn. The combo meter counts the hit even when no ammo
    /// qualifies, because it updates before the empty-list check.
    /// </summary>
    private void DropAmmo(PPRHD_Health_Base health, PPRHD_Damage pprhdDamage)
    {
        if (SpawnAmmo && health!=null && !ammoAlreadySpawnedFor.Contains(health))
        {
            ammoAlreadySpawnedFor.Add(health);

            PPRHD_AI_Health enemyHealth = health as PPRHD_AI_Health;
            
            bool boss = (enemyHealth != null) && enemyHealth.bossHealth;
            PPRHD_Game.Instance.UpdateComboMeter(PPRHD_Combos.PencilBomb,boss);
            
            List<AmmoResDrop> list = new List<AmmoResDrop>();
            
            // An entry is added for each owned weapon whose ammo status is at or below its
            // threshold: 0.7 shotgun, 0.5 machine gun, 0.25 for the rest. Nuke ammo also needs the
            // nuke-drop perk.
            if (PPRHD_player_weapon_manager.Instance.HasWeapon(PPRHD_weapon_type.Shotgun) &&
                PPRHD_player_weapon_manager.Instance.WeaponAmmoStatus(PPRHD_weapon_type.Shotgun) <= .7)
            {
                // Unity's integer Random.Range excludes the upper bound, so this yields 2 or 3;
                // the Range(1, 2) calls below always yield 1.
                list.Add(new AmmoResDrop(PPRHD_ItemPickupType.shotgun_ammo_small,.7f, UnityEngine.Random.Range(2, 4)));
            }

            if (PPRHD_player_weapon_manager.Instance.HasWeapon(PPRHD_weapon_type.MachineGun) &&
                PPRHD_player_weapon_manager.Instance.WeaponAmmoStatus(PPRHD_weapon_type.MachineGun) <= 0.5f)
            {
                
                list.Add(new AmmoResDrop(PPRHD_ItemPickupType.ammo_machinegun_mid, .5f, UnityEngine.Random.Range(1, 2)));  
            }
            
            if (PPRHD_player_weapon_manager.Instance.HasWeapon(PPRHD_weapon_type.RailGun) &&
                PPRHD_player_weapon_manager.Instance.WeaponAmmoStatus(PPRHD_weapon_type.RailGun) <= 0.25f)
            {
                list.Add(new AmmoResDrop(PPRHD_ItemPickupType.ammo_railgun_mid, .5f, UnityEngine.Random.Range(1, 2)));  
            }
            
            if (PPRHD_player_weapon_manager.Instance.HasWeapon(PPRHD_weapon_type.RocketLauncher) &&
                PPRHD_player_weapon_manager.Instance.WeaponAmmoStatus(PPRHD_weapon_type.RocketLauncher) <= .25f)
            {
                list.Add(new AmmoResDrop(PPRHD_ItemPickupType.ammo_rocketlauncher_small, .35f, UnityEngine.Random.Range(1, 2)));  
            }


            if (PPRHD_player_weapon_manager.Instance.HasWeapon(PPRHD_weapon_type.Nuke)
                && PPRHD_player_weapon_manager.Instance.WeaponAmmoStatus(PPRHD_weapon_type.Nuke) <= .25f
                && StatExtensions.Level(StatType.PencilBomb_NukeAmmoDrop_Perk)>0)
            {
                list.Add(new AmmoResDrop(PPRHD_ItemPickupType.ammo_nuke, .35f, 1));  
            }
            
            if (list.Count <= 0)
            {
                return;
            }
         
            // When RandomUtil.GetChance(50) passes, every entry spawns its full amount at the hit
            // position, with physics enabled.
            if (RandomUtil.GetChance(50))
            {
                foreach (var resDrop in list)
                {
                    for (int i = 0; i < resDrop.amount; i++)
                    {
                        PPRHD_Game.Instance.SpawnPickup(resDrop.type,
                            pprhdDamage.HitPosition)?.EnableRB();    
                    }

                    
                }    
            }   
        }
    }

    
    /// <summary>
    /// Runs from the despawn timer. It clears per-use state and restores the Awake snapshot before
    /// handing the object to the pool, so the next activation starts clean.
    /// </summary>
    public void OnDespawned()
    {
        shakeTimer?.Cancel();

        _detonateTimer?.Cancel();
        _detonateTimer = null;
        
        _despawnTimer?.Cancel();
        _despawnTimer = null;

        ammoAlreadySpawnedFor.Clear();
        AlreadyDamaged.Clear();
        if (_spawnedCustomVFXInstance != null)
        {
            Destroy(_spawnedCustomVFXInstance);
            _spawnedCustomVFXInstance = null;
        }

        if (_originalVFX != null)
        {
            VFX = _originalVFX;
            VFX.gameObject.SetActive(true);
        }
        WhoDetonatedExplosion = null;
        WhoExploded = null;
        _hasSurface = false;
        StripsArmor = false;

        if (_initialsCached)
        {
            spawnedByPlayerKickingBomb = _initial_spawnedByPlayerKickingBomb;
            StatusEffectToApply = _initial_StatusEffectToApply;
            NoStatusEffectToPlayer = _initial_NoStatusEffectToPlayer;
            CustomRadius = _initial_CustomRadius;
            DamageType = _initial_DamageType;
            DetonateOnEnable = _initial_DetonateOnEnable;
            RandomDetonateTime = _initial_RandomDetonateTime;
            CustomVFX = _initial_CustomVFX;
            ExplosionMask = _initial_ExplosionMask;
        }
        

        Pool.Instance.Despawn(gameObject);
    }
}
