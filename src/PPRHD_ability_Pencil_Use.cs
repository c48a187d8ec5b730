/*
 * Lets the pencil draw on drawable objects and be sharpened. A sphere cast from the camera, radius
 * 0.5 and 4 units long, against the dynamic and camera layers decides whether a start may draw.
 * The end clip plays only after a draw. Sharpening reuses the base start to replay the hit
 * animation and feeds progress into the pencil bomb's cooldown.
 */
using DALDELOR.Scripts.ToolsEngine;
using Zenject;
using UnityEngine;
using Characters.Stats;

public class PPRHD_ability_Pencil_Use : PPRHD_ability_pencil_base
{
    [Inject] private IWeapons  _weapons;
    [Inject] private PPRHD_player_camera _camera;
    [Inject] private IAbilities _abilities;

    public PPRHD_WPN_Pencil    Pencil;
    public pencil_animator_hack PencilAnimatorHack;
    private static readonly int HitStateHash = Animator.StringToHash("Hit");
    // Crossfade time into the "Hit" state when sharpening.
    [SerializeField] private float _sharpenRestartBlend = 0.04f;

    private bool _drawing;

    public override AbilityType Type => AbilityType.Pencil_Use;

    protected override string UnequipClip => "Draw_Unequip";

    // Only play the end clip after a draw.
    protected override bool PlaysEnd => _drawing;

    // Allow a fresh draw/hit to interrupt the previous one.
    protected override bool CanBeRestarted => true;
    
    public override void InitAbility()
    {
        base.InitAbility();
        // The camera comes from the singleton here, which replaces the injected one.
        _camera = Singleton<PPRHD_player_camera>.Instance;
        Pencil  = _weapons.Get(PPRHD_weapon_type.Pencil) as PPRHD_WPN_Pencil;
        PencilAnimatorHack.Pencil = Pencil;
    }
    
    public override bool TryStartAbility()
    {
        Physics.SphereCast(_camera.transform.position, 0.5f, _camera.transform.forward, out var hit, 4, LayerMask.GetMask("PPRHD_Dynamic", "PPRHD_Camera"));

        // A miss leaves hit at its default with no collider, so the check fails and nothing
        // starts.
        if (hit.collider && hit.collider.CompareTag("PPRHD_Drawable"))
        {
            StartAbility();
            return true;
        }

        return false;
    }

    public override void StartAbility()
    {
        // The pencil is fetched again only when neither field holds one.
        if (!Pencil && !PencilAnimatorHack.Pencil)
        {
            Pencil = _weapons.Get(PPRHD_weapon_type.Pencil) as PPRHD_WPN_Pencil;
            PencilAnimatorHack.Pencil = Pencil;
        }
        
        base.StartAbility();
        _drawing = false;

        // The cast is repeated because StartAbility can be called without going through
        // TryStartAbility.
        Physics.SphereCast(_camera.transform.position, 0.5f, _camera.transform.forward, out var hit, 4, LayerMask.GetMask("PPRHD_Dynamic", "PPRHD_Camera"));
        
        if (hit.collider && hit.collider.CompareTag("PPRHD_Drawable"))
        {
            _animator.Play("draw");
            _drawing = true;
            
            CountDraw();
            Pencil.DrawFreeReality(hit);
        }
    }

    // Sharpening plays the hit animation and adds progress to the bomb cooldown.
    public void SharpenPencil(PPRHD_PencilSharper sharper = null)
    {
        if (!Pencil && !PencilAnimatorHack.Pencil)
        {
            Pencil = _weapons.Get(PPRHD_weapon_type.Pencil) as PPRHD_WPN_Pencil;
            PencilAnimatorHack.Pencil = Pencil;
        }
        
        // This calls the base start rather than this class's StartAbility, so no cast or draw
        // happens and _drawing stays false, which keeps the end clip off.
        base.StartAbility();
        _drawing = false;
        
        _animator.CrossFadeInFixedTime(HitStateHash, _sharpenRestartBlend, 0, 0f);

        CountHit();
        // With an upgrade value of 1, each sharpen adds 0.37 cooldown progress to the bomb.
        _abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(0.37f * Characters.Stats.StatType.PencilBomb_RegenByErase_Upgrade.Value());
        Pencil.SharpenPencil(sharper);
    }
}
