/*
 * Runs a Rigidbody-driven first-person player body. Update samples ground contact, coyote time,
 * landing, the predicted landing point and key input. FixedUpdate clamps velocity and picks a
 * movement state, then applies slide, dash, walk, ghost-rise, bunny-hop and extra-speed forces,
 * and ends with either an automatic step-up or a slide ground snap. The speed limit shared by
 * MovePlayer, SpeedControl and TryApplyBunnyHopSpeed is maxPlayerSpeed plus bunnyHopSpeed plus the
 * extra-speed pools, scaled by a stat multiplier. UnityTimer timers end slides, dashes, knockbacks
 * and cooldowns. Save and Load carry position, camera rotation, crouch and zone state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Extensions;
using FMOD.Studio;
using FMODUnity;
using ModestTree;
using DALDELOR.Scripts.ToolsEngine;
using DALDELOR.Scripts.Weapons;
using Sigtrap.Relays;
using UnityEngine.Serialization;
using UnityEngine.VFX;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityTimer;
using Zenject;
using Action = System.Action;
using Random = UnityEngine.Random;
using Timer = UnityTimer.Timer;

/// <summary>
/// Singleton player body that also implements IPlayer; its dependencies are injected, and its
/// physics state lives on the Rigidbody found in OnAwake.
/// </summary>
public class PPRHD_player_locomotion_rb : Singleton<PPRHD_player_locomotion_rb>, IPlayer
{
    /// <summary>
    /// Input service read every frame; its WASDEnabled, GameplayEnabled and CameraEnabled flags
    /// also gate movement, jumping and the no-control state.
    /// </summary>
    [Inject] private Controls.IInput _input;
    [Inject] private Options.IGameOptions _gameOptions;
    [Inject] private Progress.IGameProfile _gameProfile;
    [Inject] private Progress.IGameProgress _gameProgress;
    [Inject] private IAbilities _abilities;
    public IAbilities Abilities => _abilities;
    [Inject] private IGameSounds _gameSounds;
    
    [Inject] private StateMachine.IGameStateMachine _gameStateMachine;
    
    [Header("Refs")] public PPRHD_player_camera PlayerCamera;
    
    public PPRHD_Player_Health Health;
    public Gameplay.Armor Armor;
    public Transform Orientation;
    [HideInInspector] public Rigidbody rb;

    public MELDEVO_StatusEffectManager StatusEffectManager;
    
    [SerializeField] private Collider _collider;

    [Header("States")] public playerMovementState currentMoveState = playerMovementState.walk;
    
    public float InAirTime;
    public float rbVel;
    public float rbVelnoY;
    /// <summary>
    /// Reads IsRealGrounded, which Update refreshes, so the value can lag by up to one frame; it
    /// returns 0 whenever that flag is set.
    /// </summary>
    public float rbVelYNotGrounded
    {
        get
        {
            var res = 0f;
            if (!IsRealGrounded)
            {
                res = rb.linearVelocity.y;
            }

            return res;
        }
    }

    /// <summary>
    /// Seconds of invincibility after loading health and armor; Hp1 characters also get fire
    /// blocked for the same time.
    /// </summary>
    const float LoadInvincibilityTime = 3.2f;
    /// <summary>
    /// Shrinks capsule radii in clearance tests, and marks how far a slide snap may lift the body
    /// before a clearance check is needed.
    /// </summary>
    const float CapsuleClearanceSkin = 0.05f;

    public Transform Transform => transform;
    public Vector3 Position { get => Transform.position; set => Transform.position = value; }
    /// <summary>
    /// Uses currentPlayerHeight, so the point rises while crouched: with height 2 and crouch scale
    /// 0.5 the bottom is 0.5 below the centre instead of 1.
    /// </summary>
    public Vector3 BottomPosition => Position - new Vector3(0, currentPlayerHeight * 0.5f);
    
    PPRHD_Player_Health IPlayer.Health => Health;
    UniRx.IReadOnlyReactiveProperty<float> IPlayer.HealthAmount => Health.HealthAmountRx;
    float IPlayer.HealthAmountMax => Health.HealthAmountMax;
    UniRx.IReadOnlyReactiveProperty<float> IPlayer.Armor => Armor.Amount;
    float IPlayer.ArmorAmountMax => Armor.GetMax();

    public Characters.CharacterType CharacterType => _gameProfile.CurrentCharacter;

    /// <summary>
    /// Snapshot that Load reads back; the crouch flag is restored through CustomCrouch rather than
    /// by setting the field.
    /// </summary>
    public IPlayer.Serialized Save() => new IPlayer.Serialized()
    {
        IsInStrangeZone = IsInStrangeZone,
        IsCrouching = IsCrouching,
        Position = Position,
        Rotation = PlayerCamera.Rotation
    };
    
    /// <summary>
    /// Order matters: the zone flag and flashlight stop come first, then position, camera rotation
    /// and finally the crouch, which needs the Rigidbody in place.
    /// </summary>
    public void Load(IPlayer.Serialized serialized)
    {
        IsInStrangeZone = serialized.IsInStrangeZone;
        if (IsInStrangeZone)
        {
            _abilities.Stop(AbilityType.Flashlight);
        }

        // Detaches from any parent before moving, so a parent transform cannot carry the player
        // away from the saved spot.
        SetInitialPosition(serialized.Position);
        PlayerCamera.Rotation = serialized.Rotation;
        // The rb null check skips crouching before OnAwake has run; a crouch failure is logged and
        // does not abort the rest of the load.
        if (serialized.IsCrouching && rb != null)
        {
            try
            {
                CustomCrouch(true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
    
    /// <summary>
    /// Writes both the transform and the Rigidbody position so the next physics step does not pull
    /// the body back to its old pose.
    /// </summary>
    public void SetInitialPosition(Vector3 position)
    {
        transform.SetParent(null);
        Position = position;
        rb.position = position;
    }

    /// <summary>
    /// Restores health and armor from progress, then grants the load invincibility window on top of
    /// the restored values.
    /// </summary>
    public void LoadHealthAndArmor()
    {
        Health.LoadFromProgress(_gameProgress.PlayerHealth);
        Armor.LoadFromProgress(_gameProgress.PlayerArmor);
        Health.PPRHD_invincibility_frames = LoadInvincibilityTime;
        if (CharacterType == Characters.CharacterType.Hp1)
        {
            StatusEffectManager.BlockFire(LoadInvincibilityTime);
        }
    }

    public LayerMask AimingLayers { get; private set; }

    /// <summary>
    /// AimingLayers is built once here and used only by the sphere cast in TryGetAimingTarget.
    /// </summary>
    protected override void Construct()
    {
        base.Construct();
        AimingLayers =
            LayerMask.GetMask("Default", "PPRHD_AI", "PPRHD_Corpses", "PPRHD_Explosives", "PPRHD_Kickable",
                "PPRHD_Dynamic");
    }

    public bool IsCrouching;
    public bool IsDashing = false;
    /// <summary>
    /// Refreshed each Update by a sphere cast; IsCustomGrounded is the coyote-extended version that
    /// jump and state logic read.
    /// </summary>
    public bool IsRealGrounded = false;
    public bool IsEnemyGrounded = false;
    /// <summary>
    /// Stays true for coyoteTime seconds after real ground contact ends, so jumps and the grounded
    /// states still work just after stepping off a ledge.
    /// </summary>
    public bool IsCustomGrounded = false;
    public bool IsObstacleInFront = false;
    public bool IsMoving = false;
    public bool IsDashingDown = false;
    public bool IsBunnyHoping = false;
    public bool IsOnLadder = false;
    public bool IsOnMovingPlatform = false;

    /// <summary>
    /// Base speed for walk and air states; maxPlayerSpeed is the live value that StateHandler sets
    /// directly or eases toward through SmoothlyLerpMoveSpeed.
    /// </summary>
    public float WalkSpeed = 7f;
    private float maxPlayerSpeed = 7f;
    [Header("Step Up")]
    [Tooltip("Max height of step the player can climb automatically.")]
    public float stepMaxHeight = 0.4f;
    [Tooltip("Where the 'obstacle' ray starts (from ground).")]
    public float stepMinHeight = 0.05f;
    [Tooltip("Distance in front of the player to check for steps.")]
    public float stepCheckDistance = 0.6f;
    [Tooltip("Slight forward offset after stepping up, to avoid getting re-stuck.")]
    public float stepForwardOffset = 0.03f;
    [Tooltip("Radius of the full-body clearance capsule checked at the step destination.")]
    public float stepClearanceRadius = 0.3f;
    [Tooltip("Layers considered as step geometry.")]
    public LayerMask stepLayerMask;

    public float m_StepDistance = 2f;

    [Header("Walk")] public float playerHeight;
    public float currentPlayerHeight;
    [Header("Crouch")] public float playerCrouchYScale = 0.5f;
    /// <summary>
    /// Collider radius times the larger horizontal scale, filled in OnAwake; used by the capsule
    /// clearance and stand-up tests.
    /// </summary>
    private float _capsuleRadius;
    public LayerMask whatIsGround;
    public LayerMask whatIsCeiling;
    /// <summary>
    /// Seconds of coyote grace; _coyoteTime below is the running countdown, reset to this value on
    /// every grounded frame.
    /// </summary>
    public float coyoteTime = 1f;
    private float _coyoteTime;
    public float CrouchMoveSpeed = 3f;
    public float maxSlopeAngle = 45f;
    public float groundDrag;

    //slopehandling
    private bool slopeEnterDispatched = false;
    /// <summary>
    /// Paired with slopeEnterDispatched so OnSlopeEnter and OnSlopeExit each fire once per
    /// transition rather than every physics step.
    /// </summary>
    private bool slopeExitDispatched = false;
    private RaycastHit slopeHit;
    /// <summary>
    /// Set for 0.2 s after every JumpPerf so the slope stick force and slope speed clamp stop
    /// holding the body to the ramp.
    /// </summary>
    private bool exitingSlope;
    private Timer exitingSlopeTimer;

    public Sigtrap.Relays.Relay OnSlopeEnter = new Sigtrap.Relays.Relay();
    public Sigtrap.Relays.Relay OnSlopeExit = new Sigtrap.Relays.Relay();

    [Header("Jump")] public float jumpForce = 12f;
    public float airMultiplier = 0.4f;
    private bool canDoubleJump;
    private bool CanManualJump = true;
    private Ray rayGrounded;
    /// <summary>
    /// Compared with lastDesiredMoveSpeed in StateHandler; a change either snaps maxPlayerSpeed or
    /// starts a smooth lerp.
    /// </summary>
    private float desiredMoveSpeed;
    private float lastDesiredMoveSpeed;
    private playerMovementState lastState;
    /// <summary>
    /// Stays true until the lerp coroutine finishes, so further speed changes during that time also
    /// lerp.
    /// </summary>
    private bool keepMomentum;
    private float speedChangeFactor;
    private Coroutine smoothlyLerpMoveSpeedCoroutine;
    /// <summary>
    /// Latch that makes the landing branch in Update run once per touchdown; cleared again on any
    /// airborne frame.
    /// </summary>
    private bool landedOnce;
    public DecalProjector landingCroshair;
    public Sigtrap.Relays.Relay<Vector3> OnPlayerLanded = new Sigtrap.Relays.Relay<Vector3>();
    public Sigtrap.Relays.Relay<Vector3> OnPlayerLandedHeavy = new Sigtrap.Relays.Relay<Vector3>();

    public float DashForce;
    [Header("Dash")] public float DashForceOnStart = 300f;
    public float DashSpeed = 20f;
    public float DashDuration = 0.25f;
    public float DashSpeedChangeFactor = 50f;
    private float dashCooldownTimer;
    /// <summary>
    /// Upward speed cap applied in SpeedControl; 0 turns the cap off. Dash and slide set it, and
    /// ResetDash and EnableDisableSlide clear it.
    /// </summary>
    private float maxYSpeed;
    public float MaxDashYSpeed = 15f;
    [Tooltip("Терминальная скорость свободного падения, м/с. Ограничивает смещение за физ-шаг (анти-туннелирование на лаге).")]
    public float MaxFallSpeed = 55f;
    [Tooltip("Макс. скорость падения во время дайва вниз, м/с. Должна оставаться конечной, иначе на лаге проваливает под пол.")]
    public float MaxDiveDownSpeed = 90f;
    /// <summary>
    /// Direction the dash force is applied along each physics step; UpdateObstacleInFront may bend
    /// it along a wall.
    /// </summary>
    Vector3 dashingDirection;
    [Tooltip("Страховочный потолок скорости без управления (отброс), м/с. Сам импульс отброса может быть выше. 0 = выкл.")]
    public float MaxNoControlSpeed = 80;
    private Timer DashTimer;
    private Tween DashTween;
    private float dashingUpMpY;
    private Vector3 clampedVelocity;

    //Bunnyhop 
    [Header("Bunnyhop")] public float BunnyHopMaxSpeed = 12;
    public float BunnyHopTimerMax = 10;

    public float BunnyHopAddTimeByJump = 2;

    public float BunnyHopReduceSpeedWhenGrounded = 1; //per sec
    [Tooltip("How much bonus horizontal speed you gain per successful hop.")]
    public float BunnyHopGainPerJump = 1.5f;
    [Tooltip("How fast the bonus speed decays while grounded.")]
    public float BunnyHopNotMovingGroundDecay = 6f;
    public float BunnyHopMovingGroundDecay = 1.8f;
    [Tooltip("How fast the bonus speed decays in the air.")]
    public float BunnyHopNotMovingAirDecay = 6f;
    public float BunnyHopMovingAirDecay = 1f;

    /// <summary>
    /// Bonus speed added to the speed limit; raised per qualifying jump in TryApplyBunnyHopSpeed
    /// and decayed in BunnyHop.
    /// </summary>
    private float bunnyHopSpeed;
    /// <summary>
    /// bunnyHopSpeed as a 0..1 fraction of BunnyHopMaxSpeed, written every physics step.
    /// </summary>
    public float bunnyHopCurveProgress;
    private float bunnyHopSpeedMultiplierCurveOutput;

    [HideInInspector] public bool useKick;

    private float smallVelocityReducingTimer;

    [Header("Extra Speed (over limit)")]
    [Tooltip("конфиг доп скорости откуда берутся все значения")]
    public PPRHD_ExtraSpeedConfig ExtraSpeedConfig;

    /// <summary>
    /// Extra speed above the normal limit; it raises the limit in MovePlayer and SpeedControl and
    /// decays in ExtraSpeedTick unless a drive is active.
    /// </summary>
    private float extraSpeed;
    /// <summary>
    /// Target, rate and flag of the current drive; the flag is cleared after each tick, so a driver
    /// must call DriveExtraSpeed every physics step.
    /// </summary>
    private float extraSpeedDriveTarget;
    private float extraSpeedDriveAccel;
    private bool extraSpeedDriving;
    /// <summary>
    /// Separate pool for knockback from hazards; on the ground it decays at HazardExtraSpeedDecay
    /// instead of the normal ground rate.
    /// </summary>
    private float hazardExtraSpeed;

    /// <summary>
    /// Each config-backed property falls back to a fixed default when no ExtraSpeedConfig is
    /// assigned.
    /// </summary>
    private float ExtraSpeedMultiplier => ExtraSpeedConfig ? ExtraSpeedConfig.SpeedMultiplier : 1f;

    private float ExtraSpeedDecay => ExtraSpeedConfig ? ExtraSpeedConfig.DecayGround : 5f;
    private float ExtraSpeedDecayAir => ExtraSpeedConfig ? ExtraSpeedConfig.DecayAir : 1f;
    private float ExtraSpeedDecayMultiplier => ExtraSpeedConfig ? ExtraSpeedConfig.DecayMultiplier : 1f;
    private float HazardExtraSpeedDecay => ExtraSpeedConfig ? ExtraSpeedConfig.HazardKnockbackDecayGround : 20f;
    private float SlideLaunchBoost => ExtraSpeedConfig ? ExtraSpeedConfig.SlideLaunchBoost : 1.2f;
    private float SlideLaunchKeepSpeed => ExtraSpeedConfig ? ExtraSpeedConfig.SlideLaunchKeepSpeed : 1f;

    /// <summary>
    /// Both pools together; this sum is what enters the speed limit.
    /// </summary>
    private float TotalExtraSpeed => extraSpeed + hazardExtraSpeed;
    public float ExtraSpeed => TotalExtraSpeed;

    //Slider
    public GameObject SlideMeleeCollider;
    public Transform slideColliderRotationHanlde;
    private FMOD.Studio.EventInstance slideFmodSoundLoop;
    [Header("Slide")] public float SlideForceOnStart = 10;
    public float SlideForce;
    public float SliderSpeed = 35;
    public float SliderSpeedChangeFactor = 50;
    public float SlidingTime = 1;
    /// <summary>
    /// Slide cooldown in seconds, started on each successful Slide call.
    /// </summary>
    float _slideCooldownTime = 0.7f;
    
    [Tooltip("доля скорости падения переходящая в скорость слайда при заезде на рампу 0 не учитывать 1 полностью больше 1 усиливать итог режется SliderSpeed")]
    public float SlideFallSpeedConversion = 1f;
    
    private Timer SlidingTimer;
    private Timer SlowMoSlidingTimer;
    private Timer SlowMoSlidingTimerStart;
    public bool IsSliding = false;
    public bool IsSlidingForAFewSec = false;
    private float _isSlidingForAFewSecTimer;
    /// <summary>
    /// While true, MovePlayer returns before applying input force or switching gravity; set by dash
    /// and slide.
    /// </summary>
    public bool SlidingNoControl = false;
    private Vector3 slidingDirection;
    private bool _isSlidingOnCooldown;
    private Timer _slideCooldownTimer;
    /// <summary>
    /// Total speed, including horizontal, sampled each airborne frame; it feeds the slope slide
    /// entry only inside _fallSlideWindow.
    /// </summary>
    private float _fallSpeedForSlide;
    /// <summary>
    /// Opened for 0.25 s on landing and counted down in Update; fall momentum counts for a slide
    /// only while it is positive.
    /// </summary>
    private float _fallSlideWindow;
    /// <summary>
    /// Cleared when a slide starts, so the velocity redirect on slope entry in FixedUpdate happens
    /// once per slide.
    /// </summary>
    private bool _slideEntryApplied;
    /// <summary>
    /// Restarted when a dive-down begins; once it reports finished, MyInput drops the buffered
    /// crouch.
    /// </summary>
    private ManualTimer _crouchInputSaveManualTimer = new ManualTimer(1);

    /// <summary>
    /// Seconds left on the slide timer, or 0 when none exists.
    /// </summary>
    private float SlidingTimerFloat => SlidingTimer != null ? SlidingTimer.duration - SlidingTimer.GetTimeElapsed() : 0f;

    [FormerlySerializedAs("statusEffectMp")]
    [Header("StatusEffects")]
    public float statusSpeedEffectMp = 1f;

    [Header("Slide Ground Stick")]
    [Tooltip("How far below the player we search for ground while sliding.")]
    public float slideGroundCheckDistance = 0.75f;
    [Tooltip("Max vertical distance we will snap down while sliding. Bigger drops are treated as real falls.")]
    public float slideMaxDownSnap = 0.5f;
    [Tooltip("Radius of the ground probe while sliding.")]
    public float slideGroundSphereRadius = 0.25f;

    [Header("Push")] public LayerMask PushLayers;

    [Header("Add gameplay stuff")] public bool IsInStrangeZone;
    public bool IsInSlowMo;

    //cheats
    [Header("Cheats")] public bool slowMo;
    private bool _flyMode;
    bool _ghostRiseHeld;
    bool _ghostFlight;
    float _ghostFlightLeft;

    [Header("Ghost Flight")]
    [Tooltip("сколько секунд ghost летает после второго прыжка")]
    public float GhostFlightDuration = 1.6666666f;
    [Tooltip("во сколько раз полёт ghost быстрее дебажного по WASD")]
    public float GhostFlightSpeedMultiplier = 2f;
    [Tooltip("скорость подъёма ghost в м/с пока зажат прыжок, по WASD летит около 11")]
    public float GhostFlightRiseSpeed = 12f;
    [Tooltip("потолок скорости в начале каждого физ шага пока идёт рывок пинка в полёте ghost, как потолок горизонтали в обычном воздухе")]
    public float GhostFlightKickSpeed = 20f;
    [Tooltip("сила каждого пинка в полёте ghost, 1 полный рывок, запас пинков в полёте не тратится")]
    public float GhostFlightKickPower = 1f;

    public bool IsGhostFlight => _ghostFlight;

    /// <summary>
    /// For example, 0.83 s left of 1.6667 s gives about 0.5; it is 0 outside ghost flight or when
    /// the duration is not positive.
    /// </summary>
    public float GhostFlightFraction =>
        _ghostFlight && GhostFlightDuration > 0f ? Mathf.Clamp01(_ghostFlightLeft / GhostFlightDuration) : 0f;

    /// <summary>
    /// Multiplies air movement force in MovePlayer only during ghost flight.
    /// </summary>
    private float FlyForceMp => _ghostFlight ? GhostFlightSpeedMultiplier : 1f;

    public static bool CheatGhost => MELDEVO_ThirdPersonView.CheatModel == Characters.CharacterType.Ghost;

    /// <summary>
    /// True when the debug third-person model is the ghost or the profile's current character is
    /// the ghost.
    /// </summary>
    private bool IsGhost => CheatGhost || _gameProfile.CurrentCharacter == Characters.CharacterType.Ghost;

    public bool IsFlyMode => _flyMode;

    //Misc
    [HideInInspector] public float horizontalInput;
    [HideInInspector] public float verticalInput;
    [HideInInspector] public Vector3 moveDirection;

    private Timer StopTimer;
    public Sigtrap.Relays.Relay OnBunnyHop = new Sigtrap.Relays.Relay();
    public float bunnyHopEventThreshold = 3;
    private Timer AddForceNoControlTimer;
    [HideInInspector] public float currentPlayerSpeed;
    static float _bunnyHopEventTimer;
    private Timer jumpCooldown;
    bool _crouchInputSaved;

    float m_StepRand;
    Vector3 m_PrevPos;
    float m_DistanceTravelled;
    public bool IsLegSeen;
    private float lastYPos;
    public float fallingSpeed;
    /// <summary>
    /// Launch speed in m/s of the current knockback; raises the no-control speed cap above
    /// MaxNoControlSpeed when larger.
    /// </summary>
    float _noControlLaunchSpeed;

    private RaycastHit stepHit;
    
    private float ledgeGrabDistance = 1f;
    private float ledgeCheckHeight = 0.5f;

    public Sigtrap.Relays.Relay<float> OnStepUp = new Sigtrap.Relays.Relay<float>();

    bool IsHeavyLandingBoost;
    [FormerlySerializedAs("positionOnGround")]
    public Vector3 futurePositionOnGround;

    [FormerlySerializedAs("distanceToGround")]
    public float heightToGround;

    /// <summary>
    /// Written on every grounded Update with the current centre position.
    /// </summary>
    public Vector3 lastGroundedPos;

    /// <summary>
    /// Velocity at the start of the latest FixedUpdate; PredictPosition uses it to estimate
    /// acceleration.
    /// </summary>
    Vector3 _lastVelocity;
    
    public Sigtrap.Relays.Relay<Vector3> OnSlideLaunchedToAir = new Sigtrap.Relays.Relay<Vector3>();
    
    public Sigtrap.Relays.Relay<Vector3> OnSlideExitToGround = new Sigtrap.Relays.Relay<Vector3>();

    /// <summary>
    /// Blocks the jump key for 0.1 s after each Jump call so one press cannot fire twice.
    /// </summary>
    bool _jumpIsCooling;
    bool hasTriggeredEvent;
    /// <summary>
    /// Set by a crouched jump; in hold-to-crouch mode the crouch key is ignored until released so
    /// the held key does not re-crouch in the air.
    /// </summary>
    bool _ignoreCrouchUntilRelease;
    /// <summary>
    /// Height clamped to 3.5..25 plus 1, recorded when a dive starts.
    /// </summary>
    float initialJumpHeightBeforeDashingDown;
    /// <summary>
    /// Keeps repeated slams within 1 s from hitting again; cleared by a timer.
    /// </summary>
    bool _groundSlamCooldown;
    Timer _groundSlamCooldownTimer;
    Timer _jumpCoolingTimer;

    /// <summary>
    /// Re-arms the air jump; Jump consumes it on the next airborne press.
    /// </summary>
    public void AllowDoubleJump()
    {
        canDoubleJump = true;
    }

    /// <summary>
    /// Caches components and sets physics options before Start and before any Load call uses rb.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        var playerInput = GetComponent<PlayerInput>();

        Health = GetComponent<PPRHD_Player_Health>();
        Armor = GetComponent<Gameplay.Armor>();

        rb = GetComponent<Rigidbody>();
        // Continuous dynamic detection reduces the body passing through thin geometry at dash and
        // fall speeds.
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        // Capping maximumDeltaTime at 0.1 limits how much time a single frame may simulate after a
        // hitch.
        if (Time.maximumDeltaTime > 0.1f) Time.maximumDeltaTime = 0.1f;
        // Slope entry re-aims an active slide and arms the exit handler, see
        // OnEnterSlopeOnSliding.
        OnSlopeEnter.AddListener(OnEnterSlopeOnSliding);

        _lastVelocity = rb.linearVelocity;

        currentPlayerHeight = playerHeight;
        // With radius 0.5 and a lossy scale of (1.2, 1, 0.8) this gives 0.6; a non-capsule
        // collider falls back to stepClearanceRadius.
        _capsuleRadius = _collider is CapsuleCollider cc
            ? cc.radius * Mathf.Max(Mathf.Abs(cc.transform.lossyScale.x), Mathf.Abs(cc.transform.lossyScale.z))
            : stepClearanceRadius;
    }

    /// <summary>
    /// Start runs after injection and Awake, so the input service and the UI singleton are both
    /// ready.
    /// </summary>
    void Start()
    {
        Singleton<PPRHD_UI>.Instance.RebindSaveLoad.LoadPlayerBinds();
        // Camera input is off for the first 0.2 s, then a timer turns it back on.
        _input.CameraEnabled = false;
        Timer.Register(0.2f, () => _input.CameraEnabled = true);
        
        rb.freezeRotation = true;
        OnBunnyHop.AddListener(BunnyHopAddToTimer);

        // Every landing plays the basic land sound plus a material sound at the player position.
        OnPlayerLanded.AddListener((vector3) =>
        {
            GameSounds.Instance.PlayOneShot("event:/SFX/Player/LandBasic", transform.position);
            _gameSounds.PlayMaterialSound(transform.position, Vector3.zero, true, 2f);
        });
        
        // One looping instance is created here; EnableDisableSlide starts and stops it.
        slideFmodSoundLoop = GameSounds.Instance.CreateInstance("event:/SFX/Player/SlideLoop");
        // A mask of 0 means none was set in the inspector, so step geometry defaults to Default
        // and PPRHD_Dynamic.
        if (stepLayerMask == 0)
        {
            stepLayerMask = LayerMask.GetMask("Default", "PPRHD_Dynamic");
        }
    }


    /// <summary>
    /// Picks the slide direction, then the dash direction, then the input direction, flattens it to
    /// the horizontal plane and normalises it; below 0.01 length squared it returns zero.
    /// </summary>
    private Vector3 GetStepCheckDirection()
    {
        Vector3 dir = Vector3.zero;

        if (IsSliding && slidingDirection.sqrMagnitude > 0.0001f)
        {
            dir = slidingDirection;
        }
        else if (IsDashing && dashingDirection.sqrMagnitude > 0.0001f)
        {
            dir = dashingDirection;
        }
        else
        {
            dir = moveDirection;
        }

        // Flattening keeps the probes horizontal even when a slide direction was projected onto a
        // ramp.
        dir.y = 0f;

        if (dir.sqrMagnitude <= 0.0001f)
            return Vector3.zero;

        return dir.normalized;
    }


    /// <summary>
    /// Returns true only when it has moved the body up. A sphere cast finds a near-vertical face, a
    /// ray at stepMaxHeight proves it is no taller than a step, a downward ray finds the top, and a
    /// capsule check confirms the body fits there.
    /// </summary>
    private bool HandleStepUp()
    {
        Vector3 checkDir = GetStepCheckDirection();
        if (checkDir.sqrMagnitude < 0.0001f)
            return false;

        // НЕ вызываем ступеньки на поверхностях с углом (рампы, наклонённые пандусы)
        if (OnSlope())
            return false;

        Vector3 feet = BottomPosition;
        Vector3 up = Vector3.up;

        float ceiling = stepMaxHeight;
        // Small probe radius so thin ledges register but floor contact does not.
        float radius = 0.1f;

        // With the defaults the cast starts 0.05 + 0.1 + 0.01 = 0.16 above the feet, so the floor
        // under the player is not hit.
        Vector3 forwardSphereStart = feet + up * (stepMinHeight + radius + 0.01f);

        float sideProbeDist = stepCheckDistance;
        RaycastHit sideHit;

        // A hit only counts if its normal is at least 60° from straight up; the two checks after
        // the cast reject anything flatter, so ramps are left to the slope logic.
        if (!Physics.SphereCast(forwardSphereStart, radius, checkDir,
                out sideHit, sideProbeDist, stepLayerMask, QueryTriggerInteraction.Ignore))
        {
            return false;
        }

        // должна быть почти вертикальная стена
        if (Vector3.Dot(sideHit.normal, Vector3.up) > 0.6f)
            return false;

        // уточняем угол сильнее
        if (Vector3.Angle(sideHit.normal, Vector3.up) < 60f)
            return false;

        // дистанция до поверхности
        float surfaceDist = sideHit.distance + radius;

        // на ceiling проверяем clearance
        if (Physics.Raycast(feet + up * (ceiling + 0.05f),
                checkDir, stepCheckDistance + 0.05f,
                stepLayerMask, QueryTriggerInteraction.Ignore))
        {
            return false;
        }

        RaycastHit topHit;
        // surfaceDist is the hit distance plus the probe radius. The probe starts 0.05 past the
        // face and ceiling + 0.3 above the feet, and the downward ray of length ceiling + 0.5
        // reaches 0.2 below the feet.
        Vector3 topProbeStart =
            feet + checkDir * (surfaceDist + 0.05f) + up * (ceiling + 0.3f);

        if (!Physics.Raycast(topProbeStart, Vector3.down, out topHit,
                ceiling + 0.5f,
                stepLayerMask, QueryTriggerInteraction.Ignore))
        {
            return false;
        }

        // Example: a top at 0.3 above the feet passes with the default 0.4 ceiling; 0 or less
        // means floor level, and above 0.4 is too tall.
        float stepHeight = topHit.point.y - feet.y;
        if (stepHeight <= 0f || stepHeight > ceiling)
            return false;

        // целевая позиция
        float currentCapsuleHalf = currentPlayerHeight * 0.5f;
        // Keeps the current horizontal position; the height is set so the capsule bottom rests
        // 0.01 above the step top.
        Vector3 targetPos = rb.position;

        targetPos.y = topHit.point.y + currentCapsuleHalf + 0.01f;
        // Small forward nudge so the next probe does not hit the same edge again.
        targetPos += checkDir * stepForwardOffset;

        // Clearance-проверка: предотвращает затыкание КАПСУЛЫ о ступеньку/потолок
        // при автоподъёме.
        float clearanceSkin = 0.02f;
        // With radius 0.3 and half height 1 the test capsule has radius 0.28, end centres at ±0.7
        // and a reach of ±0.98, just inside the real body.
        float clearanceRadius = Mathf.Max(0.01f, stepClearanceRadius - clearanceSkin);
        Vector3 clearTop = targetPos + up * (currentCapsuleHalf - clearanceRadius - clearanceSkin);
        Vector3 clearBottom = targetPos + up * (-currentCapsuleHalf + clearanceRadius + clearanceSkin);
        if (Physics.CheckCapsule(clearBottom, clearTop, clearanceRadius,
                stepLayerMask, QueryTriggerInteraction.Ignore))
        {
            return false;
        }

        // Listeners receive the lift in metres, measured from the Rigidbody position rather than
        // the transform.
        OnStepUp?.Dispatch(targetPos.y - rb.position.y);

        // Поднимаем кинематически, а не через AddForce: импульс даёт занос
        // и туннелирование при выходе за край (капсула зависает).
        rb.MovePosition(targetPos);
        // Dropping vertical velocity stops the body from continuing upward or falling back right
        // after the lift.
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);

        return true;
    }

    /// <summary>
    /// Maps the flags to a movement state, sets the target speed for that state, then decides how
    /// maxPlayerSpeed follows it; called every FixedUpdate after SpeedControl.
    /// </summary>
    private void StateHandler()
    {
        // With WASD disabled the state is nocontrol whatever the flags say; SpeedControl then uses
        // the knockback branch.
        if (_input.WASDEnabled)
        {
            // Mode - Grounded
            if (IsCustomGrounded)
            {
                if (IsCrouching)
                {
                    if (IsSliding)
                    {
                        currentMoveState = playerMovementState.slide;
                    }
                    else
                    {
                        currentMoveState = playerMovementState.crouch;
                    }
                }
                else if (IsDashing)
                {
                    currentMoveState = playerMovementState.dash;
                }
                else
                {
                    currentMoveState = playerMovementState.walk;
                }
            }
            // Mode - Dashing
            else if (IsDashing)
            {
                currentMoveState = playerMovementState.dash;
            }
            // Mode - Air
            else
            {
                currentMoveState = playerMovementState.inAir;
            }
        }
        else
        {
            currentMoveState = playerMovementState.nocontrol;
        }


        #region Velocity with Slopes

        // speedChangeFactor is only set for dash and slide, so on leaving either one the lerp rate
        // is the one those states left behind.
        if (currentMoveState == playerMovementState.walk)
        {
            desiredMoveSpeed = WalkSpeed;
        }
        else if (currentMoveState == playerMovementState.inAir)
        {
            desiredMoveSpeed = WalkSpeed;
        }
        else if (currentMoveState == playerMovementState.dash)
        {
            desiredMoveSpeed = DashSpeed;
            speedChangeFactor = DashSpeedChangeFactor;
        }
        else if (currentMoveState == playerMovementState.crouch)
        {
            desiredMoveSpeed = CrouchMoveSpeed;
        }
        else if (currentMoveState == playerMovementState.slide)
        {
            desiredMoveSpeed = SliderSpeed * statusSpeedEffectMp;
            speedChangeFactor = SliderSpeedChangeFactor;
        }


        // Global slowdown while the overworlder heal effect is active; applied after the state
        // table so it scales every state.
        if (PPRHD_Game.OverworlderHealDamageActive)
        {
            desiredMoveSpeed *= PPRHD_Game.OverworlderMoveSpeedMp;
        }

        // Нужно чтобы когда выйдя из слайда или дэша нет моментальной потери скорости
        if (desiredMoveSpeed != lastDesiredMoveSpeed)
        {
            // Leaving dash or slide arms momentum keeping, so speed eases down instead of snapping
            // to WalkSpeed.
            if (lastState == playerMovementState.dash || lastState == playerMovementState.slide) keepMomentum = true;


            if (keepMomentum)
            {
                if (smoothlyLerpMoveSpeedCoroutine != null) StopCoroutine(smoothlyLerpMoveSpeedCoroutine);

                smoothlyLerpMoveSpeedCoroutine = StartCoroutine(SmoothlyLerpMoveSpeed());
            }
            else
            {
                // Without momentum the cap changes at once, for example from 7 to 3 on crouching.
                maxPlayerSpeed = desiredMoveSpeed;
            }
        }

        // Recorded every step, so a lerp starts only on the step where the target first changes.
        lastDesiredMoveSpeed = desiredMoveSpeed;
        lastState = currentMoveState;

        #endregion
    }


    /// <summary>
    /// Eases maxPlayerSpeed toward desiredMoveSpeed. The loop clock advances by deltaTime times the
    /// captured factor and runs until it reaches the speed gap, so leaving a 35 m/s slide to walk
    /// at 7 with factor 50 takes 28 / 50 = 0.56 s.
    /// </summary>
    private IEnumerator SmoothlyLerpMoveSpeed()
    {
        float time = 0;
        float difference = Mathf.Abs(desiredMoveSpeed - maxPlayerSpeed);
        float startValue = maxPlayerSpeed;
        float boostFactor = speedChangeFactor;

        // A gap of 0 skips the loop and goes straight to the final assignment.
        while (time < difference)
        {
            maxPlayerSpeed = Mathf.Lerp(startValue, desiredMoveSpeed, time / difference);

            time += Time.deltaTime * boostFactor;

            yield return null;
        }

        // Ends on the exact target, then resets the factor and momentum flag so the next change
        // snaps unless it again leaves dash or slide.
        maxPlayerSpeed = desiredMoveSpeed;
        speedChangeFactor = 1f;
        keepMomentum = false;
    }

    /// <summary>
    /// Casts 1 m from just above the centre along the facing, slide or dash direction on the
    /// Default layer only; a face steeper than 60° sets IsObstacleInFront.
    /// </summary>
    private void UpdateObstacleInFront()
    {
        Vector3 checkDirection = Orientation.forward;
        if (IsSliding)
        {
            checkDirection = slidingDirection;
        }

        if (IsDashing)
        {
            checkDirection = dashingDirection;
        }
         

        // Dash overrides slide, which overrides the facing, because of the order of the two ifs
        // above.
        if (Physics.Raycast(new Ray(transform.position + Vector3.up * 0.01f, checkDirection.normalized), out var hit,
                1, LayerMask.GetMask("Default")))
        {
            int angle = 60;
            if (Vector3.Angle(hit.normal, Vector3.up) > angle)
            {
                IsObstacleInFront = true;
                if (IsDashing)
                {
                    // While dashing into a wall the direction is projected onto the wall plane so
                    // the dash slides along it. The projected vector keeps its shorter length, so
                    // the force along the wall is reduced in proportion.
                    var project = Vector3.ProjectOnPlane(dashingDirection, hit.normal);
                    
                    // If less than 0.2 of the direction survives the projection, the wall is
                    // treated as a real obstacle and the flag stays set.
                    if (project.sqrMagnitude > 0.2f*0.2f)
                    {
                        dashingDirection = project;
                        IsObstacleInFront = false;
                    }
                }
            }
            else
            {
                IsObstacleInFront = false;
            }
        }
        else
        {
            IsObstacleInFront = false;
        }
    }

    /// <summary>
    /// Runs per frame: timers, ground probes, ghost flight, landing, coyote time, input, predicted
    /// landing point, the slide-duration flag and the UI speed readout.
    /// </summary>
    void Update()
    {
        if (!IsRealGrounded)
        {
            InAirTime += Time.deltaTime;
            // Sampled every airborne frame, so on landing it holds the speed from the last frame
            // in the air.
            _fallSpeedForSlide = rb.linearVelocity.magnitude;
        }
        else
        {
            InAirTime = 0;
        }

        if (_fallSlideWindow > 0f) _fallSlideWindow -= Time.deltaTime;

        rbVel = rb.linearVelocity.magnitude;
        rbVelnoY = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z).magnitude;

        // The cast length uses the standing playerHeight even while crouched: half height plus 0.2
        // with a 0.25 radius.
        IsRealGrounded = Physics.SphereCast(new Ray(transform.position, Vector3.down), 0.25f, playerHeight * 0.5f + 0.2f, whatIsGround);
        // Same probe with 0.2 more reach against the AI layer, to tell when the player stands on
        // an enemy.
        IsEnemyGrounded =
            Physics.SphereCast(new Ray(transform.position, Vector3.down), 0.25f, playerHeight * 0.5f + 0.4f,
                LayerMask.GetMask("PPRHD_AI"));

        // Runs before the landing check so ghost flight ends on the same frame ground is touched.
        UpdateGhostFlight();

        UpdateObstacleInFront();

        // Landing edge: opens the fall-to-slide window, and a dive that lands with no movement
        // input and no buffered crouch bounces into an automatic ManualJump.
        if (IsRealGrounded && !landedOnce)
        {
            landedOnce = true;
            _fallSlideWindow = 0.25f;
            // Reads raw stick or key input, not moveDirection, so the bounce decision follows what
            // is held on this frame.
            var isMoving = _input.GetMovementInput().magnitude>0.1f;
            if (IsDashingDown && !isMoving && !_crouchInputSaved)
            {
                
                ManualJump(1, 0);   
            }
            IsDashingDown = false;
            // IsDashingDown is cleared before dispatch, so listeners see the post-dive state.
            OnPlayerLanded?.Dispatch(rb.linearVelocity);
        }

        if (!IsRealGrounded)
        {
            landedOnce = false;
        }


        // orientation
        Orientation.rotation = Quaternion.Euler(_flyMode ? PlayerCamera.xRotation : 0, PlayerCamera.yRotation, 0);

        // Coyote handling: grounded frames refill _coyoteTime; airborne frames count it down and
        // keep IsCustomGrounded true while it is positive, which with coyoteTime 1 means a full
        // second after walking off an edge.
        if (IsRealGrounded)
        {
            if (currentMoveState != playerMovementState.dash ||
                currentMoveState != playerMovementState.inAir)
            {
                IsCustomGrounded = true;
                _coyoteTime = coyoteTime;
            }
        }
        else
        {
            _coyoteTime -= Time.deltaTime;
            if (_coyoteTime > 0f)
            {
                IsCustomGrounded = true;
            }
            else
            {
                IsCustomGrounded = false;
            }
        }

        // Keys first, so a jump or crouch pressed this frame acts before MyInput reads the
        // movement axes.
        UpdateInput();
        MyInput(); //gets moving directions (forward / up / left / right)

#region Cooldown


        if (dashCooldownTimer > 0)
            dashCooldownTimer -= Time.deltaTime;

#endregion

#region Feedback

        // Velocity above 3 m/s in any direction, including falling, counts as moving.
        IsMoving = rb.linearVelocity.magnitude > 3;

#endregion

#region Last Grounded//future position

        // On the ground this stores the position; in the air a thin downward sphere cast on
        // Default finds the landing point and moves the landing crosshair decal to it.
        if (IsRealGrounded)
        {
            lastGroundedPos = transform.position;
        }
        else
        {
            Ray ray = new Ray(transform.position, Vector3.down);
            RaycastHit hit;

            if (Physics.SphereCast(ray, 0.1f, out hit, float.PositiveInfinity,
                    LayerMask.GetMask("Default")))
            {
                futurePositionOnGround = hit.point;
                heightToGround = Vector3.Distance(transform.position, futurePositionOnGround);
                // Raised 0.1 so the decal sits slightly above the surface it projects onto.
                landingCroshair.transform.position = hit.point + Vector3.up * 0.1f;
            }
            else
            {
                // No ground below gives a zero position and -1 height.
                futurePositionOnGround = Vector3.zero;
                heightToGround = -1;
            }
        }

#endregion

        // IsSlidingForAFewSec becomes true once the slide has run 1 s; EnableDisableSlide sets it
        // true on entry, and the next Update sets it back to false until the timer reaches 1.
        if (IsSliding)
        {
            _isSlidingForAFewSecTimer += Time.deltaTime;
            if (_isSlidingForAFewSecTimer >= 1)
            {
                IsSlidingForAFewSec = true;
            }
            else
            {
                IsSlidingForAFewSec = false;
            }
        }
        else
        {
            _isSlidingForAFewSecTimer = 0;
        }

        // Sends horizontal speed only to the HUD.
        Singleton<PPRHD_UI>.Instance.SetPlayerSpeed(rbVelnoY);
    }

    /// <summary>
    /// Area hit around the player, radius 3, on AI. With no enemies in range it returns early and
    /// no cooldown starts.
    /// </summary>
    public void GroundSlam()
    {
        var hits = Physics.OverlapSphere(transform.position, 3, LayerMask.GetMask("PPRHD_AI"));

        var healths = new List<PPRHD_AI_Health>();

        if (hits.Length > 0)
        {
            // The cooldown only blocks later slams that would hit something; a slam with no
            // targets never arms it.
            if(_groundSlamCooldown) return;
            _groundSlamCooldown = true;
            _groundSlamCooldownTimer?.Cancel();
            _groundSlamCooldownTimer = Timer.Register(1, () =>
            {
                _groundSlamCooldown = false;
            }, null, false, false, this);
            Debug.Log("GROUND SLAM!");
            Singleton<PPRHD_player_feedback>.Instance.freeze_frame(0.2f);
            Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1);
            // The player bounces off the slam with twice the normal jump force.
            ManualJump(2);
        }
        else
        {
            return;
        }

        // Several colliders can belong to one enemy, so the healths list makes sure each health
        // takes damage once.
        foreach (var hitCollider in hits)
        {
            if (hitCollider.TryGetComponentInParent<PPRHD_AI_Health>(out var health))
            {
                if (healths.Contains(health))
                {
                    continue;
                }

                healths.Add(health);
                var damage = new PPRHD_Damage();
                
                
                // Enemies already falling take 10 instead of 35.
                if(health.Agent.CurrentState != PPRHD_AI_State.Fall)
                    damage.DamageAmount = 35;
                else
                    damage.DamageAmount = 10;
                    
                damage.HitPosition = hitCollider.ClosestPoint(transform.position);
                damage.HitDirection = Vector3.up;
                damage.HitForce = 6;
                damage.DamageType = PPRHD_damage_type.HighImpactForce;
                damage.Attacker = gameObject;
                health.Damage(damage);
            }
        }
    }

    /// <summary>
    /// Reads jump, fly controls, use and crouch. _ghostRiseHeld is reset first so it only reflects
    /// the jump key held on this frame.
    /// </summary>
    private void UpdateInput()
    {
        _ghostRiseHeld = false;
        // With WASD disabled, as during a knockback, none of these keys act.
        if (!_input.WASDEnabled) return;
        if (!_flyMode)
        {
            if (_input.GetKeyDown(Controls.GameKey.Jump) && !_jumpIsCooling)
            {
                Jump();
            }
        }
        else
        {
            // Режим полёта: у ghost подъём удержанием прыжка (GhostFlightRise),
            // в обычном полёте прыжок и присед двигают вверх и вниз.
            var riseHeld = _input.GetKey(Controls.GameKey.Jump);

            // Ghost flight only records the held key; GhostFlightRise applies the force in
            // FixedUpdate.
            if (_ghostFlight)
            {
                _ghostRiseHeld = riseHeld;
            }
            else if (riseHeld)
            {
                // Debug flight moves up and down with a fixed 20 N force while jump or crouch is
                // held.
                rb.AddForce(Vector3.up * 20, ForceMode.Force);
            }
            if(!_ghostFlight && _input.GetKey(Controls.GameKey.Crouch))
            {
                rb.AddForce(Vector3.down * 20, ForceMode.Force);
            }
        }
        if (_input.GetKeyDown(Controls.GameKey.Use))
        {
            Singleton<PPRHD_UseCollider>.Instance.UseApply();
        }

        // Hold mode crouches while the key is down and stands on release; toggle mode routes each
        // press through Crouch, which alternates.
        if (_gameOptions.HoldKeyToCrouch)
        {
            if (_ignoreCrouchUntilRelease)
            {
                // пассивный прыжок с приседа: пока зажимали Ctrl - не реагируем,
                // только ждём отпускания
                if (!_input.GetKey(Controls.GameKey.Crouch)) _ignoreCrouchUntilRelease = false;
            }
            else if (_input.GetKey(Controls.GameKey.Crouch))
            {
                // Crouch decides between slide, plain crouch and a mid-air dive.
                if (!IsCrouching)Crouch();
            }
            else if (IsCrouching)
            {
                CustomCrouch(false);
            }
        }
        else
        {
            if (_input.GetKeyDown(Controls.GameKey.Crouch))
            {
                Crouch();
            }
        }
    }

    /// <summary>
    /// Order: store velocity, clamp speed, pick state, slide forces, dash force, input movement,
    /// ghost rise, bunny-hop decay, extra speed, slope events, then step-up or ground snap. The
    /// clamp acts on the previous step's velocity before new forces are added.
    /// </summary>
    private void FixedUpdate()
    {
        _lastVelocity = rb.linearVelocity;

        SpeedControl();
        StateHandler();

        if (IsSliding)
        {
            // ЗАДАЁМ ПОВЕДЕНИЕ ФИЗИКИ при входе в слайд

            if (!_slideEntryApplied && OnSlope())
            {
                // Runs once per slide, on the first physics step it is on a slope, and points the
                // whole velocity down or up the surface.
                _slideEntryApplied = true;
                slidingDirection = GetSliderOrientation(Orientation.transform);

                // Только горизонталь: y-компонента относительно спуска
                // дала бы постоянное ускорение и обломные слайды.
                Vector3 horiz = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);

                // Моментум падения учитывается только в коротком окне после приземления
                // (_fallSlideWindow).
                float fallMomentum = _fallSlideWindow > 0f
                    ? Mathf.Min(_fallSpeedForSlide * SlideFallSpeedConversion, SliderSpeed)
                    : 0f;

                // Example: falling at 20 m/s inside the window with conversion 1 and SliderSpeed
                // 35 gives 20; max(horizontal 8, 20, WalkSpeed 7) sets 20 m/s along the slope.
                float target = Mathf.Max(horiz.magnitude, fallMomentum, WalkSpeed);

                rb.linearVelocity = slidingDirection * target;
                // Consumed so a second slope entry in the same slide cannot reuse the fall speed.
                _fallSpeedForSlide = 0f;
            }

            // ЕСЛИ на наклоне

            if (OnSlope())
            {
                // An obstacle makes the slide force run out 50 times faster.
                if (IsObstacleInFront)
                {
                    ReduceSlideForce(50);
                }

                // On a slope the extra-speed drive runs every step, with its target tied to the
                // slope steepness.
                DriveSlideSlopeExtraSpeed();
            }
            else if (IsObstacleInFront)
            {
                ReduceSlideForce(50);
            }


            else

            {
                // On flat ground the force falls linearly to 0 over the slide timer.
                ReduceSlideForce();
            }
            
            if (SlideForce > 0.1f)
            {
                // На грунте держим силу слайда вдоль поверхности под нами —
                // иначе она толкает игрока в поверхность и он дёргается.
                Vector3 pushDir = slidingDirection;
                if (TryGetSlideGround(out var groundHit, out _))
                {
                    // A negative dot means the push points into the ground; subtracting that part
                    // of the normal leaves only the part along the surface.
                    float into = Vector3.Dot(pushDir, groundHit.normal);
                    if (into < 0f) pushDir -= groundHit.normal * into;
                }
                // Acceleration mode, so the push ignores mass.
                rb.AddForce(pushDir * (SlideForce * statusSpeedEffectMp), ForceMode.Acceleration);
            }

            // The slide melee hitbox is active only while the body touches real ground.
            if (IsRealGrounded)
            {
                SlideMeleeCollider.SetActive(true);
            }
            else
            {
                SlideMeleeCollider.SetActive(false);
            }
        }

        if (IsDashing)
        {
            // Looking up raises the dash force decay: at 30° up the forward y is 0.5, giving a
            // rate of 2 + 7.5 = 9.5.
            float verticalBonus = Mathf.Max(0f, PlayerCamera.transform.forward.y);
            float ceilingDecay = 2f + verticalBonus * 15f;

            if (!IsObstacleInFront)
            {
                ReduceDashSpeed(ceilingDecay);
            }
            else
            {
                // Against an obstacle the dash force dies off almost at once.
                ReduceDashSpeed(50f);
            }

            // A velocity change is added every step while dashing; SpeedControl caps the result at
            // the start of the next step.
            rb.AddForce(dashingDirection * (DashForce * statusSpeedEffectMp), ForceMode.VelocityChange);
        }

        MovePlayer();
        GhostFlightRise();
        BunnyHop();
        ExtraSpeedTick();

        // Both checks call OnSlope, which also refreshes slopeHit for later readers.
        if (OnSlope() && !slopeEnterDispatched)
        {
            slopeEnterDispatched = true;
            slopeExitDispatched = false;
            OnSlopeEnter?.Dispatch();
        }

        if (!OnSlope() && !slopeExitDispatched)
        {
            slopeEnterDispatched = false;
            slopeExitDispatched = true;
            OnSlopeExit?.Dispatch();
        }

        // Шаг вверх. Если он не сработал, во время слайда держим капсулу у земли.
        if (!HandleStepUp())
        {
            // The ground snap runs only when no step-up happened, so both never move the body in
            // the same step.
            MaintainSlideGroundContact();
        }
    }

    /// <summary>
    /// Во время слайда держит капсулу в контакте с землёй: если она оторвалась от
    /// неровности (ступеньки, бордюра), примагничивает обратно прямым сдвигом позиции
    /// и обнуляет вертикальную скорость.
    /// </summary>
    void MaintainSlideGroundContact()
    {
        // Fly mode and ladders keep their own vertical control, so the snap is skipped there.
        if (!IsSliding || _flyMode || IsOnLadder) return;
        // На склоне держим слайд AddForce-ом вдоль наклона — не примагничиваем.
        if (OnSlope()) return;

        // Gives up when no valid ground is within snap range; larger drops are left to gravity.
        if (!TryGetSlideGround(out RaycastHit hit, out float deltaY)) return;

        // Lifts over the skin must fit the capsule at the new height; drops and tiny lifts move
        // without a check.
        Vector3 pos = rb.position;
        // Подъём выше зазора — только если капсуле хватает места.
        if (deltaY > CapsuleClearanceSkin && !HasCapsuleClearance(pos + Vector3.up * deltaY, currentPlayerHeight))
            return;

        pos.y += deltaY;
        rb.MovePosition(pos);
        // Zeroing vertical speed keeps the body from bouncing off the snapped position.
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
    }

    /// <summary>
    /// Reports ground under a sliding player and the vertical offset from the feet to it plus 0.01.
    /// It fails when the centre sphere already overlaps ground, when nothing is hit within leg
    /// length plus slideGroundCheckDistance, or when the surface is steeper than maxSlopeAngle.
    /// </summary>
    bool TryGetSlideGround(out RaycastHit hit, out float deltaY)
    {
        hit = default;
        deltaY = 0f;

        Vector3 pos = rb.position;
        float legBottom = currentPlayerHeight * 0.5f;

        if (Physics.CheckSphere(pos, slideGroundSphereRadius, whatIsGround, QueryTriggerInteraction.Ignore))
            return false;

        if (!Physics.SphereCast(pos, slideGroundSphereRadius, Vector3.down, out hit,
                legBottom + slideGroundCheckDistance, whatIsGround, QueryTriggerInteraction.Ignore))
            return false;

        if (Vector3.Angle(hit.normal, Vector3.up) > maxSlopeAngle)
            return false;

        deltaY = (hit.point.y + 0.01f) - (pos.y - legBottom);
        // Accepted from slideMaxDownSnap below to stepMaxHeight above: crouched height 1, with
        // ground 0.3 under the feet, gives -0.29, which snaps down.
        return deltaY >= -slideMaxDownSnap && deltaY <= stepMaxHeight;
    }

    /// <summary>Свободно ли место для капсулы (ни пол, ни потолок в неё не входят).</summary>
    bool HasCapsuleClearance(Vector3 center, float height)
    {
        // Half the segment between cap centres, never negative; height 2 and radius 0.5 give end
        // centres at ±0.5 and a test radius of 0.45.
        float half = Mathf.Max(height * 0.5f - _capsuleRadius, 0f);
        return !Physics.CheckCapsule(
            center + Vector3.down * half,
            center + Vector3.up * half,
            _capsuleRadius - CapsuleClearanceSkin,
            whatIsGround | whatIsCeiling,
            QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// Позиция для вставания из присяда. Если пол под ногами ближе, чем нужно стоячей
    /// капсуле, центр приподнимается. Возвращает false, если стоячей капсуле не хватает места.
    /// </summary>
    bool TryGetStandUpPosition(out Vector3 standPosition)
    {
        // Works out where the centre must go so the standing capsule clears the floor, then checks
        // the space at that height.
        standPosition = rb.position;

        // Uses currentPlayerHeight, which CustomCrouch has not yet reset when calling this, so
        // during a stand-up it is the crouched half-height.
        float halfStanding = Mathf.Max(currentPlayerHeight * 0.5f, _capsuleRadius);
        // How far the centre must rise to reach the standing half-height: standing 2 and crouched
        // 1 give 0.5; 0 or less needs no lift.
        float floorToCenter = playerHeight * 0.5f - halfStanding;

        if (floorToCenter <= 0f)
        {
            return true;
        }

        int floorMask = whatIsGround | whatIsCeiling;
        // Casts down from near the bottom cap over 0.15 plus the needed rise to measure the real
        // floor gap under the body.
        if (Physics.SphereCast(standPosition + Vector3.down * (halfStanding - _capsuleRadius - 0.1f), _capsuleRadius - CapsuleClearanceSkin, Vector3.down,
                out RaycastHit floor, 0.15f + floorToCenter, floorMask, QueryTriggerInteraction.Ignore))
        {
            float floorDistance = floor.distance - 0.1f - CapsuleClearanceSkin;
            // Example: a needed rise of 0.5 and a floor 0.2 below gives a lift of 0.3; the clamp
            // keeps it between 0 and 0.6.
            standPosition.y += Mathf.Clamp(floorToCenter - floorDistance, 0f, floorToCenter + 0.1f);
        }

        return HasCapsuleClearance(standPosition, playerHeight);
    }

    /// <summary>
    /// Fractional decay each call: at 0.02 s steps with rate 2, DashForce loses 4% per step.
    /// </summary>
    private void ReduceDashSpeed(float decaySpeed)
    {
        DashForce = Mathf.Lerp(DashForce, 0, Time.deltaTime * decaySpeed);
    }

    /// <summary>
    /// Sets the slide force from elapsed time over the timer duration; the multiplier shortens the
    /// fade, so 50 on a 1 s slide reaches 0 after 0.02 s. Nothing changes without a running timer.
    /// </summary>
    private void ReduceSlideForce(float extraDecayMultiplier = 1)
    {
        if (SlidingTimer == null || SlidingTimer.duration <= 0f)
        {
            return;
        }

        var progress = Mathf.Clamp01(SlidingTimer.GetTimeElapsed() * extraDecayMultiplier / SlidingTimer.duration);
        SlideForce = Mathf.Lerp(SlideForceOnStart, 0f, progress);
    }


    /// <summary>
    /// Freezes input and physics, tweens the body 0.5 past the target along the facing in 0.25 s,
    /// then restores both and clears _isLedgeGrabbing.
    /// </summary>
    private void LedgeGrabLift(Vector3 position)
    {
        _input.GameplayEnabled = false;
        rb.isKinematic = true;
        transform.DOMove(position + Orientation.transform.forward * 0.5f, 0.25f).OnComplete((() =>
        {
            _input.GameplayEnabled = true;
            rb.isKinematic = false;
            _isLedgeGrabbing = false;
        }));
    }

    bool _isLedgeGrabbing;

    /// <summary>
    /// With gameplay input disabled it returns early, so the axes, debug keys, buffered crouch and
    /// footsteps all keep their last state.
    /// </summary>
    private void MyInput()
    {
        if (!_input.GameplayEnabled)
        {
            return;
        }

        // Axes update only while WASD is enabled; otherwise the last values stay until Stop clears
        // them.
        var move = _input.GetMovementInput();
        
        if (_input.WASDEnabled)
        {
            horizontalInput = move.x;
            verticalInput = move.y;
        }

        // Debug slow motion toggles time scale between 0.1 and 1; the M key toggles between 0 and
        // 1 using the same flag.
        if (_input.PressedSlowMo && Singleton<PPRHD_Game>.Instance.DEBUG_MODE)
        {
            slowMo = !slowMo;
            _gameStateMachine.ChangeTimeScale(slowMo ? 0.1f : 1f);
        }

        if (Input.GetKeyDown(KeyCode.M) && Singleton<PPRHD_Game>.Instance.DEBUG_MODE)
        {
            slowMo = !slowMo;
            _gameStateMachine.ChangeTimeScale(slowMo ? 0 : 1f);
        }

        if (Input.GetKeyDown(KeyCode.H) && Singleton<PPRHD_Game>.Instance.DEBUG_MODE)
        {
            Singleton<PPRHD_UI>.Instance.TogglePsychoMode();
        }

        //flymode
        if (_input.GetKeyDown(Controls.GameKey.FlyMode) && Singleton<PPRHD_Game>.Instance.DEBUG_MODE)
        {
            // Во время ghost-полёта клавиша работает как штатное выключение полёта.
            _flyMode = _ghostFlight || !_flyMode;
            _ghostFlight = false;
            FlyMode(_flyMode, true);
        }

        if (_flyMode && !_ghostFlight && Input.GetKey(KeyCode.LeftShift))
            desiredMoveSpeed = 25;

        // A buffered crouch expires when its timer finishes or when no movement was applied on the
        // last physics step.
        _crouchInputSaveManualTimer.Update();
        if (_crouchInputSaveManualTimer.IsFinished.Value || moveDirection.magnitude == 0)
        {
            _crouchInputSaved = false;
        }
        
        // The buffered dive crouch turns into a slide on the first grounded frame with movement.
        if (_crouchInputSaved&& IsRealGrounded && moveDirection.magnitude>0)
        {
            _crouchInputSaved = false;
            Slide();
        }
        // Footsteps are counted here, so they stop while gameplay input is disabled.
        FootStepSounds();
    }

    /// <summary>
    /// Fly mode turns gravity off; with noclip the collider is disabled too, so walls no longer
    /// block.
    /// </summary>
    public void FlyMode(bool flymode, bool noclip = false)
    {
        rb.useGravity = !flymode;

        //wall ignore
        if (noclip)
        {
            _collider.enabled = !flymode;
        }

        // The message reads the _flyMode field, not the argument.
        Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay(_flyMode ?Localization.LocalizationService.Localized("flymode_true") : Localization.LocalizationService.Localized("flymode_false"),false, true, false);
    }

    // ============== Ghost flight ==============

    /// <summary>
    /// Запускает полёт ghost, вызывается на втором прыжке в воздухе.
    /// </summary>
    void StartGhostFlight()
    {
        // Refuses when no duration is set or any flight is already active, so debug flight is
        // never turned into ghost flight.
        if (GhostFlightDuration <= 0f || _flyMode) return;

        _ghostFlight = true;
        _ghostFlightLeft = GhostFlightDuration;

        // Полёт по тем же правилам что дебажный: без гравитации, движение ведёт MovePlayer.
        _flyMode = true;
        // Gravity off and _flyMode on, so MovePlayer and SpeedControl use their flight branches
        // until EndGhostFlight.
        rb.useGravity = false;
    }

    /// <summary>
    /// Подъём во время ghost-полёта, пока держат прыжок.
    /// </summary>
    void GhostFlightRise()
    {
        // Runs in FixedUpdate, so the force acts only on the physics steps where the jump key was
        // seen held that frame.
        if (!_ghostFlight || !_ghostRiseHeld) return;

        // Сила рассчитана с учётом линейного damping, чтобы подъём шёл
        // со скоростью GhostFlightRiseSpeed; доля damping ограничена 0.9.
        float dt     = Time.fixedDeltaTime;
        float baseK  = rb.linearDamping * dt;

        float overshootCapped = Mathf.Min(baseK, 0.9f);

        // Example: damping 5 and a 0.02 s step give 0.1; with mass 1 and rise speed 12 the force
        // is 12 × 1 × 0.1 / (0.9 × 0.02) ≈ 66.7 N. The 0.9 cap keeps the divisor above zero.
        float extra = GhostFlightRiseSpeed * rb.mass * overshootCapped / ((1f - overshootCapped) * dt);

        rb.AddForce(Vector3.up * extra, ForceMode.Force);
    }

    /// <summary>
    /// Отсчитывает время ghost-полёта и завершает полёт по его истечении или при приземлении.
    /// </summary>
    void UpdateGhostFlight()
    {
        if (!_ghostFlight) return;

        // Counted in Update with frame time; touching real ground ends the flight early.
        _ghostFlightLeft -= Time.deltaTime;

        if (_ghostFlightLeft <= 0f || IsRealGrounded)
        {
            EndGhostFlight();
        }
    }

    /// <summary>
    /// Завершает ghost-полёт и возвращает гравитацию.
    /// </summary>
    void EndGhostFlight()
    {
        // Safe to call repeatedly; the rb check covers calls from OnDisable before Awake.
        if (!_ghostFlight) return;

        _ghostFlight = false;
        _ghostFlightLeft = 0f;

        _flyMode = false;
        if (rb != null) rb.useGravity = true;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Завершаем ghost-полёт, чтобы он не остался включённым после отключения.
        EndGhostFlight();
    }

    /// <summary>
    /// Sphere casts 1 m wide and 100 m long from the camera against AimingLayers and takes the
    /// first hit that has a health component in its parents.
    /// </summary>
    public bool TryGetAimingTarget(out Component target, out Vector3 targetPosition)
    {
        var fromPosition = PlayerCamera.transform.position;
        var direction = PlayerCamera.transform.forward;
        
        target = null;
        targetPosition = default;
        
        if (Physics.SphereCast(fromPosition, 1f, direction, out var hit, 100f, AimingLayers)
            && hit.transform.TryGetComponentInParent<PPRHD_Health_Base>(out var health))
        {
            target = health;
            
            // Agents report their own centre; other targets use the health's CenterTransform.
            if (target.TryGetComponent<AI.Agents.IAgent>(out var agent))
            {
                targetPosition = agent.CenterPosition;
                return true;
            }

            targetPosition = health.CenterTransform.position;
        }

        // A hit without health returns false with a default position.
        return target != null;
    }
    
    /// <summary>
    /// Handles the jump key: blocked by heavy weapons, then ground jump, ladder jump or a single
    /// air jump, in that order.
    /// </summary>
    public void Jump()
    {
        if (PPRHD_player_weapon_manager.Instance.EquippedWeapon != null && PPRHD_player_weapon_manager.Instance.EquippedWeapon.WeaponIsHeavy)
        {
            Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay("The weapon is too heavy to jump or dash");
            Singleton<PPRHD_player_feedback>.Instance.ShakeSmall();
            return;
        }
        if (IsCustomGrounded)
        {
            // Any ground jump, including a coyote jump, re-arms the air jump.
            canDoubleJump = true;

            GameSounds.Instance.PlayOneShot("event:/SFX/Player/Jump", transform.position);

            if (IsCrouching)
            {
                // Защитный костыль на случай если сразу спрыгнули из приседа
                rb.MovePosition(rb.position + Vector3.up * 0.15f);
                // The crouched jump is lifted 0.15 first and uses 1.7 times the force to make up
                // for the crouched start.
                JumpPerf(1.7f);
                _ignoreCrouchUntilRelease = true;
                
            }
            else
                JumpPerf(1, 4);

            RaiseJumped(false);
        }

        else if (IsOnLadder)
        {
            // A ladder jump does not consume the air jump; JumpPerf re-arms it and leaves the
            // ladder.
            GameSounds.Instance.PlayOneShot("event:/SFX/Player/DoubleJump", transform.position);
            JumpPerf(1);
        }
        else if (canDoubleJump)
        {
            canDoubleJump = false;
            GameSounds.Instance.PlayOneShot("event:/SFX/Player/DoubleJump", transform.position);
            JumpPerf(1, 4);
            RaiseJumped(true);

            // Второй прыжок: ghost переходит в полёт.
            if (_input.WASDEnabled &&
                IsGhost)
            {
                // The second jump of a ghost also starts ghost flight.
                StartGhostFlight();
            }
        }

        // The cooldown starts even when no branch jumped.
        _jumpIsCooling = true;
        _jumpCoolingTimer?.Cancel();
        _jumpCoolingTimer = Timer.Register(0.1f, () => { _jumpIsCooling = false;}, null, false, true, this);
    }

    /// <summary>
    /// The argument is true for the air jump; raised only while WASD is enabled.
    /// </summary>
    public event Action<bool> Jumped;
    
    void RaiseJumped(bool doubleJump)
    {
        if (_input.WASDEnabled)
        {
            Jumped?.Invoke(doubleJump);
        }
    }
    
    /// <summary>
    /// Does the jump itself. height 0 uses jumpForce times forceMp plus slope bonuses; a non-zero
    /// height computes the impulse for that apex. It then adds the bunny-hop bonus, stands up and
    /// releases slope stick for 0.2 s.
    /// </summary>
    public void JumpPerf(float forceMp = 1, float height = 0)
    {
        // Jumps do nothing while movement is locked, including automatic ones from ManualJump.
        if (!_input.WASDEnabled){
           return; 
        }
        if (IsSliding)
        {// сбрасываем слайд при прыжке
            EnableDisableSlide(false);
        }
        // Vertical speed is cleared so earlier falling or rising does not change the jump height.
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f,
            rb.linearVelocity.z);

        //slopejump
        float slopeJumpForceMultiplier = 0;
        if (OnSlope() && Vector3.Dot(GetSlopeMoveDirection(), Vector3.up) > 0)
        {
            // Grows with how steeply the input runs uphill: a slope move direction with y = 0.5
            // adds 14 × 0.5 + 1 = 8 to the force.
            slopeJumpForceMultiplier = 14f * Vector3.Dot(GetSlopeMoveDirection(), Vector3.up) + 1f;
        }

        float slopeUpJumpBoost = 0f;
        if (SlopeDirection() == SlopeDir.Up)
        {
            // A separate boost tied to how steeply the view faces up the slope, up to 16.8 at
            // maxSlopeAngle.
            slopeUpJumpBoost = Mathf.Lerp(0f, 16.8f, SlopeUpFactor());
        }

        if (IsOnLadder)
        {
            canDoubleJump = true;
            IsOnLadder = false;
            // Ladder jumps push half the force up and the full force along the camera, throwing
            // the player off the ladder.
            rb.AddForce(transform.up * ((jumpForce * forceMp + slopeJumpForceMultiplier) * 0.5f),
                ForceMode.Impulse);
            rb.AddForce(PlayerCamera.transform.forward * (jumpForce * forceMp + slopeJumpForceMultiplier),
                ForceMode.Impulse);
        }
        else if (height == 0)
        {
            rb.AddForce(transform.up * (jumpForce * forceMp + slopeJumpForceMultiplier + slopeUpJumpBoost),
                ForceMode.Impulse);
        }
        else
        {
            var gravity = Physics.gravity.magnitude;
            // Takeoff speed for a given apex: 9.81 gravity and height 4 give about 8.86 m/s;
            // multiplied by mass it becomes the impulse. The slope multiplier is not used here.
            var leapUp = Mathf.Sqrt(2.0f * gravity * height);

            var mass = rb.mass;
            var force = Vector3.up * (mass * leapUp + slopeUpJumpBoost);
            rb.AddForce(force, ForceMode.Impulse);
        }

        // Бонус скорости бхопа за прыжок
        TryApplyBunnyHopSpeed();

        // Stands up where the stand-up checks allow it, so the jump leaves the crouch.
        CustomCrouch(false);

        exitingSlope = true;
        exitingSlopeTimer?.Cancel();
        // exitingSlope stays set for 0.2 s, long enough to leave the ramp without the slope clamp
        // or stick force pulling back.
        exitingSlopeTimer = Timer.Register(0.2f, () =>
        {
            exitingSlope = false;
        });
    }


    /// <summary>
    /// Raises Jumped only when the ManualJump actually fired.
    /// </summary>
    public void HeadJump()
    {
        if (ManualJump())
        {
            RaiseJumped(false);
        }
    }
    
    /// <summary>
    /// Jump requested by game events rather than the jump key. It fails during its 0.2 s cooldown
    /// or when something is within 3 m above the head.
    /// </summary>
    public bool ManualJump(float forceMp = 1, float height = 0)
    {
        if (!CanManualJump)
        {
            return false;
        }
        
        var rayResult = EasyRaycastVisualizer3D.Raycast(transform.position + Vector3.up * (playerHeight / 2), Vector3.up, 3f, LayerMask.GetMask("Default", "PPRHD_Dynamic"), QueryTriggerInteraction.UseGlobal, true);
        if (rayResult.collider)
        {
            return false;
        }

        // A forced jump drops the buffered dive crouch so it cannot turn into a slide on landing.
        _crouchInputSaved = false;
        
        CanManualJump = false;
        jumpCooldown?.Cancel();
        jumpCooldown = Timer.Register(0.2f, delegate { CanManualJump = true; });


        if (height == 0)
        {
            JumpPerf(forceMp);
        }
        else
        {
            JumpPerf(forceMp, height);
        }
        return true;
    }

    float _slideUpExtraTimer;

    
    private void Crouch()
    {
        // Ordinary debug flight ignores crouch; ghost flight ends and then the normal crouch logic
        // runs.
        if (_flyMode)
        {
            if (!_ghostFlight) return; // в обычном дебаг-полёте присед не работает
            EndGhostFlight();
        }
        if (currentMoveState == playerMovementState.inAir)
        {
            // A dive impulse of 150 is applied only when not already diving: along the camera when
            // it looks below the horizon by the 50 tested, otherwise straight down.
            if (!IsDashingDown)
                if (PlayerCamera.IsLookingBelowHorizon(50))
                {
                    rb.AddForce(PlayerCamera.transform.forward * 150, ForceMode.Impulse);
                }
                else
                {
                    rb.AddForce(Vector3.down * 150, ForceMode.Impulse);
                }

            // The dive also buffers a crouch for up to one timer length, so landing while moving
            // goes into a slide.
            IsDashingDown = true;
            _crouchInputSaved = true;
            _crouchInputSaveManualTimer.Restart();
            // A 10 m drop records 11; no ground below gives infinity, clamped to 25, so 26.
            initialJumpHeightBeforeDashingDown = Mathf.Clamp(CheckDistanceFromGround(), 3.5f, 25) + 1;
            return;
        }

        // slider crouch
        if (!IsCrouching)
        {
            // On the ground, moving input starts a slide and no input gives a plain crouch; a
            // second press stands up.
            if (moveDirection.magnitude > 0)
            {
                Slide();
            }
            else
            {
                CustomCrouch(true);
            }
        }
        else
        {
            CustomCrouch(false);
        }
    }

    /// <summary>
    /// Distance straight down to Default or Dynamic geometry, or positive infinity with nothing
    /// below.
    /// </summary>
    private float CheckDistanceFromGround()
    {
        if (Physics.Raycast(transform.position, Vector3.down, out var hit, float.PositiveInfinity,
                LayerMask.GetMask("Default", "PPRHD_Dynamic")))
        {
            return hit.distance;
        }
        else
        {
            return Single.PositiveInfinity;
        }
    }


    /// <summary>
    /// Subscribed to OnSlopeEnter, so it runs on every slope entry, sliding or not. It re-aims the
    /// slide along the new surface and arms a one-shot handler for the next slope exit.
    /// </summary>
    public void OnEnterSlopeOnSliding()
    {
        slidingDirection = GetSliderOrientation(Orientation.transform);

        // An uphill slide restarts the uphill extra-speed budget; downhill stops the end timer so
        // the slide lasts while on the ramp.
        if (Vector3.Dot(slidingDirection, Vector3.up) > 0.01f)
        {
            // Заехали на подъём: сбрасываем бюджет доп. скорости подъёма.
            _slideUpExtraTimer = 0f;
        }
        else
        {
            SlidingTimer?.Cancel();
        }

        // AddOnce removes the handler after the next exit.
        OnSlopeExit.AddOnce(() =>
        {
            // Not sliding anymore, so only the leftover timer is cancelled.
            if (!IsSliding)
            {
                SlidingTimer?.Cancel();
                return;
            }

            // Выезд с подъёма (локальное +Y) в воздух — импульс скорости, не AddForce.
            if (slidingDirection.y > 0.01f)
            {
                SlidingTimer?.Cancel();
                // The launch clears the upward cap so the boosted velocity is not cut by
                // SpeedControl.
                maxYSpeed = 0;

                // Example with boost 1.2: 18 m/s leaving the ramp becomes 21.6 m/s.
                Vector3 launchVel = rb.linearVelocity * SlideLaunchBoost;
                rb.linearVelocity = launchVel;

                Vector3 horiz = new Vector3(launchVel.x, 0f, launchVel.z);
                // Horizontal speed above WalkSpeed becomes extra-speed ceiling: 20 m/s horizontal,
                // WalkSpeed 7 and keep 1 add 13, so the limit does not cut the launch back.
                AddExtraSpeedCeiling((horiz.magnitude - WalkSpeed) * SlideLaunchKeepSpeed);

                EnableDisableSlide(false);
                if (_gameOptions.GetUpAfterSlide)CustomCrouch(false);
                rb.useGravity = true;
                
                OnSlideLaunchedToAir?.Dispatch(launchVel);

                return;
            }
            
            // Exiting onto ground restarts a full SlidingTime, so the slide carries on past the
            // ramp.
            SlidingTimer?.Cancel();
            SlidingTimer = Timer.Register(SlidingTime, delegate
            {
                EnableDisableSlide(false);
                if (_gameOptions.GetUpAfterSlide)CustomCrouch(false);
            });
            
            OnSlideExitToGround?.Dispatch(rb.linearVelocity);
        });
    }

    /// <summary>
    /// Перезапускает силу слайда и таймер его окончания.
    /// </summary>
    public void RestartSlidingTimer(float customTime = 0)
    {
        // Resets the force to its start value and replaces the end timer; 0 or a negative time
        // uses SlidingTime. Unlike Slide, the end does not apply GetUpAfterSlide.
        SlideForce = SlideForceOnStart;
        if (customTime <= 0)
        {
            customTime = SlidingTime;
        }
        SlidingTimer?.Cancel();
        SlidingTimer = Timer.Register(customTime, delegate
        {
            EnableDisableSlide(false);
        });
    }

    public void Slide()
    {
        // Speedrunners always skip the cooldown; Survival characters skip it when the
        // InfiniteSlide stat level is above 0. Everyone else is blocked during the 0.7 s cooldown.
        if (_isSlidingOnCooldown && _gameProfile.CurrentCharacter != Characters.CharacterType.Speedrunner)
        {
            if (_gameProfile.CurrentCharacter != Characters.CharacterType.Survival || Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_InfiniteSlide)<=0)
                return;
        }
        _isSlidingOnCooldown = true;
        _slideCooldownTimer?.Cancel();
        _slideCooldownTimer = Timer.Register(_slideCooldownTime, () =>
        {
            _isSlidingOnCooldown = false;
            
        });

        int isSliding = 1;


        // Crouching comes before EnableDisableSlide so the shorter capsule is in place when slide
        // physics start.
        PlayerCamera.Animator.SetTrigger("Slide");
        GameSounds.Instance.PlayOneShot("event:/SFX/Player/Slide", Vector3.zero);
        CustomCrouch(true);

        EnableDisableSlide(true);
        SlideForce = SlideForceOnStart;

        // Keyboard slides follow the held direction, projected onto a slope; gamepad slides always
        // go straight along the facing.
        if (!_input.IsGamepad)
        {
            slidingDirection = GetSliderOrientation(Orientation.transform);
        }
        else
        {
            slidingDirection = Orientation.transform.forward;
        }

        // Aims the slide melee hitbox along the slide.
        slideColliderRotationHanlde.forward = slidingDirection;

        Health.PPRHD_invincibility_frames = 0.1f;
        // Set after EnableDisableSlide, which zeroes maxYSpeed, so upward speed stays capped
        // during the slide.
        maxYSpeed = MaxDashYSpeed;

        if (isSliding != 0)
        {
            SlidingTimer?.Cancel();

            SlidingTimer = Timer.Register(SlidingTime, delegate
            {
                EnableDisableSlide(false);
                if (_gameOptions.GetUpAfterSlide)CustomCrouch(false);
            });
        }
    }
    
    /// <summary>
    /// Starts a dash of DashDuration with force DashForceOnStart × mp along input, tilted toward
    /// the camera when it looks up; ResetDash ends it through a timer.
    /// </summary>
    public void Dash(float mp = 1)
    {
        if (!_input.WASDEnabled) return;

        // A wall within 2 m ahead at camera height pushes a grounded player back and down,
        // opposite to forward-plus-up, with an impulse of 50.
        if (Physics.Raycast(new Ray(PlayerCamera.transform.position, Orientation.forward), 2,
                LayerMask.GetMask("Default", "PPRHD_Dynamic")))
        {
            if (IsRealGrounded)
            {
                rb.AddForce((Orientation.forward + Vector3.up).normalized * -50, ForceMode.Impulse);
            }
        }
        
        // Speedrunners get a 24 impulse hop on any crouched dash, even in the air; others only
        // when crouched and grounded.
        if (_gameProfile.CurrentCharacter == Characters.CharacterType.Speedrunner)
        {
            // Speedrunner allows dashing in the air (because he always crouches) and he gets a little jump when he dashes
            if (IsCrouching)
            {
                rb.AddForce(Vector3.up * 24, ForceMode.Impulse);
            }
        }
        else if (IsCrouching&&IsCustomGrounded)
            rb.AddForce(Vector3.up * 24, ForceMode.Impulse);

        if (IsSliding) EnableDisableSlide(false);

        CustomCrouch(false);

        IsDashing = true;

        // Built from raw input axes; with no input it falls back to the facing.
        dashingDirection = Orientation.transform.right * horizontalInput + Orientation.transform.forward * verticalInput;
        if (Extensions.MathExtensions.EqualsTo(dashingDirection.sqrMagnitude,0, 0.0000001f))
        {
            dashingDirection = Orientation.transform.forward;
        }
        // Looking up adds the camera direction before normalising: forward input with the camera
        // 30° up gives (0, 0.5, 0.866) + (0, 0, 1), which normalises to about (0, 0.26, 0.97).
        if (PlayerCamera.transform.forward.y > 0f)
        {
            var limit = 1f;
            var newY  = Mathf.Min(PlayerCamera.transform.forward.y, limit);
            var d = new Vector3(
                PlayerCamera.transform.forward.x,
                newY,
                PlayerCamera.transform.forward.z
            ).normalized;
            
            dashingDirection += d;
        }
        dashingDirection = dashingDirection.normalized;
        useKick = true;

        DashForce = DashForceOnStart*mp;

        // Input force is off for the dash so only DashForce steers the body.
        SlidingNoControl = true;

        maxYSpeed = MaxDashYSpeed;

        DashTimer?.Cancel();
        DashTimer = Timer.Register(DashDuration, ResetDash);

        // Checks the wall at once so a dash into a wall bends or decays from its first physics
        // step.
        UpdateObstacleInFront();
    }

    public void LedgeGrab()
    {
    }
    
    public void ManualStopDash()
    {
        ResetDash();
    }

    /// <summary>
    /// Ends the dash and returns input control; also called by ManualStopDash and the no-control
    /// knockback.
    /// </summary>
    private void ResetDash()
    {
        SlidingNoControl = false;
        DashTimer?.Cancel();
        IsDashing = false;
        maxYSpeed = 0;
    }
    /// <summary>
    /// Crouching halves the body through the transform's y scale and a downward impulse of 5
    /// settles it on the floor. Standing up needs no ceiling ray hit and a free standing capsule;
    /// otherwise the player stays crouched.
    /// </summary>
    public void CustomCrouch(bool crouch)
    {
        if (crouch)
        {
            transform.localScale = new Vector3(transform.localScale.x, playerCrouchYScale, transform.localScale.z);
            rb.AddForce(Vector3.down * 5, ForceMode.Impulse);
            IsCrouching = true;
            currentPlayerHeight = playerHeight * playerCrouchYScale;

            return;
        }

        // Встаём, только если над игроком нет потолка и стоячей капсуле хватает места.
        if (!IsCeiling() && TryGetStandUpPosition(out Vector3 standPosition))
        {
            // The whole scale is reset to one, not only y.
            transform.localScale = Vector3.one;
            IsCrouching = false;
            currentPlayerHeight = playerHeight;
            // The body moves only when the floor check asked for a lift; otherwise the capsule
            // grows around its current centre.
            if (standPosition.y > rb.position.y + 0.001f)
            {
                rb.MovePosition(standPosition);
            }
        }
    }

    public void EnableDisableSlide(bool enable)
    {
        // Any change clears the upward cap; Slide sets it again afterwards.
        maxYSpeed = 0;
        IsSliding = enable;
        if (enable)
        {
            // A new slide may apply its slope entry redirect again.
            _slideEntryApplied = false;
        }
        IsSlidingForAFewSec = enable;
        SlidingNoControl = enable;
        slideFmodSoundLoop.start();
        // Turning off also resets the duration counter, hides the hitbox and fades out the loop
        // sound.
        if(!enable)
        {
            _isSlidingForAFewSecTimer = 0;
            SlideMeleeCollider.SetActive(false);
            slideFmodSoundLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    /// <summary>
    /// Turns input into forces for the current mode; also switches gravity off on slopes and
    /// ladders outside fly mode.
    /// </summary>
    void MovePlayer()
    {
        moveDirection = (Orientation.forward * verticalInput + Orientation.right * horizontalInput).normalized;
        // In fly mode the vector is not normalised, so diagonal input moves up to √2 faster.
        if(_flyMode) moveDirection = (Orientation.forward * verticalInput + Orientation.right * horizontalInput);
        
        if (IsOnLadder && verticalInput > 0)
        {
            var lookUp = Vector3.Dot(PlayerCamera.transform.forward, Vector3.up);
            // Looking down more than the -0.5 dot makes forward input climb down instead of up.
            var orig = lookUp > -0.5f ? 1f : -1f;
            moveDirection = Vector3.up * (orig * verticalInput) + Orientation.right * horizontalInput;
        }

        // During dash and slide the direction is still updated for the step and slide logic, but
        // no input force is applied.
        if (SlidingNoControl)
        {
            return;
        }
        
        if (IsOnLadder)
        {
            rb.AddForce(moveDirection * (maxPlayerSpeed * 12), ForceMode.Force);
        }
        // on ground
        else if (IsRealGrounded)
        {
            if (OnSlope() && !exitingSlope)
            {
                // Slope force is double the flat value and runs along the surface; rising speed is
                // pushed down with 80 so the body stays on the ramp.
                rb.AddForce(GetSlopeMoveDirection() * ((maxPlayerSpeed + bunnyHopSpeed + TotalExtraSpeed) * 20),
                    ForceMode.Force);

                if (rb.linearVelocity.y > 0) rb.AddForce(Vector3.down * 80, ForceMode.Force);
            }
            else
            {
                rb.AddForce(moveDirection * ((maxPlayerSpeed + bunnyHopSpeed + TotalExtraSpeed) * 10),
                    ForceMode.Force);
            }
        } // in air
        else
        {
            // Example: limit 7 with airMultiplier 0.4 gives 28 force per unit of input, four
            // tenths of the 70 used on flat ground.
            rb.AddForce(moveDirection * ((maxPlayerSpeed + bunnyHopSpeed + TotalExtraSpeed) * 10f * airMultiplier * FlyForceMp),
                ForceMode.Force);
        }

        if (!_flyMode)
        {
            // Gravity off on slopes and ladders keeps an idle player from sliding down; it comes
            // back on flat ground.
            if (IsOnLadder || OnSlope())
            {
                rb.useGravity = false;
            }
            else
            {
                rb.useGravity = true;
            }
        }
    }

    /// <summary>
    /// Clamps velocity at the start of each physics step: flight and no-control have their own
    /// rules, and otherwise speed is cut to the limit along the slope or horizontally, then the
    /// upward and fall caps apply.
    /// </summary>
    private void SpeedControl()
    {
        // === ПОЛЁТ ===
        if (_flyMode)
        {
            // Задаём лин. damping каждый физ-шаг.
            rb.linearDamping = groundDrag;
            
            // Ghost flight kicks are capped at GhostFlightKickSpeed for as long as the dash lasts.
            if (_ghostFlight && IsDashing)
            {
                if (rb.linearVelocity.magnitude > GhostFlightKickSpeed)
                {
                    rb.linearVelocity = rb.linearVelocity.normalized * GhostFlightKickSpeed;
                }
            }

            return;
        }

        // === БЕЗ УПРАВЛЕНИЯ ===
        if (currentMoveState == playerMovementState.nocontrol)
        {
            // Без ground damping: иначе отброс гаснет слишком быстро.
            rb.linearDamping = 0f;
            // The cap is the larger of MaxNoControlSpeed and the launch speed: an impulse of 1200
            // on mass 10 gives 120 m/s, so 120 applies instead of 80. MaxNoControlSpeed 0 turns
            // the cap off.
            float cap = Mathf.Max(MaxNoControlSpeed, _noControlLaunchSpeed);
            if (MaxNoControlSpeed > 0f)
            {
                if (rb.linearVelocity.magnitude > cap)
                {
                    rb.linearVelocity = rb.linearVelocity.normalized * cap;
                }
            }

            return;
        }

        // Limits speed on slopes and in air 
        if (IsRealGrounded || IsOnLadder)
            rb.linearDamping = groundDrag;
        else
            rb.linearDamping = 0f;
        
        // Speed before clamping, stored for other readers.
        currentPlayerSpeed = rb.linearVelocity.magnitude;

        // == МАКСИМАЛЬНАЯ ДОПУСТИМАЯ СКОРОСТЬ (ВСЕ ЗАВИСИТ ОТ БОНУСОВ)
        var limit = (maxPlayerSpeed + bunnyHopSpeed + TotalExtraSpeed) *
                    Characters.Stats.StatExtensions.Value(Characters.Stats.StatType.surv_player_speed);

        // НА НАКЛОНЕ
        if (OnSlope() && !exitingSlope)
        {
            // Ограничение скорости на склоне по длине ВДОЛЬ ПОВЕРХНОСТИ (по земле).
            Vector3 slopeVel = Vector3.ProjectOnPlane(rb.linearVelocity, slopeHit.normal);
            // Clamps the part of the velocity along the surface and drops the part along the
            // normal, so speed along the ramp matches flat ground.
            if (slopeVel.magnitude > limit)
                slopeVel = slopeVel.normalized * limit;

            rb.linearVelocity = slopeVel;
        }
        else
        {
            // Only limiting speed in horizontal plane and keeping y axis velocity
            Vector3 horizVel = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
            // Vertical speed is left alone, so jumps and falls are not cut by the horizontal
            // limit.
            if (horizVel.magnitude > limit)
            {
                Vector3 limitedHoriz = horizVel.normalized * limit;
                rb.linearVelocity = new Vector3(limitedHoriz.x, rb.linearVelocity.y, limitedHoriz.z);
            }
        }

        // === ОГРАНИЧЕНИЕ ВЕРТИКАЛЬНОЙ СКОРОСТИ ВВЕРХ ===
        if (maxYSpeed != 0 && rb.linearVelocity.y > maxYSpeed)
        {
            rb.linearVelocity = new Vector3(rb.linearVelocity.x, maxYSpeed, rb.linearVelocity.z);
        }

        // === ТЕРМИНАЛЬНАЯ СКОРОСТЬ ПАДЕНИЯ ===
        float fallCap = IsDashingDown ? MaxDiveDownSpeed : MaxFallSpeed;
        // A dive allows 90 m/s down, otherwise 55; each limits how far the body moves per step.
        if (rb.linearVelocity.y < -fallCap)
        {
            rb.linearVelocity = new Vector3(rb.linearVelocity.x, -fallCap, rb.linearVelocity.z);
        }
    }

    /// <summary>
    /// A ray from the centre with the standing half-height plus 0.2, against whatIsCeiling only.
    /// </summary>
    public bool IsCeiling()
    {
        if (Physics.Raycast(transform.position, Vector3.up, playerHeight * 0.5f + 0.2f, whatIsCeiling))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when horizontal speed exceeds WalkSpeed.
    /// </summary>
    public bool IsPlayerReachedMaxSpeed()
    {
        Vector3 _rb = rb.linearVelocity;
        _rb.y = 0;

        if (_rb.magnitude > WalkSpeed)
        {
            return true;
        }

        return false;
    }

    public float PlayerReachedPercentOfMaxSpeed()
    {
        Vector3 _rb = rb.linearVelocity;
        _rb.y = 0;

        // Horizontal speed over a fixed 13: 6.5 m/s gives 0.5. It is not clamped, so fast movement
        // gives values above 1.
        return _rb.magnitude / 13;
    }

    /// <summary>
    /// Also stores slopeHit, which GetSlopeMoveDirection, SlopeDirection, SlopeUpFactor and
    /// SpeedControl read later. Flat ground (angle 0) and anything steeper than maxSlopeAngle both
    /// return false.
    /// </summary>
    public bool OnSlope()
    {
        if (Physics.Raycast(transform.position, Vector3.down, out slopeHit, playerHeight * 0.5f + 0.3f, whatIsGround))
        {
            var angle = Vector3.Angle(Vector3.up, slopeHit.normal);
            return angle <= maxSlopeAngle && angle != 0;
        }

        return false;
    }

    public bool StepHit()
    {
        if (OnSlope())
        {
            return false;
        }

        // Только когда игрок реально стоит на земле, иначе боковые рэи
        // ловят стены и маскируют отсутствие ступеньки.
        if (!IsRealGrounded) return false;

        // A low ray must hit a vertical or overhanging face, and a higher ray must miss, for the
        // hit to count as a step rather than a wall.
        bool result = false;
        if (EasyRaycastVisualizer3D.Raycast(
                transform.position + Vector3.down * (playerHeight * 0.45f), moveDirection, ref stepHit, 1f,
                LayerMask.GetMask("Default", "PPRHD_Dynamic"), QueryTriggerInteraction.Ignore, true))
        {
            float angle = Vector3.Angle(Vector3.up, stepHit.normal);
            // Angles of 90° or more mean the normal is horizontal or points down.
            result = angle >= 90f && angle != 0;
        }

        // Anything at 0.2 height below the centre means a tall obstacle, not a step.
        if (Physics.Raycast(transform.position + Vector3.down * (playerHeight * 0.2f), moveDirection, 1f,
                LayerMask.GetMask("Default", "PPRHD_Dynamic")))
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Uses whatever slopeHit the last OnSlope call stored, so an OnSlope call should come first.
    /// </summary>
    public Vector3 GetSlopeMoveDirection()
    {
        return Vector3.ProjectOnPlane(moveDirection, slopeHit.normal).normalized;
    }

    public enum SlopeDir
    {
        None,
        Up,
        Down
    }

    public enum playerMovementState
    {
        walk = 0,
        crouch = 1,
        inAir = 2,
        dash = 3,
        nocontrol = 4,
        slide = 10,
        ladder = 20
    }

    /// <summary>
    /// Куда ведёт склон по направлению взгляда игрока (Orientation.forward),
    /// спроецированному на поверхность: вверх, вниз или ровно.
    /// </summary>
    public SlopeDir SlopeDirection()
    {
        if (!OnSlope()) return SlopeDir.None;

        // Uses the view facing, not the input direction, projected onto the stored slope normal.
        Vector3 along = Vector3.ProjectOnPlane(Orientation.forward, slopeHit.normal).normalized;

        // A ±0.01 dead zone treats almost level directions as None.
        if (along.y > 0.01f) return SlopeDir.Up;
        if (along.y < -0.01f) return SlopeDir.Down;
        return SlopeDir.None;
    }

    /// <summary>
    /// Насколько направление взгляда вдоль склона идёт вверх:
    ///
    ///   0 — не на склоне, ровно или вниз
    ///   1 — подъём с углом maxSlopeAngle
    ///
    /// Вертикальная составляющая направления вдоль склона делится на sin(maxSlopeAngle).
    /// </summary>
    public float SlopeUpFactor()
    {
        if (!OnSlope()) return 0f;

        Vector3 along = Vector3.ProjectOnPlane(Orientation.forward, slopeHit.normal).normalized;
        if (along.y <= 0f) return 0f;

        float maxSin = Mathf.Sin(maxSlopeAngle * Mathf.Deg2Rad);
        if (maxSin <= 0.0001f) return 0f;

        // With maxSlopeAngle 45 the divisor is about 0.707, so a facing with y 0.35 along the
        // slope gives about 0.5.
        return Mathf.Clamp01(along.y / maxSin);
    }

    /// <summary>
    /// Facing forward, flipped to backward when vertical input is negative; sideways input has no
    /// effect.
    /// </summary>
    private Vector3 GetDashOrientation(Transform transformTarget)
    {
        Vector3 forward;
        forward = default;
        forward = Orientation.transform.forward;

        if (verticalInput == 0 && horizontalInput == 0)
            forward = Orientation.transform.forward;

        if (verticalInput < 0)
            forward = Orientation.transform.forward * -1;

        return forward.normalized;
    }

    private Vector3 GetSliderOrientation(Transform transformTarget)
    {
        // Raw input on the given transform; with no input it uses the facing.
        Vector3 slidingDirection = transformTarget.forward * verticalInput + transformTarget.right * horizontalInput;

        if (verticalInput == 0 && horizontalInput == 0)
        {
            slidingDirection = transformTarget.forward;
        }

        // On a slope the direction is projected onto the surface, so its y sign later tells uphill
        // from downhill.
        if (OnSlope())
        {
            slidingDirection = Vector3.ProjectOnPlane(slidingDirection, slopeHit.normal);
        }

        return slidingDirection.normalized;
    }

    private void BunnyHop()
    {
        // Бонус бхопа (bunnyHopSpeed) копится в TryApplyBunnyHopSpeed и распадается здесь:
        // на земле и в воздухе, с вводом и без — с разной скоростью.
        bool movingInput = horizontalInput != 0 || verticalInput != 0;
        // Decay rate by case, for example 1 per second in the air while moving versus 6 with no
        // input.
        float reducePerSecond = IsCustomGrounded
            ? (movingInput ? BunnyHopMovingGroundDecay : BunnyHopNotMovingGroundDecay)
            : (movingInput ? BunnyHopMovingAirDecay : BunnyHopNotMovingAirDecay);

        // With 0.02 s steps and the ground moving rate of 1.8, the bonus drops by 0.036 per step.
        bunnyHopSpeed = Mathf.MoveTowards(bunnyHopSpeed, 0, reducePerSecond * Time.fixedDeltaTime);
        bunnyHopSpeed = Mathf.Clamp(bunnyHopSpeed, 0, BunnyHopMaxSpeed);

        // Counts as bunny hopping above 0.05 of bonus.
        IsBunnyHoping = bunnyHopSpeed > 0.05f;
        bunnyHopCurveProgress = BunnyHopMaxSpeed > 0f ? bunnyHopSpeed / BunnyHopMaxSpeed : 0f;
    }

    // ============== Extra speed over limit ==============

    /// <summary>
    /// Каждый физ-шаг: если задана цель драйва, доп. скорость гонится к ней и прибавка
    /// сразу уходит в velocity; иначе доп. скорость распадается.
    /// </summary>
    void ExtraSpeedTick()
    {
        // A drive chases its target at the given rate and pushes any gain into velocity at once;
        // without a drive the pool decays at the ground or air rate.
        if (extraSpeedDriving)
        {
            float before = extraSpeed;
            extraSpeed = Mathf.MoveTowards(extraSpeed, extraSpeedDriveTarget, extraSpeedDriveAccel * Time.fixedDeltaTime);
            float gained = extraSpeed - before;
            // Only increases are pushed into velocity; lowering the target reduces the limit but
            // not the current speed.
            if (gained > 0f) BumpExtraVelocity(gained);
        }
        else
        {
            // На земле без слайда — распад земли, иначе — воздуха.
            float decay = (IsRealGrounded && !IsSliding ? ExtraSpeedDecay : ExtraSpeedDecayAir) * ExtraSpeedDecayMultiplier;
            // A slide counts as air here, so slides decay at the gentler air rate.
            extraSpeed = Mathf.MoveTowards(extraSpeed, 0f, decay * Time.fixedDeltaTime);
        }
        extraSpeed = Mathf.Max(0f, extraSpeed);
        // Cleared every step so a drive stops as soon as its caller stops calling DriveExtraSpeed.
        extraSpeedDriving = false;

        // Доп. скорость отброса на земле тает своим, более жёстким распадом.
        float hazardDecay = (IsRealGrounded && !IsSliding ? HazardExtraSpeedDecay : ExtraSpeedDecayAir) * ExtraSpeedDecayMultiplier;
        // The hazard pool uses the harsher hazard rate on the ground and the same air rate in the
        // air.
        hazardExtraSpeed = Mathf.Max(0f,
            Mathf.MoveTowards(hazardExtraSpeed, 0f, hazardDecay * Time.fixedDeltaTime));
    }

    /// <summary>
    /// Сразу прибавляет скорость телу, чтобы буст отразился и в velocity, а не только в лимите.
    /// </summary>
    void BumpExtraVelocity(float amount)
    {
        if (amount <= 0f) return;
        if (_flyMode) return; // в полёте буст не нужен

        // Направление берём из текущей горизонтальной скорости; если её нет —
        // из moveDirection, иначе из Orientation.
        Vector3 horizVel = rb.linearVelocity;
        horizVel.y = 0f;
        // Keeps the current heading; without horizontal motion it uses the input direction, then
        // the facing.
        Vector3 dashDir = horizVel.sqrMagnitude > 0.01f
            ? horizVel.normalized
            : (moveDirection.sqrMagnitude > 0.01f ? moveDirection.normalized : Orientation.forward);

        rb.linearVelocity += dashDir * amount;
    }

    /// <summary>
    /// Adds speed to both the velocity and the ceiling; with multiplier 1.5, an amount of 3 adds
    /// 4.5 to each. Negative or zero amounts do nothing.
    /// </summary>
    public void AddExtraSpeed(float amount)
    {
        amount = Mathf.Max(0f, amount) * ExtraSpeedMultiplier;
        if (amount <= 0f) return;

        BumpExtraVelocity(amount);
        extraSpeed += amount;
    }

    /// <summary>
    /// Поднимает потолок дополнительной скорости без изменения velocity,
    /// используется когда скорость над лимитом уже придана.
    /// </summary>
    public void AddExtraSpeedCeiling(float amount)
    {
        // Same scaling as AddExtraSpeed but the velocity is left alone.
        amount = Mathf.Max(0f, amount) * ExtraSpeedMultiplier;
        if (amount <= 0f) return;

        extraSpeed += amount;
    }

    /// <summary>
    /// Adds to the hazard pool, which decays faster on the ground than the normal pool.
    /// </summary>
    public void AddHazardExtraSpeedCeiling(float amount)
    {
        amount = Mathf.Max(0f, amount) * ExtraSpeedMultiplier;
        if (amount <= 0f) return;

        hazardExtraSpeed += amount;
    }

    /// <summary>
    /// Доп. скорость во время слайда по склону: цель растёт с крутизной на спуске
    /// (локальный -Y) и на подъёме (+Y). На подъёме она задаётся лишь в пределах
    /// SlideUpExtraSpeedDuration, дальше доп. скорость распадается обычным распадом.
    /// </summary>
    void DriveSlideSlopeExtraSpeed()
    {
        // Without a config no drive runs and extra speed only decays.
        var col = ExtraSpeedConfig;
        if (col == null) return;

        float maxSin = Mathf.Sin(maxSlopeAngle * Mathf.Deg2Rad);
        if (maxSin <= 0.0001f) return;

        if (slidingDirection.y < -0.01f)
        {
            // Спуск: сброс бюджета подъёма.
            _slideUpExtraTimer = 0f;
            if (col.SlideDownExtraSpeedTarget > 0f)
            {
                // Downhill target grows with steepness: with maxSlopeAngle 45, a direction y of
                // -0.35 gives t 0.5, so half of SlideDownExtraSpeedTarget.
                float t = Mathf.Clamp01(-slidingDirection.y / maxSin);
                DriveExtraSpeed(col.SlideDownExtraSpeedTarget * t, col.SlideDownExtraSpeedAccel);
            }
        }
        else if (slidingDirection.y > 0.01f)
        {
            // Подъём: пока бюджет времени не вышел, доп. скорость растёт с крутизной.
            if (col.SlideUpExtraSpeedTarget > 0f && _slideUpExtraTimer < col.SlideUpExtraSpeedDuration)
            {
                // Uphill drive uses up the budget counted in physics time; after
                // SlideUpExtraSpeedDuration the normal decay takes over.
                _slideUpExtraTimer += Time.fixedDeltaTime;
                float t = Mathf.Clamp01(slidingDirection.y / maxSin);
                DriveExtraSpeed(col.SlideUpExtraSpeedTarget * t, col.SlideUpExtraSpeedAccel);
            }
        }
    }

    /// <summary>Задаёт цель доп. скорости, FixedUpdate гонится к ней.</summary>
    public void DriveExtraSpeed(float target, float accelPerSec)
    {
        // Target scaled by ExtraSpeedMultiplier, the rate is not; both are floored at 0.
        extraSpeedDriveTarget = Mathf.Max(0f, target) * ExtraSpeedMultiplier;
        extraSpeedDriveAccel = Mathf.Max(0f, accelPerSec);
        extraSpeedDriving = true;
    }

    /// <summary>
    /// Clears both pools and any pending drive.
    /// </summary>
    public void ResetExtraSpeed()
    {
        extraSpeed = 0f;
        hazardExtraSpeed = 0f;
        extraSpeedDriving = false;
    }

    /// <summary>
    /// Прибавляет горизонтальную скорость игрока вдоль направления движения (BunnyHopGainPerJump за успешный прыжок).
    /// </summary>
    private void TryApplyBunnyHopSpeed()
    {
        // Needs movement input and at least 80% of WalkSpeed horizontally, so idle hops earn
        // nothing.
        if (moveDirection.sqrMagnitude <= 0.01f) return;

        Vector3 vel = rb.linearVelocity;
        vel.y = 0f;
        float currentSpeed = vel.magnitude;
        if (currentSpeed < WalkSpeed * 0.8f) return; // idle jump не считается бхопом

        // Grows by BunnyHopGainPerJump per jump, up to BunnyHopMaxSpeed.
        bunnyHopSpeed = Mathf.Min(bunnyHopSpeed + BunnyHopGainPerJump, BunnyHopMaxSpeed);

        // limit иначе бхоп будет перезаписывать лимит
        float limit = (maxPlayerSpeed + bunnyHopSpeed + TotalExtraSpeed) *
                      Characters.Stats.StatExtensions.Value(Characters.Stats.StatType.surv_player_speed);
        if (currentSpeed > 0.01f)
        {
            Vector3 preserved = vel.normalized;
            // Example: at 8 m/s with maxPlayerSpeed 7, a new bonus of 1.5 and a stat of 1, the
            // limit is 8.5 and min(9.5, 8.5) sets 8.5 m/s along the current heading.
            float applied = Mathf.Min(currentSpeed + BunnyHopGainPerJump, limit);
            rb.linearVelocity = new Vector3(preserved.x * applied, rb.linearVelocity.y, preserved.z * applied);
        }
    }


    private void BunnyHopAddToTimer()
    {
    }

    private void BunnyHopSubstractFromTimer()
    {
     
    }

    /// <summary>
    /// Clears velocity, slide force and input axes; the kinematic toggle around the velocity write
    /// leaves the body dynamic afterwards.
    /// </summary>
    public void Stop()
    {
        SlideForce = 0;
        rb.isKinematic = true;
        rb.linearVelocity = Vector3.zero;
        horizontalInput = 0;
        verticalInput = 0;
        rb.isKinematic = false;
    }

    public void StopNoKinematic()
    {
        // Остановка без перевода тела в кинематику.
        SlideForce = 0;
        rb.linearVelocity = Vector3.zero;
        horizontalInput = 0;
        verticalInput = 0;
    }

    /// <summary>
    /// Применяет силу к игроку. Если timeWithNoControl больше 0, игрок сначала останавливается,
    /// дэш и слайд сбрасываются, а управление выключается на это время.
    /// </summary>
    /// <param name="force"></param>
    /// <param name="forceMode"></param>
    /// <param name="timeWithNoControl">Время которое игрок не будет иметь права управлять но силы будут действовать все равно</param>
    public void AddForceToPlayerNoControl(Vector3 force, ForceMode forceMode, float timeWithNoControl, bool fromHazard = false)
    {
        // A positive time first stops the player, ends dash and slide, and locks input; the force
        // itself is always applied after that.
        if (timeWithNoControl > 0)
        {
            Stop();
            ResetDash();
            DashForce = 0;
            if (IsSliding)
            {
                SlidingTimer?.Cancel();
                EnableDisableSlide(false);
                if (_gameOptions.GetUpAfterSlide)CustomCrouch(false);
            }
            SlideForce = 0;
            _input.WASDEnabled = false;
            // Also set directly so SpeedControl's knockback rules apply from the next step, before
            // StateHandler runs.
            currentMoveState = playerMovementState.nocontrol;
            // Переводим силу отброса в м/с: Impulse это кг·м/с.
            _noControlLaunchSpeed = forceMode == ForceMode.Impulse
                ? force.magnitude / rb.mass
                : (forceMode == ForceMode.VelocityChange ? force.magnitude : 0f);
            // Only the newest knockback timer restores input; a new knockback replaces the pending
            // one.
            AddForceNoControlTimer?.Cancel();
            AddForceNoControlTimer = Timer.Register(timeWithNoControl, delegate
            {
                _input.WASDEnabled = true;
                _noControlLaunchSpeed = 0f;
            });
        }
        rb.AddForce(force, forceMode);

        // Доп. скорость по горизонтальной силе отброса.
        var col = ExtraSpeedConfig;
        if (col != null && col.KnockbackExtraSpeedPerForce > 0f)
        {
            Vector3 horiz = new Vector3(force.x, 0f, force.z);
            // The extra-speed ceiling grows with the horizontal size of the force only, so the
            // limit does not cut the knockback.
            float gain = horiz.magnitude * col.KnockbackExtraSpeedPerForce;
            if (fromHazard) AddHazardExtraSpeedCeiling(gain); else AddExtraSpeedCeiling(gain);
        }
    }

    /// <summary>
    /// While touching a body on PushLayers, pushes it with 100 N along the facing at its collider
    /// centre, every physics step of contact.
    /// </summary>
    private void OnCollisionStay(Collision collisionInfo)
    {
        if (((1 << collisionInfo.collider.gameObject.layer) & PushLayers) != 0)
        {
            var body = collisionInfo.collider.GetComponentInParent<Rigidbody>();
            if (body != null)
            {
                body.AddForceAtPosition(Orientation.forward * 100f, collisionInfo.collider.bounds.center, ForceMode.Force);
            }
        }
    }

    void FootStepSounds()
    {
        // Skipped entirely while IsLegSeen; m_PrevPos then stays where it was.
        if (IsLegSeen)
        {
            return;
        }


        if (!IsOnMovingPlatform)
        {
            m_DistanceTravelled += (transform.position - m_PrevPos).magnitude;
        }
        else
        {
            // On moving platforms only horizontal travel counts, so the platform's vertical motion
            // does not add steps.
            m_DistanceTravelled += Vector3.Distance(new Vector3(transform.position.x, 0, transform.position.z),
                new Vector3(m_PrevPos.x, 0, m_PrevPos.z));
        }


        // One step per 2 to 2.5 m with the default distance; the random extra changes after each
        // step.
        if (m_DistanceTravelled >= m_StepDistance + m_StepRand &&
            IsRealGrounded && currentMoveState != playerMovementState.slide)
        {
            _gameSounds.PlayMaterialSound(transform.position, default, true, 2f);
            m_StepRand = Random.Range(0f, 0.5f);
            m_DistanceTravelled = 0;
        }

        // Step sound for ladder
        if (m_DistanceTravelled >= m_StepDistance + m_StepRand && IsOnLadder)
        {
            // Ladder climbing uses the same distance counter with its own sound.
            GameSounds.Instance.PlayOneShot("event:/SFX/Player/ClimbLadder", transform.position);
            m_StepRand = Random.Range(0f, 0.5f);
            m_DistanceTravelled = 0;
        }

        m_PrevPos = transform.position;
    }

    /// <summary>
    /// A ray 0.5 up and 1 m forward must hit Default geometry, and a 0.5 sphere one player height
    /// above the hit point must be free; that point becomes the target.
    /// </summary>
    public bool CanGrabLedge(out Vector3 targetPosition)
    {
        var dir = Orientation.transform.forward;
        targetPosition = Vector3.zero;
        RaycastHit hit = new RaycastHit();

        if (EasyRaycastVisualizer3D.Raycast(transform.position + Vector3.up * ledgeCheckHeight, dir, ref hit,
                ledgeGrabDistance, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore, true))
        {
            // Rejects only faces whose normal points down, such as the underside of an overhang.
            var overlapped = (Vector3.Angle(Vector3.up, hit.normal) <= 90);
            if (overlapped)
            {
                var checkSphere = Physics.CheckSphere(hit.point + Vector3.up * playerHeight, 0.5f,
                    LayerMask.GetMask("Default"));
                if (!checkSphere)
                {
                    targetPosition = hit.point + Vector3.up * playerHeight;
                    return true;
                }
            }
        }

        return false;
    }

    public Vector3 OppositeForceDirection(Vector3 position)
    {
        Vector3 fixedDirection;
        Vector3 prohibitedDirection;

        // Direction from the given position toward the player, normalised.
        fixedDirection = PPRHD_static_tools.GetDirectionAtoB(position, PPRHD_player_locomotion_rb.Instance.transform.position,true);
        fixedDirection = fixedDirection.normalized;

        fixedDirection = fixedDirection.normalized;

        prohibitedDirection = Vector3.ProjectOnPlane(fixedDirection, Vector3.up).normalized;

        // Limits elevation to 45°: a direction 70° above horizontal is rotated down to 45° along
        // the same heading, and one below is raised the same way.
        if (Vector3.Angle(fixedDirection, prohibitedDirection) > 45)
        {
            fixedDirection = Quaternion.AngleAxis(45 * Mathf.Sign(fixedDirection.y),
                Vector3.Cross(prohibitedDirection, Vector3.up)) * prohibitedDirection;
        }

        return fixedDirection;
    }

    #region RedArrow

    /// <summary>
    /// Extrapolates with constant acceleration: velocity 10 m/s forward with no change gives 5 m
    /// ahead after 0.5 s.
    /// </summary>
    public Vector3 PredictPosition(float deltaTime)
    {
        // Acceleration is the change since the start of the latest FixedUpdate divided by the
        // fixed step.
        Vector3 velocityDelta = (rb.linearVelocity - _lastVelocity) / Time.fixedDeltaTime;
        return rb.position + rb.linearVelocity * deltaTime + velocityDelta * (0.5f * deltaTime * deltaTime);
    }

    #endregion
}
