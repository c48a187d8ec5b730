/*
 * Moves a wall between its starting local position and an offset along MovingDirection, using a
 * DOTween local move or an instant jump. A move is triggered by level scripts, the first use press
 * or the first shot. isDoneMoving records the target side, and Move and MoveInstant reject
 * requests for the side already chosen. Each move can show a story message when it starts and
 * another when it ends, and sets the navmesh obstacle once it is finished. Save stores the move
 * and message flags, and Load also reads older saves that held only a world position.
 */
using System;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Rewired;
using UnityEngine;
using Cinemachine;
using Localization;
using GarleRix.Scripting;
using Sigtrap.Relays;
using Saves;
using UnityEngine.AI;
using UnityEngine.Events;

[RequireComponent(typeof(ToBeSaved))]
public class PPRHD_MovableWall : MELDEVO_ScriptingEntity_base, PPRHD_Usable, ISavable
{
    // Props
    public Vector3 MovingDirection = new Vector3(0, -1, 0);
    public float MovingAmountMultiplier = 3F;
    public float MovingTime = 1F;
    private float _movingTime;

    /// <summary>
    /// Passed to EnableCollision after every move; true leaves the obstacle enabled.
    /// </summary>
    public bool StopNavmeshCarvingOnMovingDone = true;

    public bool MoveOnUse = false;

    public bool MoveOnShot = false;

    [Header("SetupStuff")] public MeshFilter GraphicsMesh;

    // Components
    private Collider _collider {
        get
        {
            return GetComponent<Collider>();
        }
    }

    private Vector3 _initialLocalPosition;
    /// <summary>
    /// Guards the cache so that Construct, Start or Load, whichever runs first, records the start
    /// position and later calls cannot overwrite it with a moved one.
    /// </summary>
    private bool _initialPositionCached;

    /// <summary>
    /// Turns the local direction into a world vector, then maps it into parent space. For example,
    /// if the parent scale is 2, the local offset is halved, so the wall still travels 3 world
    /// units.
    /// </summary>
    private Vector3 MovedLocalPosition {
        get
        {
            Vector3 moveDelta = transform.TransformDirection(OnOpenMoveDirection) * MovingAmountMultiplier;
            Transform parent = transform.parent;

            return _initialLocalPosition + (parent ? parent.InverseTransformVector(moveDelta) : moveDelta);
        }
    }

    /// <summary>
    /// Used only by the legacy save check to compare against world positions.
    /// </summary>
    private Vector3 LocalToWorld(Vector3 localPosition)
    {
        Transform parent = transform.parent;
        return parent ? parent.TransformPoint(localPosition) : localPosition;
    }

    private Vector3 OnOpenMoveDirection {
        get 
        {
            return MovingDirection;
        }
    }

    [SLevelScript(Category = "Walls")] public UnityEvent OnWallMoved;

    public Relay OnWallMovedRelay = new Relay();

    public string StartMessage = "";
    public float StartMessageTime = 4.5f;
    public bool StartMessageShake = false;
    public bool StartMessageDoOnce = true;
    public string EndMessage = "";
    public float EndMessageTime = 4.5f;
    public bool EndMessageShake = false;
    public bool EndMessageDoOnce = true;
    private bool _startMessageFired;
    private bool _endMessageFired;

    [SerializeField]
    private string open_sound = "event:/SFX/Level/Pillars/Start";
    [SerializeField]private string close_sound = "event:/SFX/Level/Pillars/Stop";
    [SerializeField]private string loop_sound = "event:/SFX/Level/Pillars/Loop";
    [SerializeField] DG.Tweening.Ease easing = DG.Tweening.Ease.Linear;


    public Relay OnBeingShot = new Relay();

    protected override void Construct()
    {
        base.Construct();
        CacheInitialPosition();
    }

    private void CacheInitialPosition()
    {
        if (_initialPositionCached) return;

        _initialLocalPosition = transform.localPosition;
        _initialPositionCached = true;
    }

    /// <summary>
    /// Adds a kinematic Rigidbody if none exists, and a carving NavMeshObstacle if none exists on
    /// this object or its children. ApplyLoadedState runs last because it needs the obstacle found
    /// here.
    /// </summary>
    protected override void Start()
    {
        _movingTime = MovingTime;
        
        
        base.Start();
        CacheInitialPosition();
        
        loopSoundInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(loop_sound, transform);
        
        if (!this.gameObject.GetComponent<Rigidbody>())
        {
            Rigidbody rb = gameObject.AddComponent<Rigidbody>();
            rb.isKinematic = true;
        }

        _navMeshObstacle = GetComponentInChildren<NavMeshObstacle>();
        if (!_navMeshObstacle && !this.gameObject.GetComponent<NavMeshObstacle>())
        {
            _navMeshObstacle = gameObject.AddComponent<NavMeshObstacle>();
            _navMeshObstacle.carving = true;
        }

        OnUsePressed = new Relay();
        OnUsePressed.AddListener(PlayerPressedUseNearTheWall);
        
        OnBeingShot.AddOnce(PlayerShotMe);

        ApplyLoadedState();
    } // Start

    /// <summary>
    /// Re-places a wall that Load marked as moved and sets its obstacle, which Load cannot do
    /// because the obstacle may not be known yet.
    /// </summary>
    private void ApplyLoadedState()
    {
        if (!isDoneMoving)
        {
            return;
        }

        transform.localPosition = MovedLocalPosition;
        EnableCollision(StopNavmeshCarvingOnMovingDone);
    }

    /// <summary>
    /// Subscribed with AddOnce, so only the first shot reaches this.
    /// </summary>
    private void PlayerShotMe()
    {
        if (MoveOnShot)
        {
            MoveSimpleForward(StopNavmeshCarvingOnMovingDone);
            OnBeingShot.RemoveListener(PlayerShotMe);
        }
    } // PlayerShotMe

    /// <summary>
    /// Unsubscribes after moving, so only the first use moves the wall. While MoveOnUse is false,
    /// it stays subscribed.
    /// </summary>
    private void PlayerPressedUseNearTheWall()
    {
        if (MoveOnUse)
        {
            MoveSimpleForward(StopNavmeshCarvingOnMovingDone);
            OnUsePressed.RemoveListener(PlayerPressedUseNearTheWall);
        }
    } // PlayerPressedUseNearTheWall
    
    [SLevelScript("Move Forward", Category = "Walls")]
    public void MoveSimpleForward(bool enableNavmesh) {
        Move(up: true, enableNavmesh: StopNavmeshCarvingOnMovingDone);
    }
    
    [SLevelScript("Move Backward", Category = "Walls")]
    public void MoveSimpleBackward(bool enableNavmesh) {
        Move(up: false, enableNavmesh: StopNavmeshCarvingOnMovingDone);
    }
    
    [SLevelScript("Move Forward Instant", Category = "Walls")]
    public void MoveSimpleForwardInstant(bool enableNavmesh) {
        MoveInstant(up: true, enableNavmesh: StopNavmeshCarvingOnMovingDone);
    }
    
    [SLevelScript("Move Backward Instant", Category = "Walls")]
    public void MoveSimpleBackwardInstant(bool enableNavmesh) {
        MoveInstant(up: false, enableNavmesh: StopNavmeshCarvingOnMovingDone);
    }
    /// <summary>
    /// Jumps straight to the target with no tween. The move events fire only when moving forward,
    /// but the close sound plays in both directions.
    /// </summary>
    public void MoveInstant(bool up, bool enableNavmesh) {
        if (up && isDoneMoving) return; //dont open more than once!
        if (!up && !isDoneMoving) return; // dont close more than once!
        
        TryShowStartMessage();
        isDoneMoving = up;
        if (Moving != null) Moving.Kill(); // stop previous animation
        loopSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);

        transform.localPosition = up ? MovedLocalPosition : _initialLocalPosition; // jump to final position

        if (up)
        {
            OnWallMovedRelay?.Dispatch();
            OnWallMoved?.Invoke();
                
            PlayCloseSound();
        }
        else
        {
            PlayCloseSound();
        }

        TryShowEndMessage();
        EnableCollision(enableNavmesh);
    }
    
    
    
    

    /// <summary>
    /// Sets isDoneMoving before the tween starts, so a repeat call during the tween is rejected and
    /// a save records the target side.
    /// </summary>
    public void Move(bool up, bool enableNavmesh) {
        
        if (up && isDoneMoving) return; //dont open more than once!
        if (!up && !isDoneMoving) return; // dont close more than once!
        TryShowStartMessage();
        
        
            if (up)
        {
            isDoneMoving = true;
            MoveMesh(true, enableNavmesh: enableNavmesh);
        }
        else
        {
            isDoneMoving = false;
            MoveMesh(false, enableNavmesh: enableNavmesh);
        }
    } // Move

    /// <summary>
    /// Kills any running tween and then moves over _movingTime with the configured easing. The move
    /// events, sound, end message and obstacle update all wait for the tween to complete.
    /// </summary>
    private void MoveMesh(bool up, bool enableNavmesh)
    {
        Vector3 dest = up ? MovedLocalPosition : _initialLocalPosition;
        
        if (Moving != null)
        {
            Moving.Kill();
        }

        float movementDuration = _movingTime;
        
        loopSoundInstance.start();

        Moving = transform
            .DOLocalMove(dest, movementDuration)
            .SetEase(easing)
            .OnComplete(() =>
                {
                    if (up)
                    {
                        OnWallMovedRelay?.Dispatch();
                        OnWallMoved?.Invoke();
                    
                        loopSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
                        PlayOpenSound();
                    }
                    else
                    {
                        loopSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
                        PlayCloseSound();
                    }

                    TryShowEndMessage();
                    EnableCollision(enableNavmesh);
                }
            );
    }

    protected void PlayCloseSound()
    {
        if (open_sound != "") GameSounds.Instance.PlayOneShotAttached(close_sound, gameObject);
    }

    protected void PlayOpenSound()
    {
        GameSounds.Instance.PlayOneShotAttached(open_sound, gameObject);
    }

    NavMeshObstacle _navMeshObstacle;
    protected void EnableCollision(bool enable) {
        _navMeshObstacle.enabled = enable;
    }

    /// <summary>
    /// An empty message shows nothing. The fired flag is saved, so a do-once message stays
    /// shown-once across loads.
    /// </summary>
    private void TryShowStartMessage()
    {
        if (string.IsNullOrEmpty(StartMessage)) return;
        if (StartMessageDoOnce && _startMessageFired) return;

        PPRHD_player_feedback.Instance.DrawMessageStory(StartMessage, StartMessageShake, StartMessageTime);
        _startMessageFired = true;
    }

    private void TryShowEndMessage()
    {
        if (string.IsNullOrEmpty(EndMessage)) return;
        if (EndMessageDoOnce && _endMessageFired) return;

        PPRHD_player_feedback.Instance.DrawMessageStory(EndMessage, EndMessageShake, EndMessageTime);
        _endMessageFired = true;
    }

    public string UsableText { 
        get {
            return "";
        }
        set {}
    } // Set usable text

    public PPRHD_UsableType UsableType { 
        get {         
            return PPRHD_UsableType.Use;
        }
    } // Use type is "Use" always

    public Relay OnUsePressed { get; set; }
    /// <summary>
    /// Always hidden, yet the use relay still works when pressed.
    /// </summary>
    public bool ShowUseButton { get
        {
                return false;
        }
    }


    private EventInstance loopSoundInstance;

    public bool isDoneMoving = false;
    
    private Tween Moving;
    public Type SavedDataType => typeof(Saved);

    [Serializable]
    public class Saved
    {
        public bool DoneMoving;
        public bool StartMessageFired;
        public bool EndMessageFired;
        public Vector3 Position;
    }

    /// <summary>
    /// Nothing is saved until the wall has moved or shown a message.
    /// </summary>
    public bool DontSave => isDoneMoving == false && _startMessageFired == false && _endMessageFired == false;

    [SerializeField]
    private Saved state = new Saved();

    /// <summary>
    /// Position is always written as zero, which makes Load skip the legacy position check for new
    /// saves.
    /// </summary>
    public object Save()
    {
        state.DoneMoving = isDoneMoving;
        state.StartMessageFired = _startMessageFired;
        state.EndMessageFired = _endMessageFired;
        state.Position = Vector3.zero;
        return state;
    }

    /// <summary>
    /// Caches the start position before reading the save so that both targets are computed from it.
    /// Data of any other type is ignored. The wall is placed directly, without events or sounds.
    /// </summary>
    public void Load(object data)
    {
        CacheInitialPosition();

        if (data is not Saved savedState)
        {
            return;
        }

        state = savedState;
        isDoneMoving = state.DoneMoving || WasMovedInLegacySave(state.Position);
        _startMessageFired = state.StartMessageFired;
        _endMessageFired = state.EndMessageFired;
        
        transform.localPosition = isDoneMoving ? MovedLocalPosition : _initialLocalPosition;
    }

    /// <summary>
    /// A zero position means no legacy data. Otherwise the saved world position is matched to the
    /// nearer target. For example, with the start at (0,5,0), the moved position at (0,2,0) and a
    /// saved (0,2.5,0), the distances are 0.5 against 2.5, so the wall counts as moved.
    /// </summary>
    private bool WasMovedInLegacySave(Vector3 savedPosition)
    {
        if (savedPosition.sqrMagnitude <= 0f)
        {
            return false;
        }

        return Vector3.Distance(savedPosition, LocalToWorld(MovedLocalPosition)) <
               Vector3.Distance(savedPosition, LocalToWorld(_initialLocalPosition));
    }
}
