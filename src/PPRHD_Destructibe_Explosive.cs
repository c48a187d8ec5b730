/*
 * A destructible that spawns an explosion through the game's spawner when it dies. Awake
 * subscribes SpawnExplosion to OnDied, so every path that reaches base.Die can end in a blast. Die
 * holds back deaths caused by explosions for 0.2 seconds using a timer, while any other damage
 * kills at once through InstantDeath. Being kicked into a wall detonates it, unless the health
 * component at the point of impact avoids, ignores or is immune to detonation. A surface recorded
 * with SetSurface and an optional status effect are passed on to the spawned explosion before it
 * detonates.
 */
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityTimer;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;

public class PPRHD_Destructibe_Explosive : PPRHD_Destructible
{
    [Header("Explosive")]
    [Tooltip("Взрываться при смерти. Выключено у бочек, которые вместо взрыва " +
             "делают своё, например газ ярости")]
    public bool SpawnsExplosion = true;
    public float DamageAmountToPlayer = 15;
    public float DamageAmountToEnemies = 15;
    public float ForceAmountExplosion = 10;
    public PPRHD_Explosion.PPRHD_ExplosionScale ExplosionScale;
    public bool AttackerIsPlayer = false;
    public GameObject ExplosionDisablingThis;
    public float explosionRadius = -1;
    /// <summary>
    /// A death is pending while this is non-null. Once it is set, further explosion hits can no
    /// longer schedule another one.
    /// </summary>
    private Timer deathTimer;
    public float DecalScale = 1f;
    public bool forceAIToFall;
    public bool ExplodeOnHitByKickedObject;
    public bool pencilBombExplosion;
    public bool dropAmmoPerkAffected;
    public bool justKickedByPlayer;
    /// <summary>
    /// This only becomes true through SetSurface. Until then, no surface is passed to the
    /// explosion.
    /// </summary>
    private bool _hasSurface;
    private Vector3 _surfacePoint;
    private Vector3 _surfaceNormal;

    [Tooltip("Статус-эффект, накладываемый взрывом этого объекта на всех в радиусе. " +
             "Если задан — перебивает поле префаба взрыва; если пусто — " +
             "взрыв использует своё собственное поле.")]
    public StatusEffectPreset ExplosionStatusEffect;

    protected override void Start()
    {
        base.Start();
    }

    private void Awake()
    {
        // The subscription is made in Awake, so it is in place before any damage can arrive.
        OnDied.AddOnce(_ =>
        {
            SpawnExplosion();
        });
    }

    public override void Die(PPRHD_Damage damage)
    {
        if (damage.DamageType == PPRHD_damage_type.Explosion)
        {
            // A second explosion arriving while the timer runs neither restarts it nor schedules
            // another death.
            if (deathTimer != null) return;

            // The timer is not cleared after it fires, so any later explosion hit still returns at
            // the check above.
            deathTimer = Timer.Register(0.2f, () => { base.Die(damage); });
        }
        else
            InstantDeath(damage);
    }

    protected override void OnHitByWall(RaycastHit raycastHit)
    {
        base.OnHitByWall(raycastHit);
        // The hit is checked only when it belongs to an active health component, found on the hit
        // object or one of its parents.
        if (raycastHit.transform.TryGetComponentInParent<PPRHD_Health_Base>(out var healthComponent, includeInactive: false))
        {
            var result = healthComponent.GetPotentialDamageHandleResult(PPRHD_damage_type.ExplosionDetonation);
            // An AI whose avoid state is available in its current state dodges the detonation, and
            // the object stays intact.
            if (result == Gameplay.DamageHandleResult.Avoided &&
                healthComponent is PPRHD_AI_Health
                {
                    Agent: var agent
                } && !agent.GetState<AI.States.DamageAvoidState>().NotAvailableAtStates.Contains(agent.CurrentState))
                return;
            // Ignored and Immune results also prevent the detonation. Plain walls, and any other
            // result, fall through to the kill.
            if (
                result is Gameplay.DamageHandleResult.Ignored or Gameplay.DamageHandleResult.Immune
            ) return;
        }

        // No type is given here. InstantDeath skips the explosion delay regardless of the type.
        var damage = new PPRHD_Damage(9999f);
        InstantDeath(damage);
    }

    /// <summary>
    /// The pending timer is cancelled first so that the delayed base.Die from Die does not run
    /// again afterwards.
    /// </summary>
    public void InstantDeath(PPRHD_Damage damage)
    {
        deathTimer?.Cancel();
        base.Die(damage);
    }

    public void SetSurface(Vector3 point, Vector3 normal)
    {
        _hasSurface = true;
        _surfacePoint = point;
        _surfaceNormal = normal;
    }

    public void SpawnExplosion()
    {
        if (!SpawnsExplosion) return;
        // The blast is centred on the bounds of the first child collider, unless
        // ExplosionDisablingThis gives a position.
        var explosivePosition = GetComponentInChildren<Collider>().bounds.center;
        if (ExplosionDisablingThis)
        {
            explosivePosition = ExplosionDisablingThis.transform.position;
        }
        var explosionPencilBomb = pencilBombExplosion;
        // With the perk level above zero, objects marked dropAmmoPerkAffected also use the
        // pencil-bomb explosion.
        if (!explosionPencilBomb && Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Barrels_DropAmmo_Perk) > 0 &&
            dropAmmoPerkAffected)
        {
            explosionPencilBomb = true;
        }
        GameObject pencilBombAttacker = null;
        // The player is passed as the attacker only when there is no LastAttacker and
        // AttackerIsPlayer is set. Otherwise the attacker is null.
        if (LastAttacker == null && AttackerIsPlayer)
            pencilBombAttacker = ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject;
        var newExplosion = ToolsEngine.Singleton<PPRHD_Game>.Instance.SpawnExplosion(false, explosivePosition,
            pencilBombAttacker, ExplosionScale, DamageAmountToPlayer, DamageAmountToEnemies,
            ForceAmountExplosion, forceAIToFall, DecalScale, false, 1f,
            explosionPencilBomb, this);
        newExplosion.spawnedByPlayerKickingBomb = justKickedByPlayer;
        // The status effect is assigned only when one is set, so an empty field leaves the
        // prefab's own effect in place.
        if (ExplosionStatusEffect != null)
            newExplosion.StatusEffectToApply = ExplosionStatusEffect;
        if (_hasSurface)
            newExplosion.SetSurface(_surfacePoint, _surfaceNormal);
        // The spawned-by-kick flag, the status effect and the surface must all be set before this
        // call.
        newExplosion.DetonateExplosion();
        // This object is hidden only after its position has been used for the blast.
        if (ExplosionDisablingThis)
        {
            ExplosionDisablingThis.SetActive(false);
        }
    }

    

    /// <summary>
    /// Goes straight through InstantDeath, so there is no 0.2-second delay even from inside an
    /// explosion.
    /// </summary>
    public void Detonate()
    {
        var damage = new PPRHD_Damage();
        damage.DamageAmount = 9999f;
        InstantDeath(damage);
    }
}
