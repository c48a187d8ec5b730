/*
 * Runs a sliding door that the player or level scripts open and close. A use press is checked in
 * order against Usable, NoPower and DoorAccess; an allowed press calls DoorOpen, which updates the
 * saved state and starts a DOTween move from initialPosition in MoveMesh, firing relays, events
 * and sounds when the tween completes. ColorLightsUpdate writes state.DoorState_ and the light
 * material, and UpdateMarkers reads that field to rebuild the map markers, so the lights must be
 * refreshed before the markers. Load restores the state; if it runs before Start, _loaded stops
 * OpenOnStart from overriding it. Chaotic mode keeps the door cycling by re-calling DoorOpen from
 * its own open and close relays.
 */
using System;
using Cinemachine;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Febucci.UI;
using Rewired;
using UnityEngine;
using CameraShake;
using Doozy.Engine.UI;
using Extensions;
using GoogleSheetsForUnity;
using Localization;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using Saves;
using Sigtrap.Relays;
using UnityEngine.Events;
using Relay = Sigtrap.Relays.Relay;
using Sirenix.OdinInspector;
using Unity.Collections;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Zenject;
using Random = UnityEngine.Random;

public class PPRHD_Door : MELDEVO_ScriptingEntity_base, PPRHD_Usable, ISavable
{

    public enum PPRHD_Door_MotionType
    {
        UpDown,
        RightToLeft,
    }

    /// <summary>
    /// Sets the travel distance to the mesh's extent along the motion axis, scaled by the mesh
    /// transform's local scale. For example, bounds height 2 and scale y 1.5 give 3, and MoveMesh
    /// then travels 3 - 0.2 = 2.8 units.
    /// </summary>
    public void GetHeightToMp()
    {
        switch (MotionType)
        {
            case PPRHD_Door_MotionType.UpDown:
                OnOpenMoveMultiplier = GraphicsMesh.sharedMesh.bounds.size.y * GraphicsMesh.transform.localScale.y;
                break;
            case PPRHD_Door_MotionType.RightToLeft:
                OnOpenMoveMultiplier = GraphicsMesh.sharedMesh.bounds.size.x * GraphicsMesh.transform.localScale.x;
                break;
        }
    }
    
     /// <summary>
     /// Read by PlayCloseSound and PlayOpenSound to stay silent while the game is loading.
     /// </summary>
     [Inject] private StateMachine.IGameStateMachine _gameStateMachine;

     /// <summary>
     /// A localization key, not display text; UsableText resolves it on every read.
     /// </summary>
     [FormerlySerializedAs("OpenOnUse")]
     [Header("Basic")]
     private string UseButtonText = "open_the_door";

     [Inject] private IMapManager mapManager; 
     [Inject] private IPlayer player;

     /// <summary>
     /// When false, use presses are ignored, the use button is hidden and the light turns black.
     /// </summary>
     public bool Usable = true;
     /// <summary>
     /// Suppresses only the DoorClosed map marker; key, open and opened markers are still added.
     /// </summary>
     public bool NotADoor = false;

     
     /// <summary>
     /// Blocks use with the "needs_power" message and turns the light red, unless a later rule in
     /// ColorLightsUpdate overrides it.
     /// </summary>
     public bool NoPower = false;
     
     /// <summary>
     /// The use listener checks each value, and ColorLightsUpdate gives each a light colour; RedKey
     /// shows as Purple.
     /// </summary>
     public enum DoorAccessType
     {
         Generic = 10,
         OpensElsewhere = 20,
         BlueKey = 31,
         RedKey = 32,
         YellowKey = 33
     }
    public DoorAccessType DoorAccess = DoorAccessType.Generic;
    public PPRHD_Door_MotionType MotionType = PPRHD_Door_MotionType.UpDown;
    /// <summary>
    /// World units travelled along OnOpenMoveDirection when opening, less 0.2 in MoveMesh.
    /// </summary>
    public float OnOpenMoveMultiplier = 3.0F;
    public float OpeningTime = 1F;
    /// <summary>
    /// Tween duration actually used. DoorCloseSimpleFast, DoorCloseAndLock and chaotic mode
    /// overwrite it; Start and DoorChaotic(false) reset it to OpeningTime.
    /// </summary>
    private float _openingTime;
    public bool OpenOnStart = false;
    public bool ShakeOnClose = false;
    public CameraShake.PerlinShake.Params ShakeParams;
    public MeshRenderer lightIndicator;
    public Material Green;
    public Material Red;
    public Material Black;
    public Material Blue;
    public Material Yellow;
    public Material Purple;
    [SerializeField, FMODUnity.EventRef] private string open_sound = "event:/SFX/Level/Pillars/Start";
    [SerializeField, FMODUnity.EventRef] private string close_sound = "event:/SFX/Level/Pillars/Stop";
    [SerializeField, FMODUnity.EventRef] private string loop_sound = "event:/SFX/Level/Pillars/Loop";

    /// <summary>
    /// Serves both as the tween duration while chaotic and as the seconds added to the damage timer
    /// on each chaotic close.
    /// </summary>
    [Header("Chaotic")] public float ChaoticTime = 0.3f;

    public Collider DamageCollider;
    private bool isChaotic = false;
    /// <summary>
    /// Seconds the DamageCollider stays active; FixedUpdate counts it down, and repeated closes add
    /// to it.
    /// </summary>
    private float enableDamageColliderTimer;

    // Components
    private Collider _collider { 
        // Calls GetComponent on every access; nothing is cached.
        get 
        {
            return GetComponent<Collider>();
        }
        
    }

    private Vector3 OnOpenMoveDirection {
        // Uses the door's current world axis at call time, so rotating the door changes where
        // later opens go.
        get 
        {
            Vector3 moveDir = Vector3.zero;

            switch (MotionType)
            {
                case PPRHD_Door_MotionType.UpDown:
                    moveDir = transform.up;
                    break;
                case PPRHD_Door_MotionType.RightToLeft:
                    moveDir = transform.right;
                    break;
            } // switch

            return moveDir;
        }
    }


    public string UsableText { 
        get {
            return LocalizationService.Localized(UseButtonText);
        }
    } // Set usable text

    public PPRHD_UsableType UsableType { 
        get {
            return PPRHD_UsableType.Use;
        }
    } // Use type is "Use" always

    public Sigtrap.Relays.Relay OnUsePressed { get; set; }

    public bool ShowUseButton { get
        {
            return Usable && !state.IsOpened;
            //first one check if the door is meant to be used (if not, can't show use button), then show or not show depending if the door is open or closed (Again, the simple, open door, closed door.)
        }
    }




        [Header("SetupStuff")]
        public MeshFilter GraphicsMesh;

        [SLevelScript(Category = "Doors")]
        [FormerlySerializedAs("OnDoorStartingOpen"),FormerlySerializedAs("OnDoorStartedOpen")] 
        public UnityEvent OnDoorStartedOpening;
        
        [SLevelScript("On Door Opened", Category = "Doors")]
        public UnityEvent OnDoorOpened_;
        /// <summary>
        /// A separate channel from the OnDoorOpened_ UnityEvent. Both fire when an open tween
        /// completes with triggerEvents set, and chaotic mode subscribes to this relay.
        /// </summary>
        public Relay OnDoorOpened = new Relay();
        public Relay OnDoorClosed = new Relay();

        /// <summary>
        /// The closed world position. Every tween targets it or an offset from it, so repeated
        /// opens never drift.
        /// </summary>
        private Vector3 initialPosition;
        /// <summary>
        /// The running tween; MoveMesh kills it before starting another so that reversals do not
        /// fight.
        /// </summary>
        private Tween Moving;

        private EventInstance loopSoundInstance;
        
        [SLevelScript(Category = "Doors", Setter = true)]
        public void SetUsable(bool usable)
        {
            Usable = usable;
            ColorLightsUpdate();
        } // Set usable

        
        
        private NavMeshObstacle _navMeshObstacle;
        /// <summary>
        /// Caches the NavMeshObstacle and closed position early, so Load and MoveMesh can use them.
        /// </summary>
        protected override void Construct()
        {
            base.Construct();

            _navMeshObstacle = GetComponentInChildren<NavMeshObstacle>();
            initialPosition = transform.position;
            
        }

        /// <summary>
        /// Holds the open and explored flags and the light state. It is shared by
        /// ColorLightsUpdate, UpdateMarkers, DontSave and Save.
        /// </summary>
        [SerializeField]
        private Saved state;

        private bool _loaded;

        /// <summary>
        /// OnUsePressed stays null until this runs, because the relay is created here.
        /// </summary>
        protected override void Start()
        {
            _openingTime = OpeningTime;
            ColorLightsUpdate();
            
            if(Usable)
                SetUsable(true);

            OnUsePressed = new Relay();
            
            base.Start();
            
            // A door that is already open ignores further DoorOpen(true) calls through the guard
            // in DoorOpen. A key door opens whenever the matching key resource amount is above
            // zero.
            OnUsePressed.AddListener(() => {
                if (Usable) { // Only useful if door can be usable

                    if (NoPower)
                    {
                        PPRHD_player_feedback.Instance.DrawMessageGameplay("needs_power");
                        return;
                    }
                    
                    switch (DoorAccess)
                    {
                        case DoorAccessType.Generic: DoorOpen(true); break;
                        case DoorAccessType.BlueKey:
                            if (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.key_blue) > 0)
                            {
                                DoorOpen(true);
                            }
                            else PPRHD_player_feedback.Instance.DrawMessageGameplay("need_a_keycard_blue"); //Need Blue Keycard!
                            break;
                        case DoorAccessType.RedKey:
                            if (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.key_red) > 0)
                            {
                                DoorOpen(true);
                            }
                            else PPRHD_player_feedback.Instance.DrawMessageGameplay("need_a_keycard_red"); //Need Red Keycard!
                            break;
                        case DoorAccessType.YellowKey:
                            if (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.key_yellow) > 0)
                            {
                                DoorOpen(true);
                            }
                            else PPRHD_player_feedback.Instance.DrawMessageGameplay("need_a_keycard_yellow"); //Need Yellow Keycard!
                            break;
                        case DoorAccessType.OpensElsewhere: PPRHD_player_feedback.Instance.DrawMessageGameplay("opens_elsewhere"); break;
                    }
                }
            });

            // Skipped when Load has already restored a saved state. Force bypasses the
            // already-open guard. It also skips the marker refresh.
            if (OpenOnStart && !_loaded)
            {
                // Skipped when Load has already restored a saved state. Force bypasses the
                // already-open guard. It also skips the marker refresh.
                DoorOpen(open: true, useSound: false, instant: true, force: true);
            }
            
            loopSoundInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(loop_sound, transform);
        } // Start

        protected override void Update()
        {
            base.Update();
            ExplorationCheck();
        }


        /// <summary>
        /// The first time the player comes within 50 units, the door is marked explored and its
        /// markers are drawn. The flag is never cleared, and it also feeds DontSave and Load.
        /// </summary>
        private void ExplorationCheck()
        {
            if (UnityEngine.Vector3.Distance(player.Transform.position, transform.position) <= 50f)
            {
                if (!state.Explored)
                {
                    state.Explored = true;
                    UpdateMarkers();
                }
            }
        }


    [SLevelScript(Category = "Doors", Setter = true)]
    public void RestorePower(bool restore=true)
    {
        NoPower = !restore;
        
        ColorLightsUpdate();
        UpdateMarkers();
    }
    
    [SLevelScript(Category = "Doors")]
    public void DoorOpenSimple(bool open = true)
    {
        DoorOpen(open);
    }
    
    [SLevelScript(Category = "Doors")]
    public void DoorCloseSimpleFast(float CustomSpeed=1f)
    {
        _openingTime = CustomSpeed;
        DoorOpen(false);
    }
    
    [SLevelScript(Category = "Doors")]
    public void DoorCloseAndLock()
    {
        _openingTime = 0.5f;
        DoorOpen(false);
        Usable = false;
        ColorLightsUpdate();
        UpdateMarkers();
    }
    
    [SLevelScript(Category = "Doors")]
    public void DoorCloseAndLockInstant()
    {
        DoorOpen(false, useSound: false, instant:true);
        Usable = false;
        ColorLightsUpdate();
        UpdateMarkers();
    
        PlayCloseSound();
    }

    [SLevelScript(Category = "Doors")]
    public void DoorOpenCloseInstant(bool open = true)
    {
        DoorOpen(open, useSound: false, instant:true);
    }
    
    [SLevelScript(Category = "Doors")]
    public void DoorOpen()
    {
        DoorOpen(true);
    }
    [SLevelScript(Category = "Doors")]
    public void DoorClose()
    {
        DoorOpen(false);
    }

    public void DoorUnlock()
    {
        DoorAccess = DoorAccessType.Generic;
        Usable = true;
        ColorLightsUpdate();
        UpdateMarkers();
    }

    /// <summary>
    /// Unless forced, opening an open door or closing a closed one does nothing. A timed close that
    /// is not chaotic is switched to instant, so the door snaps shut and the close sound is played
    /// here rather than at tween completion. Chaotic closes still tween. IsOpened is set before the
    /// lights update because the light colour depends on it, and the markers come after the lights
    /// because they read DoorState_.
    /// </summary>
    public void DoorOpen(bool open = true, bool useSound = true, bool instant = false, bool force = false, bool triggerEvents = true)
    {
        if (!force)
        {
            if (open && state.IsOpened) return; //dont open more than once!
            if (!open && !state.IsOpened) return; // dont close more than once!
        }
        bool closedWithSound = !open && !instant && !isChaotic; //used later for closed sound.
        if (closedWithSound)
        {
            instant = true;
        }
        
        state.IsOpened = open;
        MoveMesh(open, MotionType, instant, triggerEvents);
        ColorLightsUpdate();
        if(!force)
            UpdateMarkers();
        
        //This makes it play the close sound on instant door closing., that I forgot to add! (For plot doors usually, but also used for key doors!
        if (closedWithSound && triggerEvents)
        {
            PlayCloseSound();
        }
    }

    [SLevelScript(Category = "Doors", Setter = true)]
    public void DoorChaotic(bool start = true)
    {
        if (start)
        {
            Usable = false;
            isChaotic = true;
            
            _openingTime = ChaoticTime;
            
            DoorChaoticAction();
            
            OnDoorOpened.AddListener(DoorChaoticAction);
            OnDoorClosed.AddListener(DoorChaoticAction);
        }
        else
        {
            isChaotic = false;
            
            _openingTime = OpeningTime;
            
            OnDoorOpened.RemoveListener(DoorChaoticAction);
            OnDoorClosed.RemoveListener(DoorChaoticAction);
            
            DoorOpen(open: true);
        }
    }

    /// <summary>
    /// Each closing step adds ChaoticTime to the damage timer. With 0.3, the damage collider is
    /// active for about the length of the closing tween.
    /// </summary>
    void DoorChaoticAction()
    {
        if (state.IsOpened)
        {
            enableDamageColliderTimer += ChaoticTime;
            DoorOpen(false);
        }
        else
        {
            DoorOpen();
        }
    }

    /// <summary>
    /// The light and marker state, kept in the save data.
    /// </summary>
    public enum DoorState
    {
        Green,
        Red,
        Blue,
        Purple,
        Yellow,
        Black
    } // Door states


    /// <summary>
    /// Later rules override earlier ones: access colour, then red for no power, then black when
    /// unusable, then black when open, or otherwise red while chaotic. For example, a closed
    /// blue-key door with no power shows red. A closed chaotic door shows red even though chaotic
    /// mode made it unusable.
    /// </summary>
    private void ColorLightsUpdate()
    {
        state.DoorState_ = DoorState.Green;

        Material mat = Green;

        switch (DoorAccess)
        {
            case DoorAccessType.OpensElsewhere:
                state.DoorState_ = DoorState.Red; mat = Red;
                break;
            case DoorAccessType.BlueKey:
                state.DoorState_ = DoorState.Blue;
                mat = Blue;
                break;
            case DoorAccessType.RedKey:
                state.DoorState_ = DoorState.Purple;
                mat = Purple;
                break;
            case DoorAccessType.YellowKey:
                state.DoorState_ = DoorState.Yellow;
                mat = Yellow;
                break;
            case DoorAccessType.Generic:
                break;
        }
        
        if (NoPower)
        {
            mat = Red;
            state.DoorState_ = DoorState.Red;
        }
        
        if (!Usable)
        {
            mat = Black;
            state.DoorState_ = DoorState.Black;
        }

        if (state.IsOpened)
        {
            state.DoorState_ = DoorState.Black;
            mat = Black;
        }
        else if (isChaotic)
        {
            state.DoorState_ = DoorState.Red;
            mat = Red;
        }
        
        lightIndicator.material = mat;
    }

    /// <summary>
    /// Clears all markers for this object and rebuilds them from DoorState_. Red and black doors
    /// get DoorClosed unless NotADoor is set, green and key colours get their own type, and an open
    /// door also gets DoorOpened.
    /// </summary>
    private void UpdateMarkers()
    {
        
        mapManager.RemoveMapMarker(gameObject);
        
        Vector3 center = transform.GetObjectCenter();
        center.y = transform.position.y; // no vertical position for map markers
        if (state.DoorState_ == DoorState.Red || state.DoorState_ == DoorState.Black)
        {
            if (!NotADoor)
            {
                mapManager.AddMapMarker(gameObject, center, MapManager.MarkerType.DoorClosed);
            }
        }
        switch (state.DoorState_)
        {
            case DoorState.Green: mapManager.AddMapMarker(gameObject, center, MapManager.MarkerType.DoorOpen); break;
            case DoorState.Purple: mapManager.AddMapMarker(gameObject, center, MapManager.MarkerType.RedKeyCardDoor); break;
            case DoorState.Yellow: mapManager.AddMapMarker(gameObject, center, MapManager.MarkerType.YellowKeyCardDoor); break;
            case DoorState.Blue: mapManager.AddMapMarker(gameObject, center, MapManager.MarkerType.BlueKeyCardDoor); break;
        }

        if (state.IsOpened)
        {
            mapManager.AddMapMarker(gameObject, center, MapManager.MarkerType.DoorOpened);
        }
    }

    public bool IsOpened {
        get
        {
            return state.IsOpened;
        }
    } // Get IsOpened

    /// <summary>
    /// Opening turns off the navmesh obstacle and closing turns it on. The destination is
    /// initialPosition plus the move direction times (multiplier - 0.2) when opening, and
    /// initialPosition itself when closing. For example, with UpDown and a multiplier of 3, the
    /// door rises 2.8 units. Instant moves use a zero-length tween.
    /// </summary>
    private void MoveMesh(bool open, PPRHD_Door_MotionType motionType, bool instant = false, bool triggerEvents=true)
    {
        if (open)
        {
            EnableCollision(false);
        }
        else
        {
            EnableCollision(true);
        }
        
        // dest pos:
        Vector3 dest = initialPosition;

        int openingDirection = open ? 1 : -1;
        if (open)
        {
            dest += (OnOpenMoveDirection * openingDirection) * (OnOpenMoveMultiplier-0.2f);//-0.2 to make it look / match the animation of the open door.
        }
        else
        {
            dest = initialPosition;
        }        


        if (Moving != null)
        {
            Moving.Kill();
        }

        float openingDuration = _openingTime;
        if (instant)
        {
            openingDuration = 0;
        }
        
        loopSoundInstance.start();
        if (open && triggerEvents)
        {
            // Fires as the movement begins, before the door has moved.
            OnDoorStartedOpening?.Invoke();
        }


        Moving = transform
            .DOMove(dest, openingDuration, false)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                if (open)
                {
                    if (triggerEvents)
                    {
                        OnDoorOpened?.Dispatch();
                        OnDoorOpened_?.Invoke();
                    }
                    
                    loopSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    if (!instant && triggerEvents) PlayOpenSound();
                    
                }
                else
                {
                    if (triggerEvents)
                    {
                        OnDoorClosed?.Dispatch();
                    }
                    
                    loopSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    if (!instant && triggerEvents) PlayCloseSound();
                    
                }
            });
    }

    protected void PlayCloseSound()
    {
        // Sounds and the camera shake are skipped while the game is loading.
        if (_gameStateMachine.IsLoading) return;
        if (open_sound != "") GameSounds.Instance.PlayOneShotAttached(close_sound, gameObject);
        if (ShakeOnClose)
        {
            CameraShaker.Shake(new PerlinShake(ShakeParams, duration: 2, position: transform.position));
        }
    }

    protected void PlayOpenSound()
    {
        if (_gameStateMachine.IsLoading) return;
        GameSounds.Instance.PlayOneShot(open_sound, transform.position);
        if (ShakeOnClose)
        {
            CameraShaker.Shake(new PerlinShake(ShakeParams, duration: 2, position: transform.position));
        }
    }

    /// <summary>
    /// Toggles only the NavMeshObstacle found in Construct, and leaves it unchanged while chaotic.
    /// </summary>
    protected void EnableCollision(bool enable) {
        if (isChaotic)
        {
            return;
        }
        
        _navMeshObstacle.enabled = enable;
    }

    /// <summary>
    /// The collider stays active while the timer is positive and is switched off once it reaches
    /// zero or below.
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        
        if (enableDamageColliderTimer > 0)
        {
            enableDamageColliderTimer -= UnityEngine.Time.deltaTime;
            DamageCollider.gameObject.SetActive(true);
        }
        else
        {
            DamageCollider.gameObject.SetActive(false);            
        }
    }

    public Type SavedDataType => typeof(Saved);
    /// <summary>
    /// Skips saving a door that was never explored and is still in its start position. For example,
    /// with OpenOnStart false and the door closed and unseen, nothing is saved.
    /// </summary>
    public bool DontSave => (state.Explored == false) && (state.IsOpened == OpenOnStart);



    /// <summary>
    /// Returns the live state object itself, not a snapshot.
    /// </summary>
    public object Save() => state; //state is serializable (look [System.Serializable public class Saved)

    /// <summary>
    /// Replaces the state and flags it as loaded. If Construct has not captured a position yet, one
    /// is captured here. The forced instant move with triggerEvents false snaps the door into place
    /// without sounds or events.
    /// </summary>
    public void Load(object data)
    {
        state = (Saved) data;
        _loaded = true;
        
        if (initialPosition == default)
            initialPosition = transform.position;
        
        // IF LAST SAVED STATE WAS OPEN, THEN OPEN
        // if didnt open before, don't open
        DoorOpen(open: state.IsOpened, useSound: false, instant: true, force: true, triggerEvents:false);
        
        if (state.Explored)//if not explored, no need to load colors
        {
            ColorLightsUpdate();
            UpdateMarkers();            
        }
    }

    [Serializable]
    public class Saved
    {
        public bool IsOpened = false;
        public bool Explored = false;
        public DoorState DoorState_;
    }
    
}
