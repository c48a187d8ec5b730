/*
 * Makes an object a usable pencil sharpener. The use button shows when the player owns the pencil
 * weapon and, if configured, is not erasing, and either holds it through the use collider or
 * stands close with it on screen. Pressing it hands this sharpener to the pencil-use ability.
 * Shavings, the viewmodel turn, distance and visibility all measure against a non-trigger blade
 * collider, found lazily in children, or else the object's position.
 */
using Zenject;
using UnityEngine;

public class PPRHD_PencilSharper : MELDEVO_button, PPRHD_Usable
{
    [Inject] private IWeapons _weapons;
    [Inject] private IAbilities _abilities;
    [Inject] private PPRHD_player_camera _playerCamera;
    [Inject] private PPRHD_UseCollider _useCollider;

    public ParticleSystem highlightParticles;
    public bool BlockUsageWhenErasing;
    public Collider bladeCollider;

    [Header("Use distance")]
    public float useDistance = 7f;
    public float onScreenMargin = 0.05f;

    [Header("Viewmodel turn")]
    public PPRHD_FPViewmodelTurn.Settings viewmodelTurn = new()
    {
        share = 0.33f,
        maxAngle = 10f,
        hold = 0.4f,
        sharpness = 15f
    };

    public bool CanSharpen => _weapons.HasWeapon(PPRHD_weapon_type.Pencil) &&
        (!BlockUsageWhenErasing || !_abilities.Get(AbilityType.Pencil_Erase).IsAbilityRunning);

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so holding alone is enough; otherwise both distance and
    /// visibility are required.
    /// </summary>
    public override bool ShowUseButton => CanSharpen &&
        (_useCollider.IsHolding(this) || IsInUseDistance() && IsOnScreen());
    public override void ButtonSpecificDefaultStuff() { }
    public override void ButtonAction()
    {
        if (BlockUsageWhenErasing && _abilities.Get(AbilityType.Pencil_Erase).IsAbilityRunning)
        {
            return;
        }
            
        // The press is dropped when Pencil_Bomb is locked and its cooldown has finished. An
        // unlocked bomb, or a locked one still cooling, lets it through.
        if(!_abilities.Get(AbilityType.Pencil_Bomb).IsUnlocked && _abilities.Get(AbilityType.Pencil_Bomb).IsAbilityCooldownFinished())
        {
            return;
        }
        
        base.ButtonAction();
        _abilities.Get<PPRHD_ability_Pencil_Use>().SharpenPencil(this);
    }

    public void SpawnShavings(Vector3 pencilPoint, Vector3 viewerPoint)
    {
        Vector3 point = BladePoint(pencilPoint);
        Vector3 direction = viewerPoint - point;
        // A near-zero vector, with the viewer on the blade point, is not normalized; the shavings
        // point up instead.
        Vector3 dir = direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector3.up;
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.PencilSharpening, point, dir);
    }

    public void TurnViewmodel(Vector3 pencilPoint)
    {
        _playerCamera.ViewmodelTurn.TurnTo(BladePoint(pencilPoint), viewmodelTurn);
    }

    private Vector3 BladePoint(Vector3 pencilPoint)
    {
        if (!bladeCollider)
        {
            bladeCollider = FindBladeCollider();
        }

        // Falls back to the object's own position when no non-trigger collider exists in children.
        return bladeCollider ?
            bladeCollider.ClosestPoint(pencilPoint) :
            transform.position;
    }

    private Collider FindBladeCollider()
    {
        foreach (Collider collider in GetComponentsInChildren<Collider>())
        {
            if (!collider.isTrigger)
            {
                return collider;
            }
        }

        return null;
    }

    private bool IsInUseDistance()
    {
        if (!bladeCollider) bladeCollider = FindBladeCollider();
        Vector3 cameraPosition = _playerCamera.transform.position;
        Vector3 point = bladeCollider ?
            bladeCollider.ClosestPoint(cameraPosition) :
            transform.position;
        // Comparing squared lengths avoids a square root: with useDistance 7 the limit is 49.
        return (point - cameraPosition).sqrMagnitude <= useDistance * useDistance;
    }

    private bool IsOnScreen()
    {
        if (!bladeCollider) bladeCollider = FindBladeCollider();
        // A box blade is tested with the screen margin. Any other collider, or none, tests the
        // whole object.
        return bladeCollider is BoxCollider box ?
            _playerCamera.IsVisible(box, onScreenMargin) :
            _playerCamera.IsVisible(this);
    }

    public string UsableText => "sharpen_pencil";

    protected override void Update()
    {
        base.Update();
        // Highlight particles show only while the unlocked bomb's cooldown progress is below 1.
        highlightParticles.gameObject.SetActive(_abilities.Get(AbilityType.Pencil_Bomb).IsUnlocked && _abilities.Get(AbilityType.Pencil_Bomb).CooldownProgress.Value < 1);
    }
}
