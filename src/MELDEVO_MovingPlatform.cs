/*
 * Moves a platform in a straight line between its placed position and an offset end point, with
 * FMOD sounds, camera shake, player carrying and save/load support. Move and MoveBack choose which
 * end to head for. FixedUpdate then steps toward that end at MovingSpeed units per second. When
 * the platform is within 0.01 of the end, StopMovement snaps it there, fades the loop sound and
 * raises OnReachedDestination. A separate timer fires OnTimeSinceStartEvent once per trip after a
 * set delay. Save copies the runtime fields into a State. Load applies that State at once if Awake
 * has run, or defers it to Awake; Start then skips its start-position setup.
 */
using Saves;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Cysharp.Threading.Tasks;
using FMOD.Studio;
using FMODUnity;
using Sirenix.OdinInspector;
using DALDELOR.Scripts.ToolsEngine;
using UnityTimer;
using UniRx;
using GarleRix.Scripting;
using Zenject;

public class MELDEVO_MovingPlatform : MonoBehaviour, ISavable
{
    [Header("Basic")]
    public Vector3 MovingDirection = Vector3.up;

    /// <summary>
    /// Distance scale for the far end, which is ogPos + MovingDirection * this. MovingDirection is
    /// not normalized, so (0,2,0) with 3 puts the far end 6 units up.
    /// </summary>
    public float MovingAmountMultiplier = 3f;
    public bool StartAlreadyUp;
    /// <summary>
    /// When nonzero, this is applied after StartAlreadyUp and overrides it. With multiplier 3 and
    /// StartingPosition 1.5, the platform starts at ogPos + MovingDirection * 1.5.
    /// </summary>
    public float StartingPosition = 0;
    public bool isMoving;

    [FormerlySerializedAs("MovingTime")]
    public float MovingSpeed = 1f;

    /// <summary>
    /// Captured in Awake, before Start can move the transform. It is the near end of the path and
    /// the base of every target.
    /// </summary>
    private Vector3 ogPos;
    private float _movingTime;
    /// <summary>
    /// A positive value targets the far end; any other value targets ogPos. It is set by Move and
    /// MoveBack and restored from saves.
    /// </summary>
    public float playbackDirection = 1f;
    private String start_sound = "event:/SFX/Level/Elevator/Start";
    private String stop_sound = "event:/SFX/Level/Elevator/Stop";
    private String loop_sound = "event:/SFX/Level/Elevator/Loop";

    [Header("SetupStuff")]
    public MeshFilter GraphicsMesh;

    public CameraShake.PerlinShake.Params ShakeParams;

    [SerializeField] private State state;

    private EventInstance loopSoundInstance;

    [Header("Timed Event")]
    public float TimeSinceStartEvent_Delay = -1;

    public UnityEvent OnReachedDestination;
    public UnityEvent OnTimeSinceStartEvent;
    private float _timeSinceStartTimer;
    private bool _timeSinceStartFired;
    public bool isDoneMoving;
    private bool _initialized;
    private bool _hasPendingLoadedState;
    private bool _loadedFromSave;

    private void Awake()
    {
        _movingTime = MovingSpeed;
        ogPos = transform.position;
        // Created once and reused for the platform's life. Move, Pause, Resume, StopMovement and
        // ApplyState all start, pause or stop this same instance.
        loopSoundInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(loop_sound, transform);
        // Load checks this flag to decide whether it can apply the state now or must leave it for
        // Awake.
        _initialized = true;

        // A Load that ran before Awake could not touch the loop sound, so the saved state is
        // applied here instead.
        if (_hasPendingLoadedState)
        {
            ApplyState(state);
            _hasPendingLoadedState = false;
        }
    }

    private void Start()
    {
        // The saved position has already been applied; running the code below would overwrite it
        // with the start position.
        if (_loadedFromSave)
            return;

        if (StartAlreadyUp)
            transform.position = ogPos + MovingDirection * MovingAmountMultiplier;
        if (StartingPosition != 0)
            transform.position = ogPos + MovingDirection * StartingPosition;
    }


    /// <summary>
    /// No position check is made. If the platform already sits at the far end, the next FixedUpdate
    /// is within 0.01 and stops at once, so OnReachedDestination fires again.
    /// </summary>
    public void Move()
    {
        playbackDirection = 1;
        isMoving = true;
        isDoneMoving = false;
        ResetTimeSinceStartTimer();
        loopSoundInstance.start();
        PlayStartSound();
    }

    public void MoveBack()
    {
        playbackDirection = -1;
        isMoving = true;
        isDoneMoving = false;
        ResetTimeSinceStartTimer();
        loopSoundInstance.start();
        PlayStartSound();
    }

    private void ResetTimeSinceStartTimer()
    {
        _timeSinceStartTimer = 0f;
        _timeSinceStartFired = false;
    }

    /// <summary>
    /// Pause keeps playbackDirection and the timed-event timer, so Resume continues the same trip
    /// without restarting the delay.
    /// </summary>
    public void Pause()
    {
        PlayStopSound();
        isMoving = false;
        loopSoundInstance.setPaused(true);
    }

    public void Resume()
    {
        PlayStartSound();
        loopSoundInstance.setPaused(false);
        isMoving = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("MELDEVO_Player"))
        {
            // This reparents the player singleton, not the collider that entered, so the player
            // moves with the platform's transform.
            Singleton<PPRHD_player_locomotion_rb>.Instance.transform.SetParent(transform);
            Singleton<PPRHD_player_locomotion_rb>.Instance.IsOnMovingPlatform = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("MELDEVO_Player"))
        {
            Singleton<PPRHD_player_locomotion_rb>.Instance.transform.SetParent(null);
            Singleton<PPRHD_player_locomotion_rb>.Instance.IsOnMovingPlatform = false;
        }
    }

    private void FixedUpdate()
    {
        if (isMoving)
        {
            // The target is recomputed each step, so changing playbackDirection mid-trip reverses
            // the platform from wherever it is.
            Vector3 targetPosition = playbackDirection > 0 ? ogPos + MovingDirection * MovingAmountMultiplier :
                ogPos;
            // MoveTowards never overshoots. At speed 1 with fixedDeltaTime 0.02, each step moves
            // 0.02 units, so a 3-unit trip takes 150 steps (3 s).
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, MovingSpeed * Time.fixedDeltaTime);
            loopSoundInstance.set3DAttributes(transform.To3DAttributes());

            if (!_timeSinceStartFired && TimeSinceStartEvent_Delay >= 0)
            {
                // The timer only advances on moving steps, so time spent paused does not count
                // toward the delay.
                _timeSinceStartTimer += Time.fixedDeltaTime;

                if (_timeSinceStartTimer >= TimeSinceStartEvent_Delay)
                {
                    _timeSinceStartFired = true;
                    OnTimeSinceStartEvent?.Invoke();
                }
            }

            // The timed event is checked before this test, so a delay reached on the final step
            // still fires before OnReachedDestination.
            if (Vector3.Distance(transform.position, targetPosition) < 0.01f)
            {
                transform.position = targetPosition;
                StopMovement();
            }
        }
    }

    private void StopMovement()
    {
        isMoving = false;
        isDoneMoving = true;
        loopSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        PlayStopSound();
        OnReachedDestination?.Invoke();
    }

    protected void PlayStopSound()
    {
        if (stop_sound != "")
        {
            GameSounds.Instance.PlayOneShotAttached(stop_sound, gameObject);
        }

        // Starting and stopping both shake the camera with the same ShakeParams, centred on the
        // platform.
        CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(ShakeParams, 2, transform.position));
    }

    protected void PlayStartSound()
    {
        GameSounds.Instance.PlayOneShotAttached(start_sound, gameObject);
        CameraShake.CameraShaker.Shake(new CameraShake.PerlinShake(ShakeParams, 2, transform.position));
    }

    public void UpdateSpeed(float speed)
    {
        // Zero or negative speeds become 0.001, so a moving platform still creeps toward its
        // target rather than stalling.
        MovingSpeed = Mathf.Max(speed, 0.001f);
    }

    public Type SavedDataType => typeof(State);
    public bool DontSave => false;

    public object Save()
    {
        // Creates the record when none is serialized. After that it is reused and overwritten
        // field by field.
        if (state == null)
        {
            state = new State();
        }

        state.WorldPosition = transform.position;
        state.IsMoving = isMoving;
        state.PlaybackDirection = playbackDirection;
        state.IsDoneMoving = isDoneMoving;
        state.MovingSpeed = MovingSpeed;
        return state;
    }

    public void Load(object data)
    {
        // Data of any other type is ignored, leaving the current state and flags untouched.
        if (data is not State savedState)
            return;

        state = savedState;
        _loadedFromSave = true;

        if (_initialized)
        {
            ApplyState(state);
            return;
        }

        _hasPendingLoadedState = true;
    }

    /// <summary>
    /// ogPos is not saved; targets after a load are still computed from the position captured in
    /// this session's Awake. A platform saved mid-trip resumes moving in FixedUpdate with its loop
    /// sound restarted.
    /// </summary>
    private void ApplyState(State savedState)
    {
        transform.position = savedState.WorldPosition;
        isMoving = savedState.IsMoving;
        playbackDirection = savedState.PlaybackDirection;
        isDoneMoving = savedState.IsDoneMoving;
        MovingSpeed = savedState.MovingSpeed;

        if (isMoving)
        {
            loopSoundInstance.start();
        }
        else
        {
            loopSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    [Serializable]
    public class State
    {
        public Vector3 WorldPosition;
        public bool IsMoving;
        public float PlaybackDirection;
        public bool IsDoneMoving;
        public float MovingSpeed;
    }
}
