/*
 * A health entity for breakable props. Construct hooks the kill feedback (message, sound, camera
 * shake, freeze frame) onto OnKilled. It also makes sure a Rigidbody exists, adds a carving
 * NavMeshObstacle when asked to, and caches a shaker if one is present. Damage shakes the object
 * and can switch it to physics, then drops hits that break the explosion-only or player-only rules
 * before passing the rest to the base class. Melee, collision and the level-script Destroy each
 * build a hit equal to HealthAmountMax, credited to the player, and send it through Damage, so the
 * same filters apply to them.
 */
using System;
using CameraShake;
using FMODUnity;
using Saves;
using GarleRix.Scripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AI;
using DALDELOR.Scripts.ToolsEngine;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;

[RequireComponent(typeof(ToBeSaved))]
public class PPRHD_Destructible : PPRHD_Entity_Health, PPRHD_Entity
{
    [Header("Destructible")]
    public bool DestroyAfterGetHitByMelee;
    public bool DestroyOnCollision;
    public bool DestructibleOnlyByPlayer;
    public LayerMask DestroyOnCollisionLayerMask;
    public bool DestroyOnCollisionByPlayerUpgrade;
    public bool DestructibleOnlyByExplosions;
    public bool ChangeToNonKinematicAfterHit;
    public bool ForceByGettingHitCorpseHack;
    public bool ShakeOnDestroy;
    public bool freezeFrame;
    public PerlinShake.Params ShakeParams;
    public string DestructionMessage;
    public string BreakSound = "event:/SFX/Player/GetHit";
    public bool AddNavmeshObstacle = true;
    private SimpleShaker _simpleShaker;

    public string MELDEVO_EntityTag { get; set; }

    protected override void Construct()
    {
        base.Construct();
        OnKilled.AddListener(OnKilledReaction);
        if (!gameObject.GetComponent<Rigidbody>())
        {
            // A Rigidbody added here is kinematic, so the prop stays still until something sets
            // isKinematic to false, such as ChangeToNonKinematicAfterHit.
            gameObject.AddComponent<Rigidbody>().isKinematic = true;
        }
        // Projectiles never get an obstacle, and an existing obstacle is left untouched. Carving
        // is switched on only on the obstacle added here.
        if (AddNavmeshObstacle &&
            !TryGetComponent<PPRHD_PRJ_base>(out _) &&
            !gameObject.GetComponent<NavMeshObstacle>())
        {
            gameObject.AddComponent<NavMeshObstacle>();
            gameObject.GetComponent<NavMeshObstacle>().carving = true;
        }

        if (gameObject.GetComponent<SimpleShaker>())
        {
            _simpleShaker = GetComponent<SimpleShaker>();
        }
    }

    /// <summary>
    /// Turned off once a kicked object starts moving, because its carve would still mark its old
    /// spot.
    /// </summary>
    private void DisableNavmeshObstacle()
    {
        if (gameObject.TryGetComponent<NavMeshObstacle>(out var navmesh))
        {
            navmesh.enabled = false;
            navmesh.carving = false;
        }
    }
    

    private void OnKilledReaction()
    {
        // A story message is shown only when one is set.
        if (DestructionMessage != "")
        {
            ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.DrawMessageStory(DestructionMessage);
        }

        GameSounds.Instance.PlayOneShot(BreakSound, transform.position);
        if (ShakeOnDestroy)
        {
            CameraShaker.Shake(new PerlinShake(ShakeParams));
        }
        if (freezeFrame)
        {
            ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.freeze_frame_than_slowmo(0.2f, 1f, 0.5f, true);
        }
    }

    public override void Damage(PPRHD_Damage damage)
    {
        // Mathf.Lerp clamps t to the 0 to 1 range. For example, 0 damage gives 1, 500 gives 25.5,
        // and 1000 or more gives 50.
        var shakerStrength = Mathf.Lerp(1f, 50f, damage.DamageAmount / 1000f);
        if (_simpleShaker)
        {
            _simpleShaker.TriggerShakeSimple(shakerStrength);
        }

        // This runs before the filters below, so even a hit that gets rejected can wake up the
        // physics.
        if (ChangeToNonKinematicAfterHit && rb) rb.isKinematic = false;
        if (DestructibleOnlyByExplosions && damage.DamageType != PPRHD_damage_type.Explosion) return;
        // Any attacker other than the player's object, including null, is rejected.
        if (DestructibleOnlyByPlayer && damage.Attacker != ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject) return;

        base.Damage(damage);
    }

    public void OnHitByMelee()
    {
        if (DestroyAfterGetHitByMelee)
        {
            var damage = new PPRHD_Damage();

            damage.Attacker = ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject;

            // The amount equals the maximum health, and the hit is credited to the player, which
            // lets it pass the player-only filter.
            damage.DamageAmount = HealthAmountMax;
            damage.DamageType = PPRHD_damage_type.PlayerMelee;
            Damage(damage);
        }

        // The wall reaction is subscribed only when the body is dynamic. Otherwise a kick has
        // nothing to carry to a wall.
        if (rb && !rb.isKinematic)
        {
            RBKickedByPlayerReachedWall.AddOnce(OnHitByWall);
            DisableNavmeshObstacle();
        }
    }
    /// <summary>
    /// Does nothing here. Subclasses override it to react when a kicked body reaches a wall.
    /// </summary>
    protected virtual void OnHitByWall(RaycastHit raycastHit) { }

    protected override void AddForceOnDamage(PPRHD_Damage damage)
    {
        if (rb != null)
        {
            // On this path, a bullet first zeroes the velocity and adds an upward impulse of 2 to
            // 3 at the hit point. Every damage type then gets torque instead of a linear push.
            if (ForceByGettingHitCorpseHack)
            {
                if (damage.DamageType == PPRHD_damage_type.BulletGeneric)
                {
                    rb.linearVelocity = Vector3.zero;
                    rb.AddForceAtPosition(Vector3.up * UnityEngine.Random.Range(2f, 3f), damage.HitPosition,
                        ForceMode.Impulse);
                }

                rb.AddTorque(damage.HitForce * damage.HitDirection, ForceMode.Impulse);
            }
            else
                rb.AddForceAtPosition(damage.HitForce * damage.HitDirection, damage.HitPosition, ForceMode.Impulse);
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        // Either flag works, but the upgrade only takes effect while the player's upgrade level is
        // above zero.
        if (DestroyOnCollision ||
            (DestroyOnCollisionByPlayerUpgrade &&
             Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.PencilBomb_DamageOnCollision_Upgrade) > 0)
           )
        {
            if (PPRHD_static_tools.IsInLayerMask(other.gameObject, DestroyOnCollisionLayerMask))
            {
                // Colliders on the dynamic layer do not break the object, unless they are tagged
                // OrangeExplosiveWall.
                if (PPRHD_static_tools.IsInLayerMask(other.gameObject, LayerMask.GetMask("PPRHD_Dynamic"))
                    && !other.gameObject.CompareTag("OrangeExplosiveWall"))
                    return;

                var damage = new PPRHD_Damage();

                damage.Attacker = ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject;

                damage.DamageAmount = HealthAmountMax;
                // Because the type is BulletGeneric, an object marked DestructibleOnlyByExplosions
                // survives its collisions.
                damage.DamageType = PPRHD_damage_type.BulletGeneric;
                Damage(damage);
            }
        }
    }

    [SLevelScript("Destroy", Category = "Destruction")]
    public void CustomDestroyDestructible()
    {
        // Immortal is cleared first, the type is Explosion, and the player is the attacker.
        // Together these let the scripted destroy pass every filter in Damage.
        Immortal = false;

        var damage = new PPRHD_Damage();

        damage.Attacker = ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject;
        
        damage.DamageAmount = HealthAmountMax;
        damage.DamageType = PPRHD_damage_type.Explosion;
        Damage(damage);
    }
}
