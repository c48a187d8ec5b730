/*
 * Fires events when the main camera keeps this object near the screen centre, unobstructed and
 * within range, for a required time, and again when the object later leaves the camera's view.
 * Update applies a chain of gates (enabled, distance, and optionally a flashlight pulse or a
 * running, steady flashlight). It then runs a frustum test, a linecast on the Default layer and a
 * viewport-centre test, and advances a manual timer while all of them pass. Completion fires once,
 * and it can stop further checks, hide the object, make the flashlight flicker and play sounds.
 */
using FMODUnity;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Events;
using UnityTimer;

public class PPRHD_LookAtTrigger : MonoBehaviour
{
    public float requiredLookDuration = 3f;
    
    public bool LookCheck = true;
    
    public bool StopLookCheckOnceDone;
    
    public bool HideSelfOnLookComplete;
    
    [FMODUnity.EventRefAttribute]
    public string SoundOnLookComplete;
    
    public bool HideSelfOnLookAway;
    
    [Header("Additional")]
    public bool RequireFlashLight;
    
    public bool RequireFlashlightPulse;
    
    public SimpleShaker Shaker;

    public float centerThreshold = 0.2f;
    
    public float MinDistance = 25;

    public UnityEvent OnLookStarted;
    
    public UnityEvent onLookComplete;
    
    public UnityEvent onLookAway;
    
    [FMODUnity.EventRefAttribute]
    public string LookAtSound;
    
    private bool _loockedOnce;
    private LayerMask lookLayerMask;

    public Collider myCollider;
    public Renderer myRenderer;

    public bool isLooking = false;
    public bool hasLooked = false;
    public float lookingTime = 0;

    private ManualTimer _lookTimer;

    private Camera mainCamera;
    private bool _isFlashLightPulsed;

    void Start()
    {
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("Main camera not found. Make sure there's a camera tagged as 'MainCamera' in the scene.");
        }

        lookLayerMask = LayerMask.GetMask("Default");
        if (!myCollider)
        {
            myCollider = GetComponentInChildren<Collider>();
        }

        if (!myRenderer)
        {
            myRenderer = GetComponentInChildren<Renderer>();
        }

        // The timer is built with the required look duration and is advanced in Update only while
        // the object is centred.
        _lookTimer = new ManualTimer(requiredLookDuration, false);

        if (RequireFlashlightPulse)
        {
            ((PPRHD_ability_flashlight)Singleton<PPRHD_player_ability_manager>.Instance.Get(AbilityType.Flashlight))
                .OnFlashlightPulse.AddListener(
                () =>
                {
                    // Each flashlight pulse opens a half-second window in which looking counts;
                    // the timer is tied to this component's lifetime.
                    _isFlashLightPulsed = true;
                    Timer.Register(.5f, () =>
                    {
                        _isFlashLightPulsed = false;
                    }, autoDestroyOwner: this);
                });
        }
    }

    void Update()
    {
        if (!LookCheck) return;

        // A MinDistance of 0 or less turns the range check off.
        if (MinDistance > 0 && Vector3.Distance(mainCamera.transform.position, transform.position) > MinDistance)
        {
            lookingTime = 0;
            return;
        }

        // Outside a pulse window, the frame is skipped without resetting lookingTime.
        if (RequireFlashlightPulse && !_isFlashLightPulsed)
        {
            return;
        }

        if (RequireFlashLight)
        {
            if (!Singleton<PPRHD_player_ability_manager>.Instance.Get(AbilityType.Flashlight).IsAbilityRunning)
            {
                lookingTime = 0;
                return;
            }

            if (((PPRHD_ability_flashlight)Singleton<PPRHD_player_ability_manager>.Instance.Get(AbilityType.Flashlight))
                .IsFlickering)
            {
                lookingTime = 0;
                return;
            }
        }

        // lookingTime and the shaker follow isLooking from the previous frame, before this frame's
        // visibility is computed.
        if (isLooking)
        {
            lookingTime += Time.deltaTime;

            if (Shaker && LookCheck)
            {
                Shaker.multiplier = 1;
            }
        }
        else
        {
            lookingTime = 0;
            if (Shaker)
            {
                Shaker.multiplier = 0;
            }
        }

        if (mainCamera != null)
        {
            // Check if this object is within the camera frustum
            bool isVisible =
                GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(mainCamera), myRenderer.bounds);

            if (isVisible)
            {
                // Raycast from the camera to the object
                RaycastHit hit;
                // Only Default-layer colliders can block the line to the collider's centre; no
                // hit, or a hit on myCollider, counts as unobstructed.
                Physics.Linecast(mainCamera.transform.position, myCollider.bounds.center, out hit, lookLayerMask);

                if ((hit.collider == null || hit.collider == myCollider))
                {
                    Vector3 screenPoint = mainCamera.WorldToViewportPoint(transform.position);
                    // With centerThreshold 0.2, the object's pivot must lie strictly between 0.3
                    // and 0.7 on both viewport axes.
                    bool isInView = screenPoint.x > 0.5f - centerThreshold && screenPoint.x < 0.5f + centerThreshold
                                                                           && screenPoint.y > 0.5f - centerThreshold &&
                                                                           screenPoint.y < 0.5f + centerThreshold;

                    if (isInView)
                    {
                        // OnLookStarted fires on each transition into looking, not only the first.
                        if (!isLooking)
                        {
                            OnLookStarted?.Invoke();
                        }

                        isLooking = true;

                        if (!hasLooked)
                        {
                            hasLooked = true;
                        }

                        _lookTimer.Update();

                        // _loockedOnce limits completion to a single call for the object's
                        // lifetime.
                        if (_lookTimer.IsFinished.Value && !_loockedOnce)
                        {
                            _loockedOnce = true;
                            OnLookComplete();
                        }
                    }
                    else
                    {
                        isLooking = false;
                    }
                }
            }
            else
            {
                // Look-away fires only when the renderer leaves the frustum after a look, not when
                // the view is merely off-centre or blocked.
                if (hasLooked)
                {
                    onLookAway.Invoke();
                    hasLooked = false;
                    if (HideSelfOnLookAway)
                    {
                        gameObject.SetActive(false);
                    }
                }

                isLooking = false;
            }
        }
    }

    void OnLookComplete()
    {
        // When checks stop, the shaker is silenced, and if the flashlight was required and is on,
        // it is set flickering.
        if (StopLookCheckOnceDone)
        {
            LookCheck = false;
            if (Shaker)
            {
                Shaker.multiplier = 0;
            }

            if (RequireFlashLight &&
                Singleton<PPRHD_player_ability_manager>.Instance.Get(AbilityType.Flashlight).IsAbilityRunning)
            {
                ((PPRHD_ability_flashlight)Singleton<PPRHD_player_ability_manager>.Instance.Get(AbilityType.Flashlight))
                    .Flickering(true);
            }
        }

        if (HideSelfOnLookComplete)
        {
            gameObject.SetActive(false);
            // The completion sound is played at the object's position after the object has been
            // hidden, and only when a sound is set.
            if (SoundOnLookComplete != "")
            {
                GameSounds.Instance.PlayOneShot(SoundOnLookComplete, transform.position);
            }
        }

        // onLookComplete and LookAtSound run whether or not the object was hidden.
        onLookComplete.Invoke();

        if (LookAtSound != "")
        {
            GameSounds.Instance.PlayOneShot(LookAtSound, transform.position);
        }
    }
    

    /// <summary>
    /// Shows the MinDistance range around the object when it is selected in the editor.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        // Visualize the min distance sphere in the editor
        Gizmos.DrawWireSphere(transform.position, MinDistance);
    }
}
