/*
 * Lets the player pick up, carry and throw physics objects. Update, gated by the pickup perk
 * level, sphere-casts from the aim transform for a PPRHD_Grabbable and on Use calls Set, which
 * snapshots the rigidbody's physics settings and switches it into a held state; Reset writes them
 * back on drop. FixedUpdate moves a target point in front of the aim, pulled short of walls, and
 * Grab drives the body toward it with spring-damper acceleration and torque. A FirePrimary press
 * only sets a flag that FixedUpdate consumes to throw; m_thrownModes and a throw id then keep
 * continuous collision detection on for a limited time, letting only the latest restore coroutine
 * undo it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Controls;
using Zenject;
using Characters.Stats;
using DALDELOR.Scripts.ToolsEngine;

public class PPRHD_GrabIt : Singleton<PPRHD_GrabIt>
{
    /// <summary>
    /// Injected by Zenject; Update polls it with GetKeyDown for Use and FirePrimary.
    /// </summary>
    [Inject] private IInput _input;

    [Header("Grab properties")]
    [SerializeField, Range(1f, 8f)]   private float m_followFrequency = 5f;
    /// <summary>
    /// Upper bound on the length of the positional acceleration vector applied in Grab.
    /// </summary>
    [SerializeField, Range(20f, 600f)] private float m_maxAccel = 250f;
    [SerializeField, Range(1f, 7f)]    private float m_rotFrequency = 6f;
    /// <summary>
    /// FixedUpdate clamps the carry distance into this range, so an object picked up at 0.6 units
    /// is pushed out to 1.
    /// </summary>
    [SerializeField, Range(0.1f, 5f)]  private float m_grabMinDistance = 1f;
    /// <summary>
    /// Also the length of the pickup sphere-cast, and 1.5x this is the auto-drop distance.
    /// </summary>
    [SerializeField, Range(4f, 25f)]   private float m_grabMaxDistance = 10f;
    /// <summary>
    /// Shared by the pickup sphere-cast and the wall sphere-cast.
    /// </summary>
    [SerializeField, Range(0.05f, 0.6f)] private float m_detectRadius = 0.2f;
    /// <summary>
    /// A throw sets linear velocity to this value along forward, replacing any current velocity
    /// rather than adding a force.
    /// </summary>
    [SerializeField, Range(10f, 50f)]  private float m_impulseMagnitude = 25f;
    /// <summary>
    /// Zero or less shows the weapon immediately after a throw.
    /// </summary>
    [SerializeField, Range(0f, 0.5f)]  private float m_throwWeaponCooldown = 0.2f;
    /// <summary>
    /// Seconds a thrown body keeps ContinuousDynamic before its saved collision mode is restored.
    /// </summary>
    [SerializeField, Range(0.5f, 5f)]  private float m_thrownContinuousTime = 2f;

    [Header("Layers")]
    [SerializeField] private LayerMask m_collisionMask;

    [Header("Affected Rigidbody Properties")]
    [SerializeField] private GrabObjectProperties m_grabProperties = new();
    /// <summary>
    /// Snapshot written by Set and read back by Reset; it holds one body's settings at a time.
    /// </summary>
    private GrabObjectProperties m_defaultProperties = new();

    private Rigidbody m_targetRB;
    private RigidbodyInterpolation m_defaultInterpolation;
    /// <summary>
    /// May come from m_thrownModes instead of the body when an object is caught again while still
    /// flying.
    /// </summary>
    private CollisionDetectionMode m_defaultCollisionMode;

    /// <summary>
    /// Largest axis of the held body's combined collider bounds, subtracted from wall hit distances
    /// so the object stops short of the wall.
    /// </summary>
    private float m_heldSize;
    private int m_wallMask;
    /// <summary>
    /// Fixed buffer: the non-alloc cast reports at most 8 hits and any further hits are not seen.
    /// </summary>
    private readonly RaycastHit[] m_wallHits = new RaycastHit[8];

    /// <summary>
    /// Per thrown body: the collision mode to restore and the id of the only coroutine allowed to
    /// restore it.
    /// </summary>
    private readonly Dictionary<Rigidbody, (CollisionDetectionMode mode, int id)> m_thrownModes = new();
    /// <summary>
    /// Incremented on every throw; re-throwing a body overwrites its id so older restore coroutines
    /// exit without touching it.
    /// </summary>
    private int m_throwId;

    private Transform m_transform;
    private Transform m_aimTransform;
    private Vector3 m_targetPos;
    private Vector3 m_prevTargetPos;
    /// <summary>
    /// Velocity of the target point, derived in FixedUpdate; Grab damps relative to it so the
    /// object follows a moving aim instead of lagging.
    /// </summary>
    private Vector3 m_targetVel;
    /// <summary>
    /// Body rotation relative to the aim at grab time, kept constant by the torque in Grab.
    /// </summary>
    private Quaternion m_grabRotOffset = Quaternion.identity;

    /// <summary>
    /// Helper parented to the held object; its position is the point on the object that Grab pulls
    /// toward m_targetPos.
    /// </summary>
    private GameObject m_hitPointObject;
    private float m_targetDistance;
    private bool m_grabbing;
    /// <summary>
    /// Set in Update, consumed in FixedUpdate so the throw happens in a physics step.
    /// </summary>
    private bool m_applyImpulse;

    private PPRHD_TimedExplosive holdingTimedExplosive;

    private Transform AimTransform
    {
        get
        {
            // The first non-null result is cached, including the fallback to this transform, and
            // is not looked up again.
            if (!m_aimTransform)
            {
                var loco = PPRHD_player_locomotion_rb.Instance;
                var cam = loco ? loco.PlayerCamera : null;
                m_aimTransform = cam ? cam.transform : m_transform;
            }
            return m_aimTransform;
        }
    }

    public bool IsGrabbing => m_grabbing;

    private bool _isGrabbableDetected = false;
    public bool IsGrabbableDetected => _isGrabbableDetected;

    private PPRHD_Grabbable _currentGrabbable;
    public PPRHD_Grabbable CurrentGrabbable => _currentGrabbable;

    protected override void OnAwake()
    {
        base.OnAwake();
        m_transform = transform;
        m_hitPointObject = new GameObject("Point");

        // Layers the held object must not be pushed into; see GetWallClampedDistance.
        m_wallMask = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Doors");
    }

    private void Update()
    {
        // Perk level 0 disables picking up entirely; level 1 additionally moves held objects to
        // the debris layer below.
        if (StatType.ObjectsPickup_Perk.Level() <= 0)
            return;
        if (IsPrewarming) return;

        if (IsGrabbing)
        {
            // Detection is reported only while nothing is held.
            _isGrabbableDetected = false;

            //
            // If player pressed 'Use' again => drop the object
            //
            if (_input.GetKeyDown(GameKey.Use) && IsGrabbing)
            {
                Reset(true);
                m_grabbing = false;
            }
            //
            // If player pressed 'FirePrimary' => schedule a throw impulse, etc.
            //
            else if (_input.GetKeyDown(GameKey.FirePrimary))
            {
                // The throw itself is deferred to FixedUpdate, which applies velocity and releases
                // the object.
                m_applyImpulse = true;

                // block firing until release
                PPRHD_player_weapon_manager.Instance.BlockFireUntilRelease();
            }

            //
            // Distance check: If the object is too far away, auto-drop
            //   (Usually 1.5x the grab max distance is a good "safety" threshold.)
            //
            if (_currentGrabbable &&
                Vector3.Distance(_currentGrabbable.transform.position, transform.position) >= m_grabMaxDistance * 1.5f)
            {
                // With the default max of 10 the object is dropped at 15 units, measured from this
                // transform rather than the aim.
                Reset(true);
            }
        }
        else
        {
            // Try to find a Grabbable to pick up
            _isGrabbableDetected = false;

            // Simple SphereCast
            if (Physics.SphereCast(
                AimTransform.position,
                m_detectRadius,
                AimTransform.forward,
                out RaycastHit hit,
                m_grabMaxDistance,
                m_collisionMask
            ))
            {
                // If we hit a Grabbable
                if (hit.collider.GetComponentInParent<PPRHD_Grabbable>())
                {
                    var grab = hit.collider.GetComponentInParent<PPRHD_Grabbable>();
                    // A collider without a rigidbody cannot be held, so detection is cleared in
                    // the else branch.
                    var rb = hit.collider.attachedRigidbody;
                    if (rb != null)
                    {
                        //Unable to grab kinematic objects
                        if (rb.isKinematic)
                        {
                            // Returns from Update, so the rotation step at the end of Update is
                            // also skipped this frame.
                            return;
                        }

                        _isGrabbableDetected = true;

                        // If user pressed "Use" => pick it up
                        if (_input.GetKeyDown(GameKey.Use))
                        {
                            // Recreated if it was destroyed, for example together with a
                            // previously held object it was parented to.
                            if (!m_hitPointObject)
                            {
                                m_hitPointObject = new GameObject("Point");
                            }

                            // Must be assigned before Set, which reads _currentGrabbable for
                            // objects that always face the player.
                            _currentGrabbable = grab;
                            _currentGrabbable.meGrabbed = true;

                            Set(grab, hit.distance);
                            m_grabbing = true;

                            PPRHD_player_weapon_manager.Instance.HideWeaponAndLockWeaponUse(false);

                            if (StatType.ObjectsPickup_Perk.Level() <= 1)
                            {
                                // Only the grabbable's own GameObject changes layer, not its
                                // children; Reset calls RestoreLayer.
                                grab.gameObject.layer = LayerMask.NameToLayer("PPRHD_Debris");
                            }

                            if(rb.GetComponentInParent<PPRHD_TimedExplosive>())
                            {
                                holdingTimedExplosive = rb.GetComponentInParent<PPRHD_TimedExplosive>();
                                // Cleared again in Reset.
                                holdingTimedExplosive._beingHold = true;
                            }

                            if (rb.GetComponent<MELDEVO_Rigidbody>())
                            {
                                // Dispatched only when OnPickedUp is assigned.
                                rb.GetComponent<MELDEVO_Rigidbody>().OnPickedUp?.Dispatch();
                            }
                        }
                    }
                    else
                    {
                        _isGrabbableDetected = false;
                    }
                }
            }
            else
            {
                _isGrabbableDetected = false;
            }
        }

        


        if (IsGrabbing)
        {
            // Drops the object if its rigidbody was destroyed or turned kinematic while held.
            if (!m_targetRB || m_targetRB.isKinematic)
            {
                Reset(true);
            }
        }

        // Adjust hitPointObject's rotation/orientation
        if (_currentGrabbable && _currentGrabbable.alwaysRotateToPlayer)
        {
            // Such objects copy the camera rotation every frame instead of being steered by
            // torque.
            _currentGrabbable.transform.rotation = PPRHD_player_locomotion_rb.Instance.PlayerCamera.transform.rotation;
        }
        else if (m_hitPointObject)
        {
            m_hitPointObject.transform.LookAt(m_transform);
        }
    }

    private void Set(PPRHD_Grabbable target, float distance)
    {
        // Reads the snapshot below before any override, so Reset restores the pre-grab values.
        m_targetRB = target.GetComponentInParent<Rigidbody>();

        // Save original
        m_defaultProperties.m_useGravity = m_targetRB.useGravity;
        m_defaultProperties.m_drag = m_targetRB.linearDamping;
        m_defaultProperties.m_angularDrag = m_targetRB.angularDamping;
        m_defaultProperties.m_constraints = m_targetRB.constraints;
        m_defaultInterpolation = m_targetRB.interpolation;

        // Apply new
        m_targetRB.useGravity = m_grabProperties.m_useGravity;
        // Zeroed because the damping term in Grab supplies all the damping while held.
        m_targetRB.linearDamping = 0f;
        m_targetRB.angularDamping = 0f;

        if (target.alwaysRotateToPlayer)
        {
            // Rotation is frozen because the object's transform rotation is set directly.
            m_targetRB.constraints = RigidbodyConstraints.FreezeRotation;
        }
        else
        {
            m_targetRB.constraints = RigidbodyConstraints.None;
            // If the aim and body rotations are equal, the offset is identity and the body stays
            // aligned with the aim as it turns.
            m_grabRotOffset = Quaternion.Inverse(AimTransform.rotation) * m_targetRB.rotation;
        }

        // Set angular velocity to 0
        m_targetRB.angularVelocity = Vector3.zero;

        m_targetRB.interpolation = RigidbodyInterpolation.Interpolate;

        // Catching a flying object removes its pending entry, so its restore coroutine finds
        // nothing and exits, and the pre-throw mode is saved instead of ContinuousDynamic.
        if (m_thrownModes.Remove(m_targetRB, out var entry))
            m_defaultCollisionMode = entry.mode;
        else
            m_defaultCollisionMode = m_targetRB.collisionDetectionMode;

        // Reduces tunnelling through walls while the spring pulls the body hard.
        m_targetRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        // Approximate the held object's size:
        m_heldSize = GetHeldSize(m_targetRB);

        // Point
        m_hitPointObject.transform.SetParent(target.transform);
        Transform aim = AimTransform;
        m_targetDistance = distance;
        m_targetPos = aim.position + aim.forward * m_targetDistance;
        // Matching the previous point keeps the first derived target velocity from spiking.
        m_prevTargetPos = m_targetPos;
        m_hitPointObject.transform.position = m_targetPos;

        if (target.alwaysRotateToPlayer)
        {
            _currentGrabbable.transform.rotation = PPRHD_player_locomotion_rb.Instance.PlayerCamera.transform.rotation;
        }
        else
        {
            m_hitPointObject.transform.LookAt(m_transform);
        }
    }

    public void Reset(bool showWeapon = true)
    {
        // Does nothing unless something is held, so extra calls are harmless.
        if (!IsGrabbing) return;

        if (_currentGrabbable)
        {
            _currentGrabbable.RestoreLayer();
            _currentGrabbable.meGrabbed = false;
            _currentGrabbable = null;
        }

        if (showWeapon)
        {
            PPRHD_player_weapon_manager.Instance.ShowWeaponAndUnlockWeaponUse(true);
        }

        if (m_targetRB)
        {
            m_targetRB.useGravity = m_defaultProperties.m_useGravity;
            m_targetRB.linearDamping = m_defaultProperties.m_drag;
            m_targetRB.angularDamping = m_defaultProperties.m_angularDrag;
            m_targetRB.constraints = m_defaultProperties.m_constraints;
            m_targetRB.interpolation = m_defaultInterpolation;
            // For a throw, FixedUpdate overrides this again right after Reset.
            m_targetRB.collisionDetectionMode = m_defaultCollisionMode;
        }

        m_targetRB = null;

        if (m_hitPointObject)
            m_hitPointObject.transform.SetParent(null);

        if (holdingTimedExplosive)
        {
            holdingTimedExplosive._beingHold = false;
        }
        holdingTimedExplosive = null;

        m_grabbing = false;
    }

    private void ScheduleWeaponAfterThrow()
    {
        // Cancels any pending call so quick repeated throws do not stack weapon reveals.
        CancelInvoke(nameof(ShowWeaponAfterThrow));

        if (m_throwWeaponCooldown <= 0f)
        {
            ShowWeaponAfterThrow();
        }
        else
        {
            // Delay showing the weapon by a bit
            Invoke(nameof(ShowWeaponAfterThrow), m_throwWeaponCooldown);
        }
    }

    /// <summary>
    /// Shows the weapon again after a throw, unless an object is being held.
    /// </summary>
    private void ShowWeaponAfterThrow()
    {
        // Skips the reveal if something was picked up again during the cooldown.
        if (IsGrabbing) { return; }

        PPRHD_player_weapon_manager.Instance.ShowWeaponAndUnlockWeaponUse(true);
    }

    public void KeepContinuousWhileFlying(Rigidbody rb)
    {
        // Skips the held body and an inactive component, since a coroutine cannot be started on an
        // inactive behaviour.
        if (!rb || rb == m_targetRB || !isActiveAndEnabled) return;

        CollisionDetectionMode prev =
            m_thrownModes.TryGetValue(rb, out var old) ? old.mode : rb.collisionDetectionMode;

        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        m_throwId++;
        m_thrownModes[rb] = (prev, m_throwId);

        StartCoroutine(RestoreCollisionModeAfterThrow(rb, m_throwId));
    }

    private IEnumerator RestoreCollisionModeAfterThrow(Rigidbody rb, int throwId)
    {
        yield return new WaitForSeconds(m_thrownContinuousTime);
        // Only the coroutine whose id still matches restores the mode; a later throw or a re-grab
        // makes this one exit.
        if (!m_thrownModes.TryGetValue(rb, out var entry) || entry.id != throwId)
            yield break;

        m_thrownModes.Remove(rb);
        // The body may have been destroyed during the wait.
        if (rb)
            rb.collisionDetectionMode = entry.mode;
    }

    /// <summary>
    /// Example: colliders with bounds 1×2×0.5 and 0.5×0.5×3 merge into 1×2×3, giving 3; triggers
    /// and colliders of other rigidbodies are skipped, and no colliders gives 0.
    /// </summary>
    private static float GetHeldSize(Rigidbody rb)
    {
        bool any = false;
        Bounds b = default;
        foreach (var col in rb.GetComponentsInChildren<Collider>())
        {
            if (col.isTrigger) continue;
            if (col.attachedRigidbody != rb) continue;

            if (any) b.Encapsulate(col.bounds);
            else { b = col.bounds; any = true; }
        }

        if (!any) return 0f;
        return Mathf.Max(b.size.x, b.size.y, b.size.z);
    }

    private float GetWallClampedDistance(Transform aim)
    {
        // Casts only as far as the current carry distance.
        int hitCount = Physics.SphereCastNonAlloc(
            aim.position,
            m_detectRadius,
            aim.forward,
            m_wallHits,
            m_targetDistance,
            m_wallMask,
            QueryTriggerInteraction.Ignore
        );

        float nearest = float.MaxValue;

        for (int i = 0; i < hitCount; ++i)
        {
            var hit = m_wallHits[i];

            if (hit.collider.attachedRigidbody == m_targetRB) { continue; }

            // Hits already overlapping at the cast origin report distance 0 and are ignored.
            if (hit.distance <= 0f) continue;

            nearest = Mathf.Min(nearest, hit.distance);
        }

        if (nearest == float.MaxValue)
            return m_targetDistance;

        // Example: distance 5, wall at 3, held size 1 gives 2; the result stays between 0.1 and
        // the carry distance.
        return Mathf.Clamp(nearest - m_heldSize, 0.1f, m_targetDistance);
    }

    private void Grab()
    {
        if (!m_hitPointObject) { return; }

        Vector3 hitPoint = m_hitPointObject.transform.position;

        Vector3 diff = m_targetPos - hitPoint;

        if (m_targetRB)
        {
            // Critically damped spring: stiffness w² and damping 2w.
            float w = 2f * Mathf.PI * m_followFrequency;
            float k = w * w;
            float c = 2f * w;
            // Damping is capped at 1.8 / step; at a 0.02 s step the cap is 90, above the default
            // 62.8.
            c = Mathf.Min(c, 1.8f / Time.fixedDeltaTime);

            // Damping acts on velocity relative to the moving target, so the object keeps up with
            // the aim.
            Vector3 relVelocity = m_targetRB.linearVelocity - m_targetVel;

            Vector3 posForce = diff * k - relVelocity * c;
            posForce = Vector3.ClampMagnitude(posForce, m_maxAccel);

            m_targetRB.AddForce(posForce, ForceMode.Acceleration);


            // Apply rotation to keep the grab offset relative to the aim
            if (_currentGrabbable && !_currentGrabbable.alwaysRotateToPlayer)
            {
                Quaternion desiredRot = AimTransform.rotation * m_grabRotOffset;

                // Rotation still needed to take the current orientation to the desired one.
                Quaternion errQ = desiredRot * Quaternion.Inverse(m_targetRB.rotation);

                // Convert that to axis-angle
                errQ.ToAngleAxis(out float angleDeg, out Vector3 axis);

                // Normalize the angle to [-180..180]
                if (angleDeg > 180f)
                {
                    // ToAngleAxis gives 0 to 360, so 350 becomes −10 and the body turns the short
                    // way.
                    angleDeg -= 360f;
                }

                // Convert to a 3D rotation vector, in rad
                Vector3 rotErrorVec = Vector3.zero;
                // Near-zero angles are skipped, where the axis carries no useful direction.
                if (Mathf.Abs(angleDeg) > 0.01f)
                {
                    rotErrorVec = axis.normalized * (angleDeg * Mathf.Deg2Rad);
                }

                //  Spring-damper for angular
                float w_rot = 2f * Mathf.PI * m_rotFrequency;
                float k_rot = w_rot * w_rot;
                float c_rot = 2f * w_rot;
                // Default frequency 6 gives w ≈ 37.7, k ≈ 1421 and c ≈ 75.4, below the 90 cap at a
                // 0.02 s step.
                c_rot = Mathf.Min(c_rot, 1.8f / Time.fixedDeltaTime);
                
                Vector3 torque = rotErrorVec * k_rot - m_targetRB.angularVelocity * c_rot;

                m_targetRB.AddTorque(torque, ForceMode.Acceleration);
            }
        }
    }



    private void FixedUpdate()
    {
        if (StatType.ObjectsPickup_Perk.Level() <= 0)
            return;

        if (!IsGrabbing) return;

        if (IsGrabbing)
        {
            Transform aim = AimTransform;
            m_targetDistance = Mathf.Clamp(m_targetDistance,
                                            m_grabMinDistance,
                                            m_grabMaxDistance);

            // The target point is rebuilt every physics step from the current aim and the
            // wall-clamped distance.
            m_targetPos = aim.position + aim.forward * GetWallClampedDistance(aim);
            // Example: the target moving 0.1 units in a 0.02 s step gives 5 units/s.
            m_targetVel = (m_targetPos - m_prevTargetPos) / Time.fixedDeltaTime;
            m_prevTargetPos = m_targetPos;

            Grab();
        }

        if (m_applyImpulse)
        {
            GameSounds.Instance.PlayOneShot("event:/SFX/Player/Throw", m_transform.position, false);

            // Kept before Reset clears m_targetRB.
            var simulation = m_targetRB;
            if (simulation)
            {
                // Uses this transform's forward, not the aim's.
                simulation.linearVelocity = m_transform.forward * m_impulseMagnitude;
            }

            // Weapon reveal is left to ScheduleWeaponAfterThrow so it honours the cooldown.
            Reset(showWeapon: false);

            if (simulation)
            {
                simulation.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                m_throwId++;
                // m_defaultCollisionMode still holds the pre-grab mode, since Reset restores it
                // but does not clear it.
                m_thrownModes[simulation] = (m_defaultCollisionMode, m_throwId);
                StartCoroutine(RestoreCollisionModeAfterThrow(simulation, m_throwId));
            }

            ScheduleWeaponAfterThrow(); // Schedule to add weapon to user        

            m_grabbing = false;
            m_applyImpulse = false;
        }
    }
}
