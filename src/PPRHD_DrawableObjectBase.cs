/*
 * Base for objects the player can draw or erase with the pencil, keeping a drawn flag that is
 * saved and restored. Start finds or spawns an attention particle effect and a looping sound, and
 * Update plays them until the object is first drawn or erased. Draw and Eraze act only when the
 * object is unlocked and the flag would change. They raise the level events and then call the
 * OnDrawn and OnErazed hooks that subclasses override. Load replays the saved outcome with the
 * lock lifted, then reapplies the saved lock.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using Gameplay;
using GarleRix.Scripting;
using Sigtrap.Relays;
using StateMachine;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Saves.ToBeSaved))]
public class PPRHD_DrawableObjectBase : MonoBehaviour, Saves.ISavable, ILevelTarget, PPRHD_Usable
{
    [Inject] private IAbilities _abilities;
    [Inject] private IWeapons _weapons;
    [Inject] private IGameStateMachine _gameStateMachine;
    [Header("BASE")]
    protected bool alreadyDrawn = false;
    
    protected bool IsLoadingSave => _gameStateMachine.IsLoading;
    protected bool DrawnOrErasedOnce;
    public bool IgnoreChanges;
    [HideInInspector] public ParticleSystem PencilAttentionVFX;

    [SLevelScript(Category = "Drawing")]
    public UnityEvent OnBeingDrawn; 
    [SLevelScript("On Being Erased",Category = "Drawing")]
    public UnityEvent OnBeingErazed;

    private EventInstance _soundLoopInstance;
    /// <summary>
    /// An object counts as interacted once it has been drawn or erased at least once, even if it
    /// was later returned to its first state.
    /// </summary>
    bool ILevelTarget.WasInteracted => DrawnOrErasedOnce;
    
    // Start is called before the first frame update
    protected virtual void Start()
    {
        // A child particle system is reused when none is assigned. Otherwise a pencil particle
        // prefab is spawned at the centre of the object's size bounds. If the size is zero, the
        // collider centre is used, or the transform position when there is no collider.
        if (!PencilAttentionVFX && GetComponentInChildren<ParticleSystem>())
        {
            PencilAttentionVFX = GetComponentInChildren<ParticleSystem>();
        }
        if (!PencilAttentionVFX && !GetComponentInChildren<ParticleSystem>())
        {
            var newParticleSystem = Instantiate(PPRHD_VFX_tools.Data.PencilParticles, transform);
            var objectSize = gameObject.ObjectSize(out var center);
            if (objectSize == Vector3.zero)
            {
                center = TryGetComponent<Collider>(out var collider) ? collider.bounds.center : transform.position;
            }
            newParticleSystem.transform.position = center;
            PencilAttentionVFX = newParticleSystem.GetComponent<ParticleSystem>();
        }
        _soundLoopInstance = GameSounds.Instance.CreateInstanceAndAttachToObject("event:/SFX/Pencil/DrawableArea", this);
    }

    /// <summary>
    /// silent skips OnBeingDrawn but still runs OnDrawn, so visuals change without firing level
    /// events.
    /// </summary>
    public virtual void Draw(bool silent = false)
    {
        if (IgnoreChanges)
            return;
        // Repeated draws are ignored, so OnDrawn runs once for each move into the drawn state.
        if (alreadyDrawn)
            return;

        alreadyDrawn = true;
        DrawnOrErasedOnce = true;
        if (!silent)
        {
            OnBeingDrawn?.Invoke();
        }
        OnDrawn();
    }

    /// <summary>
    /// While locked, Draw and Eraze return early and Update keeps the attention effect stopped.
    /// </summary>
    public void Lock()
    {
        IgnoreChanges = true;
    }
    
    public void Unlock()
    {
        IgnoreChanges = false;
    }

    public void SetLocked(bool locked)
    {
        IgnoreChanges = locked;
    }

    // Called a Draw if already drawn, called once if already erased
    public virtual void OnDrawn()
    {

    }

    public virtual void OnErazed()
    {

    }

    /// <summary>
    /// No-op while locked or not drawn. There is no silent mode, so Load detaches OnBeingErazed
    /// around the call to restore state without firing level events.
    /// </summary>
    public virtual void Eraze()
    {
        if (IgnoreChanges)
            return;
        if (!alreadyDrawn)
            return;

        alreadyDrawn = false;
        DrawnOrErasedOnce = true;

        OnBeingErazed?.Invoke();
        OnErazed();
    }

    void Update()
    {
        if (PencilAttentionVFX)
        {
            // The effect plays only before the first interaction and while the object is unlocked.
            // Otherwise Stop runs every frame.
            if (!DrawnOrErasedOnce && !IgnoreChanges)
            {
                // The isPlaying check keeps Play and the sound start from restarting every frame.
                if (!PencilAttentionVFX.isPlaying)
                {
                    PencilAttentionVFX.Play();
                    _soundLoopInstance.start();
                    _soundLoopInstance.set3DAttributes(gameObject.To3DAttributes());
                }
            }
            else
            {
                PencilAttentionVFX.Stop();
                _soundLoopInstance.stop(STOP_MODE.IMMEDIATE);
            }
        }
    }

    public virtual Type SavedDataType => typeof(Saved);
    /// <summary>
    /// Objects never drawn or erased are not saved, so they keep their scene state when a save is
    /// loaded.
    /// </summary>
    public virtual bool DontSave => !DrawnOrErasedOnce;
    public virtual object Save() => new Saved
    {
        AlreadyDrawn = alreadyDrawn,
        DrawnOrErasedOnce = DrawnOrErasedOnce,
        IgnoreChanges = this.IgnoreChanges,
    };

    public virtual void Load(object data)
    {
        var saved = (Saved)data;
        // The lock is lifted first because Draw and Eraze return early while IgnoreChanges is set.
        this.IgnoreChanges = false;
        if (saved.DrawnOrErasedOnce)
        {
            if (saved.AlreadyDrawn)
                Draw(true);
            else
            {
                // Eraze returns early unless alreadyDrawn is true, so it is set first to force the
                // erase path. The level event is detached so the restore stays silent.
                alreadyDrawn = true;
                var erazedEvent = OnBeingErazed;
                OnBeingErazed = null;
                Eraze();
                OnBeingErazed = erazedEvent;
            }
        }
        this.IgnoreChanges = saved.IgnoreChanges;
    }

    [Serializable]
    public class Saved
    {
        public bool AlreadyDrawn;
        public bool DrawnOrErasedOnce;

        public bool IgnoreChanges;
    }
    
    /// <summary>
    /// The prompt names the next action, so a drawn object offers erase.
    /// </summary>
    public string UsableText => alreadyDrawn ? "erase" : "draw";
    public PPRHD_UsableType UsableType => alreadyDrawn ? PPRHD_UsableType.Erase : PPRHD_UsableType.Draw;
    public Relay OnUsePressed { get; set; }
    /// <summary>
    /// Shown only when the player has the pencil and the object is unlocked.
    /// </summary>
    public virtual bool ShowUseButton => _weapons.HasWeapon(PPRHD_weapon_type.Pencil) && !IgnoreChanges;
}
