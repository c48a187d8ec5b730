/*
 * Trigger that damages a PPRHD_Health_Base on or above the entering collider when that collider's
 * layer is in LayerMask. Hits on the player are skipped unless the player is really grounded. It
 * dispatches OnDamagedAnything, and also OnKilledAnything when health minus damageAmount reaches
 * zero. It then sends a HighImpactForce PPRHD_Damage and, for PPRHD_Entity_Health, spawns
 * particles chosen by hit material.
 */
using Sigtrap.Relays;
using UnityEngine;

public class PPRHD_Generic_DamageCollider : MonoBehaviour {
    public float damageAmount;
    public float aiCustomDamageAmount;
    public float forceAmount;
    public LayerMask LayerMask;

    private Collider myCollider;

    public Relay<GameObject> OnKilledAnything = new();
    public Relay<GameObject> OnDamagedAnything = new();

    private void Awake() {
        myCollider = GetComponent<Collider>();
    }

    protected virtual void OnTriggerEnter(Collider other) {
        Vector3 position = other.ClosestPoint(transform.position);
        Vector3 directionAtoB = PPRHD_static_tools.GetDirectionAtoB(position, transform.position);

        if (!(bool)other.GetComponentInParent<PPRHD_Health_Base>()) {
            return;
        }

        // Layer bit test: layer 8 needs bit 256 set in LayerMask.
        if (((1 << other.gameObject.layer) & LayerMask) == 0) {
            return;
        }

        if (other.GetComponentInParent<PPRHD_Health_Base>() is PPRHD_Player_Health &&
            !DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.IsRealGrounded) {
            return;
        }

        var safeComponent = other.GetComponentInParent<PPRHD_Health_Base>();

        OnDamagedAnything?.Dispatch(safeComponent.gameObject);

        // Predicted before Damage is applied; for example, 10 health with damageAmount 10 counts
        // as a kill.
        if (safeComponent.HealthAmount - damageAmount <= 0) {
            OnKilledAnything?.Dispatch(safeComponent.gameObject);
        }

        // Force direction runs from this collider's bounds centre to the hit object, while the
        // particles use directionAtoB from the contact point.
        Vector3 directionAtoB2 =
            PPRHD_static_tools.GetDirectionAtoB(myCollider.bounds.center, other.transform.position);
        float damage = damageAmount;
        safeComponent.Damage(new PPRHD_Damage(damage, position, directionAtoB2, forceAmount, gameObject, other, false,
            PPRHD_damage_type.HighImpactForce));
        if (safeComponent is not PPRHD_Entity_Health entityHealth) {
            return;
        }

        // Materials other than Paper and Flesh spawn no particles.
        switch (entityHealth.MyHitMaterial) {
            case PPRHD_Entity_Health.PPRHD_hit_material.Paper:
                PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesPaperHit, position, directionAtoB);
                break;
            case PPRHD_Entity_Health.PPRHD_hit_material.Flesh:
                PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHit, position, directionAtoB);
                break;
        }
    }
}
