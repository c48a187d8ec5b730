/*
 * Runs a firearm on top of PPRHD_WPN_Base: it tracks ammo in the magazine and in the inventory
 * bag, gates and resolves shots, and drives the visual and audio feedback. FireAction1 checks ammo
 * and the per-side fired flag, applies recoil and effects, and registers a fire-rate timer that
 * clears the flag later. It then spends ammo and calls FireAShot, which either spawns projectiles
 * or does hitscan through TryRaycast, HitscanDamage and SpawnDecalAndMuzzle. Reload only sets
 * state; Update advances the reload timer, refills the magazine from the bag and refreshes the
 * HasAmmo flags every frame. HitscanDamage can recurse through Ricochet, bounded by a shared depth
 * counter.
 */
using FMODUnity;
using System;
using AI.Agents;
using Assets.Scripts.Utils;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Extensions;
using Progress;
using Zenject;
using UnityEngine;
using UnityTimer;
using Characters;
using Gameplay;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine.Serialization;
using UnityEngine.Events;
using DALDELOR.Scripts.Weapons;

public class PPRHD_WPN_Shootable : PPRHD_WPN_Base
{
    [Inject] private IGameProfile _gameProfile;

    /// <summary>
    /// Start overwrites this starting value with ammoMaxInMagazine, so the 10 only holds before
    /// Start runs.
    /// </summary>
    protected int _ammoCurrentInMagazine = 10;
    /// <summary>
    /// A value of zero or less means the weapon has no magazine, and FireAction1 then draws every
    /// shot straight from the inventory; a positive value enables the magazine and reload path.
    /// </summary>
    public int ammoMaxInMagazine = -1;
    public float reloadTime = 1;
    /// <summary>
    /// The duration of 1 is replaced by reloadTime in Start; the timer only advances inside Update
    /// while _isReloading is set.
    /// </summary>
    private ManualTimer _reloadTimerManual = new ManualTimer(1);
    /// <summary>
    /// The bag is charged the full float, while the magazine is charged its int cast, so a value of
    /// 1.5 removes 1 round from the magazine.
    /// </summary>
    public float fireAmmoConsumption = 1.0f;
    /// <summary>
    /// Half-width of the vertical random range after scaling by SpreadScale; horizontal range is
    /// further multiplied by fireSpreadAmountMpX, e.g. 0.1 and 2 give x in ±0.2, y in ±0.1.
    /// </summary>
    public float fireSpreadAmount = 0;
    public float fireSpreadAmountMpX = 1;
    /// <summary>
    /// Pellets per shot; when above 1, the first pellet ignores random spread.
    /// </summary>
    public int shotsAmount = 1;
    public int damageAmount = 1;
    public float forceAmount = 1;
    /// <summary>
    /// Mask for the thin final cast in TryRaycast and for Ricochet; the aim-help mask below drives
    /// the wide first cast.
    /// </summary>
    public LayerMask whatToCollide;
    public LayerMask whatToCollideAimHelp;
    public bool IsHasTracer = true;
    public float distanceToUnhideProjectile = 1;
    [SerializeField]
    protected float projectileSpeed = 100;
    
    [SerializeField]
    public float fireRate = .25f;
    [FormerlySerializedAs("bulletSpherecastRadius")]
    public float aimHelpRadius = .1f;

    [SerializeField]
    protected float recoilX = -2;
    [SerializeField]
    protected float recoilY = 2;
    [SerializeField]
    protected float recoilZ = 7;
    [SerializeField]
    protected float kickBackZ = 0.05f;

    [FormerlySerializedAs("recoilShakeParams")]
    [SerializeField]
    protected CameraShake.BounceShake.Params recoilShakeParamsBounce;
    [SerializeField]
    protected CameraShake.PerlinShake.Params recoilShakeParamsPerlin;
    [SerializeField]
    protected RecoilShakeType _recoilShakeType;

    [EventRef]
    public string ShotSound;
    [EventRef]
    public string ReloadSound;
    [EventRef]
    public string EmptySound;

    [FormerlySerializedAs("muzzle")]
    public ParticleSystem firepointMuzzle;
    [Tooltip("одномоментная glow вспышка у дула в момент выстрела")]
    public MELDEVO_MuzzleFlash muzzleFlash;

    public Transform ShellEjectionPoint;
    public GameObject Shell;
    [Tooltip("если задано то гильзы вылетают частицами из этого префаба а не физичными Shell")]
    public PPRHD_ShellParticles ShellParticles;
    private PPRHD_ShellParticles _shellParticles;
    public bool EjectShellOnEachShot = true;
    public float shellForce = 10f;

    public GameObject customTracer;
    public GameObject customHitParticles;
    [Tooltip("что остаётся в стене вместо дырки от пули, например скрепка")]
    public GameObject customHitDecal;
    [Tooltip("0 декаль смотрит по нормали стены, 1 по направлению выстрела")]
    [Range(0f, 1f)]
    public float customHitDecalShotAlign;

    //timers
    protected UnityTimer.Timer _fireRateTimer
    {
        get => ActiveSide.FireRateTimer;
        set => ActiveSide.FireRateTimer = value;
    }

    public float DecalAndParticlesScale = 1.0f;
    /// <summary>
    /// Radius handed to MELDEVO_AI_Sensor.NotifyNearbySensors on every shot and every impact.
    /// </summary>
    private float _aiAlarmingSoundRadius = 20.0f;

    //projectile stuff
    [Tooltip("Статус-эффект, накладываемый на цель при попадании. Работает и для хитскана, и для снарядов: "
             + "при спавне снаряда проставляется на него — но только если здесь что-то назначено "
             + "(иначе снаряд использует своё собственное поле).")]
    


    public StatusEffectPreset StatusEffectOnHit;
    /// <summary>
    /// When assigned, every pellet in FireAShot spawns this projectile and no hitscan is done.
    /// </summary>
    public GameObject projectile;

    
    /// <summary>
    /// Refreshed from the bag count each Update only when infiniteAmmo is off; otherwise it keeps
    /// its last value.
    /// </summary>
    public bool HasAmmo => _hasAmmo;
    public bool HasAmmoInMagazine => _ammoCurrentInMagazine > 0;
    
    /// <summary>
    /// When true, FireAction1 registers no fire-rate timer, so nothing in this class clears the
    /// fired flag.
    /// </summary>
    [SerializeField] protected bool fireRateDependsOnAnimation = false;


    protected override bool CanDoubleBarrel => true;
    protected override bool UsesFireRateBuff => true;

    private const float DoubleBarrelHeldGap = 0.5f;

    /// <summary>
    /// The gap is a fraction of the boosted fire-rate wait; when held, the fraction is at least
    /// 0.5, e.g. Akimbo.Gap 0.2 becomes 0.5 held and stays 0.2 on tap.
    /// </summary>
    protected override float DoubleBarrelGap(bool held) =>
        BoostedWait(fireRate) * (held ? Mathf.Max(Akimbo.Gap, DoubleBarrelHeldGap) : Akimbo.Gap);
    protected override bool DoubleBarrelVolley => Akimbo.Volley;

    /// <summary>
    /// Checks the magazine when one is used, else the bag; e.g. 1 round with consumption 1 gives 0
    /// &gt;= 0, so the second barrel may still fire.
    /// </summary>
    protected override bool HasAmmoForSecondBarrel
    {
        get
        {
            if (infiniteAmmo) return true;
            if (ammoMaxInMagazine > 0) return _ammoCurrentInMagazine - fireAmmoConsumption >= 0;
            return PPRHD_player_inventory.Instance.GetResourceAmount(myAmmoType) - fireAmmoConsumption >= 0;
        }
    }

    /// <summary>
    /// Mirror of ApplySideParts: the same three fields move between the weapon and a Side, so
    /// switching sides changes where muzzle, flash and shells come from.
    /// </summary>
    protected override void ReadSideParts(Side side)
    {
        side.Muzzle = firepointMuzzle;
        side.Flash = muzzleFlash;
        side.ShellPoint = ShellEjectionPoint;
    }

    protected override void ApplySideParts(Side side)
    {
        firepointMuzzle = side.Muzzle;
        muzzleFlash = side.Flash;
        ShellEjectionPoint = side.ShellPoint;
    }

    /// <summary>
    /// base.Start runs first; the magazine starts full without charging the bag.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        _ammoCurrentInMagazine = ammoMaxInMagazine;
        _reloadTimerManual.TotalDuration = reloadTime;
        // The particle emitter is spawned under the weapon and then unparented with
        // worldPositionStays false, so it does not follow the weapon; OnDestroy removes it because
        // it is no longer a child.
        if (ShellParticles)
        {
            _shellParticles = Instantiate(ShellParticles, transform);
            _shellParticles.transform.SetParent(null, false);
        }
    }

    protected virtual void OnDestroy()
    {
        if (_shellParticles) Destroy(_shellParticles.gameObject);
    }
    protected override void Update()
    {
        base.Update();
        // Reload completes here rather than in Reload: the magazine gets ammoMaxInMagazine from
        // the bag, or the whole bag when the bag holds no more than that, e.g. max 10 with bag 7
        // gives 7 and an empty bag, bag 25 gives 10 and leaves 15. The magazine count is replaced,
        // not added to.
        if (_isReloading)
        {
            _reloadTimerManual.Update();
            if (_reloadTimerManual.IsFinished!.Value)
            {
                _isReloading = false;
                var newAmmo = ammoMaxInMagazine;
                if (PPRHD_player_inventory.Instance.GetResourceAmount(myAmmoType) - ammoMaxInMagazine <= 0)
                {
                    newAmmo = (int)PPRHD_player_inventory.Instance.GetResourceAmount(myAmmoType);
                }

                PPRHD_player_inventory.Instance.AddResourceAmount(myAmmoType, -newAmmo);
                _ammoCurrentInMagazine = newAmmo;
            }
        }
        // Every frame, the bag count (not the magazine) sets HasAmmo on both animators, _hasAmmo
        // and the idle loop sound, so a loaded magazine with an empty bag still reports no ammo.
        if (!infiniteAmmo)
        {
            int ammoInPlayerBag = (int)PPRHD_player_inventory.Instance.GetResourceAmount(myAmmoType);
            var otherAnim = OtherGunAnimator;
            if (ammoInPlayerBag <= 0)
            {
                _animator.SetBoolIfExists("HasAmmo", false);
                if (otherAnim != null) otherAnim.SetBoolIfExists("HasAmmo", false);
                _hasAmmo = false;
                if (_idleLoopSoundInstance.isValid())
                {
                    _idleLoopSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                }
            }
            else
            {
                _animator.SetBoolIfExists("HasAmmo", true);
                if (otherAnim != null) otherAnim.SetBoolIfExists("HasAmmo", true);
                _hasAmmo = true;
                if (_idleLoopSoundInstance.isValid())
                {
                    // Starting only when not already playing avoids restarting the loop every
                    // frame.
                    _idleLoopSoundInstance.getPlaybackState(out var state);
                    if (state != FMOD.Studio.PLAYBACK_STATE.PLAYING)
                    {
                        _idleLoopSoundInstance.start();
                    }
                }
            }
        }
    }

    #region weaponInput events

    /// <summary>
    /// Order matters: the reload check runs before the fired gate, so an empty magazine starts a
    /// reload even while a shot is pending, and each early return after fired is set clears it
    /// again.
    /// </summary>
    protected override void FireAction1()
    {
        bool spendFromMagazine = false;
        // With too few rounds in the magazine, a reload starts only if the bag reported ammo last
        // Update; the shot itself is taken from the magazine only when spendFromMagazine is set.
        if (ammoMaxInMagazine > 0)
        {
            if (_ammoCurrentInMagazine - fireAmmoConsumption < 0)
            {
                //reload from bag
                if (!_isReloading && _hasAmmo)
                {
                    Reload();
                }
            }
            else
            {
                spendFromMagazine = true;
            }
        }

        // Also returns on the frame a reload was just started above.
        if (_isReloading)
        {
            return;
        }


        if (fired)
        {
            return;
        }

        // Stays true until the fire-rate timer callback clears it through SetFired, which blocks
        // repeat shots until then.
        fired = true;
        _fireDelayAfterShotTimer = 0;

        var ammoLeft = 0;
        // Bag count truncated to int; the magazine is not included.
        ammoLeft = (int)PPRHD_player_inventory.Instance.GetResourceAmount(myAmmoType);


        // Low and empty messages fire on exact counts, 2 and at most 1; the no_ammo message and
        // animator bool only apply to weapons without a magazine.
        if (ammoLeft == 2)
        {
            PPRHD_player_feedback.Instance.DrawMessageGameplay("low_ammo", false, true, false);
        }

        if (ammoLeft == 1 || ammoLeft <= 0)
        {
            if (!infiniteAmmo && ammoMaxInMagazine <= 0)
            {
                PPRHD_player_feedback.Instance.DrawMessageGameplay("no_ammo", false, true, false);
                _animator.SetBool("HasAmmo", false); //Animation trigger 
            }
        }

        // Blocks when the bag cannot cover one shot, e.g. bag 1 and consumption 2 gives -1; only
        // weapons without a magazine and without infinite ammo stop here, and they try to switch
        // to another weapon.
        if (ammoLeft == 0 || ammoLeft - fireAmmoConsumption < 0)
        {
            if (!infiniteAmmo && ammoMaxInMagazine <= 0)
            {
                GameSounds.Instance.PlayOneShot(EmptySound, default);
                PPRHD_player_weapon_manager.Instance.TryToFindAndEquipWeaponWithAmmo();
                fired = false;
                
                return;
            }
        }

        // No infiniteAmmo check here: any weapon whose magazine count is at most 0, including
        // magazine-less ones whose count starts at ammoMaxInMagazine, stops when the bag is 0.
        if (_ammoCurrentInMagazine <= 0 && ammoLeft == 0)
        {
            PPRHD_player_feedback.Instance.DrawMessageGameplay("no_ammo", false, true, false);
            

            GameSounds.Instance.PlayOneShot(EmptySound, default);
            fired = false;
            return;
        }

        // akimbo: shot sound and combo are counted once per volley, on the leading barrel
        bool second = IsSecondBarrel;
        if (!second)
        {
            GameSounds.Instance.PlayOneShot(ShotSound, default);
            PPRHD_ComboMeter.Instance.OnWeaponUsed(myWeaponType);
        }

        // Per-barrel recoil always applies; camera recoil and shake follow the same leading-barrel
        // rule as the shot sound.
        recoil(recoilX, recoilY, recoilZ, kickBackZ);
        if (!second) TryApplyRecoilForFire1();
        if (EjectShellOnEachShot) EjectShell(Shell, Vector3.zero, shellForce);
        if (!second)
        {
            switch (_recoilShakeType)
            {
                case RecoilShakeType.bounce:
                    CameraShake.CameraShaker.Shake(new CameraShake.BounceShake(recoilShakeParamsBounce));
                    break;
                case RecoilShakeType.perlin:
                    CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(recoilShakeParamsPerlin));
                    break;
            }
        }

        // The side is captured at fire time, so a timer that ends after a side switch clears the
        // flag of the barrel that fired; the previous timer of that side is cancelled first. The
        // update callback records elapsed time only for the last shot.
        if (!fireRateDependsOnAnimation) //deprecated - dlya yui etogo ne nado
        {
            var side = ActiveSide;
            _fireRateTimer?.Cancel();
            _fireRateTimer = Timer.Register(BoostedWait(fireRate), () =>
                {
                    SetFired(side, false);
                    OnFireEnded?.Dispatch();
                }, f =>
                {
                    if (IsLastShot(side)) _fireDelayAfterShotTimer = f;
                }
            );
        }

        _animator.SetTrigger("Fire"); //Animation trigger 
        PlayMuzzle(true);
        // infiniteAmmo only skips the bag charge; the magazine is still decremented whenever
        // spendFromMagazine was set.
        if (!infiniteAmmo && ammoMaxInMagazine <= 0)
        {
            PPRHD_player_inventory.Instance.AddResourceAmount(myAmmoType, -fireAmmoConsumption);
        }

        if (spendFromMagazine)
        {
            _ammoCurrentInMagazine -= (int)fireAmmoConsumption;
        }

        // The shot is resolved after ammo is spent, then enemies are alerted at the weapon
        // position.
        FireAShot();
        NotifyNearbyEnemies(transform.position);
    }

    /// <summary>
    /// Only starts state and animation; Update finishes the reload once the timer ends.
    /// </summary>
    protected virtual void Reload()
    {
        _isReloading = true;
        _reloadTimerManual.Restart();
        _animator.SetTrigger("Reload"); //Animation trigger 
    }

    #endregion
    
    

    /// <summary>
    /// Static, so subscribers hear every instance; arguments are the weapon, ShootsLeft and whether
    /// the flash played.
    /// </summary>
    public static event System.Action<PPRHD_WPN_Shootable, bool, bool> MuzzlePlayed;

    protected void PlayMuzzle(bool withFlash = true)
    {
        if (firepointMuzzle != null) firepointMuzzle.Play();
        if (withFlash && muzzleFlash != null) muzzleFlash.Play();
        MuzzlePlayed?.Invoke(this, ShootsLeft, withFlash);
    }


    protected float _fireDelayAfterShotTimer;

    protected bool _hasAmmo;

    /// <summary>
    /// A handler returns true to replace both the ejection point and the viewer position used for
    /// shells.
    /// </summary>
    public delegate bool ShellPointSource(PPRHD_WPN_Shootable gun, bool left, out Transform point, out Vector3 viewer);
    public static ShellPointSource ThirdPersonShellPoint;

    public void EjectShell(GameObject shellToEject, Vector3 offset, float force = 10f)
    {
        EjectShell(ShellEjectionPoint, shellToEject, offset, force);
    }

    /// <summary>
    /// With double barrel, the shell point of the side that owns the given transform is used;
    /// otherwise the current ejection point.
    /// </summary>
    public void EjectShellFrom(Transform from, GameObject shellToEject, Vector3 offset, float force = 10f)
    {
        EjectShell(IsDoubleBarrel ? SideOf(from).ShellPoint : ShellEjectionPoint, shellToEject, offset, force);
    }

    /// <summary>
    /// The left flag is decided against the original point, before any third-person override; the
    /// ejection axis is the point's forward in world space.
    /// </summary>
    private void EjectShell(Transform point, GameObject shellToEject, Vector3 offset, float force)
    {
        if (!point) return;
        var viewer = CameraTransform.position;
        bool left = IsDoubleBarrel && point == LeftSide.ShellPoint;
        if (ThirdPersonShellPoint != null && ThirdPersonShellPoint(this, left, out var thirdPoint, out var alive))
        {
            point = thirdPoint;
            viewer = alive;
        }
        var up = point.TransformVector(Vector3.forward).normalized;
        // With a particle emitter the shell prefab is never spawned; shells inherit the player's
        // velocity either way.
        if (_shellParticles)
        {
            _shellParticles.Eject(point.position + offset, up, player.rb.linearVelocity, viewer);

            return;
        }

        // Pooled rigidbody path: the shell's right axis faces the ejection axis, gets a 0.1 random
        // jitter, an impulse, and an opposite torque, then is registered with the gore manager for
        // counting and cleanup.
        var shell = Pool.Instance.Spawn(shellToEject, point.position + offset, point.rotation);
        shell.transform.right = up;
        var shellRb = shell.GetComponent<Rigidbody>();

        shellRb.maxAngularVelocity = 20;
        shellRb.linearVelocity = player.rb.linearVelocity;
        var forceDir = up + RandomUtil.NextDirectionV3() * .1f;

        shellRb.AddForce(forceDir * force, ForceMode.Impulse);
        shellRb.AddTorque(forceDir * (force * -1), ForceMode.Impulse);

        var goreObj = shell.GetComponent<PPRHD_GoreObject>();
        PPRHD_GoreManager.Instance.CountGoreObject(goreObj);
        PPRHD_GoreManager.Instance.CleanUp(goreObj);
    }

    protected void NotifyNearbyEnemies(Vector3 position, Vector3 normal = default)
    {
        MELDEVO_AI_Sensor.NotifyNearbySensors(position, _aiAlarmingSoundRadius, normal);
    }

    /// <summary>
    /// The stray offset is taken once and shared by every pellet; the summed direction is not
    /// normalized, so its length is slightly above 1.
    /// </summary>
    protected virtual void FireAShot()
    {
        float spread = fireSpreadAmount * SpreadScale;
        var strayOffset = DoubleBarrelStray();
        for (int i = 0; i < shotsAmount; i++)
        {
            //apply the spread (aim inaccuracy)
            float x = UnityEngine.Random.Range(-spread * fireSpreadAmountMpX, spread * fireSpreadAmountMpX);
            float y = UnityEngine.Random.Range(-spread, spread);
            Vector3 spread_dir = new Vector3(x, y);
            if (shotsAmount > 1 && i == 0)
            {
                spread_dir = Vector3.zero;
            }

            Vector3 direction = CameraTransform.forward + CameraTransform.TransformDirection(spread_dir + strayOffset);
            var position = CameraTransform.position;

            if (projectile != null)
            {
                SpawnProjectile(direction, null);
                continue;
            }

            // A hitscan miss spawns no tracer, because SpawnDecalAndMuzzle only runs on a hit.
            if (TryRaycast(position, direction, out var raycastHit))
            {
                HitscanDamage(raycastHit);
                SpawnDecalAndMuzzle(direction, raycastHit);
            }
        }
    }

    /// <summary>
    /// Two stages: a wide cast on the aim-help mask finds a target, the direction is re-aimed at
    /// that point, then a 0.01 cast on whatToCollide decides the hit; both reach 1000 units, and
    /// the result can be false even when the first cast hit.
    /// </summary>
    protected bool TryRaycast(Vector3 position, Vector3 direction, out RaycastHit raycastHit, float? customAimHelpRadius = null)
    {
        RaycastHit tmpRaycastHit;
        
        if(EasyRaycastVisualizer3D.SphereCast(position, customAimHelpRadius ?? aimHelpRadius, direction, out tmpRaycastHit, 1000, whatToCollideAimHelp))
        {
            direction = (PPRHD_static_tools.GetDirectionAtoB(position, tmpRaycastHit.point)).normalized;

            if (EasyRaycastVisualizer3D.SphereCast(position, 0.01f, direction, out raycastHit, 1000, whatToCollide))
            {
                return true;
            }
        }
        else
        {
            if (EasyRaycastVisualizer3D.SphereCast(position, 0.01f, direction, out raycastHit, 1000, whatToCollide))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The status effect applies to any hit with a status manager, with or without health.
    /// Multipliers stack, e.g. 5 damage becomes 20 for Hp1, 30 with an overworlder multiplier of
    /// 1.5, and 60 with a buff of 2; the kill shake checks the raw damageAmount.
    /// </summary>
    protected virtual PPRHD_Damage HitscanDamage(RaycastHit raycastHit, PPRHD_damage_type damageType = PPRHD_damage_type.HighImpactForce)
    {
        if(raycastHit.collider == null)
        {
            return null;
        }

        PPRHD_Health_Base healthScriptOfEnemy;
        raycastHit.collider.TryGetComponentInParent(out healthScriptOfEnemy);

        if (StatusEffectOnHit != null && raycastHit.collider.TryGetComponentInParent(out MELDEVO_StatusEffectManager statusEffectManager))
        {
            statusEffectManager.AddStatusEffect(StatusEffectOnHit);
        }

        PPRHD_Damage damage = null;
        if (healthScriptOfEnemy)
        {
            if (!healthScriptOfEnemy.Immortal)
            {
                if (healthScriptOfEnemy.HealthAmount - damageAmount <= 0)
                {
                    PPRHD_player_feedback.Instance.ShakeSmall(healthScriptOfEnemy.transform.position);
                }
            
                PPRHD_player_feedback.Instance.show_hitmarker();
            }

            // HitDirection is the reversed surface normal, not the shot direction; an unset damage
            // type falls back to myDamageType.
            damage = new PPRHD_Damage
            {
                DamageAmount = damageAmount, HitPosition = raycastHit.point, HitDirection = raycastHit.normal * -1,
                HitForce = forceAmount, Attacker = PPRHD_player_locomotion_rb.Instance.gameObject,
                DamageType = damageType == PPRHD_damage_type.unset ? myDamageType : damageType,
                HitCollider = raycastHit.collider, UsedWeapon = this
            };

            if (_gameProfile.CurrentCharacter == Characters.CharacterType.Hp1)
            {
                damage.DamageAmount *= 4f;
            }

            if (PPRHD_Game.OverworlderHealDamageActive)
            {
                damage.DamageAmount *= PPRHD_Game.OverworlderDamageMp;
            }

            damage.DamageAmount *= PlayerBuffs.DamageMultiplier;

            // Pinning needs a custom decal and a pinnable AI corpse; PinDirection is set before
            // Damage so the health code receives it, and the decal is stuck afterwards so death
            // and corpse state are known.
            var pinTarget = customHitDecal ? healthScriptOfEnemy as PPRHD_AI_Health : null;
            if (pinTarget && !pinTarget.pinnableCorpse) pinTarget = null;
            if (pinTarget)
            {
                damage.PinDirection = (raycastHit.point - CameraTransform.position).normalized;
                damage.PinClip = customHitDecal;
            }
            healthScriptOfEnemy.Damage(damage);
            if (pinTarget) StickHitDecal(pinTarget, damage, raycastHit);
        }

        //apliing physics to objects
        if (!healthScriptOfEnemy && raycastHit.collider.TryGetComponentInParent(out Rigidbody rb))
        {
            rb.linearVelocity = Vector3.zero;
            rb.AddForceAtPosition(Vector3.up * (UnityEngine.Random.Range(2f, 3f)), raycastHit.point, ForceMode.Impulse);
        }

        if (raycastHit.collider != null && raycastHit.collider.GetComponentInParent<IAgent>() != null)
        {
            OnPlayerHitAI?.Dispatch();
        }

        if (raycastHit.collider != null && raycastHit.collider.TryGetComponentInParent(out PPRHD_MovableWall movableWall))
        {
            movableWall.OnBeingShot?.Dispatch();
        }

        if (damage != null && damage.RicochetArmor) Ricochet(raycastHit.point, damage.RicochetArmor, damageType);

        return damage;
    }

    /// <summary>
    /// Current ricochet depth, shared across the nested HitscanDamage and Ricochet calls.
    /// </summary>
    int _ricochetBounces;

    /// <summary>
    /// Each nested bounce increments the counter and the finally block undoes it, so a chain stops
    /// at 3 and the counter returns to 0 afterwards, even after an exception. A miss builds a hit
    /// with no collider, so HitscanDamage returns null and only a 1000-unit tracer from origin is
    /// drawn.
    /// </summary>
    void Ricochet(Vector3 origin, Armor armor, PPRHD_damage_type damageType)
    {
        const int MaxRicochetBounces = 3;
        if (_ricochetBounces >= MaxRicochetBounces) return;
        RaycastHit scan;
        var direction = armor.GetRicochetDirection(CameraTransform.position);
        if (!MELDEVO_Ricochet.Raycast(origin, ref direction, whatToCollideAimHelp, whatToCollide, armor.transform, out scan))
        {
            scan = new RaycastHit { point = origin, normal = -direction };
        }
        _ricochetBounces++;
        try
        {
            HitscanDamage(scan, damageType);
            SpawnDecalAndMuzzle(direction, scan, origin);
        }
        finally
        {
            _ricochetBounces--;
        }
    }

    /// <summary>
    /// Aims from the fire point at the camera ray's hit, or 100 units along the direction, then
    /// adds the direction once more; the status effect only overrides the projectile's own when one
    /// is assigned here.
    /// </summary>
    protected virtual PPRHD_PRJ_base SpawnProjectile(Vector3 direction, GameObject customProjectile = null)
    {
        Vector3 target;
        if (PPRHD_raycasting_tools.Instance.TryHitSomethingFromCamera(out var raycastHit, direction))
        {
            target = raycastHit.point - firePoint.transform.position;
        }
        else
        {
            target = CameraTransform.position + direction * 100 - firePoint.transform.position;
        }

        target += direction;
        GameObject proj;
        if (customProjectile == null)
            proj = Instantiate(projectile, firePoint.transform.position,
                Quaternion.LookRotation(target));
        else
        {
            proj = Instantiate(customProjectile, firePoint.transform.position, Quaternion.LookRotation(target));
        }

        var projScript = proj.GetComponent<PPRHD_PRJ_base>();
        projScript.DistanceFromStartPointToUnhide = distanceToUnhideProjectile;
        projScript.damageAmount = damageAmount;
        projScript.forceAmount = forceAmount;
        projScript.speed = projectileSpeed;
        projScript.owner = player.gameObject;
        projScript.DamageType = myDamageType; // передаём тип урона
        projScript.weaponFiredMe = this;
        if (StatusEffectOnHit != null)
            projScript.StatusEffectToApplyOnCollision = StatusEffectOnHit;
        projScript.canBeCritical = CanBeCritical();
        return projScript;
    }

    /// <summary>
    /// Projectiles reflect themselves; hitscan is re-cast from the hit point, and a miss uses a
    /// synthetic hit with no collider. Either way only visuals are spawned here, not damage.
    /// </summary>
    public override void OnReflected(PPRHD_Damage damage, Vector3 direction, PPRHD_Health_Base health)
    {
        var origin = damage.HitPosition;
        if (damage.UsedProjectile != null)
        {
            damage.UsedProjectile.Reflect(direction);
            return;
        }

        if (TryRaycast(origin, direction, out var raycastHit))
        {
            OnHitScanReflected(origin, direction, raycastHit);
        }
        else
        {
            raycastHit = new RaycastHit() { point = origin, normal = damage.HitDirection };
            OnHitScanReflected(origin, direction, raycastHit);
        }
    }

    protected virtual void OnHitScanReflected(Vector3 position, Vector3 direction, RaycastHit raycastHit)
    {
        SpawnDecalAndMuzzle(direction, raycastHit, position);
    }

    protected virtual bool CanBeCritical()
    {
        return false;
    }

    /// <summary>
    /// Enemies are alerted at the impact point. Ricochet and reflection pass their origin so the
    /// tracer starts there instead of at the fire point.
    /// </summary>
    protected void SpawnDecalAndMuzzle(Vector3 direction, RaycastHit raycastHit, Vector3? firePointPosition = null)
    {
        GameObject trace = PPRHD_VFX_tools.Data.BulletTrace;
        GameObject hit = PPRHD_VFX_tools.Data.PariclesMuzzleHit;
        if (customTracer) trace = customTracer;
        if (customHitParticles) hit = customHitParticles;

        NotifyNearbyEnemies(raycastHit.point, raycastHit.normal);

        firePointPosition ??= firePoint.position;

        if (raycastHit.collider == null)
        {
            if (IsHasTracer)
            {
                PPRHD_VFX_tools.SpawnTracer(firePointPosition.Value, firePointPosition.Value + direction * 1000, trace);
            }

            return;
        }


        //----------------

        if (IsHasTracer)
        {
            //tracer line
            PPRHD_VFX_tools.SpawnTracer(firePointPosition.Value, raycastHit.point, trace);
        }

        // Only hits tagged geo get impact and paper particles plus a decal; anything else gets
        // particles chosen from a throwaway damage object and no decal.
        if (raycastHit.collider.CompareTag("geo"))
        {
            //not hit something valuable 
            PPRHD_VFX_tools.SpawnParticles(hit, raycastHit);
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesPaperHit, raycastHit);
            PrintHitDecal(direction, raycastHit);
        }
        else
        {
            var health = raycastHit.collider.GetComponentInParent<PPRHD_Health_Base>();
            PPRHD_VFX_tools.SpawnParticlesAuto(
                new PPRHD_Damage(damageAmount, raycastHit.point, raycastHit.normal, forceAmount, player.gameObject,
                    null, false, myDamageType), health as PPRHD_Entity_Health);

            //some damaged or enemy
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.PariclesMuzzleHit_Damaged, raycastHit);
        }
    }

    /// <summary>
    /// The Slerp weight picks the facing: 0 follows the surface normal, 1 faces back along the
    /// shot, 0.5 lies halfway.
    /// </summary>
    private void PrintHitDecal(Vector3 direction, RaycastHit raycastHit)
    {
        if (!customHitDecal)
        {
            PPRHD_VFX_tools.PrintDecal(PPRHD_VFX_tools.Data.BulletHitDecal, raycastHit.point, raycastHit.normal);
            return;
        }

        // driver of the print is the shot direction: the stationery sits pointing along it,
        // so a paperclip ends up following the bullet
        var pointing = Vector3.Slerp(raycastHit.normal, -direction.normalized, customHitDecalShotAlign);
        PPRHD_VFX_tools.PrintDecal(customHitDecal, raycastHit.point, pointing);
    }

    /// <summary>
    /// Skipped for ignored damage; a living enemy carries the decal itself, a dead one passes it to
    /// its spawned corpse unless that corpse has a PPRHD_CorpsePin, and otherwise nothing is stuck.
    /// </summary>
    void StickHitDecal(PPRHD_AI_Health enemy, PPRHD_Damage damage, RaycastHit raycastHit)
    {
        if (damage.IsIgnored) return;
        Transform vessel;
        if (!enemy.IsDead) vessel = enemy.transform;
        else if (damage.SpawnedCorpse && !damage.SpawnedCorpse.TryGetComponent(out PPRHD_CorpsePin _)) vessel = damage.SpawnedCorpse.transform;
        else return;

        var pinDir = damage.PinDirection;
        // Snapping gives the point on the body and its normal, which replace the raw hit point and
        // normal for placement.
        MELDEVO_StuckClips.TrySnapToBody(vessel, raycastHit.point, pinDir, out var snapped, out var bodyNormal);
        // sniper look: the face turns toward the shot, not the flicked-off hit normal
        var pointing = Vector3.Slerp(bodyNormal, -pinDir, customHitDecalShotAlign);
        MELDEVO_StuckClips.Stick(PPRHD_VFX_tools.PrintDecal(customHitDecal, snapped, pointing), vessel);
    }
}
