using System;
using System.Collections.Generic;
using Sigtrap.Relays;
using UnityEngine;
using UnityTimer;
using Controls;
using Configs;
using FMODUnity;
using Zenject;
using DALDELOR.Scripts.ToolsEngine;
using Characters.Stats;
using UniRx;

using FMOD.Studio;
using Gameplay;
using Inventory;
using Localization;
using Player;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.UI;
using DALDELOR.Scripts.Weapons;
using Random = UnityEngine.Random;

public class PPRHD_WPN_Base : BaseBehaviour, IConfig
{
    [Inject] IPlayerCamera _playerCamera;

    [SerializeField] Sprite _sprite;
        
    //Weapon Details
    public bool WeaponIsHeavy;
    public Transform firePoint;
    public int slotNumber = -1;
    //extra
    [SerializeField]
    public bool singleShot = true;
    [SerializeField]
    protected bool singleShot2 = true;

    public bool hasCrossHair = true;
    public int crossHairDistance = 25;

    public PPRHD_weapon_type myWeaponType;
    public PPRHD_damage_type myDamageType;
    public PPRHD_ResourceType myAmmoType;
    public bool infiniteAmmo;
    public string name;

    public bool disableSwitchingOnEquip = false;

    List<Transform> alreadyFiredShots = new();

    public Relay OnFireEnded = new Relay();

    public static Relay OnPlayerHitAI = new Relay();

    [Inject]
    protected Controls.IInput Input { get; private set; }
        
    protected Animator _animator;

    /// <summary>The side that is firing now; the right one unless a shot picked another.</summary>
    protected Side ActiveSide => _side ?? _right;

    protected Side RightSide => _right;

    protected Side LeftSide => _left;

    /// <summary>Whether the shot being fired is the Fire2 one.</summary>
    public bool ShootsAlt => _altFire;

    /// <summary>Sides in this gun: just the right, plus a left one while doubled.</summary>
    public bool IsDoubleBarrel => _left != null;

    /// <summary>Set while a shot aimed at the left barrel is firing.</summary>
    public bool ShootsLeft => _left != null && ActiveSide == _left;

    /// <summary>Whether this gun can be akimboed at all.</summary>
    protected virtual bool CanDoubleBarrel => false;

    /// <summary>Seconds that must pass between shots of the two barrels. 0 fires at once.</summary>
    protected virtual float DoubleBarrelGap(bool held) => 0f;

    /// <summary>Whether one shot fires both barrels together.</summary>
    protected virtual bool DoubleBarrelVolley => false;

    protected virtual bool HasAmmoForSecondBarrel => true;

    /// <summary>Whether the gun being fired now is the second barrel of an akimbo volley.</summary>
    protected bool IsSecondBarrel => _secondBarrel;

    /// <summary>Set while a volley fires both barrels.</summary>
    public bool ShootsVolley => _volley;

    /// <summary>The animator of the barrel that is not firing.</summary>
    protected Animator OtherGunAnimator => _left != null ? (ActiveSide == _left ? _right.Animator : _left.Animator) : null;

    /// <summary>The spread scale while doubled; 1 on a single barrel.</summary>
    protected float SpreadScale => _left != null ? Akimbo.SpreadScale : 1f;

    float RecoilScale => _left != null ? Akimbo.RecoilScale : 1f;

    /// <summary>A small random stray for doubled shots; zero on a single barrel.</summary>
    protected Vector3 DoubleBarrelStray() => _left == null ? Vector3.zero : (Vector3)(UnityEngine.Random.insideUnitCircle * Mathf.Tan(Akimbo.Stray * Mathf.Deg2Rad));

    /// <summary>Every shot goes through this. A fresh shot is counted for the side that fired it.</summary>
    protected void SetFired(Side side, bool value)
    {
        // Only a change from not fired to fired counts. Setting it true again while a shot is
        // still open does not count twice.
        if (value && !side.Fired)
        {
            CountShot(side);
        }
        side.Fired = value;
    }

    /// <summary>Counts a shot and remembers the side and the time it fired.</summary>
    protected void CountShot(Side side)
    {
        ShotCount++;
        _lastShotSide = side;
        // Unscaled time, so the barrel gap is unaffected by slow motion or pause.
        _lastShotTime = Time.unscaledTime;
    }

    /// <summary>How many shots have been fired, both sides of an akimbo together.</summary>
    public int ShotCount { get; private set; }

    protected bool LeftDrawn => _left != null && _leftDrawn;

    /// <summary>Whether the given side fired the last shot.</summary>
    protected bool IsLastShot(Side side) => (_lastShotSide ?? _right) == side;

    /// <summary>Called right after the left barrel's gun is built.</summary>
    protected virtual void OnMirrorCreated(Side left) { }

    /// <summary>Called before the left barrel's gun is thrown away.</summary>
    protected virtual void OnMirrorRemoved(Side left) { }

    /// <summary>Re-reads a side's parts from the gun.</summary>
    protected virtual void ReadSideParts(Side side) { }

    /// <summary>Hands a side's parts to the gun.</summary>
    protected virtual void ApplySideParts(Side side) { }

    /// <summary>Which barrel just fired, by the part that sent the shot.</summary>
    protected Side SideOf(Transform part) => _left != null && part != null && part.IsChildOf(_left.Root) ? _left : _right;

    Side _left;
    Side _side;
    Side _lastShotSide;
    readonly Side _right = new Side();
    /// <summary>
    /// Starts at negative infinity so the very first shot always passes the barrel gap check.
    /// </summary>
    float _lastShotTime = float.NegativeInfinity;
    Transform _mirror;
    bool _secondBarrel;
    bool _volley;

    protected UnityEngine.Transform CameraTransform => _playerCamera.Transform;

    public bool fired
    {
        get => ActiveSide.Fired;
        set => SetFired(ActiveSide, value);
    }
    
    /// <summary>The weapon type's game key, parsed once from its name.</summary>
    GameKey? _gameKey;

    public GameKey HotKey
    {
        get
        {
            if (_gameKey.HasValue)
                return _gameKey.Value;

            // A weapon type with no GameKey of the same name maps to the default key; that result
            // is cached as well.
            var key = Enum.TryParse(myWeaponType.ToString(), out GameKey parsed) ? parsed : default;
            _gameKey = key;
            return key;
        }
    }

    [HeaderAttribute("Combo")]
    protected bool _isReloading = false;
    GameKey _hotKey;

    public Inventory.IGameResource Ammo => Characters.Character.Current.Inventory.Get(myAmmoType, true);

    object IConfig.Type => myWeaponType;

    public Sprite Sprite => _sprite;

    public string Localized => myWeaponType.Localized();

    public string LocalizedDescription => myWeaponType.LocalizedDescription();

    public bool IsEnabled => enabled;

    public virtual void CustomSetFiredFalse()
    {
        SetFired(_right, false);
        if (_left != null) SetFired(_left, false);
        OnFireEnded?.Dispatch();
    }

    /// <summary>Closes the shot off on the barrel that fired it.</summary>
    public void CustomSetFiredFalse(Transform from)
    {
        if (_left == null)
        {
            CustomSetFiredFalse();
            return;
        }
        // A part under the left root closes the left barrel. Any other part, or null, closes the
        // right.
        SetFired(SideOf(from), false);
        OnFireEnded?.Dispatch();
    }

    // Toggle Vars //////////

    /// <summary>The akimbo toggle.</summary>
    public UniRx.IReadOnlyReactiveProperty<bool> DoubleBarrelOn => _doubleBarrelOn;
    readonly UniRx.ReactiveProperty<bool> _doubleBarrelOn = new UniRx.ReactiveProperty<bool>();

    /// <summary>Whether akimbo is unlocked for this gun.</summary>
    public bool SupportsDoubleBarrel => CanDoubleBarrel && Characters.Stats.StatExtensions.IsAkimboUnlocked(myWeaponType);

    /// <summary>True while akimbo is on, whatever switches it on.</summary>
    public bool WantsDoubleBarrel => CanDoubleBarrel && (_doubleBarrelOn.Value || Gameplay.PlayerBuffs.AkimboAll);

    /// <summary>
    /// Stored as false when akimbo is not unlocked, whatever is asked.
    /// </summary>
    public void SetDoubleBarrel(bool on) => _doubleBarrelOn.Value = on && SupportsDoubleBarrel;

    /// <summary>This weapon type's akimbo settings.</summary>
    protected PPRHD_AkimboConfig.Settings Akimbo => PPRHD_AkimboConfig.For(myWeaponType);
    bool _leftDrawn = true;
    float _leftDrawAt;
    bool _leftEquipSound;
    Vector3 _leftEquipOffset;
    bool _leftAtOnce;
    
    [FMODUnity.EventRef] public string equipSound;
    [FMODUnity.EventRef] public string idleLoopSound;
    protected FMOD.Studio.EventInstance _idleLoopSoundInstance;
    
    //states
    public bool canBeFired = false;
    public bool IsEquiped = false;
    public PPRHD_WPN_State currentState = PPRHD_WPN_State.idle;
    
    public Relay OnEquiped = new();
    public Relay OnHidden = new();
    
    //gun alignments
    public float snappiness = 50f; //50
    public float returnAmount = 8f; //8
    float equipSpeed = 15f;

    protected PPRHD_player_locomotion_rb player;
    
    public Vector3 initialGunPosition;                          // position of weapon after recoil
    Vector3 equipOffset;
    PPRHD_FPWeaponModel _model;
    bool _modelSearched;
    /// <summary>The model's spin turns; 0 without a model.</summary>
    public float SpinTurns => Model != null ? Model.SpinTurns : 0f;
    /// <summary>How the other barrel's model turns. The two can be mid spin at once.</summary>
    public float LeftSpinTurns => _left != null && _left.Model != null ? _left.Model.SpinTurns : 0f;
    int _equipSpinTurns;
    /// <summary>
    /// How many times the model spins as the weapon is equipped while the
    /// third person view is active; 0 otherwise.
    /// </summary>
    int ThirdPersonEquipSpinTurns()
    {
        var camera = Singleton<PPRHD_player_camera>.Instance;
        var view = camera != null ? camera.ThirdPerson : null;
        return view != null && view.IsActive ? view.EquipSpinTurns(myWeaponType, WantsDoubleBarrel) : 0;
    }

    void PlayEquipSpins()
    {
        var model = Model;
        if (model != null) model.PlayEquipSpin(_left != null, _equipSpinTurns);
        if (_left != null && _left.Model != null) _left.Model.PlayEquipSpin(true, _equipSpinTurns);
    }
    void STATE_Equip_Start()
    {
        canBeFired = false;
        // When the model plays the equip itself the gun needs no offset;
        // otherwise it rises from a short way below.
        var model = Model;
        // PlayEquip returning true means the model animates the draw itself, so no rising offset
        // is added.
        equipOffset = model != null && model.PlayEquip(false) ? Vector3.zero : Vector3.down * 0.5f;
        _leftEquipSound = false;
        _leftAtOnce = false;
        if (_left != null) HoldLeftDraw();
        _equipSpinTurns = ThirdPersonEquipSpinTurns();
        PlayEquipSpins();
        PlaceGuns();
    }
    void STATE_Equip_Update()
    {
        
    }
    void STATE_Equip_End()
    {
        canBeFired = true;
    }
    
    // STATE MACHINE /////
    void StateHandler()
    {
        switch (currentState)
        {
            case PPRHD_WPN_State.idle:
                canBeFired = true;
                break;
            case PPRHD_WPN_State.equip:
                STATE_Equip_Update();
                break;
        }
    }
    void SwitchState(PPRHD_WPN_State state)
    {
        // The old state ends before the new one starts, and currentState changes last, because
        // EndStates reads the old value.
        EndStates(state);
        StartStates(state);
        currentState = state;
    }
    void EndStates(PPRHD_WPN_State state)
    {
        switch (currentState)
        {
            case PPRHD_WPN_State.idle:
                break;
            case PPRHD_WPN_State.equip:
                STATE_Equip_End();
                break;
        }
    }
    void StartStates(PPRHD_WPN_State state)
    {
        switch (state)
        {
            case PPRHD_WPN_State.idle:
                break;
            case PPRHD_WPN_State.equip:
                STATE_Equip_Start();
                break;
        }
    }
    
    bool _started;
    const float IdlePhaseGap = 0.4f;
    const float IdlePhaseJump = 0.1f;
    const float IdlePhaseBlend = 0.4f;
    const float IdlePhaseSpeed = 0.15f;
    static readonly Vector3 LeftWaitOffset = Vector3.down;
    static readonly int IdleTag = Animator.StringToHash("Idle");

    PPRHD_FPWeaponModel Model
    {
        get
        {
            if (!_modelSearched)
            {
                // Searches inactive children too, and caches a missing model as well, so the
                // search runs only once.
                _model = GetComponentInChildren<PPRHD_FPWeaponModel>(true);
                _modelSearched = true;
            }
            return _model;
        }
    }

    protected virtual void Awake()
    {
        player = Singleton<PPRHD_player_locomotion_rb>.Instance;

        OnEquiped.AddListener(() =>
        {
            IsEquiped = true;
            UpdateDoubleBarrel();
            SwitchState(PPRHD_WPN_State.equip);
            // Equip turns to idle after IdlePhaseJump seconds; idle then allows firing every
            // frame.
            Timer.Register(IdlePhaseJump, () => SwitchState(PPRHD_WPN_State.idle));
        }, false);
        OnHidden.AddListener(() =>
        {
            IsEquiped = false;
        }, false);

        if (idleLoopSound != "")
        {
            _idleLoopSoundInstance = GameSounds.Instance.CreateInstance(idleLoopSound);
        }
    }

    protected virtual void Start()
    {
        this.Cache(out _animator, true, true);

        _started = true;
    }
    protected virtual void OnEnable()
    {
        _idleLoopSoundInstance.start();
    }

    void FireKeyDownTrue(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext) => fireKeyDown  = true;
    void FireKeyDownFalse(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext) => fireKeyDown  = false;
    protected bool fireKeyDown = false;
    
    protected virtual void Update()
    {
        // The mirror is built or removed before the left gun is updated, so UpdateLeftGun never
        // sees a half-made pair.
        UpdateDoubleBarrel();
        UpdateLeftGun();
        UpdateShotClipSpeed();
        StateHandler();

        if (!Input.CameraEnabled)
            return;

        // Only the weapon the manager has equipped sways and auto-fires; the others still run the
        // state machine.
        if (Singleton<PPRHD_player_weapon_manager>.Instance.EquippedWeapon != this)
            return;

        AnimatedProceduralSway();

        // Held fire only repeats on guns that are not singleShot, and goes through the barrel gap
        // with held set.
        if (fireKeyDown && !singleShot)
            TryFireNoContext(held: true);
    }
    bool _altFire;
    /// <summary>Fire1 and Fire2 read through this weapon's own bindings.</summary>
    public virtual void UpdateInput()
    {
        if (Input.GetKeyDown(GameKey.FirePrimary)) TryFire();
        if (Input.GetKeyDown(GameKey.FireSecondary)) TryFire2();

        // Holding Fire2 cancels held Fire1, so both buttons together never auto-fire the primary.
        fireKeyDown = Input.GetKey(GameKey.FirePrimary) && !Input.GetKey(GameKey.FireSecondary);
    }
    public virtual void ResetInput()
    {
        fireKeyDown = false;
    }
    // FUNCTIONS /////
    public virtual void OnReflected(PPRHD_Damage damage, Vector3 direction, PPRHD_Health_Base health) { }
    
    // trying shooting weapon (player when he press mouse down) 
    protected void TryFire() => TryFireNoContext(held: false);

    void TryFireNoContext(bool held)
    {
        if (!canBeFired)
            return;

        // A volley skips PickSide and with it the barrel gap.
        if (_left != null && _leftDrawn && DoubleBarrelVolley)
        {
            FireVolley();
            return;
        }

        if (!PickSide(held))
            return;

        FireAction1();
    }

    void FireVolley()
    {
        // A volley starts only when both barrels are free.
        if (_right.Fired || _left.Fired)
            return;

        _volley = true;
        try
        {
            UseSide(_right);
            FireAction1();
            // The left barrel fires only if the right shot actually went out and there is ammo
            // left for a second one.
            if (!_right.Fired || !HasAmmoForSecondBarrel)
                return;

            UseSide(_left);
            _secondBarrel = true;
            FireAction1();
        }
        finally
        {
            // Cleared in finally so a throwing FireAction1 cannot leave later shots flagged as
            // volley or second barrel.
            _secondBarrel = false;
            _volley = false;
        }
    }

    /// <summary>Picks the barrel for the next shot; false when none may fire now.</summary>
    bool PickSide(bool held)
    {
        if (_left == null)
            return true;

        // While the left barrel is still being drawn, only the right may fire, and only once its
        // last shot has closed.
        if (!_leftDrawn)
        {
            if (_right.Fired)
                return false;

            UseSide(_right);
            return true;
        }

        // Barrels alternate: the side that did not fire last goes next, or the other one if it is
        // still busy. With a gap of 0.1 s, a shot at 2.00 blocks every try until 2.10.
        var side = _lastShotSide == _left ? _right : _left;
        if (side.Fired)
            side = side == _left ? _right : _left;

        if (side.Fired || Time.unscaledTime - _lastShotTime < DoubleBarrelGap(held))
            return false;

        UseSide(side);
        return true;
    }

    void UseSide(Side side)
    {
        _side = side;
        _animator = side.Animator;
        firePoint = side.FirePoint;
        ApplySideParts(side);
    }

    /// <summary>
    /// Fires the secondary action.
    /// </summary>
    protected void TryFire2()
    {
        if (!canBeFired)
            return;

        if (!PickSide(held: false))
            return;
        
        if (singleShot2)
        {
            // With singleShot2, fireKeyDown works as a latch: the alt shot fires only if it is
            // clear, then sets it. UpdateInput rewrites it from the keys on its next call.
            if (!fireKeyDown)
            {
                fireKeyDown = true;
                FireAlt();
            }
        }
        else
        {
            FireAlt();
        }
    }
    void FireAlt()
    {
        _altFire = true;
        try
        {
            FireAction2();
        }
        finally
        {
            _altFire = false;
        }
    }
    public bool ShootsStream => _streaming;
    bool _streaming;
    // Firing each projectile
    protected virtual void FireAction1()
    {
        // Recoil is applied only when the active barrel has no open shot.
        if (!fired)
        {
            TryApplyRecoilForFire1();
        }
    }
    
    protected enum RecoilShakeType
    {
        bounce,
        perlin,
    }
    [SerializeField] public WeaponRecoilConfig _fire1RecoilConfig;

    protected void TryApplyRecoilForFire1()
    {
        _playerCamera.Recoil.OnFire(_fire1RecoilConfig, RecoilScale);
    }
    [SerializeField] bool _useCustomRecoilForFire2;
    [SerializeField] WeaponRecoilConfig _fire2RecoilConfig;
    // Firing each secondary projectile
    protected virtual void FireAction2()
    {
    }

    protected void TryApplyRecoilForFire2()
    {
        // Fire2 shares the Fire1 recoil unless a custom config is switched on.
        var config = _useCustomRecoilForFire2 ? _fire2RecoilConfig : _fire1RecoilConfig;

        _playerCamera.Recoil.OnFire(config, RecoilScale);
    }

    protected void TryApplyStreamRecoil()
    {
        // ShootsStream is true only during this recoil call.
        _streaming = true;
        try
        {
            TryApplyRecoilForFire2();
        }
        finally
        {
            _streaming = false;
        }
    }

    protected void AnimatedProceduralSway()
    {
        Sway(_right);
        if (_left != null) Sway(_left);
        equipOffset = Vector3.Lerp(equipOffset, Vector3.zero, Time.unscaledDeltaTime * equipSpeed);
        // Held back until it rises, so the gun carries both barrels as one
        // rise instead of the left one waiting above the right.
        if (_leftDrawn)
            _leftEquipOffset = Vector3.Lerp(_leftEquipOffset, Vector3.zero, Time.unscaledDeltaTime * equipSpeed);
        PlaceGuns();
    }
    protected void recoil(float recoilX, float recoilY, float recoilZ, float kickBackZ)
    {
        var side = ActiveSide;
        side.TargetPosition -= new Vector3(0, 0, kickBackZ);
        // Pitch kick is always the given value; yaw and roll are random within ± their amounts.
        side.TargetRotation += new Vector3(recoilX, UnityEngine.Random.Range(-recoilY, recoilY), UnityEngine.Random.Range(-recoilZ, recoilZ));
    }
    void Sway(Side side)
    {
        // Target eases back to rest and the current pose chases it. With returnAmount 8 at 60 fps
        // the target closes about 13% of the way each frame.
        side.TargetRotation = Vector3.Lerp(side.TargetRotation, Vector3.zero, Time.unscaledDeltaTime * returnAmount);
        side.CurrentRotation = Vector3.Slerp(side.CurrentRotation, side.TargetRotation, Time.fixedDeltaTime * snappiness);

        side.TargetPosition = Vector3.Lerp(side.TargetPosition, initialGunPosition, Time.unscaledDeltaTime * returnAmount);
        side.CurrentPosition = Vector3.Lerp(side.CurrentPosition, side.TargetPosition, Time.fixedDeltaTime * snappiness);
    }
    void PlaceGuns()
    {
        var root = transform;
        root.localRotation = Quaternion.Euler(_right.CurrentRotation);
        root.localPosition = _right.CurrentPosition + equipOffset;

        if (_left == null) return;

        // The mirror undoes the right barrel's pose, so the left barrel
        // sits and turns on its own values.
        var inverse = Quaternion.Inverse(root.localRotation);
        // Inverting the root's local pose puts "Left" back in the root's parent space, so the left
        // barrel's own recoil and sway are not stacked on the right's.
        _mirror.localRotation = inverse;
        _mirror.localPosition = inverse * -root.localPosition;
        _left.Root.localRotation = Quaternion.Euler(_left.CurrentRotation);
        _left.Root.localPosition = _left.CurrentPosition + _leftEquipOffset;
    }
    
    
    public void ManualForceFpsPosition()
    {
        _right.CurrentPosition = _right.TargetPosition;
        if (_left != null) _left.CurrentPosition = _left.TargetPosition;
        equipOffset = Vector3.zero;
        _leftDrawn = true;
        _leftEquipOffset = Vector3.zero;
        // Makes a mirror built after this reset appear at once without a draw delay. CreateMirror
        // clears it again.
        _leftAtOnce = true;

        PlaceGuns();

        // Past the pull out the hand holds the gun, so a reset shows it up rather than still putting it away.
        var model = Model;
        if (model != null) model.PlayEquip(true);
        if (_left != null && _left.Model != null) _left.Model.PlayEquip(true);
    }

    // throw the weapon
    protected void ThrowMe()
    {
        DebugPlus.LogOnScreen("THROW");
        Singleton<PPRHD_player_weapon_manager>.Instance.ThrowWeapon();
    }

    void UpdateLeftGun()
    {
        if (_left == null)
            return;

        // Draws the left barrel once its delay has passed.
        if (!_leftDrawn && Time.unscaledTime >= _leftDrawAt)
        {
            _leftDrawn = true;
            var model = _left.Model;
            _leftEquipOffset = model != null && model.PlayEquip(false) ? Vector3.zero : Vector3.down * 0.5f;
            // The left barrel plays the equip sound only if it was played for the right during
            // this equip; STATE_Equip_Start clears the flag.
            if (_leftEquipSound)
                GameSounds.Instance.PlayOneShot(equipSound);
            PlaceGuns();
        }
        if (_leftDrawn)
        {
            // Keeps the left barrel's idle loop a beat behind the right one.
            UpdateIdlePhase();
        }
    }

    void UpdateIdlePhase()
    {
        var leftAnimator = _left.Animator;
        var rightAnimator = _right.Animator;

        if (leftAnimator == null || rightAnimator == null || leftAnimator == rightAnimator ||
            !leftAnimator.isActiveAndEnabled || !rightAnimator.isActiveAndEnabled)
            return;

        var speedRatio = 1f;

        if (!leftAnimator.IsInTransition(0) && !rightAnimator.IsInTransition(0))
        {
            var left = leftAnimator.GetCurrentAnimatorStateInfo(0);
            var right = rightAnimator.GetCurrentAnimatorStateInfo(0);

            if (left.tagHash == IdleTag && left.shortNameHash == right.shortNameHash)
            {
                // The right hand's loop, a beat late.
                var phase = right.normalizedTime - left.normalizedTime;
                // Wraps the phase error into [-0.5, 0.5) so a loop that has just wrapped is not
                // read as a full cycle off. With a gap of 0.4, right at 0.9 and left at 0.5 the
                // error is 0; with left at 0.3 it is -0.2.
                var off = Mathf.Repeat(IdlePhaseGap - phase + 0.5f, 1f) - 0.5f;
                // A drift past IdlePhaseJump snaps the left clip to the right's time minus the
                // gap. Smaller drifts only nudge its speed: an error of 0.05 gives speed 0.9, and
                // the clamp keeps the speed between 0.85 and 1.15.
                if (Mathf.Abs(off) > IdlePhaseJump)
                {
                    // With right at 0.9 and a gap of 0.4 the left clip restarts at 0.5 of its
                    // length, blended over IdlePhaseBlend seconds.
                    var at = Mathf.Repeat(right.normalizedTime - IdlePhaseGap, 1f);
                    leftAnimator.CrossFadeInFixedTime(left.fullPathHash, IdlePhaseBlend, 0, at * left.length);
                }
                else
                {
                    // Holding the gap rather than replaying the same beat twice a cycle.
                    speedRatio = 1f - Mathf.Clamp(off * 2f, -IdlePhaseSpeed, IdlePhaseSpeed);
                }
            }
        }

        // The fire rate factor is applied on top of the phase nudge, so a firing left barrel still
        // speeds up.
        speedRatio *= ShotClipSpeed(_left);
        if (leftAnimator.speed != speedRatio)
            leftAnimator.speed = speedRatio;
    }

    /// <summary>Shortens a wait by the fire rate buff.</summary>
    protected static float BoostedWait(float seconds) => seconds / PlayerBuffs.FireRateMultiplier;

    /// <summary>Plays a firing side's clip at the speed of the fire rate buff.</summary>
    static float ShotClipSpeed(Side side) => side.Fired ? PlayerBuffs.FireRateMultiplier : 1f;

    /// <summary>Whether this gun's shot clips follow the fire rate buff.</summary>
    protected virtual bool UsesFireRateBuff => false;

    void UpdateShotClipSpeed()
    {
        if (!UsesFireRateBuff)
            return;

        // On a double barrel _animator may point at the left gun after UseSide, so the right one
        // is read directly.
        var animator = _left != null ? _right.Animator : _animator;
        if (animator == null)
            return;

        // On a double barrel it is the right gun that fires, the left keeping up
        // above; on a single one it is the only gun there is.
        var speedRatio = ShotClipSpeed(_right);
        if (animator.speed != speedRatio)
            animator.speed = speedRatio;
    }

    public void PlayEquipSound()
    {
        GameSounds.Instance.PlayOneShot(equipSound);
        _leftEquipSound = true;
    }

    void HoldLeftDraw()
    {
        // Keeps the left barrel down until its draw delay has passed.
        _leftDrawn = false;
        _leftDrawAt = Time.unscaledTime + Akimbo.DrawDelay;
        _leftEquipOffset = LeftWaitOffset;
    }


    void UpdateDoubleBarrel()
    {
        // Waits for Start, since CreateMirror copies the cached animator.
        if (!_started)
            return;

        // Only while it is equipped, so the pickups and looseguns still read as one gun.
        var want = WantsDoubleBarrel && transform.parent != null;
        if (want == (_left != null))
            return;

        if (want) CreateMirror();
        else RemoveMirror();
    }

    void CreateMirror()
    {
        _right.Root = transform;
        _right.Animator = _animator;
        _right.Model = Model;
        _right.FirePoint = firePoint;
        ReadSideParts(_right);

        // Scaled -1 in the gun's own X, so the copy under it is mirrored.
        _mirror = new GameObject("DoubleBarrel").transform;
        _mirror.gameObject.layer = gameObject.layer;
        _mirror.SetParent(transform, false);
        // The mirror's negative X scale is what makes every clone under it a left-handed copy.
        // Unmirror undoes it only for effects.
        _mirror.localScale = new Vector3(-1f, 1f, 1f);

        var left = new GameObject("Left").transform;
        left.gameObject.layer = gameObject.layer;
        left.SetParent(_mirror, false);

        // The mirror is the last child, so it is not copied into itself.
        for (int count = transform.childCount - 1, i = 0; i < count; i++)
        {
            var original = transform.GetChild(i).gameObject;
            // Clones are added in the gun's own child order, so child i under "Left" twins child i
            // of the gun. Twin relies on this. The count is taken before the mirror, so the mirror
            // itself is never copied.
            Instantiate(original, left, false).name = original.name; // the clone is named "X(Clone)"
        }

        _left = new Side
        {
            Root = left,
            Animator = Twin(_right.Animator, left),
            Model = Twin(_right.Model, left),
            FirePoint = Twin(_right.FirePoint, left),
            Muzzle = Twin(_right.Muzzle, left),
            Flash = Twin(_right.Flash, left),
            ShellPoint = Twin(_right.ShellPoint, left),
            CurrentRotation = _right.CurrentRotation,
            TargetRotation = _right.TargetRotation,
            CurrentPosition = _right.CurrentPosition,
            TargetPosition = _right.TargetPosition
        };
        // While the gun is being equipped the left barrel waits for its draw;
        // otherwise it comes up together with the right one.
        if (currentState == PPRHD_WPN_State.equip && !_leftAtOnce)
        {
            // Created mid equip, the left waits out its draw delay and joins the spins already
            // running.
            HoldLeftDraw();
            PlayEquipSpins();
        }
        else
        {
            _leftDrawn = true;
            _leftEquipOffset = Vector3.zero;

            // Caught up with the right hand, so the assembly plays as one gun.
            if (_right.Animator != null && _left.Animator != null && _right.Animator.isActiveAndEnabled)
            {
                var state = _right.Animator.GetCurrentAnimatorStateInfo(0);
                // Starts the left at the right's current state and time, so both play in step.
                _left.Animator.Play(state.fullPathHash, 0, state.normalizedTime);
            }
        }
        _leftAtOnce = false;

        // Marked as last to fire, so the first shot after doubling comes from the right.
        _lastShotSide = _left;
        PlaceGuns();
        OnMirrorCreated(_left);

        // The mirror flips the effects too; unmirror them so they play the right way round.
        UnmirrorEffects(left);
    }

    static void UnmirrorEffects(Transform root)
    {
        foreach (var particles in root.GetComponentsInChildren<ParticleSystem>(true))
            Unmirror(particles.transform);
        foreach (var flash in root.GetComponentsInChildren<MELDEVO_MuzzleFlash>(true))
            Unmirror(flash.transform);
    }

    static void Unmirror(Transform effect)
    {
        // Only effects whose world matrix is mirrored, with a negative determinant, are flipped. A
        // second call finds them unmirrored and leaves them alone.
        if (effect.localToWorldMatrix.determinant >= 0f)
            return;

        var scale = effect.localScale;
        scale.x = -scale.x;
        effect.localScale = scale;

        foreach (var piece in effect.GetComponentsInChildren<Transform>(true))
        {
            if (piece == effect)
                continue;
            var position = piece.localPosition;
            position.x = -position.x;
            piece.localPosition = position;

            var turn = piece.localRotation;
            // Mirroring across the X plane keeps turns about X and reverses turns about Y and Z.
            // This matches the negated X position above.
            piece.localRotation = new Quaternion(turn.x, -turn.y, -turn.z, turn.w);
        }
    }

    void RemoveMirror()
    {
        // Switches back to the right first, so _animator and firePoint never point into the
        // destroyed copy.
        UseSide(_right);
        _left.FireRateTimer?.Cancel();
        // Keeps IsLastShot and the alternation from pointing at a side that is gone.
        if (_lastShotSide == _left)
            _lastShotSide = _right;
        OnMirrorRemoved(_left);
        _left = null;
        Destroy(_mirror.gameObject);
        _mirror = null;
    }

    /// <summary>
    /// The part's twin under the other copy of the gun: the same child, down
    /// the same path. Instantiate keeps the tree's shape.
    /// </summary>
    protected T Twin<T>(T part, Transform root) where T : Component
    {
        if (part == null)
            return null;

        // The sibling indices from the part up to the gun.
        var path = new List<int>();
        var gun = part.transform;
        while (gun != null && gun != transform)
        {
            path.Add(gun.GetSiblingIndex());
            gun = gun.parent;
        }
        // A part outside this gun, or the gun itself (empty path), has no twin, so the original is
        // returned. Likewise below when the twin lacks the component.
        if (gun == null || path.Count == 0)
            return part;

        var twin = root;
        for (var i = path.Count - 1; i >= 0; i--)
            twin = twin.GetChild(path[i]);

        var found = twin.GetComponent<T>();
        return found != null ? found : part;
    }


    protected virtual void OnDisable()
    {
        fireKeyDown = false;
        _idleLoopSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
    }

    protected class Side
    {
        public Transform Root;
        public Animator Animator;
        public PPRHD_FPWeaponModel Model;
        public Transform FirePoint;
        public ParticleSystem Muzzle;
        public MELDEVO_MuzzleFlash Flash;
        public Transform ShellPoint;
        public bool Fired;
        public UnityTimer.Timer FireRateTimer;
        public Vector3 CurrentRotation;
        public Vector3 TargetRotation;
        public Vector3 CurrentPosition;
        public Vector3 TargetPosition;
    }
}
