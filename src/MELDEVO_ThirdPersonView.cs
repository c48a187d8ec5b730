using System.Collections.Generic;
using Characters;
using Controls;
using Features;
using Gameplay;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using Progress;
using Scenes;
using UnityEngine;
using Zenject;
using Options;
using DALDELOR.Scripts.Weapons;

public partial class MELDEVO_ThirdPersonView : BaseBehaviour
{
    [Inject] private IInput _input;
    [Inject] private IGameOptions _options;
    [Inject] private IGameProfile _gameProfile;
    [Inject] private ISceneManager _sceneManager;
    [Inject] private CharactersConfigs _charactersConfigs;
    [Inject] private IWeapons _weapons;
    [Inject] private IAbilities _abilities;
    [Inject] private IFeaturesAvailabilityService _features;

    public static CharacterType CheatModel = CharacterType.None;

    // Ray length for the aim target when nothing is hit.
    private const float AimDistance = 1000f;
    private const float MinAimDistance = 0.05f;

    private PPRHD_ThirdPersonConfig _config;
    private PPRHD_player_camera _playerCamera;
    private PPRHD_player_locomotion_rb _player;
    private PPRHD_ThirdPersonModel _model;
    private int _modelLayer;
    private int _aimMask;
    private float _blend;
    private float _shoulder = 1f;
    private float _shoulderVelocity;
    private float _slide;
    private float _slideVelocity;
    private float _cameraDistance;
    private bool _cameraMoved;
    private bool _modelShown;
    private bool _modelBuilt;
    private bool _forcedFirstPerson;
    private float _lastActionTime = float.NegativeInfinity;
    private float _lastShotTime = float.NegativeInfinity;
    private float _lastMoveTime = float.NegativeInfinity;
    private float _lastSpinTime = float.NegativeInfinity;
    private bool _legWasSeen;
    private bool _subscribed;

    // The pencil's draw/hit presentation lives in the pencil ability and its
    // scripted action clips; the visible weapon changes are watched here.
    private PPRHD_ability_Pencil_Erase _pencilErase;
    private readonly List<PPRHD_ability_pencil_base> _pencilAbilities = new List<PPRHD_ability_pencil_base>();
    private readonly List<int> _abilityDraws = new List<int>();
    private readonly List<int> _abilityHits = new List<int>();
    private PPRHD_WPN_Pencil _pencil;
    private bool _pencilFound;
    private int _pencilDraws;
    private int _pencilHits;
    private PPRHD_weapon_type _shownWeapon = PPRHD_weapon_type.None;
    private bool _shownAkimbo;
    private bool _shadowOnly;

    // Radius of the sweep that keeps the pushed flashlight out of walls.
    private const float FlashlightProbeRadius = 0.1f;
    private PPRHD_ability_flashlight _flashlight;
    private Light[] _flashlightLights;

    // Heal shows the model's syringe only while the heal ability is actually
    // running and showing it.
    private PPRHD_heal_ability _heal;

    // Copies of the equipped gun's muzzle effects, parented to the model's
    // muzzle points.
    private sealed class MuzzleCopy
    {
        public Transform Root;
        public ParticleSystem Particles;
        public MELDEVO_MuzzleFlash Flash;
    }

    private readonly MuzzleCopy[] _muzzleCopies = new MuzzleCopy[2];
    private PPRHD_WPN_Shootable _muzzleGun;
    private readonly ChargeGun[] _chargeGuns = new ChargeGun[] { new ChargeGun(), new ChargeGun() };
    private readonly List<Renderer> _rendererBuffer = new List<Renderer>();
    private readonly List<Material> _materialBuffer = new List<Material>();

    private sealed class ChargeGun
    {
        public Transform Gun;
        public readonly List<Renderer> Bodies = new List<Renderer>();
        public readonly List<int> BodySlots = new List<int>();
        public readonly List<Renderer> Meters = new List<Renderer>();
    }

    private const string MeterName = "TP_RailgunMeter";
    private const int MeterPriority = 1;
    private MaterialPropertyBlock _glowBlock;

    public bool IsActive
    {
        get { return _blend > 0f; }
    }

    /// The model body's middle transform while the model is fully showing,
    /// else null.
    public Transform ShownBodyMiddle
    {
        get
        {
            if (!_modelShown || _shadowOnly || _model == null)
                return null;
            return _model.BodyMiddle;
        }
    }

    /// How many turns this weapon's spin should animate when switched to. Zero
    /// when the same weapon is already showing, or when its pose has no aim
    /// pose or aim hand.
    public int EquipSpinTurns(PPRHD_weapon_type weapon, bool akimbo)
    {
        if (_config == null)
            return 0;
        if (_modelShown && _shownWeapon == weapon && _shownAkimbo == akimbo)
            return 0;
        var pose = _config.GetPoseSet(_config.GetPose(weapon));
        if (pose == null || !pose.HasAimPose || pose.AimHand == PPRHD_ThirdPersonAimHand.None)
            return 0;
        return _config.EquipSpinTurns;
    }

    protected override void Construct()
    {
        base.Construct();
        _config = PPRHD_ThirdPersonConfig.Instance;
        _playerCamera = GetComponent<PPRHD_player_camera>();

        _modelLayer = LayerMask.NameToLayer("MELDEVO_Player");

        // The sign mirrors the shoulder offset's X. -1 means the left shoulder and +1 the right.
        _shoulder = _options.ThirdPersonLeftShoulder ? -1f : 1f;
    }

    private void Start()
    {
        _player = Singleton<PPRHD_player_locomotion_rb>.Instance;
        if (_player != null)
        {
            // Aim rays hit both aimable layers and ground, so the body can aim at floors as well.
            _aimMask = (int)_player.AimingLayers | (int)_player.whatIsGround;
            _player.Jumped += OnJumped;
        }

        if (_playerCamera.Recoil != null)
        {
            _playerCamera.Recoil.Fired += OnFired;
            _subscribed = true;
        }

        PPRHD_Player_Health.OnPlayerGetsHit.AddListener(OnPlayerHit);

        // The sink itself rejects anything the model is not showing.
        PPRHD_WPN_Shootable.MuzzlePlayed += OnMuzzlePlayed;
        // This is one static hook shared by all guns. OnDestroy clears it only while it still
        // points at this instance.
        PPRHD_WPN_Shootable.ThirdPersonShellPoint = GetShellPoint;
    }

    protected override void OnDestroy()
    {
        // _subscribed guards against unsubscribing from a recoil that was absent at Start.
        if (_subscribed && _playerCamera != null && _playerCamera.Recoil != null)
            _playerCamera.Recoil.Fired -= OnFired;
        if (_player != null)
            _player.Jumped -= OnJumped;
        PPRHD_Player_Health.OnPlayerGetsHit.RemoveListener(OnPlayerHit);
        PPRHD_WPN_Shootable.MuzzlePlayed -= OnMuzzlePlayed;
        if (PPRHD_WPN_Shootable.ThirdPersonShellPoint?.Target == this)
            PPRHD_WPN_Shootable.ThirdPersonShellPoint = null;
        if (_model != null)
            Destroy(_model.gameObject);

        base.OnDestroy();
    }

    private void Update()
    {
        if (_config == null || _player == null)
            return;

        // The third-person key toggles the view (only while the player can act).
        if (_input.GameplayEnabled
            && !_player.Health.IsDead
            && _features.IsAvailable(FeatureType.ThirdPerson))
        {
            if (_input.GetKeyDown(GameKey.ThirdPerson))
                _options.SetThirdPersonView(!_options.ThirdPersonView.Value);

            if (IsActive && _input.GetKeyDown(GameKey.SwapShoulder))
                _options.SetThirdPersonLeftShoulder(!_options.ThirdPersonLeftShoulder);
        }

        // Holding fire counts as shooting for the model's aim pose.
        var weapons = Singleton<PPRHD_player_weapon_manager>.Instance;
        if (weapons != null && weapons.FireHeld && _input.GameplayEnabled)
        {
            _lastActionTime = Time.time;
            _lastShotTime = Time.time;
        }

        // Only the rising edge of the leg becoming seen counts, so a held kick plays once.
        var seen = _player.IsLegSeen;
        if (seen && !_legWasSeen)
        {
            _lastActionTime = Time.time;
            if (_modelShown)
                _model.PlayKick();
        }

        _legWasSeen = seen;
    }

    /// Place the camera for third person. True when it is used this frame;
    /// false when first person is in effect (in which case the caller applies
    /// bob and procedural camera motion as usual).
    public bool PlaceCamera()
    {
        if (_config == null || _player == null)
            return false;

        var enabled = _options.ThirdPersonView.Value
            && _features.IsAvailable(FeatureType.ThirdPerson)
            && !_forcedFirstPerson
            && !_playerCamera.IsJumpScared;
        // Unscaled time keeps the camera switch and shoulder swap moving while game time is slowed
        // or paused.
        var dt = Time.unscaledDeltaTime;

        // Jump-scare cameras own the view entirely.
        if (_playerCamera.IsJumpScared)
            _blend = 0f;
        else
            _blend = Mathf.MoveTowards(_blend, enabled ? 1f : 0f, dt / Mathf.Max(0.01f, _config.SwitchTime));

        // Blend reaches zero only after a full fade-out, a jump scare or a forced switch. Until
        // then the camera stays third person even while the option is off.
        if (_blend <= 0f)
        {
            ResetToFirstPerson();
            return false;
        }

        var camera = _playerCamera.Camera.transform;
        var parent = _playerCamera.transform;

        // The base pose, exactly as first person would have it -- the parent is
        // reset here first since the view may have just been switched from it.
        parent.rotation = Quaternion.Euler(_playerCamera.xRotation, _playerCamera.yRotation, 0);
        camera.localPosition = Vector3.zero;
        camera.localRotation = Quaternion.identity;

        var basePosition = camera.position;
        var baseRotation = camera.rotation;

        _shoulder = Mathf.SmoothDamp(_shoulder,
            _options.ThirdPersonLeftShoulder ? -1f : 1f,
            ref _shoulderVelocity, _config.ShoulderSwapTime, Mathf.Infinity, dt);

        var offset = _config.ShoulderOffset;
        offset.x *= _shoulder;

        _slide = Mathf.SmoothDamp(_slide, _player.IsSliding ? 1f : 0f,
            ref _slideVelocity, _config.SlideCameraTime, Mathf.Infinity, dt);

        var slideOffset = _config.SlideCameraOffset;
        slideOffset.x *= _shoulder;

        // The shoulder offset follows the view; the slide offset turns only
        // with the yaw.
        var facing = Quaternion.Euler(0f, _playerCamera.yRotation, 0f);
        // The eased blend scales both offsets, so the camera glides out from the eye rather than
        // jumping.
        var target = basePosition
            + (baseRotation * offset + facing * (slideOffset * _slide)) * Smooth(_blend);

        // How far this view can pull back from the pivot: a sphere sweep that
        // reaches the target and no further. A wider occlusion sweep, when
        // configured, can only shorten it.
        var pivot = _playerCamera.playerCameraLocator.position;
        var outward = target - pivot;
        var distance = outward.magnitude;
        // When the target sits on the pivot, the direction is undefined, so the camera backs
        // straight out behind the parent instead of dividing by zero.
        var back = distance > 0.0001f ? outward / distance : -parent.forward;

        float reach = CameraReach(pivot, _config.CollisionRadius, back, distance);
        // The occlusion sweep runs only when it is wider than the collision sweep. A narrower one
        // could never be the shorter of the two.
        if (_config.OcclusionClearance > _config.CollisionRadius)
            reach = Mathf.Min(reach, CameraReach(pivot, _config.OcclusionClearance, back, distance));

        // Snaps in on a hit, but a pull-out that was held up recovers at
        // CollisionReturnSpeed units per second.
        if (!_cameraMoved || reach < _cameraDistance)
            _cameraDistance = reach;
        else
            _cameraDistance = Mathf.MoveTowards(_cameraDistance, reach,
                _config.CollisionReturnSpeed * dt);

        // The camera sits on the pivot-to-target line, not on the target itself. It is pulled in
        // along that line when geometry blocks it.
        var position = pivot + back * _cameraDistance;
        var forward = baseRotation * Vector3.forward;

        // Behind a shoulder the crosshair and the body's aim diverge; the body
        // is turned toward the point the camera's view ray hits.
        var aimTarget = AimTarget(position, forward, parent.position);

        // The body turns from the parent's position, not from the camera, toward the point hit by
        // the camera's ray.
        var lookAt = aimTarget - parent.position;
        // Below 5 cm the look direction is too short to give a stable rotation. The parent then
        // keeps the base first-person rotation set above.
        if (lookAt.sqrMagnitude >= MinAimDistance * MinAimDistance)
            parent.rotation = Quaternion.LookRotation(lookAt, Vector3.up);

        // This is set after the parent is re-aimed, so the view keeps the base rotation even
        // though its parent has turned.
        camera.SetPositionAndRotation(position, baseRotation);
        _cameraMoved = true;

        PushFlashlight(Smooth(_blend));
        SetFirstPersonLayerVisible(false);
        // Closer than HideModelDistance, the camera would sit inside the body, so the model is
        // reduced to its shadow.
        UpdateModel(_cameraDistance < _config.HideModelDistance, aimTarget, forward, position);

        return true;
    }

    /// Metres this view can pull back along the direction before the sweep
    /// reaches geometry, capped at the given distance.
    private float CameraReach(Vector3 from, float radius, Vector3 direction, float distance)
    {
        if (Physics.SphereCast(from, radius, direction, out var hit, distance,
            _playerCamera.CameraCollisionMask, QueryTriggerInteraction.Ignore))
            return hit.distance;

        return distance;
    }

    /// Forced first person (minigames that need the head-mounted camera) takes
    /// precedence over the saved preference.
    public void ForceFirstPerson(bool force)
    {
        // Releasing the force only clears the flag, and the saved preference then fades the view
        // back in.
        _forcedFirstPerson = force;
        if (!force)
            return;

        // Forcing cuts to first person at once, with no fade.
        _blend = 0f;
        ResetToFirstPerson();
    }

    /// With the camera pulled back, the flashlight's first-person object is
    /// pushed forward so its lights sit FlashlightAhead in front of it,
    /// stopping short of walls along the way.
    private void PushFlashlight(float blend)
    {
        if (_flashlight == null)
        {
            _flashlight = _abilities?.Get<PPRHD_ability_flashlight>();
            _flashlightLights = null;
            if (_flashlight == null)
                return;
        }

        var firstPerson = _flashlight.firstPersonObject;
        if (firstPerson == null || !firstPerson.gameObject.activeInHierarchy)
            return;

        var tip = firstPerson.transform;

        // How far along the casing's own forward axis the lights sit.
        if (_flashlightLights == null)
            _flashlightLights = tip.GetComponentsInChildren<Light>(true);

        var minZ = float.PositiveInfinity;
        var maxZ = float.NegativeInfinity;
        foreach (var light in _flashlightLights)
        {
            if (light == null || !light.isActiveAndEnabled)
                continue;
            var z = tip.InverseTransformPoint(light.transform.position).z;
            minZ = Mathf.Min(minZ, z);
            maxZ = Mathf.Max(maxZ, z);
        }
        // With no active light, there is nothing to measure and the flashlight stays where it is.
        if (float.IsPositiveInfinity(minZ))
            return;

        // Push is how far the tip must move so the nearest light reaches FlashlightAhead. For
        // example, FlashlightAhead 0.5 with the nearest light at z 0.1 gives 0.4. Lights already
        // past that point give 0.
        var push = Mathf.Max(0f, _config.FlashlightAhead - minZ);

        var direction = tip.forward;

        // A sweep along the axis shortens the push so the lights keep
        // FlashlightWallGap from the first wall.
        var limit = push + maxZ + _config.FlashlightWallGap;
        if (limit > 0f && Physics.SphereCast(tip.position, FlashlightProbeRadius, direction,
            out var hit, limit, _playerCamera.CameraCollisionMask, QueryTriggerInteraction.Ignore))
            push = Mathf.Max(0f, Mathf.Min(push, hit.distance - _config.FlashlightWallGap - maxZ));

        // The push is scaled by the eased blend, so the flashlight slides out together with the
        // camera.
        tip.position += direction * (push * blend);
    }

    /// Where the view ray hits, cast along the camera's forward from the point
    /// level with the eye, so geometry between the camera and the player is
    /// skipped.
    private UnityEngine.Vector3 AimTarget(UnityEngine.Vector3 cameraPosition, UnityEngine.Vector3 cameraForward, UnityEngine.Vector3 eye)
    {
        // This is the eye's depth along the view ray. The ray starts at that depth, and the floor
        // of 0 keeps it from starting behind the camera.
        var toward = UnityEngine.Vector3.Dot(eye - cameraPosition, cameraForward);
        var origin = cameraPosition + cameraForward * UnityEngine.Mathf.Max(0f, toward);

        return UnityEngine.Physics.Raycast(origin, cameraForward, out var hit, AimDistance, _aimMask, UnityEngine.QueryTriggerInteraction.Ignore)
            ? hit.point
            : origin + cameraForward * AimDistance;
    }

    private void ResetToFirstPerson()
    {
        // The camera transform is restored only when this view moved it, so first person's own
        // motion is otherwise left untouched.
        if (_cameraMoved)
        {
            var camera = _playerCamera.Camera.transform;
            camera.localPosition = Vector3.zero;
            camera.localRotation = Quaternion.identity;

            _playerCamera.transform.rotation = Quaternion.Euler(_playerCamera.xRotation, _playerCamera.yRotation, 0f);

            _cameraMoved = false;
        }

        _slide = 0f;
        _slideVelocity = 0f;

        SetFirstPersonLayerVisible(true);
        HideModel();
    }

    private void SetFirstPersonLayerVisible(bool visible)
    {
        var fpsCamera = _playerCamera.FPSCamera;

        // The camera is switched only on a change, not every frame.
        if (fpsCamera != null && fpsCamera.enabled != visible)
            fpsCamera.enabled = visible;
    }

    private void UpdateModel(bool shadowOnly, Vector3 aimTarget, Vector3 aimRay, Vector3 cameraPosition)
    {
        var type = ResolveCharacter();

        if (_model == null)
        {
            _model = PPRHD_ThirdPersonModel.Create("MELDEVO_ThirdPersonModel", _config);
            _model.SetFloorMask((int)_player.whatIsGround);
        }

        // _modelBuilt makes a build happen once per type, even when it fails and leaves no model,
        // instead of retrying every frame.
        if (!_modelBuilt || _model.Type != type)
        {
            _modelBuilt = true;

            if (_model.Build(type, GetCharacterConfig(type), _modelLayer))
                _model.SnapYaw(_playerCamera.yRotation);
        }

        if (!_model.HasModel)
        {
            HideModel();
            return;
        }

        // A model that has just been shown snaps to the current yaw, so it does not swing round
        // from where it was last hidden.
        var justShown = !_modelShown;
        if (justShown)
        {
            _model.gameObject.SetActive(true);
            _model.SnapYaw(_playerCamera.yRotation);
            _modelShown = true;
        }

        var weapon = _weapons.EquippedWeapon;

        // Pencil actions come from the pencil abilities' and the pencil
        // weapon's draw/hit counters.
        bool pencilDrew = false, pencilErased = false;
        TakePencilActions(out pencilDrew, out pencilErased);

        // The erase ability runs without firing the pencil's own hit count;
        // the action plays for its whole duration.
        var abilityErasing = _pencilErase != null && _pencilErase.IsAbilityRunning;

        // The ending phase of a pencil ability holds the pencil pose only while no weapon is
        // equipped.
        var pencilClause = PencilAbilityRunning()
            || weapon == null && PencilAbilityEnding();
        // Running Draw, Eraze or Hit actions keep the pencil pose until they finish, even after
        // the counters stop changing.
        var pencilPose = pencilDrew || pencilErased || abilityErasing || pencilClause
            || _model.IsActionPlaying(PPRHD_ThirdPersonAction.Draw)
            || _model.IsActionPlaying(PPRHD_ThirdPersonAction.Eraze)
            || _model.IsActionPlaying(PPRHD_ThirdPersonAction.Hit);

        var pose = pencilPose
            ? PPRHD_weapon_type.Pencil
            : weapon != null ? weapon.myWeaponType : PPRHD_weapon_type.None;
        _shownWeapon = pose;
        _model.SetPose(_config.GetPose(pose));
        _model.SetWeapon(pose);

        // Double-barrel weapons are shown akimbo.
        _shownAkimbo = !pencilPose && weapon != null && weapon.IsDoubleBarrel;
        _model.SetAkimbo(_shownAkimbo);

        _model.SetEmptyHanded(!pencilPose && weapon == null);

        if (pencilDrew || pencilErased)
        {
            _lastActionTime = Time.time;
            _lastShotTime = Time.time;
        }

        if (pencilDrew)
            _model.PlayAction(PPRHD_ThirdPersonAction.Draw);

        if (pencilErased)
            _model.PlayAction(PPRHD_ThirdPersonAction.Hit);

        // Held, not replayed: the erase action lasts as long as the ability runs.
        if (abilityErasing)
        {
            _lastActionTime = Time.time;
            _lastShotTime = Time.time;
        }

        _model.HoldAction(PPRHD_ThirdPersonAction.Eraze, abilityErasing);

        // The weapon's spin turns, none while the pencil pose is shown.
        var spin = weapon != null && !pencilPose ? weapon.SpinTurns : 0f;
        var spinLeft = weapon != null && !pencilPose ? weapon.LeftSpinTurns : 0f;

        if (spin != 0f || spinLeft != 0f)
            _lastSpinTime = Time.time;

        _model.SetSpin(spin, spinLeft);

        var velocity = _player.rb != null ? _player.rb.linearVelocity : Vector3.zero;
        var speed = new Vector2(velocity.x, velocity.z).magnitude;
        var maneuvering = Mathf.Abs(_player.horizontalInput) > 0.1f
            || Mathf.Abs(_player.verticalInput) > 0.1f;
        var moving = speed > _config.FaceCameraSpeed || maneuvering;
        var faceCamera = moving
            || Time.time - _lastActionTime < _config.FaceCameraAfterAction;
        if (moving) _lastMoveTime = Time.time;

        // Moving resets this timer too, so the aim pose is held while the player moves as well as
        // after a shot.
        var sinceShot = Time.time - Mathf.Max(_lastShotTime, _lastMoveTime);
        var idle = Time.time - Mathf.Max(new[] { _lastShotTime, _lastMoveTime, _lastSpinTime }) > _config.CalmDelay;
        // idle means no shot, movement or spin for longer than CalmDelay.
        _model.SetAim(aimTarget, aimRay, sinceShot < _config.AimHoldTime, idle);
        _model.SetViewer(cameraPosition);

        // The syringe shows only while the heal ability shows it; a model that
        // was just shown takes the state at once.
        _model.SetSyringe(HealSyringeShown(), justShown);

        // Shot timing runs on unscaled time.
        _model.SetShotDeltaTime(Time.unscaledDeltaTime);

        // The body ticks on scaled time, unlike the shot timing and camera blend.
        _model.Tick(_player.BottomPosition, _playerCamera.yRotation, faceCamera, velocity, _player.IsRealGrounded, _player.IsSliding, _player.IsCrouching, Time.deltaTime);
        _model.SetShadowOnly(shadowOnly);
        _shadowOnly = shadowOnly;
        // The pencil pose hides the railgun glow even while a railgun is equipped.
        UpdateChargeGlow(pencilPose ? null : weapon as PPRHD_WPN_Railgun);
    }

    private void UpdateChargeGlow(PPRHD_WPN_Railgun railgun)
    {
        // The glow is applied only while the model shows a railgun and the gun has a body material
        // to match.
        if (railgun == null || railgun.myWeaponType != _shownWeapon || railgun.BodyMaterial == null)
            return;
        _glowBlock ??= new MaterialPropertyBlock();
        GlowGun(railgun, false);
        if (railgun.IsDoubleBarrel)
            GlowGun(railgun, true);
    }

    private void FindChargeParts(ChargeGun parts, Transform gun, PPRHD_WPN_Railgun railgun)
    {
        parts.Gun = gun;
        parts.Bodies.Clear();
        parts.BodySlots.Clear();
        parts.Meters.Clear();
        // Only direct children named ChargeIndicator are meter points. Deeper ones are not
        // searched.
        for (int i = 0; i < gun.childCount; i++)
        {
            var point = gun.GetChild(i);
            if (point.name != "ChargeIndicator")
                continue;
            var meter = GetMeter(point, railgun);
            if (meter != null)
                parts.Meters.Add(meter);
        }
        gun.GetComponentsInChildren(true, _rendererBuffer);
        foreach (var renderer in _rendererBuffer)
        {
            // Meters are excluded so their own material is never treated as the gun body.
            if (parts.Meters.Contains(renderer))
                continue;
            renderer.GetSharedMaterials(_materialBuffer);
            // Each material slot is matched on its own. A renderer that uses the body material in
            // two slots is listed twice, once per slot, and Bodies and BodySlots stay
            // index-paired.
            for (int slot = 0; slot < _materialBuffer.Count; slot++)
            {
                if (_materialBuffer[slot] == railgun.BodyMaterial)
                {
                    parts.Bodies.Add(renderer);
                    parts.BodySlots.Add(slot);
                }
            }
        }
        // The shared buffers are cleared so they hold no references between calls.
        _rendererBuffer.Clear();
        _materialBuffer.Clear();
    }

    private Renderer GetMeter(Transform point, PPRHD_WPN_Railgun railgun)
    {
        // An existing meter is reused, so repeated searches never stack a second meter under a
        // point.
        var existing = point.Find(MeterName);
        if (existing != null)
            return existing.GetComponent<Renderer>();
        var sourceFilter = railgun.indicator != null ? railgun.indicator.GetComponent<MeshFilter>() : null;
        // Without a source mesh or a meter material, no meter is made and null is returned.
        if (sourceFilter == null || railgun.MeterMaterial == null)
            return null;
        var child = new GameObject(MeterName) { layer = _modelLayer };
        child.transform.SetParent(point, false);
        var filter = child.AddComponent<MeshFilter>();
        filter.sharedMesh = sourceFilter.sharedMesh;
        var renderer = child.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = railgun.MeterMaterial;
        // The meter casts no shadow and draws with priority MeterPriority relative to other
        // renderers.
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.rendererPriority = MeterPriority;
        return renderer;
    }

    /// Edges on the pencil abilities' and the pencil weapon's draw and hit
    /// counters. Finding the pencil seeds the counters without counting an edge.
    private void TakePencilActions(out bool drew, out bool hit)
    {
        drew = false;
        hit = false;

        // The first call only seeds the counters and reports no edge. Otherwise counts gathered
        // before the pencil was found would fire a spurious draw or hit.
        if (!_pencilFound)
        {
            FindPencil();
            return;
        }

        for (int i = 0; i < _pencilAbilities.Count; i++)
        {
            var ability = _pencilAbilities[i];
            drew |= Take(ability.DrawCount, _abilityDraws, i);
            hit |= Take(ability.HitCount, _abilityHits, i);
        }

        // _pencil is never null here, because _pencilFound requires it.
        if (_pencil.DrawCount != _pencilDraws)
        {
            _pencilDraws = _pencil.DrawCount;
            drew = true;
        }
        if (_pencil.HitCount != _pencilHits)
        {
            _pencilHits = _pencil.HitCount;
            hit = true;
        }
    }

    /// <summary>
    /// The index must match the position in _pencilAbilities. FindPencil fills the three lists
    /// together, in the same order.
    /// </summary>
    private static bool Take(int count, List<int> seen, int index)
    {
        if (count == seen[index])
            return false;
        seen[index] = count;
        return true;
    }

    /// Called until the pencil turns up, then once: the abilities may not be
    /// spawned yet.
    private void FindPencil()
    {
        _pencilAbilities.Clear();
        _abilityDraws.Clear();
        _abilityHits.Clear();
        _pencilErase = null;
        var abilities = _abilities?.SpawnedAbilities;
        if (abilities != null)
        {
            foreach (var ability in abilities)
            {
                if (ability is not PPRHD_ability_pencil_base pencilAbility)
                    continue;
                _pencilAbilities.Add(pencilAbility);
                _abilityDraws.Add(pencilAbility.DrawCount);
                _abilityHits.Add(pencilAbility.HitCount);
                if (pencilAbility is PPRHD_ability_Pencil_Erase erase)
                    _pencilErase = erase;
            }
        }

        _pencil = _weapons.Get(PPRHD_weapon_type.Pencil) as PPRHD_WPN_Pencil;

        _pencilDraws = _pencil != null ? _pencil.DrawCount : 0;
        _pencilHits = _pencil != null ? _pencil.HitCount : 0;
        // The pencil counts as found only when both a pencil ability and the pencil weapon exist.
        // Otherwise the search runs again next frame.
        _pencilFound = _pencilAbilities.Count > 0 && _pencil != null;
    }

    private bool PencilAbilityRunning()
    {
        for (int i = 0; i < _pencilAbilities.Count; i++)
            if (_pencilAbilities[i].IsAbilityRunning)
                return true;
        return false;
    }

    private bool PencilAbilityEnding()
    {
        for (int i = 0; i < _pencilAbilities.Count; i++)
            if (_pencilAbilities[i].IsEnding)
                return true;
        return false;
    }

    private void HideModel()
    {
        // Clearing this makes the next showing search again and re-seed the counters, so actions
        // made while hidden do not replay.
        _pencilFound = false;
        // With no weapon shown, the muzzle and shell sinks reject every gun, and EquipSpinTurns no
        // longer treats the weapon as already showing.
        _shownWeapon = PPRHD_weapon_type.None;

        if (!_modelShown)
            return;

        _modelShown = false;

        if (_model != null)
        {
            // The syringe is hidden at once rather than faded, so a later showing does not start
            // with it visible.
            _model.SetSyringe(false, true);
            _model.gameObject.SetActive(false);
        }
    }

    /// Whether the healing syringe is rendered right now, as first person does
    /// it: the heal ability is running AND it shows the syringe.
    private bool HealSyringeShown()
    {
        if (_heal == null)
        {
            _heal = _abilities?.Get<PPRHD_heal_ability>();
            if (_heal == null)
                return false;
        }

        return _heal.IsAbilityRunning && _heal.ShowsSyringe;
    }

    private CharacterType ResolveCharacter()
    {
        // CheatModel overrides everything. The survival skin then overrides the current character,
        // but only in survival mode and only when it is set.
        if (CheatModel != CharacterType.None)
            return CheatModel;

        var current = Character.Current?.Type ?? CharacterType.None;

        if (_sceneManager.ActiveSceneIsSurvivalMode && _gameProfile.SurvivalSkin != CharacterType.None)
            return _gameProfile.SurvivalSkin;

        return current;
    }

    /// A type without its own model falls back to the default body.
    private CharacterConfig GetCharacterConfig(CharacterType type)
    {
        var config = type != CharacterType.None ? _charactersConfigs.GetConfig(type) : null;
        // Both None and a config without a Preview fall back to the Classic config.
        return config?.Preview != null ? config : _charactersConfigs.GetConfig(CharacterType.Classic);
    }

    private void OnFired()
    {
        _lastActionTime = Time.time;
        _lastShotTime = Time.time;

        if (!_modelShown)
            return;

        var weapon = _weapons.EquippedWeapon;
        // A volley plays one recoil. Other weapons pass alternates so the recoil can use the left
        // barrel.
        var doubleBarrel = weapon != null && weapon.ShootsVolley;
        var alternates = weapon != null && weapon.ShootsLeft;

        // A volley kicks once, on the shared barrel.
        if (doubleBarrel)
            _model.PlayVolleyRecoil();
        else
            _model.PlayShotRecoil(alternates);

        // Streaming weapons play no shot action.
        if (weapon != null && !weapon.ShootsStream)
        {
            // AltShot is used only when the model has that action. Otherwise alternate fire plays
            // the normal shot.
            var action = weapon.ShootsAlt && _model.HasAction(PPRHD_ThirdPersonAction.AltShot)
                ? PPRHD_ThirdPersonAction.AltShot
                : PPRHD_ThirdPersonAction.Shot;
            _model.PlayAction(action, alternates, doubleBarrel, PlayerBuffs.FireRateMultiplier);
        }
    }

    /// Plays a copy of the equipped gun's muzzle effect on the model, but only
    /// for the weapon the model is actually showing.
    private void OnMuzzlePlayed(PPRHD_WPN_Shootable gun, bool left, bool withFlash)
    {
        // Effects play only for the equipped gun that matches the shown weapon, while the model is
        // fully visible.
        if (!_modelShown || _shadowOnly || gun == null || gun != _weapons.EquippedWeapon
            || gun.myWeaponType != _shownWeapon)
            return;
        var emitter = _model.GetMuzzle(left);
        if (emitter == null)
            return;
        // The copies belong to one gun. Switching guns destroys them so effects from the old gun
        // never play.
        if (_muzzleGun != gun)
        {
            ClearMuzzleCopies();
            _muzzleGun = gun;
        }

        // Slot 0 holds the right muzzle and slot 1 the left one.
        int slot = left ? 1 : 0;
        var copy = _muzzleCopies[slot];
        // Root is also null after Unity has destroyed it, for example together with the model, and
        // the copy is then rebuilt.
        if (copy == null || copy.Root == null)
            copy = _muzzleCopies[slot] = CopyMuzzle(gun);
        if (copy == null)
            return;

        // The model's muzzle point may change; follow it.
        if (copy.Root.parent != emitter)
            copy.Root.SetParent(emitter, false);

        // A fresh shot replaces a still-ticking trail the way first person does.
        copy.Root.localPosition = Vector3.zero;
        copy.Root.localRotation = Quaternion.identity;
        copy.Root.localScale = Vector3.one * _config.MuzzleFlashScale;
        if (!copy.Root.gameObject.activeSelf)
            copy.Root.gameObject.SetActive(true);
        if (copy.Particles != null)
            copy.Particles.Play();
        if (withFlash && copy.Flash != null)
            copy.Flash.Play();
    }

    private bool GetShellPoint(PPRHD_WPN_Shootable gun, bool left, out Transform point, out Vector3 viewer)
    {
        point = null;
        viewer = default;
        if (!_modelShown || _shadowOnly || gun == null || gun != _weapons.EquippedWeapon
            || gun.myWeaponType != _shownWeapon)
            return false;
        point = _model.GetShellPoint(left);
        if (point == null)
            return false;
        viewer = _playerCamera.Camera.transform.position;
        return true;
    }

    /// Copies the gun's muzzle particle part and flash under an inactive root
    /// on the model's layer; null when the gun has neither.
    private MuzzleCopy CopyMuzzle(PPRHD_WPN_Shootable gun)
    {
        if (gun.firepointMuzzle == null && gun.muzzleFlash == null)
            return null;

        var root = new GameObject("TP_MuzzleFlash");
        root.SetActive(false);

        var copy = new MuzzleCopy { Root = root.transform };
        // The gun's X scale is used as the reference, with a floor of 0.0001 so a zero scale
        // cannot divide by zero.
        var gunScale = Mathf.Max(0.0001f, gun.transform.lossyScale.x);
        if (gun.firepointMuzzle != null)
        {
            var part = CopyMuzzlePart(gun.firepointMuzzle.gameObject, copy.Root, gunScale);
            CenterOnMuzzle(part.transform, copy.Root);
            copy.Particles = part.GetComponent<ParticleSystem>();
        }
        if (gun.muzzleFlash != null)
            copy.Flash = CopyMuzzlePart(gun.muzzleFlash.gameObject, copy.Root, gunScale)
                .GetComponent<MELDEVO_MuzzleFlash>();
        // The layer is applied after both parts are instantiated, so every child of the copies is
        // covered.
        SetLayer(copy.Root, _modelLayer);
        return copy;
    }

    private static GameObject CopyMuzzlePart(GameObject source, Transform root, float gunScale)
    {
        var part = Object.Instantiate(source, root, false);
        part.name = source.name;
        part.transform.localPosition = Vector3.zero;
        part.transform.localRotation = Quaternion.identity;
        // Keeps the part's size relative to the gun it came from.
        part.transform.localScale = Vector3.one * (source.transform.lossyScale.x / gunScale);
        return part;
    }

    /// Shifts the copied part so the average of its particle systems sits on
    /// the muzzle in X/Y; the Z offsets along the barrel are kept.
    private static void CenterOnMuzzle(Transform part, Transform root)
    {
        var systems = part.GetComponentsInChildren<ParticleSystem>(true);
        if (systems.Length == 0)
            return;

        var sum = Vector3.zero;
        foreach (var system in systems)
            sum += root.InverseTransformPoint(system.transform.position);
        // For example, systems at (0.02, 0, 0.1) and (0, 0.04, 0.3) average to (0.01, 0.02). The
        // part moves by (-0.01, -0.02, 0).
        sum /= systems.Length;
        sum.z = 0f;
        part.localPosition -= sum;
    }

    private void ClearMuzzleCopies()
    {
        for (int i = 0; i < _muzzleCopies.Length; i++)
        {
            if (_muzzleCopies[i] != null && _muzzleCopies[i].Root != null)
                Destroy(_muzzleCopies[i].Root.gameObject);
            _muzzleCopies[i] = null;
        }
        _muzzleGun = null;
    }

    private static void SetLayer(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        // Every descendant is set, not just the root, so nested effect children render on the
        // model's layer too.
        foreach (Transform child in root)
            SetLayer(child, layer);
    }

    private void OnJumped(bool doubleJump)
    {
        if (_modelShown)
            _model.PlayJump();

        // A double jump uses FlipChance and a first jump uses JumpFlipChance. A chance of 0 or
        // less never flips.
        var chance = doubleJump ? _config.FlipChance : _config.JumpFlipChance;
        if (_modelShown && _player.rb != null && Random.value < chance)
            _model.PlayFlip(_player.rb.linearVelocity);
    }

    private void OnPlayerHit()
    {
        if (_modelShown)
            _model.PlayPain();
    }

    private static float Smooth(float t)
    {
        // Smoothstep eases the start and end of the blend. For example, 0.25 gives about 0.156 and
        // 0.5 gives 0.5, while 0 and 1 stay fixed.
        return t * t * (3f - 2f * t);
    }
}
