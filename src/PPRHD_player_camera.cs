/*
 * Drives the first-person camera rig: it follows the player's camera locator, turns it from look
 * input plus recoil and aim assist, and adds head bob, strafe tilt, landing dip, step-up
 * smoothing, speed lines and railgun zoom. Dependencies arrive through Zenject in Construct before
 * Start wires the locomotion events and option streams. Each frame Update handles FOV and effects,
 * LateUpdate places and rotates the rig, and FixedUpdate applies bob and tilt. A running death cam
 * takes over placement. Static helpers test visibility and line of sight for other systems, and
 * jumpscares lock and restore input and weapons.
 */
using System.Collections.Generic;
using System.Linq;
using Controls;
using DG.Tweening;
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using Player;
using Sirenix.OdinInspector;
using StateMachine;
using UniRx;
using UnityEngine;
using UnityTimer;
using Zenject;

/// <summary>
/// Singleton camera rig exposed to other systems through IPlayerCamera; the transform this script
/// sits on is the rig root that LateUpdate moves and rotates.
/// </summary>
public class PPRHD_player_camera : Singleton<PPRHD_player_camera>, IPlayerCamera
{
    [Inject] private IInput _input;
    [Inject] private IWeapons _weapons;
    [Inject] private Options.IGameOptions _gameOptions;
    [Inject] private IGameStateMachine _gameStateMachine;
    
    [Header("Transforms")]
    public Transform playerCameraLocator, locatorFirstPersonItem, ShakeCamera, LocatorFirstPersonPosition, LocatorBob, YcamHandle;

    public Animator Animator;
    /// <summary>
    /// Pitch (xRotation, kept in -90..90) and yaw (yRotation, unbounded) in degrees, accumulated
    /// from input and rebuilt into the rig rotation by ApplyRotation.
    /// </summary>
    public float xRotation, yRotation;

    [Header("HeadBob")] 
    public float headBobAmplitudeY = 0.015f;
    public float headBobFrequencyY = 20f;
    public float headBobAmplitudeX = 0.015f;
    public float headBobFrequencyX = 20f;

    /// <summary>
    /// Horizontal speed below which Headbob stops adding bob and eases the bob transform back to
    /// zero.
    /// </summary>
    private float _headBobMinSpeed = 3f;
    public Transform HeadBobTransform;
    private Vector3 startPos;
    private PPRHD_player_locomotion_rb player_LocomotionRb;
    private float _tiltAmount;

    [Header("SwayTilt")]
    public Transform TiltTransform;
    public float MaxTiltAmount = 1f;
    public float maxTiltAngle = 2f;
    public float TiltSpeed = 2.5f;
    private float mouseX, mouseY;
    
    [Header("YBobOnLanding")]
    public float YCamBobMaxAmount = 0.25f;
    public float YCamBobPlayerVelMp = 1f;
    public float YCamBobMoveSpeed = .25f;
    public float YCamTimeToRestoreStaticPos = .25f;
    public Transform YCamBobOnLandStaticPos;
    private Tween DotweenYCamBob;
    private Timer YCamTimer;
    
    //FOV
    public Camera FPSCamera;
    private Tween FovTween1, FovTween2;
    /// <summary>
    /// True while the railgun secondary-fire zoom is held; it cuts look sensitivity to a quarter
    /// and blocks the speed FOV boost.
    /// </summary>
    private bool FovChanged = false;
    private float _zoomSensetivityModifier = 1f;
    /// <summary>
    /// FPS camera FOV read in Construct, which DoFow(-1) restores.
    /// </summary>
    private float _fpsBaseFov;
    
    private Timer _jumpScareTimer; 
    [Header("Jumpscares")] 
    public List<Jumpscare> jumpScares;
    private Jumpscare _currentJumpscare;
    public bool IsLookingAboveHorizon;

    [Header("HealVFX")] public PPRHD_VFX_HealVfx healVfx; 
    
    [Header("StepUpSmoothing")] 
    public float stepSmoothTime = 0.12f;
    [SerializeField] private ParticleSystem _speedLines;
    private float _speedLinesAspect;
    private float _speedLinesBaseWidth;

    private float _speedFovBoost;
    private const float SpeedFovBoostMax = 10f;
    
    private float _stepCamOffset;
    private float _stepCamVelocity;
    
    public Camera Camera { get; private set; }
    /// <summary>
    /// True while a jumpscare is set, from StartJumpscare until StopJumpscare clears it.
    /// </summary>
    public bool IsJumpScared => _currentJumpscare;
    public int CameraCollisionMask { get; private set; }
    public float cameraCollisionRadius = 0.15f;
    
    public MELDEVO_ThirdPersonView ThirdPerson => _thirdPerson;

    [Header("CameraMagnetism")] 
    public bool enableMagnetism = true;
    public bool enableFriction  = true;
    public bool enableFollow    = true;
    [Range(.1f,   5)]       public float   magnetismRadius   = 2f;
    [Range(1, 100)]       public float   magnetismMaxRange 	= 40f;  
    [Range(1,    60)]      public float   magnetismAngle    = 20f;
    [Range(0f, 1f)] public float frictionStrength = 0.5f;
    [Range(0f, 1f)] public float followStrength  = 0.3f;
    private LayerMask _magnetismEnemyMask;
    private Transform _magnetismTarget;
    
    /// <summary>
    /// Scratch buffers that each IsVisible(BoxCollider) call overwrites: 8 corners and depths, at
    /// most 20 projected points (8 corners plus one near-plane crossing on each of the 12 edges),
    /// and one more slot in the hull.
    /// </summary>
    private static readonly Vector3[] BoxCorners = new Vector3[8];
    private static readonly float[] BoxDepths = new float[8];
    private static readonly List<Vector2> BoxScreenPoints = new(20);
    private static readonly List<Vector2> BoxHull = new(21);
    
    /// <summary>
    /// Sort order for the monotone chain: by x, ties broken by y.
    /// </summary>
    private static readonly System.Comparison<Vector2> ByXThenY = (a, b) =>
        a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y);
    PlayerDeathCam _deathCam;
    MELDEVO_ThirdPersonView _thirdPerson;
    PPRHD_FPViewmodelTurn _viewmodelTurn;
    
    public Transform Transform => transform;
    public Vector2   Rotation
    {
        get => new Vector2(xRotation, yRotation);
        // Setting Rotation clamps pitch and applies the rotation at once through
        // SetInitialRotation.
        set => SetInitialRotation(value);
    }
    public Vector3   Forward
    {
        get => Transform.forward;
        // Setting Forward points the rig and then re-reads pitch and yaw from it, so later look
        // input continues from the new direction.
        set => ApplyForward(value);
    }
    public Vector3   Position => Transform.position;
    public Vector3   Left => -Right;
    public Vector3   Right => Transform.right;
    public RecoilController Recoil { get; private set; }
    public bool HasObstaclesBetween<T>(
        T target,
        LayerMask? mask = null,
        params Collider[] ignoredColliders) where T : Object
    {
        return HasObstaclesBetween(transform, target, mask, ignoredColliders);
    }
    
    [Header("DeathCam")]
    public PlayerDeathCamSettings deathCam = new PlayerDeathCamSettings();
    /// <summary>
    /// Distance cut from the obstacle ray so it stops just short of the target's centre (a 5 m
    /// target gives a 4.9 m ray); also reused as a factor for the landing dip.
    /// </summary>
    private const float TargetSkin = 0.1f;
    
    public PPRHD_FPViewmodelTurn ViewmodelTurn
    {
        get
        {
            // The turn component is added to LocatorBob on first access and cached for later
            // calls.
            if (!_viewmodelTurn)
                _viewmodelTurn = LocatorBob.gameObject.AddComponent<PPRHD_FPViewmodelTurn>();
            return _viewmodelTurn;
        }
    }
    public void ResetViewmodelTurn()
    {
        // Does nothing if ViewmodelTurn was never accessed.
        if (_viewmodelTurn) _viewmodelTurn.ResetNow();
    }
    
    
    
    public bool IsVisible(Component component)
    {
        // Tests only the component's pivot: it is visible when in front of the camera (z > 0) and
        // inside the pixel rectangle, whatever its extent.
        var screen = Camera.WorldToScreenPoint(component.transform.position);
        return screen.z > 0
               && screen.x >= 0 && screen.x <= Screen.width
               && screen.y >= 0 && screen.y <= Screen.height;
    }
    
    /// <summary>
    /// Tests whether any part of the box overlaps a viewport rectangle shrunk by margin on each
    /// side (0..1 units, so 0.1 keeps 0.1..0.9), after clipping the box at the near plane.
    /// </summary>
    public bool IsVisible(BoxCollider box, float margin)
    {
        var camT = Camera.transform;
        var camPos = camT.position;
        var camForward = camT.forward;
        var near = Camera.nearClipPlane;

        var boxT = box.transform;
        var halfSize = box.size * 0.5f;

        // 1. Transform all 8 box corners to world space, compute view-space depth
        for (int i = 0; i < 8; i++)
        {
            // Bits 0, 1 and 2 of i choose the negative or positive half-size on x, y and z, so i =
            // 5 is (+x, -y, +z).
            var localCorner = box.center + new Vector3(
                (i & 1) == 0 ? -halfSize.x : halfSize.x,
                (i & 2) == 0 ? -halfSize.y : halfSize.y,
                (i & 4) == 0 ? -halfSize.z : halfSize.z);

            BoxCorners[i] = boxT.TransformPoint(localCorner);
            BoxDepths[i] = Vector3.Dot(BoxCorners[i] - camPos, camForward);
        }

        BoxScreenPoints.Clear();

        // 2. Collect visible corners + near-plane crossings on each edge
        for (int i = 0; i < 8; i++)
        {
            bool aIn = BoxDepths[i] >= near;
            if (aIn)
                AddScreenPoint(BoxCorners[i]);

            // Visits each of the 12 edges once: from corner i along each axis bit that is clear in
            // i to the corner j that has it set.
            for (int bit = 1; bit < 8; bit <<= 1)
            {
                if ((i & bit) != 0) continue;
                int j = i | bit;
                if (aIn == (BoxDepths[j] >= near)) continue;

                // Fraction along the edge where depth equals the near plane; with depths -1 and 3
                // and near 0.3, t = 1.3 / 4 = 0.325.
                float t = (near - BoxDepths[i]) / (BoxDepths[j] - BoxDepths[i]);
                AddScreenPoint(Vector3.Lerp(BoxCorners[i], BoxCorners[j], t));
            }
        }

        // No points means the whole box lies behind the near plane.
        if (BoxScreenPoints.Count == 0)
            return false;

        // 3. Margin-rect tests
        float min = margin, max = 1f - margin;
        bool allOutLeft = true, allOutRight = true, allOutDown = true, allOutUp = true;
        foreach (var p in BoxScreenPoints)
        {
            // Any point inside the margin rectangle proves overlap at once.
            if (p.x >= min && p.x <= max && p.y >= min && p.y <= max)
                return true;
            allOutLeft &= p.x < min;
            allOutRight &= p.x > max;
            allOutDown &= p.y < min;
            allOutUp &= p.y > max;
        }
        // If every point is past one side of the rectangle, that side separates them; these are
        // the rectangle-edge axes, and the hull edges are tested next.
        if (allOutLeft || allOutRight || allOutDown || allOutUp)
            return false;

        // 4. Separation test: do all margin-rect corners lie outside one hull edge?
        BuildHull();
        // Fewer than three hull points means the projection is collinear and has no area.
        if (BoxHull.Count < 3)
            return false;
        for (int i = 0; i < BoxHull.Count; i++)
        {
            var a = BoxHull[i];
            var b = BoxHull[(i + 1) % BoxHull.Count];
            // Cross < 0 puts a point on the clockwise, outer side of this counter-clockwise hull
            // edge, so all four rectangle corners there mean no overlap.
            if (Cross(a, b, new Vector2(min, min)) < 0 &&
                Cross(a, b, new Vector2(max, min)) < 0 &&
                Cross(a, b, new Vector2(min, max)) < 0 &&
                Cross(a, b, new Vector2(max, max)) < 0)
                return false;
        }
        return true;
    }

    void AddScreenPoint(Vector3 world)
    {
        // Viewport coordinates (0..1 across the screen); z is dropped, so only points already
        // known to be in front are passed in.
        var vp = Camera.WorldToViewportPoint(world);
        BoxScreenPoints.Add(new Vector2(vp.x, vp.y));
    }

    /// <summary>
    /// Builds the counter-clockwise convex hull of BoxScreenPoints into BoxHull; the sort reorders
    /// BoxScreenPoints in place.
    /// </summary>
    static void BuildHull()
    {
        BoxScreenPoints.Sort(ByXThenY);
        BoxHull.Clear();

        // Andrew monotone chain
        foreach (var p in BoxScreenPoints)
        {
            // Pops while the last two points and p do not turn left; this also drops collinear
            // points.
            while (BoxHull.Count >= 2 && Cross(BoxHull[BoxHull.Count - 2], BoxHull[BoxHull.Count - 1], p) <= 0)
                BoxHull.RemoveAt(BoxHull.Count - 1);
            BoxHull.Add(p);
        }
        // Points at or below this index belong to the lower hull, so the upper pass never pops
        // them.
        int lower = BoxHull.Count + 1;
        for (int i = BoxScreenPoints.Count - 2; i >= 0; i--)
        {
            var p = BoxScreenPoints[i];
            while (BoxHull.Count >= lower && Cross(BoxHull[BoxHull.Count - 2], BoxHull[BoxHull.Count - 1], p) <= 0)
                BoxHull.RemoveAt(BoxHull.Count - 1);
            BoxHull.Add(p);
        }
        // The last point added equals the first, so it is dropped to close the loop once.
        BoxHull.RemoveAt(BoxHull.Count - 1);
    }

    /// <summary>
    /// Twice the signed area of triangle abc: positive for a left turn, negative for a right turn,
    /// zero when collinear.
    /// </summary>
    static float Cross(Vector2 a, Vector2 b, Vector2 c) =>
        (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    
    public bool IsPointedAt(Component component)
    {
        // Sphere cast of radius 1 up to 1000 m that only hits the collider's own layer; true when
        // the first hit is that collider.
        if (component is Collider targetCollider)
        {
            int targetLayer = targetCollider.gameObject.layer;
            int targetLayerMask = 1 << targetLayer;
            Physics.SphereCast(Position, 1f, Forward, out RaycastHit hitInfo, 1000f, targetLayerMask);
            return hitInfo.collider == targetCollider;
        }
        else
        {
            // For any other component, true if any collider on it or its children is pointed at.
            return component.GetComponentsInChildren<Collider>().Any(IsPointedAt);
        }
    }
    
    public static bool HasObstaclesBetween<T>(
    Transform from,
    T target,
    LayerMask? mask = null,
    params Collider[] ignoredColliders) where T : Object
    {
        // Resolve T -> GameObject
        GameObject go = target as GameObject;
        // A target that is neither a GameObject nor a Component returns false, meaning no
        // obstacle.
        if (go == null)
        {
            var comp = target as Component;
            if (comp == null) return false;
            go = comp.gameObject;
        }
        
        // Uses the target's own collider, else one in its children; with none, aims at the
        // transform position instead of the bounds centre.
        if (!go.TryGetComponent<Collider>(out var collider))
        {
            go.TryGetComponentInChildren<Collider>(out collider);
        }

        Vector3 targetPos;
        if (!collider)
        {
            targetPos = go.transform.position;
        }
        else
        {
            targetPos = collider.bounds.center;
        }
        
        var camPos = from.position;
        var dir = targetPos - camPos;
        var distance = Mathf.Max(0f, dir.magnitude - TargetSkin);
        // With no mask given, only the Default and PPRHD_Dynamic layers count as obstacles.
        var layerMask = mask ?? LayerMask.GetMask("Default", "PPRHD_Dynamic");

        if (EasyRaycastVisualizer3D.Raycast(camPos, dir, out var hit, distance,
                layerMask))
        {
            // A hit on the target's own collider or on one of ignoredColliders does not count as
            // an obstacle.
            if (collider == null || collider != hit.collider)
            {
                if (ignoredColliders.Length == 0 ||
                    ignoredColliders.All(c => c != hit.collider))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public static bool HasObstaclesBetween(
        Vector3 from,
        Vector3 to,
        LayerMask? mask = null,
        params Collider[] ignoredColliders)
    {
        // Unlike the generic overload, the ray runs the full distance with no skin, so a collider
        // at the end point counts unless it is ignored.
        var dir = to - from;
        var distance = dir.magnitude;
        var layerMask = mask ?? LayerMask.GetMask("Default", "PPRHD_Dynamic");
        
        if (EasyRaycastVisualizer3D.Raycast(from, dir, out var hit, distance, layerMask))
        {
            if (ignoredColliders.Length == 0 ||
                ignoredColliders.All(c => c != hit.collider))
            {
                return true;
            }
        }

        return false;
    }
    
    [Inject]
    private void Construct(IScreenshotMaker screenshotMaker)
    {
        // Runs at injection, before Start; Camera is the first camera in the children, and the
        // recoil and third-person components are added here and get the container.
        Camera = GetComponentInChildren<Camera>();
        _fpsBaseFov = FPSCamera.fieldOfView;
        Recoil = Camera.gameObject.AddComponent<RecoilController>().Inject(DiContainer);
        _thirdPerson = gameObject.AddComponent<MELDEVO_ThirdPersonView>().Inject(DiContainer);
        screenshotMaker.SetCamera(Camera);
    }

    void Start()
    {
        // Reads the starting pitch and yaw from the placed transform.
        SetInitialRotation();

        player_LocomotionRb = PPRHD_player_locomotion_rb.Instance;
        
        // The rig collides with ground layers and doors when kept out of geometry.
        CameraCollisionMask = (int)player_LocomotionRb.whatIsGround
                            | LayerMask.GetMask("PPRHD_Doors");

        _magnetismEnemyMask = LayerMask.GetMask("PPRHD_AI", "PPRHD_Explosives");
                            
        // Emission starts at zero and existing particles are cleared, so lines appear only once
        // Update raises the rate; the base width is stored for FitSpeedLinesToAspect.
        var emission = _speedLines.emission;
        emission.rateOverTime = 0f;
        _speedLines.Clear();
        _speedLinesBaseWidth = _speedLines.main.startSizeXMultiplier;
        
        player_LocomotionRb.OnPlayerLanded.AddListener(YcamBobOnLanded);
        player_LocomotionRb.OnStepUp.AddListener(OnPlayerSteppedUp);

        // AddTo(this) ties these option subscriptions to this component's lifetime; each new FOV
        // value is applied directly.
        _gameOptions.Fov.Subscribe(HandleFov).AddTo(this);
        
        _gameOptions.AutoAimToggle.Subscribe(v => enableMagnetism = v).AddTo(this);
        _gameOptions.AutoAimStrength.Subscribe(v => followStrength = v).AddTo(this);
    }
    
    private void HandleFov(int fov)
    {
        Camera.fieldOfView = fov;
    }
    
    /// <summary>
    /// Scales the speed lines with the screen diagonal, relative to the
    /// diagonal of a 16:9 frame.
    /// </summary>
    private void FitSpeedLinesToAspect()
    {
        float aspect = Camera.aspect;
        // Skips the work unless the aspect changed since the last fit.
        if (Mathf.Approximately(aspect, _speedLinesAspect)) return;
        _speedLinesAspect = aspect;

        // The divisor is the squared diagonal of a 16:9 frame, (16/9)² + 1, so 16:9 gives scale 1
        // and 21:9 gives about sqrt(6.44) / 2.04 ≈ 1.25.
        float scale = Mathf.Sqrt(aspect * aspect + 1f) / Mathf.Sqrt(4.160494f);
        _speedLines.transform.localScale = Vector3.one * scale;

        // Particle sizes are not affected by the object's transformation scale.
        var main = _speedLines.main;
        main.startSizeXMultiplier = _speedLinesBaseWidth / scale;
    }

    private void ApplyForward(Vector3 forward)
    {
        Transform.forward = forward;
        SetInitialRotation();
    }
    
    private void SetInitialRotation(Vector2? rotation = null)
    {
        if (rotation is { } r)
        {
            xRotation = Mathf.Clamp(r.x, -90f, 90f);
            yRotation = r.y;
            ApplyRotation();
        }
        else
        {
            // Euler x comes back in 0..360, so 350 becomes -10 before the pitch clamp.
            var euler = transform.rotation.eulerAngles;

            if (euler.x > 180f)
                euler.x -= 360f;
            
            xRotation = Mathf.Clamp(euler.x, -90f, 90f);
            yRotation = euler.y;
        }
    }

    void Update()
    {
        // Forward speed in the rig's own space decides whether speed lines spawn.
        var velInCamSpace = transform.InverseTransformDirection(player_LocomotionRb.rb.linearVelocity);
        var emission = _speedLines.emission;
        if (_gameOptions.ShowSpeedlines)
        {
            if (!_speedLines.isPlaying) _speedLines.Play();
            FitSpeedLinesToAspect();
            // Above 14 m/s forward, the rate follows bunny-hop progress from 0.8 to 1: progress
            // 0.9 gives 50 per second; otherwise the rate falls by 100 per second toward zero.
            if (velInCamSpace.z > 14f)
            {
                float t = Mathf.InverseLerp(0.8f, 1f, player_LocomotionRb.bunnyHopCurveProgress);
                emission.rateOverTime = t * 100f;
            }
            else
            {
                float x = emission.rateOverTime.constant;
                emission.rateOverTime = Mathf.MoveTowards(x, 0f, 100f * Time.deltaTime);
            }
        }
        else if (_speedLines.isPlaying)
            _speedLines.Stop();
        
        IsLookingAboveHorizon = transform.forward.y > 0f;
        
        _zoomSensetivityModifier = FovChanged ? 0.25f : 1f;
        
        
        // Elastic ease of the camera handle toward the landing target that YcamBobOnLanded sets
        // and its timer resets.
        YcamHandle.localPosition = Easing.Vector3ElasticOut(YcamHandle.localPosition,YCamBobOnLandStaticPos.localPosition, Time.deltaTime * YCamBobMoveSpeed);

        // The railgun zooms both cameras to 20 while secondary fire is held; with any other
        // weapon, or none, an active zoom is undone.
        if (_weapons.EquippedWeapon && _weapons.EquippedWeapon.myWeaponType == PPRHD_weapon_type.RailGun)
        {
            if (_input.GetKeyDown(GameKey.FireSecondary))
            {
                if (!FovChanged)
                {
                    FovChanged = true;
                    DoFow(20f, 0.25f);
                }
            }
            
            if (_input.GetKeyUp(GameKey.FireSecondary))
            {
                if (FovChanged)
                {
                    FovChanged = false;
                    DoFow(-1f, 0.25f);
                }
            }
        }
        else
        {
            if (FovChanged)
            {
                FovChanged = false;
                DoFow(-1f, 0.25f);
            }
        }
        
        // Outside zoom, a speed boost over 0.01 stops any FOV tweens and sets both cameras
        // directly each frame.
        if (!FovChanged && _speedFovBoost > 0.01f)
        {
            FovTween1?.Kill();
            FovTween2?.Kill();
            float cameraFov = _gameOptions.Fov.Value + _speedFovBoost;
            Camera.fieldOfView = cameraFov;
            FPSCamera.fieldOfView = _fpsBaseFov + _speedFovBoost;
        }
    }
    
    private void LateUpdate()
    {
        // While the death cam is running, nothing else here moves the rig.
        if (_deathCam != null) return;
        // While the death cam is running it owns the camera placement.
        _stepCamOffset = Mathf.SmoothDamp(_stepCamOffset, 0f, ref _stepCamVelocity, stepSmoothTime);
        transform.position = playerCameraLocator.position
                             + Vector3.up * _stepCamOffset;
        RotatePlayerCamera();
        // The third-person view places the camera when it returns true; otherwise the first-person
        // rig is pushed out of walls.
        if (_thirdPerson == null || !_thirdPerson.PlaceCamera())
            KeepCameraOutOfGeometry();
    }

    public void StartDeathCam(PPRHD_Damage damage, Vector3 playerVelocity,
        System.Action onFinished)
    {
        // Only one death cam runs at a time; any railgun zoom is undone and first person is forced
        // before it spawns.
        if (_deathCam != null) return;
        if (FovChanged)
        {
            FovChanged = false;
            DoFow(-1f, 0.25f);
        }
        if (_thirdPerson != null) _thirdPerson.ForceFirstPerson(true);
        _deathCam = PlayerDeathCam.Spawn(deathCam, transform,
            Camera.transform, player_LocomotionRb.gameObject, damage,
            playerVelocity, _input, _gameStateMachine, onFinished);
    }

    private void OnPlayerSteppedUp(float deltaY)
    {
        // Cancels the step height at once and then lets LateUpdate ease it out; stepping up 0.3
        // from offset 0 gives -0.3, never lower than -stepMaxHeight.
        _stepCamOffset = Mathf.Max(_stepCamOffset - deltaY, -player_LocomotionRb.stepMaxHeight);
    }

    private void KeepCameraOutOfGeometry()
    {
        var pivot = playerCameraLocator.position;
        var toCamera = Camera.transform.position - pivot;
        var distance = toCamera.magnitude;
        // A camera at the pivot gives no direction to cast along.
        if (distance < 0.001f)
            return;
        // Triggers are ignored, so camera-rig sensors and other triggers
        // need no dedicated layer.
        if (!Physics.SphereCast(pivot, cameraCollisionRadius, toCamera / distance,
                out var hit, distance, CameraCollisionMask, QueryTriggerInteraction.Ignore))
            return;
        // Moves the rig root toward the pivot by the blocked length: with distance 2 and a hit at
        // 1.2 it moves 0.8.
        transform.position -= toCamera / distance * (distance - hit.distance);
    }
    
    private void FixedUpdate()
    {
        // Bob and tilt are frozen while sliding; in FixedUpdate Time.deltaTime returns the fixed
        // step.
        if (player_LocomotionRb.IsSliding) return;
        Headbob();
        Tilt();
    }
    
    /// <summary>
    /// An endValue of -1 tweens the main camera back to the options FOV and the FPS camera to its
    /// base FOV; any other value goes to both cameras.
    /// </summary>
    public void DoFow(float endValue, float duration = .25f)
    {
        FovTween1?.Kill();
        FovTween2?.Kill();

        var value = endValue;
        if (endValue == -1f)
        {
            endValue = _gameOptions.Fov.Value;
            value = _fpsBaseFov;
        }
        FovTween1 = FPSCamera.DOFieldOfView(value, duration);
        FovTween2 = Camera.DOFieldOfView(endValue, duration);
    }

    void RotatePlayerCamera()
    {
        // With camera input disabled the rotation is neither changed nor reapplied.
        if (!_input.CameraEnabled)
            return;
        
        Vector2 lookInput = _input.GetCameraInput();
        
        // Aim assist works on the raw input before the zoom modifier scales it.
        lookInput = ApplyMagnetism(lookInput, player_LocomotionRb.IsMoving);
        
        mouseX = lookInput.x * _zoomSensetivityModifier;
        mouseY = lookInput.y * _zoomSensetivityModifier;
        
        // Recoil is updated before its delta is read, so this frame's kick is applied.
        Recoil.UpdateRecoil();

        yRotation += mouseX + Recoil.CameraDeltaRotation.y;
        // Positive vertical input lowers pitch, which looks up.
        xRotation -= mouseY + Recoil.CameraDeltaRotation.x;
        
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        ApplyRotation();
    }

    private void ApplyRotation()
    {
        transform.rotation = Quaternion.Euler(xRotation, yRotation, 0f);
    }
    
    public Vector2 ApplyMagnetism(Vector2 rawLookInput, bool isPlayerMoving)
    {
        // Cleared on every call, so IsMagnetismActive reflects only this frame.
        _magnetismTarget = null;
        
        // Aim assist only acts while the player is moving.
        if (!enableMagnetism || !isPlayerMoving)
            return rawLookInput;

        if (Camera == null)
            return rawLookInput;

        // Camera vectors, not player-rig vectors.
        var camT      = Camera.transform;
        var camPos    = camT.position;
        var camForward = camT.forward;

        Transform bestTarget      = null;
        // Starts at the cone limit, so only targets within magnetismAngle degrees can win.
        float     bestAngle       = magnetismAngle;

        // SphereCast gives us a swept corridor instead of a thin ray.
        var hits = Physics.SphereCastAll(
            camPos, magnetismRadius, camForward, magnetismMaxRange,
            _magnetismEnemyMask, QueryTriggerInteraction.Ignore);

        foreach (var hit in hits)
        {
            var col = hit.collider;
            if (col == null) continue;

            var enemyBounds = col.bounds;
            
            // Skip colliders whose centre is almost at the camera.
            var toEnemyFull = enemyBounds.center - camPos;
            if (toEnemyFull.sqrMagnitude < 0.01f)
                continue;

            // Cone check: enemy must sit roughly in front of the camera.
            var toEnemy  = toEnemyFull.normalized;
            // Vector3.Angle returns degrees between forward and the enemy centre, not a cosine;
            // the smallest angle wins below.
            var cosAngle = Vector3.Angle(camForward, toEnemy);

            if (cosAngle > magnetismAngle)
                continue;

            // LOS check: make sure nothing solid is between player and enemy.
            if (HasObstaclesBetween(camPos, enemyBounds.center,
                    new LayerMask?(LayerMask.GetMask("Default", "PPRHD_Dynamic")), col))
                continue;

            // Pick the enemy centre closest to the crosshair.
            if (cosAngle < bestAngle)
            {
                bestAngle = cosAngle;
                bestTarget = col.transform;
            }
        }

        if (bestTarget == null)
            return rawLookInput;

        _magnetismTarget = bestTarget;
        // 1 at the crosshair, 0 at the cone edge: 5 degrees off in a 20-degree cone gives 0.75.
        var alignment = 1f - (bestAngle / magnetismAngle);

        Vector2 result = rawLookInput;

        // Friction: slows the look input, the more the closer the target
        // is to the crosshair.
        if (enableFriction)
        {
            // With strength 0.5 and alignment 0.75, input is scaled by 1 - 0.375 = 0.625.
            result *= 1f - (frictionStrength * alignment);
        }

        // Follow: a screen-space push that ramps with the weight and is
        // scaled by dt, so the torque is the same at every frame rate.
        if (enableFollow)
        {
            // Aims at the target transform's position, not the bounds centre used for selection.
            var vp = Camera.WorldToViewportPoint(bestTarget.position);
            if (vp.z > 0f)
            {
                Vector2 toTarget = new Vector2(vp.x - 0.5f, vp.y - 0.5f);
                float screenW = Screen.width;
                float screenH = Screen.height;
                // Offset from screen centre in pixels: viewport x 0.6 on a 1920-wide screen is
                // 192; times strength 0.3, alignment 0.75 and a 0.016 s frame adds about 0.69.
                Vector2 toTargetPixels = new Vector2(toTarget.x * screenW, toTarget.y * screenH);
                result += toTargetPixels * followStrength * alignment * Time.deltaTime;
            }
        }

        return result;
    }
    
    /// <summary>True while a valid enemy is inside the magnetism cone.</summary>
    public bool IsMagnetismActive() => _magnetismTarget != null;
    
    void Tilt()
    {
        float horizontal = player_LocomotionRb.horizontalInput;
        
        // On a gamepad, stick values under 0.5 count as no strafe.
        if (_input.IsGamepad)
        {
            horizontal = _input.GetAxis(GameAxis.MovementHorizontal);
            if (Mathf.Abs(horizontal) < 0.5f)
            {
               horizontal = 0f; 
            }
        } 
        
        Quaternion targetRotation = Quaternion.identity;
        // Writes the strafe input straight into the identity quaternion's z component, clamped to
        // ±maxTiltAngle; Quaternion.Lerp normalizes the result.
        targetRotation.z -= horizontal;
        
        targetRotation.z = Mathf.Clamp(targetRotation.z, -maxTiltAngle, maxTiltAngle);

        // Tilts only while grounded and moving; otherwise it returns to level four times faster.
        if (player_LocomotionRb.IsRealGrounded && player_LocomotionRb.IsMoving)
            TiltTransform.localRotation = Quaternion.Lerp(TiltTransform.localRotation, targetRotation, Time.deltaTime * TiltSpeed);
        else
            TiltTransform.localRotation = Quaternion.Lerp(TiltTransform.localRotation, Quaternion.identity, Time.deltaTime * TiltSpeed * 4f);
    }

    void Headbob()
    {
        if (!_input.GameplayEnabled)
            return;
        
        // Horizontal speed only, so falling does not bob the head.
        float speed = new Vector3(player_LocomotionRb.rb.linearVelocity.x, 0, player_LocomotionRb.rb.linearVelocity.z).magnitude;
        if (speed < _headBobMinSpeed || !player_LocomotionRb.IsRealGrounded)
        {
            if(HeadBobTransform.localPosition != Vector3.zero)
            { 
                HeadBobTransform.localPosition = Vector3.Lerp(HeadBobTransform.localPosition, Vector3.zero, Time.deltaTime * 3);
            }
            return;
        }
        else
        {
            // The offset is added to the current position each fixed step rather than set.
            HeadBobTransform.localPosition += FootStepMotion(speed);
        }
    }
    
    private void YcamBobOnLanded(Vector3 playerVel)
    {
        YCamBobOnLandStaticPos.localPosition = Vector3.zero;
        
        // Dip depth adds 0.6 or 0.3 of the maximum for max speed, plus 0.4 or 0.1 for a fall
        // faster than 20 m/s; with 0.25, a fast landing at max speed dips 0.25 and a slow one 0.1.
        float T1 = player_LocomotionRb.IsPlayerReachedMaxSpeed() ? .6f * YCamBobMaxAmount : .3f * YCamBobMaxAmount;
        float T2 = playerVel.y < -20f ? .4f * YCamBobMaxAmount : TargetSkin * YCamBobMaxAmount;
        Vector3 targetPos = Vector3.zero;
        
        targetPos.y = targetPos.y + - T1 + -T2;
        
        YCamBobOnLandStaticPos.localPosition = targetPos;
        // A new landing restarts the timer that returns the target to zero.
        YCamTimer?.Cancel();
        
        YCamTimer = Timer.Register(YCamTimeToRestoreStaticPos, () =>
        {
            YCamBobOnLandStaticPos.localPosition = Vector3.zero;
        }, isLooped: false, useRealTime: false, autoDestroyOwner: this);
    }

    private Vector3 FootStepMotion(float speed)
    {
        Vector3 pos = Vector3.zero;

        // Below max speed both factors are 0, so standing bob is zero; at max speed the frequency
        // is scaled by 1.15 and the amplitude by 1.5.
        var mp = player_LocomotionRb.IsPlayerReachedMaxSpeed() ? 1.15f : 0f; 
        var mp2 =  player_LocomotionRb.IsPlayerReachedMaxSpeed() ? 1.5f : 0f;

        if (player_LocomotionRb.currentMoveState != PPRHD_player_locomotion_rb.playerMovementState.crouch)
        {
            pos.x = Mathf.Sin(Time.time  * headBobFrequencyX * mp) * headBobAmplitudeX * mp2;
            pos.y = Mathf.Cos(Time.time  * headBobFrequencyY * mp) * headBobAmplitudeY * mp2;
        }
        else
        {
            // Crouching ignores speed: no sideways bob, and vertical bob at a quarter of its
            // amplitude.
            pos.x = Mathf.Sin(Time.time  * headBobFrequencyX) * headBobAmplitudeX * 0f;
            pos.y = Mathf.Cos(Time.time  * headBobFrequencyY) * headBobAmplitudeY * .25f;
        }
        return pos;
    }
    
    public bool IsLookingBelowHorizon(float angleThreshold)
    {
        Vector3 forward = transform.forward;
        Vector3 horizontalForward = new Vector3(forward.x, 0, forward.z);
        // The angle between forward and its flattened copy is the pitch, so a 45-degree downward
        // look passes a 30-degree threshold.
        float angle = Vector3.Angle(forward, horizontalForward);
        return forward.y < 0 && angle > angleThreshold;
    }

    /// <summary>
    /// Each value's number indexes jumpScares, so the list must follow this order.
    /// </summary>
    public enum JumpScareType
    {
        Ghost,
        Facehugger
    }
    
    public void StartJumpscare(JumpScareType jumpScareType)
    {
        // A running jumpscare is replaced; only its auto-stop timer is cancelled below.
        _currentJumpscare = jumpScares[(int)jumpScareType];
        if (_currentJumpscare.DisableWeapons)
            Singleton<PPRHD_player_weapon_manager>.Instance.HideWeaponAndLockWeaponUse(false);
        
        _currentJumpscare.OnStart();
        
        if (_currentJumpscare.DisableInput)
            _input.GameplayEnabled = false;
        
        _jumpScareTimer?.Cancel();
        // A jumpscareTime of -1 disables auto-stop, so StopJumpscare must be called; otherwise it
        // stops after a random 1.5 to jumpscareTime seconds of real time.
        if (_currentJumpscare.jumpscareTime != -1)
        {
            _jumpScareTimer = Timer.Register(Random.Range(1.5f, _currentJumpscare.jumpscareTime), () =>
                {
                    StopJumpscare();
                }, isLooped: false, useRealTime:true, autoDestroyOwner: this);
        }
    }
    
    public void StopJumpscare()
    {
        // Repeated calls are no-ops once the jumpscare is cleared.
        if (_currentJumpscare == null)
        {
            return;
        }
        
        _jumpScareTimer?.Cancel();
        _jumpScareTimer = null;
        
        _currentJumpscare.OnEnd();
        
        if (_currentJumpscare.DisableInput)
        _input.GameplayEnabled = true;
        
        // Psycho mode is stopped on every jumpscare end, whatever the jumpscare's settings.
        Singleton<PPRHD_UI>.Instance.StopPsychoModeInstant(false);
        
        if (_currentJumpscare.DisableWeapons)
            Singleton<PPRHD_player_weapon_manager>.Instance.ShowWeaponAndUnlockWeaponUse(true);
        
        _currentJumpscare = null;
    }

    
    
    
}
