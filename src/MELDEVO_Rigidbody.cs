/*
 * Wraps a Rigidbody with material-based impact and pickup sounds, collision damage to other health
 * components, kinematic locking, an optional stick-on-impact collider and timed damping. The
 * OnKicked and OnPickedUp relays call OnBeingKicked and OnBeingPickedUp. Locking is combined with
 * the Rigidbody's own isKinematic value, which is captured once. Save records activation,
 * position, rotation and lock state. DontSave skips objects still close to the initial state
 * captured in Awake or Load. Contact callbacks keep a reactive drag flag that can drive a looping
 * drag sound.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Cysharp.Threading.Tasks;
using Sigtrap.Relays;
using UnityEngine.Events;
using UnityEngine.Serialization;
using FMODUnity;
using Saves;
using Zenject;

[RequireComponent(typeof(Rigidbody))]
public class MELDEVO_Rigidbody : MonoBehaviour, ISavable
{
    [Inject] private IGameSounds _gameSounds;
    public MaterialType myMaterial;
    private Rigidbody _rb;
    public bool addForceOnStart;
    public UnityEngine.Vector3 randomForceOnStart;
    public UnityEngine.Vector3 randomTorqOnStart;
    
    private bool hasDragSound;
    /// <summary>
    /// Minimum speed along a contact surface, in units per second, for the body to count as being
    /// dragged.
    /// </summary>
    private float _dragThreshold = 0.1f;
    private ReactiveProperty<bool> _isBeingDragged = new ReactiveProperty<bool>();
    private IReadOnlyReactiveProperty<bool> IsBeingDragged => _isBeingDragged;

    public bool CanDamageOnCollision=true;
    /// <summary>
    /// Damage is clamped to this range, x being the minimum and y the maximum.
    /// </summary>
    public Vector2 damageOnCollision = new Vector2(5, 10);
    [FormerlySerializedAs("collisionSound")]
    [EventRef]
    public String customCollisionSound;

    [FormerlySerializedAs("onKickSound")] [EventRef]
    public String costomOnKickSound;
    public bool useAsTargetForKickableObjects = true;
    public Relay OnKicked = new Relay();
    public Relay OnPickedUp = new Relay();
    /// <summary>
    /// Fires only on the first kick, guarded by _kickedOnce.
    /// </summary>
    public UnityEvent OnKickedOnceUnityEvent = new UnityEvent();
    public UnityEvent OnKickedUE = new UnityEvent();
    private Coroutine timedDragCoroutime;
    private bool _isInContact;

    private FMOD.Studio.EventInstance dragSoundInstance;
    
    #region Lock or unlock check

    /// <summary>
    /// When the first contact of a hard enough hit is on this collider, the body can freeze in
    /// place.
    /// </summary>
    public BoxCollider stuckCollider;
    public PPRHD_Grabbable _Grabbable;

    private bool _kickedOnce = false;

    public Rigidbody RB => _rb;

    void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        OnKicked.AddListener(OnBeingKicked);
        OnPickedUp.AddListener(OnBeingPickedUp);
        if (GetComponent<PPRHD_Grabbable>())
        {
            _Grabbable = GetComponent<PPRHD_Grabbable>();
        }

        // Bodies that carry PPRHD_AI_Health never deal collision damage.
        if (TryGetComponent(out PPRHD_AI_Health aiHealth))
        {
            CanDamageOnCollision = false;
        }

        // EnsureRb must record the original isKinematic before ApplyKinematic changes it.
        // Otherwise a locked state would be stored as the original and Unlock could never clear
        // it.
        EnsureRb();
        ApplyKinematic();
        CaptureInitialState();
    }

    public bool Locked;

    private Vector3 _initialPosition;
    private Quaternion _initialRotation;
    private bool _wasActiveAtStart;
    private bool _initialLocked;
    private bool _initialStateCaptured;
    private bool _originalKinematic;
    private bool _kinematicCaptured;

    public void Lock()
    {
        Locked = true;
        EnsureRb();
        ApplyKinematic();
    }

    public void Unlock()
    {
        Locked = false;
        EnsureRb();
        ApplyKinematic();
    }

    private void EnsureRb()
    {
        if (_rb == null)
        {
            _rb = GetComponent<Rigidbody>();
        }

        // Captured only once, so later changes to isKinematic, including the stuck-collider
        // freeze, are not treated as the original.
        if (!_kinematicCaptured && _rb != null)
        {
            _originalKinematic = _rb.isKinematic;
            _kinematicCaptured = true;
        }
    }

    private void ApplyKinematic()
    {
        if (_rb == null)
            return;

        // If the body was kinematic originally, it stays kinematic. Otherwise it is kinematic only
        // while Locked.
        _rb.isKinematic = _originalKinematic || Locked;
    }

    #endregion

    #region Saves

    private void CaptureInitialState()
    {
        // Runs once. Load also calls it, so the baseline comes from before any loaded values are
        // applied, whichever of Awake and Load runs first.
        if (_initialStateCaptured)
            return;

        _initialStateCaptured = true;
        var tr = transform;
        _initialPosition = tr.position;
        _initialRotation = tr.rotation;
        _wasActiveAtStart = gameObject.activeSelf;
        _initialLocked = Locked;
    }

    public Type SavedDataType => typeof(Saved);
    /// <summary>
    /// Example: a body moved 0.05 units and turned 0.5 degrees, with the same active and lock
    /// state, is not saved.
    /// </summary>
    public bool DontSave => _wasActiveAtStart == gameObject.activeSelf
                            && Vector3.Distance(_initialPosition, transform.position) < 0.1f
                            && Quaternion.Angle(_initialRotation, transform.rotation) < 1f
                            && Locked == _initialLocked;

    public object Save()
    {
        var rot = transform.rotation;
        return new Saved
        {
            IsActive = gameObject.activeSelf,
            Position = transform.position,
            Rotation = new Vector4(rot.x, rot.y, rot.z, rot.w),
            Locked = Locked
        };
    }

    public void Load(object data)
    {
        CaptureInitialState();

        var savedData = (Saved)data;

        gameObject.SetActive(savedData.IsActive);
        // Corpses and grabbables come back 0.5 units higher than their saved position.
        transform.position = savedData.Position + GetSpawnLoadOffset();
        var r = savedData.Rotation;
        transform.rotation = new Quaternion(r.x, r.y, r.z, r.w);

        // Both Lock and Unlock re-derive isKinematic from the captured original, so a loaded
        // unlock does not clear a body that was kinematic by design.
        if (savedData.Locked)
        {
            Lock();
        }
        else
        {
            Unlock();
        }
    }

    private Vector3 GetSpawnLoadOffset()
    {
        if (TryGetComponent<PPRHD_LootDropper_Corpse>(out _) || TryGetComponent<PPRHD_Grabbable>(out _))
            return new Vector3(0, 0.5f);

        return Vector3.zero;
    }

    [Serializable]
    public class Saved
    {
        public bool IsActive;
        public Vector3 Position;
        public Vector4 Rotation;
        public bool Locked;
    }

    #endregion

    private void OnEnable()
    {
        OnKicked.AddListener(OnBeingKicked);
        OnPickedUp.AddListener(OnBeingPickedUp);
    }

    private void OnDisable()
    {
        // Clears both relays; OnEnable adds the handlers back when the component is re-enabled.
        OnKicked.RemoveAll(true, true);
        OnPickedUp.RemoveAll(true, true);
    }

    private void Start()
    {
        // A random unit vector is added to the configured impulse in local space. The applied
        // vector therefore lies within one unit of the configured one and differs each spawn.
        if (randomForceOnStart.magnitude > 0)
            _rb.AddRelativeForce(randomForceOnStart + UnityEngine.Random.insideUnitSphere.normalized, ForceMode.Impulse);

        if (randomTorqOnStart.magnitude > 0)
            _rb.AddRelativeTorque(randomTorqOnStart + UnityEngine.Random.insideUnitSphere.normalized, ForceMode.Impulse);

        // The drag instance exists only for materials with a drag event. The subscription starts
        // the sound when the drag flag turns true, if it is not already playing, and stops it
        // immediately when the flag turns false.
        if (hasDragSound)
        {
            if(ChooseDragSountType() != "")
                dragSoundInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(ChooseDragSountType(), this);

            if (dragSoundInstance.isValid())
            {
                IsBeingDragged.Subscribe(b =>
                {
                    if (b)
                    {
                        FMOD.Studio.PLAYBACK_STATE state;
                        dragSoundInstance.getPlaybackState(out state);
                        if (state != FMOD.Studio.PLAYBACK_STATE.PLAYING)
                        {
                            dragSoundInstance.start();
                        }
                    }
                    else
                    {
                        dragSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    }
                });
            }
        }
    }
    
    /// <summary>
    /// None, MetalContainer and Organic map to an empty string, so no drag sound instance is
    /// created for them.
    /// </summary>
    String ChooseDragSountType()
    {
        String eventSound = "";

        switch (myMaterial)
        {
            case MaterialType.None:
                break;

            case MaterialType.MetalContainer:
                eventSound = "";
                break;

            case MaterialType.MetalHollow:
                eventSound = "event:/SFX/Materials/DragMetalHollow";
                break;

            case MaterialType.MetalSolid:
                eventSound = "event:/SFX/Materials/DragMetalSolid";
                break;

            case MaterialType.Organic:
                eventSound = "";
                break;

            case MaterialType.Cardboard:
                eventSound = "event:/SFX/Materials/DragCardboard";
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
        
        return eventSound;
    }

    void Update()
    {
        // _isInContact is set by OnCollisionStay and cleared only by OnCollisionExit; once contact
        // has ended, this keeps the drag flag false every frame.
        if (!_isInContact)
        {
            _isBeingDragged.Value = false;
        }
        
        dragSoundInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
    }

    void OnBeingKicked()
    {
        if (costomOnKickSound != "")
        {
            GameSounds.Instance.PlayOneShot(costomOnKickSound,transform.position);
        }
        if (!_kickedOnce)
        {
            _kickedOnce = true;
            OnKickedOnceUnityEvent?.Invoke();
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        // Kinematic bodies skip sounds, damage and the stuck check entirely.
        if (_rb.isKinematic)
        {
            return;
        }

        // The custom sound plays in addition to the material sound below, not instead of it.
        if (customCollisionSound != "")
        {
            GameSounds.Instance.PlayOneShot(customCollisionSound,transform.position);
        }

        switch (myMaterial)
        {
            case MaterialType.None:
                break;

            case MaterialType.MetalContainer:
                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/ImpactMetalContainer",transform.position);
                break;

            case MaterialType.MetalHollow:
                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/ImpactMetalHollow",transform.position);
                break;

            case MaterialType.MetalSolid:
                
                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/ImpactMetalSolid",transform.position);
                break;

            case MaterialType.Organic:
                
                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/ImpactOrganic",transform.position);
                break;

            case MaterialType.Cardboard:
                
                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/ImpactCardboard",transform.position);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        if (CanDamageOnCollision)
        {
            if (other.rigidbody && other.rigidbody.GetComponent<PPRHD_Health_Base>())
            {
                var h = other.rigidbody.GetComponent<PPRHD_Health_Base>();

                // Player health never takes this damage, and returning here also skips the stuck
                // check below.
                if (h is PPRHD_Player_Health)
                {
                    return;
                }

                Vector3 vel = other.relativeVelocity;
                // Damage is a quarter of the relative speed and applies only above 7. At speed 40
                // it becomes 10 and stays 10 after clamping to (5, 10). At 30 it becomes 7.5. Any
                // speed of 28 or less deals none.
                float negative = vel.magnitude * 0.25f;
                if (negative > 7f)
                {
                    negative = Mathf.Clamp(negative, damageOnCollision.x, damageOnCollision.y);
                    // Any active grab is reset before the damage is applied.
                    if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_GrabIt>.Instance.IsGrabbing)
                    {
                        DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_GrabIt>.Instance.Reset(true);
                    }

                    // The damage value is passed twice. The point is the first contact, the
                    // direction is its reversed normal, and the target's first collider is used.
                    h.Damage(new PPRHD_Damage(
                        negative, 
                        other.contacts[0].point,
                        other.contacts[0].normal * -1f, 
                        negative, 
                        null, 
                        h.MyColliders[0],
                        false,
                        PPRHD_damage_type.HighImpactForce
                        ));
                }
            }
        }

        if (stuckCollider && other.contacts.Length > 0 && other.contacts[0].thisCollider == stuckCollider)
        {
            // Перевіряємо, чи є об'єкт "Grabbable" і чи він зараз взятий
            if (_Grabbable && _Grabbable.meGrabbed)
            {
                return;
            }
            
            // Якщо удар недостатньо сильний, то нічого не робимо
            if (other.relativeVelocity.magnitude * 0.25f < 5f)
            {
                return;
            }
            
            // Перевіряємо, чи шар об'єкта дорівнює шару Default
            if (other.gameObject.layer == LayerMask.NameToLayer("Default"))
            {
                // Якщо всі умови виконані, робимо об'єкт "kinematic" (втрата впливу фізичних сил)
                _rb.isKinematic = true; 
                // Pushes the body forward by half the stuck collider's depth; a size.z of 0.4
                // moves it 0.2 units.
                transform.position += transform.forward * (stuckCollider.size.z / 2f);
                Debug.Log("Object became kinematic after collision with an object on the specified layer.");
            }
        }
    }

    private void OnCollisionExit(Collision other)
    {
        _isBeingDragged.Value = false;
        _isInContact = false;
    }


    void OnBeingPickedUp()
    {
        switch (myMaterial)
        {
            case MaterialType.None:
                break;

            case MaterialType.MetalContainer:
                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/PickupMetalContainer",transform.position);
                break;

            case MaterialType.MetalHollow:
                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/PickupMetalHollow",transform.position);
                break;

            case MaterialType.MetalSolid:

                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/PickupMetalSolid",transform.position);
                break;

            case MaterialType.Organic:

                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/PickupOrganic",transform.position);
                break;

            case MaterialType.Cardboard:

                GameSounds.Instance.PlayOneShot("event:/SFX/Materials/PickupCardboard",transform.position);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        // Each contact overwrites the flag, so only the last contact's result remains after the
        // loop.
        for (int i = 0; i < collision.contactCount; i++)
        {
            Vector3 velocity = _rb.linearVelocity;
            
            Vector3 collisionNormal = collision.GetContact(i).normal;
            
            Vector3 velocityAlongSurface = Vector3.ProjectOnPlane(velocity, collisionNormal);
            
            if (velocityAlongSurface.magnitude > _dragThreshold)
            {
                _isBeingDragged.Value = true;
            }
            else
            {
                _isBeingDragged.Value = false;
            }
        }
        _isInContact = true;
    }

    /// <summary>
    /// A new call cancels any pending change. Example: AddTimedDrag(1, 2) sets damping to 10 after
    /// one second and to 0 two seconds later. Damping returns to 0, not to its previous value.
    /// </summary>
    public void AddTimedDrag(float delay, float time,float dragAmount = 10f)
    {
        if (timedDragCoroutime != null)
        {
            StopCoroutine(timedDragCoroutime);
        }
        
        timedDragCoroutime = StartCoroutine(ChangeDragCoroutine(delay, time, dragAmount));
    }
    
    private IEnumerator ChangeDragCoroutine(float delay, float time, float dragAmount)
    {
        yield return new WaitForSeconds(delay);
        Debug.Log("coroutine stopped");
        _rb.linearDamping = dragAmount;
        yield return new WaitForSeconds(time);
        _rb.linearDamping = 0f;
    }


    /// <summary>
    /// The switches on this enum throw ArgumentOutOfRangeException for any value outside these six.
    /// </summary>
    public enum MaterialType{
        None,
        MetalContainer,
        MetalHollow,
        MetalSolid,
        Organic,
        Cardboard
    }
}
