using System;
using UnityEngine;
using Zenject;

public class PPRHD_ability_Pencil_Erase : PPRHD_ability_pencil_base
{
    [Inject] private IWeapons _weapons;
    [Inject] private IGameSounds _sounds;

    // Name of the equip clip; its length is looked up by clip name.
    private const string ErazeEquipClip = "Eraze_Equip";

    public PPRHD_WPN_Pencil    Pencil;
    public pencil_animator_hack PencilAnimatorHack;

    private float _equipEndsAt;
    private float _nextEraseAt;
    [Tooltip("seconds between eraser touches while erasing")]
    [SerializeField] private float _eraseInterval = 0.06666667f;
    private FMOD.Studio.EventInstance erasingLoopEvent;

    private static readonly int ErazeState = Animator.StringToHash("eraze");
    private static readonly int ErazeEquipState = Animator.StringToHash("Eraze_Equip");

    public override AbilityType Type => AbilityType.Pencil_Erase;

    protected override string UnequipClip => "Eraze_Unequip";

    // While the equip clip is still playing, release is ignored.
    protected override bool CanStopOnRelease => Time.time >= _equipEndsAt;

    public override void InitAbility()
    {
        base.InitAbility();
        Pencil  = _weapons.Get(PPRHD_weapon_type.Pencil) as PPRHD_WPN_Pencil;
        PencilAnimatorHack.Pencil = Pencil;
    }

    public override void StartAbility()
    {
        // The loop event is created once and reused on later starts.
        if (!erasingLoopEvent.isValid())
        {
            erasingLoopEvent = _sounds.CreateInstanceAndAttachToObject("event:/SFX/Pencil/EraseLoop", firstPersonObject);
        }
        
        // The pencil is fetched again only when both references are missing.
        if (!Pencil && !PencilAnimatorHack.Pencil)
        {
            Pencil = _weapons.Get(PPRHD_weapon_type.Pencil) as PPRHD_WPN_Pencil;
            PencilAnimatorHack.Pencil = Pencil;
        }

        base.StartAbility();
        Pencil.ErazeMethod();
        // The first erase happens right away and the next one interval later; the default of about
        // 0.0667 seconds gives 15 erases per second.
        _nextEraseAt = Time.time + _eraseInterval;
        _animator.SetBool("Erazing", true);

        // Play the equip state when it exists, otherwise the erase state; the
        // equip clip's length sets how long the hold and reflect window last.
        bool hasEquipState = _animator.HasState(0, ErazeEquipState);
        _animator.Play(hasEquipState ? ErazeEquipState : ErazeState, 0, 0f);

        if (hasEquipState)
            ReadEquipClip();

        // A missing or zero-length equip clip falls through to the else branch, so release works
        // at once and the reflect window uses its default length.
        if (hasEquipState && _eraseEquipLength > 0f)
        {
            _equipEndsAt = Time.time + _eraseEquipLength;
            Player.Health.StartReflectWindow(_eraseEquipLength);
        }
        else
        {
            _equipEndsAt = Time.time;                  // no hold (no equip clip)
            Player.Health.StartReflectWindow();
        }
        
        if (erasingLoopEvent.isValid())
        {
            erasingLoopEvent.start();
        }
    }

    public override void StopAbility()
    {
        _animator.SetBool("Erazing", false);
        base.StopAbility();
        
        if (erasingLoopEvent.isValid())
        {
            // ALLOWFADEOUT lets the loop fade out instead of cutting off.
            erasingLoopEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }
    
    private float _eraseEquipLength;
    private bool      _equipClipRead;

    // Find the equip clip by name on the controller to read its length.
    private void ReadEquipClip()
    {
        if (_equipClipRead || !_animator.runtimeAnimatorController) return;
        // The flag is set before searching, so a missing clip is looked for only once and the
        // length stays 0.
        _equipClipRead = true;
        
        var clips = _animator.runtimeAnimatorController.animationClips;
        foreach (var c in clips)
        {
            if (c.name != ErazeEquipClip) continue;
            _eraseEquipLength = c.length;
            return;
        }
    }

    protected override void UnityUpdate()
    {
        base.UnityUpdate();

        // Example: with slot 0.1 and a frame at 0.2, the next slot 0.1667 is already past, so it
        // resyncs to 0.2667.
        if (!IsAbilityRunning || !Pencil || Time.time < _nextEraseAt) return;

        // Keep a fixed cadence between erases.
        _nextEraseAt += _eraseInterval;
        // Hitch safety: if we missed the slot badly, resync instead of a fast burst of swings.
        if (_nextEraseAt < Time.time)
            _nextEraseAt = Time.time + _eraseInterval;

        Pencil.ErazeMethod();
    }
}
