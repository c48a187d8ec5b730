/*
 * Carries everything known about one hit: the amount, the hit point, direction and force, the
 * attacker and collider, the damage type, and flags that receivers read to change how they react.
 * The constructors fill different subsets of these, and any member a constructor leaves out keeps
 * its default value. Each handler that processes the hit reports its outcome through OnHandled.
 * LastHandleResult and IsIgnored then read only the most recent of those outcomes.
 */
using System.Linq;
using Extensions;
using Gameplay;
using UnityEngine;

public class PPRHD_Damage
{
    public float DamageAmount { get; set; }

    public bool NoDoubleDamage;
    /// <summary>
    /// Stays null until the first OnHandled call creates it, so a hit that nobody has handled
    /// allocates no list.
    /// </summary>
    private System.Collections.Generic.List<Gameplay.DamageHandleResult> _handleResults;

    public Vector3 HitPosition { get; set; }

    public Vector3 HitDirection { get; set; }

    public float HitForce { get; set; }

    public GameObject Attacker { get; set; }

    public Collider HitCollider { get; set; }

    public bool IgnoreInvFrames;

    public bool NoFeedback;

    public bool IgnoreArmor;

    public bool HitsArmorAsExplosion;

    public bool StripsArmor;

    public bool ForcePain { get; set; }

    public Armor RicochetArmor;

    public bool NoGibsOrCorpse;

    public bool KillZone;

    public PPRHD_damage_type DamageType { get; set; }

    public Vector3 PositionOfGettingDamage { get; set; }


    public bool NoSlowTimer { get; set; }

    public PPRHD_WPN_Base UsedWeapon { get; set; }


    public PPRHD_PRJ_base UsedProjectile { get; set; }
    public PPRHD_Health_Base WhoDamaged { get; set; }

    /// <summary>
    /// This is true only when Attacker passes Unity's object check and has a PPRHD_Player_Health
    /// component on that same GameObject. A null or destroyed attacker gives false.
    /// </summary>
    public bool AttackerIsPlayer => Attacker && Attacker.TryGetComponent(out PPRHD_Player_Health _);

    /// <summary>
    /// If no result has been recorded and the list is still null, this falls back to
    /// DamageHandleResult.None.
    /// </summary>
    public DamageHandleResult LastHandleResult => _handleResults?.LastOrDefault() ?? DamageHandleResult.None;

    /// <summary>
    /// Only the latest result counts. If one handler reports Ignored and a later one reports
    /// something else, the later outcome decides.
    /// </summary>
    public bool IsIgnored => DamageAmount.EqualsTo(0) || LastHandleResult.IsIgnored();

    public PPRHD_Damage()
    {
    }

    /// <summary>
    /// Results are appended in call order, so the last handler to report becomes LastHandleResult.
    /// </summary>
    public void OnHandled(DamageHandleResult result)
    {
        _handleResults ??= new System.Collections.Generic.List<Gameplay.DamageHandleResult>();
        _handleResults.Add(result);
    }


    public Vector3 PinDirection;
    public GameObject PinClip;
    public GameObject SpawnedCorpse;

    /// <summary>
    /// PositionOfGettingDamage is set to zero explicitly here. The constructor with the explosive
    /// position overload stores a real point instead.
    /// </summary>
    public PPRHD_Damage(float damageAmount, Vector3 hitPosition, Vector3 hitDirection, float force, GameObject attacker, Collider hitCollider, bool noPainChance, PPRHD_damage_type damageType)
    {
        DamageAmount = damageAmount;
        HitPosition = hitPosition;
        HitDirection = hitDirection;
        HitForce = force;
        Attacker = attacker;
        HitCollider = hitCollider;
        DamageType = damageType;
        PositionOfGettingDamage = Vector3.zero;
    }

    /// <summary>
    /// When no type is given, it defaults to BulletGeneric. Attacker and collider are optional.
    /// </summary>
    public PPRHD_Damage(float damageAmount, Vector3 hitPosition, Vector3 hitDirection, float force, GameObject attacker = null, Collider hitCollider = null)
    {
        DamageAmount = damageAmount;
        HitPosition = hitPosition;
        HitDirection = hitDirection;
        HitForce = force;
        Attacker = attacker;
        HitCollider = hitCollider;
        DamageType = PPRHD_damage_type.BulletGeneric;
    }

    /// <summary>
    /// Only the amount is set. DamageType keeps the enum's default value and the hit point is zero.
    /// </summary>
    public PPRHD_Damage(float damageAmount)
    {
        DamageAmount = damageAmount;
    }

    /// <summary>
    /// Same as the eight-argument form, but it also sets ForcePain.
    /// </summary>
    public PPRHD_Damage(float damageAmount, Vector3 hitPosition, Vector3 hitDirection, float force, GameObject attacker, Collider hitCollider, bool noPainChance, PPRHD_damage_type damageType, bool forcePain)
    {
        DamageAmount = damageAmount;
        HitPosition = hitPosition;
        HitDirection = hitDirection;
        HitForce = force;
        Attacker = attacker;
        HitCollider = hitCollider;
        DamageType = damageType;
        ForcePain = forcePain;
    }

    /// <summary>
    /// Uses BulletGeneric as the type and sets only the amount and NoSlowTimer.
    /// </summary>
    public PPRHD_Damage(float damageAmount, bool noSlowTimer)
    {
        DamageAmount = damageAmount;
        NoSlowTimer = noSlowTimer;
        DamageType = PPRHD_damage_type.BulletGeneric;
    }

    /// <summary>
    /// The explosion's origin is stored in PositionOfGettingDamage, which is separate from
    /// HitPosition.
    /// </summary>
    public PPRHD_Damage(float damageAmount, Vector3 hitPosition, Vector3 hitDirection, float force, GameObject attacker, Collider hitCollider, bool noPainChance, PPRHD_damage_type damageType, Vector3 explosivePosition)
    {
        DamageAmount = damageAmount;
        HitPosition = hitPosition;
        HitDirection = hitDirection;
        HitForce = force;
        Attacker = attacker;
        HitCollider = hitCollider;
        DamageType = damageType;
        PositionOfGettingDamage = explosivePosition;
    }
}
