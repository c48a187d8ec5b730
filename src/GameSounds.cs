/*
 * Plays and tracks FMOD audio, fetching the buses once the FMOD runtime reports it is initialized
 * and gating one-shots on the game state machine. Event names are resolved through the injected
 * sounds container. Instances made through CreateInstance are kept so StopAll can stop and release
 * them. Mute and RestorePreviousMuteState work as a pair on the Master bus. The constructor
 * publishes the object as the static Instance used by the Sfx extension methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Extensions;
using FMOD.Studio;
using FMODUnity;
using DALDELOR.Scripts.ToolsEngine;
using StateMachine;
using StateMachine.States;
using UniRx;
using UnityEngine;
using UnityTimer;
using Zenject;

public class GameSounds : IGameSounds
{
    [Inject] private IGameSoundsContainer _soundsContainer;
    [Inject] private IGameStateMachine _gameStateMachine;
    public IReadOnlyReactiveProperty<bool> IsInitialized => _isInitialized;
    public bool IsPlayingAllowed => IsPlayingSoundsAllowed;
    public event Action AllStopped;
    public Bus Master { get; private set; }
    public Bus Sfx { get; private set; }
    public Bus Music { get; private set; }
    public Bus Random { get; private set; }
    public Bus UI { get; private set; }

    public static IGameSounds Instance { get; private set; }

    /// <summary>
    /// Sounds are suppressed while shaders are prewarming and while the current state is
    /// LoadingState or LevelInitializationState; any other state allows them.
    /// </summary>
    private bool IsPlayingSoundsAllowed
    {
        get
        {
            if (_gameStateMachine.IsPrewarmingShaders)
                return false;

            return _gameStateMachine.CurrentState.Value switch
            {
                LoadingState => false,
                LevelInitializationState => false,
                _ => true
            };
        }
    }

    private readonly ReactiveProperty<bool> _isInitialized = new(false);
    private readonly List<EventInstance> _eventInstances = new();
    private bool? _prevMuteState;

    /// <summary>
    /// Instance is set before Init starts, and Init returns to the caller at its first await.
    /// Instance therefore exists while the buses are still unassigned; callers can watch
    /// IsInitialized to learn when they are usable.
    /// </summary>
    private GameSounds()
    {
        Instance = this;
        Init();
    }

    private async void Init()
    {
        RuntimeManager.MuteAllEvents(false);
        await UniTask.WaitUntil(() => RuntimeManager.IsInitialized);

        Master = RuntimeManager.GetBus("bus:/Master");
        Sfx = RuntimeManager.GetBus("bus:/Master/SFX");
        Music = RuntimeManager.GetBus("bus:/Master/MUSIC");
        UI = RuntimeManager.GetBus("bus:/Master/UIMASTER");
        Random = RuntimeManager.GetBus("bus:/Master/SFX/Random");
        _isInitialized.Value = true;
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public void PlayOneShot(Sfx sfx, Vector3 position = default) =>
        PlayOneShot(sfx.ToString(), position);

    /// <summary>
    /// The container returns the mapped FMOD path, or the input unchanged, so only an empty result
    /// is skipped. With playerIsCenter the given position is replaced by the player camera's
    /// position.
    /// </summary>
    public void PlayOneShot(string eventName, Vector3 position = default, bool playerIsCenter = false)
    {
        if (!IsPlayingSoundsAllowed)
            return;

        var realEventName = _soundsContainer.GetFmodEventByName(eventName);

        if (!realEventName.IsNullOrEmpty())
        {
            if (playerIsCenter)
                position = Singleton<PPRHD_player_locomotion_rb>.Instance.PlayerCamera.transform.position;

            RuntimeManager.PlayOneShot(realEventName, position);
        }
    }

    public void PlayOneShotAttached(string path, GameObject attachedTo)
    {
        if (!IsPlayingSoundsAllowed)
            return;

        RuntimeManager.PlayOneShotAttached(path, attachedTo);
    }

    /// <summary>
    /// Only the first call after a restore records the Master bus's mute state, and only if getMute
    /// succeeded. Example: Master starts unmuted, then Mute(true), Mute(false), Mute(true);
    /// RestorePreviousMuteState sets it back to unmuted and clears the record.
    /// </summary>
    public void Mute(bool mute)
    {
        var getMuteResult = Master.getMute(out var previousMuteState);
        if (_prevMuteState == null && getMuteResult == FMOD.RESULT.OK)
            _prevMuteState = previousMuteState;
        Master.setMute(mute);
    }

    public void RestorePreviousMuteState()
    {
        if (_prevMuteState == null)
            return;

        Master.setMute(_prevMuteState.Value);
        _prevMuteState = null;
    }

    /// <summary>
    /// Each timer update passes its value f to DecreaseVolume, which sets the volume to Lerp(1, 0,
    /// f / time); with time 17 and f 8.5 the bus sits at 0.5. Nothing here raises the volume again;
    /// ReturnBusVolumeRandom sets the Random bus back to 1.
    /// </summary>
    public void SlowlyReduceBusVolume(Bus bus, float time)
    {
        Timer.Register(time, null, f => { DecreaseVolume(f, bus, time); });
    }

    public void SlowlyReduceBusVolumeRandom()
    {
        SlowlyReduceBusVolume(Random, 17);
    }

    public void ReturnBusVolumeRandom()
        => Random.setVolume(1);

    public EventInstance CreateInstance(string path)
    {
        var instance = RuntimeManager.CreateInstance(path);
        _eventInstances.Add(instance);
        return instance;
    }

    /// <summary>
    /// Passes the Rigidbody when the component has one, so FMOD can include its velocity.
    /// </summary>
    public void AttachInstanceToObject<T>(EventInstance instance, T component) where T : Component
    {
        if (component.TryGetComponent<Rigidbody>(out var rb))
            RuntimeManager.AttachInstanceToGameObject(instance, component.transform, rb);
        else
            RuntimeManager.AttachInstanceToGameObject(instance, component.transform);
    }

    public EventInstance CreateInstanceAndAttachToObject(string path, Component component)
    {
        var instance = CreateInstance(path);
        AttachInstanceToObject(instance, component);
        return instance;
    }

    /// <summary>
    /// Invalid handles are skipped, but the list is cleared in all cases. Stopping the Sfx bus
    /// afterwards also cuts events not created here, such as one-shots, before AllStopped fires.
    /// </summary>
    public void StopAll()
    {
        foreach (var eventInstance in _eventInstances.Where(eventInstance => eventInstance.isValid()))
        {
            eventInstance.stop(STOP_MODE.IMMEDIATE);
            eventInstance.release();
        }

        _eventInstances.Clear();
        Sfx.stopAllEvents(STOP_MODE.IMMEDIATE);

        AllStopped?.Invoke();
    }

    /// <summary>
    /// Replays only emitters that are active, not playing and not one-shot, so emitters that were
    /// stopped while still active start again.
    /// </summary>
    public void RestartKilledEmitters()
    {
        var emitters = UnityEngine.Object.FindObjectsByType<StudioEventEmitter>(FindObjectsSortMode.None);
        foreach (var emitter in emitters)
        {
            if (!emitter.IsActive)
                continue;

            if (emitter.IsPlaying())
                continue;

            emitter.EventDescription.isOneshot(out bool isOneShot);

            if (isOneShot)
                continue;

            emitter.Play();
        }
    }

    private void DecreaseVolume(float t, Bus bus, float time)
    {
        var value = Mathf.Lerp(1, 0, t / time);
        bus.setVolume(value);
    }

    /// <summary>
    /// A default direction means straight down. Only hits on the Default and MELDEVO_Dynamic layers
    /// within rayLenght count; a miss plays nothing.
    /// </summary>
    public void PlayMaterialSound(Vector3 position, Vector3 direction = default, bool basic = true, float rayLenght = 1)
    {
        if (direction == default)
            direction = Vector3.down;

        var layerMask = LayerMask.GetMask("Default", "MELDEVO_Dynamic");

        if (Physics.Raycast(position, direction, out var hit, rayLenght, layerMask))
        {
            var materialName = "";
            var hitMaterial = MaterialUtils.GetHitMaterial(hit);
            if (hitMaterial)
            {
                materialName = hitMaterial.name;
                materialName = materialName.Replace(" (Instance)", "");
            }

            var footstepType = FootstepMaterial.FootstepType.Basic;

            // A MaterialOverrider on the collider decides the type outright. Otherwise the lists
            // are checked in order and a later match overwrites an earlier one: a name in both the
            // gravel and wet lists gives Wet, and no match keeps Basic.
            if (hit.collider.TryGetComponent<MaterialOverrider>(out var o))
            {
                footstepType = o.materialType;
            }
            else
            {
                if (PPRHD_VFX_tools.Data.HitConveyorbeltMaterials.Any(m => m.name == materialName))
                    footstepType = FootstepMaterial.FootstepType.Conveyorbelt;
                if (PPRHD_VFX_tools.Data.HitGravelMaterials.Any(m => m.name == materialName))
                    footstepType = FootstepMaterial.FootstepType.Gravel;
                if (PPRHD_VFX_tools.Data.HitMetalHollowMaterials.Any(m => m.name == materialName))
                    footstepType = FootstepMaterial.FootstepType.MetalHollow;
                if (PPRHD_VFX_tools.Data.HitMetalSolidMaterials.Any(m => m.name == materialName))
                    footstepType = FootstepMaterial.FootstepType.MetalSolid;
                if (PPRHD_VFX_tools.Data.HitWetMaterials.Any(m => m.name == materialName))
                    footstepType = FootstepMaterial.FootstepType.Wet;
            }
            
            switch (footstepType)
            {
                case FootstepMaterial.FootstepType.Basic:
                    // Basic footsteps play only when basic is true. Each sound goes back through
                    // GameSounds.Instance and so through the same state gate.
                    if (basic)
                        global::Sfx.Player_FootstepBasic.PlayOneShot(position);
                    break;
                case FootstepMaterial.FootstepType.Conveyorbelt:
                    global::Sfx.Player_FootstepConveyorbelt.PlayOneShot(position);
                    break;
                case FootstepMaterial.FootstepType.Gravel:
                    global::Sfx.Player_FootstepGravel.PlayOneShot(position);
                    break;
                case FootstepMaterial.FootstepType.MetalHollow:
                    global::Sfx.Player_FootstepMetalHollow.PlayOneShot(position);
                    break;
                case FootstepMaterial.FootstepType.MetalSolid:
                    global::Sfx.Player_FootstepMetalSolid.PlayOneShot(position);
                    break;
                case FootstepMaterial.FootstepType.Wet:
                    global::Sfx.Player_FootstepWet.PlayOneShot(position);
                    break;
            }
        }
    }
}
