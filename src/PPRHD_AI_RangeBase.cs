/*
 * Hitscan ranged enemy built on PPRHD_AI_AggroBase: AttackAction casts one ray from firePoint
 * toward the target with random spread, draws a tracer and spawns hit effects. It then routes
 * damage through OnHitHealth and a push through OnHitRB, both virtual. Starting a chase resets the
 * attack cycle, so each new Attack1 begins with its trigger.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;


public class PPRHD_AI_RangeBase : PPRHD_AI_AggroBase
{
    [Header("RangeAttack")] 
    
    public float ProjectileDamageAmount = 10;

    public Transform firePoint;

    public float HitForce = 1;

    public float DecalAndParticleScale = 1f;
    
    /// <summary>
    /// Set on each hit to the struck health's object, so the rigidbody push skips a body that
    /// already took damage.
    /// </summary>
    private GameObject hitObject;

    public ParticleSystem Muzzle;

    public void Reset()
    {
        AttackRadius = 15f;
    }

    /// <summary>
    /// Does not call the base, so only the attack cycle is reset here.
    /// </summary>
    protected override void STATE_Chase_Start()
    {
        AttackCooldownTimer = 0;
        AttackStarted = false;
        AttackPerformingTimer = 0;
    }

    public override void AttackAction()
    {
        Muzzle.Play();
        
        // Aims half a unit above the target's pivot.
        Vector3 targetDir = PPRHD_static_tools.GetDirectionAtoB(firePoint.position, TargetTransform.position + Vector3.up * 0.5f);

        if (Assets.Scripts.Utils.RandomUtil.GetChance(100))
        {
            // Adds a random direction scaled by 0.2 as spread.
            targetDir += Assets.Scripts.Utils.RandomUtil.NextDirectionV3() * 0.2f;
        }
        
        float cfHitForce = HitForce;
        
        // Reaches up to 1000 units against the player, AI and Default layers.
        if (Physics.Raycast(new Ray(firePoint.position, targetDir), out RaycastHit raycastHit, 1000f, LayerMask.GetMask("PPRHD_Player", "PPRHD_AI", "Default")))
        {
            PPRHD_VFX_tools.SpawnTracer(firePoint.position, raycastHit.point);
            
            SpawnHitEffects(raycastHit);

            hitObject = raycastHit.collider.GetComponentInParent<PPRHD_Health_Base>()?.gameObject;
            // Shots that hit the player carry zero force in their damage.
            if (hitObject == DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject)
            {
                cfHitForce = 0;
            }
            
            if (raycastHit.collider.GetComponentInParent<PPRHD_Health_Base>())
            {
                var health = raycastHit.collider.GetComponentInParent<PPRHD_Health_Base>();
                hitObject = health.gameObject;
                
                // The damage direction is the shooter's forward, not the ray.
                PPRHD_Damage dmg = new PPRHD_Damage(ProjectileDamageAmount, raycastHit.point, transform.forward, cfHitForce, gameObject, raycastHit.collider, false, PPRHD_damage_type.BulletGeneric);
                OnHitHealth(health, raycastHit, dmg);
            }

            if (raycastHit.collider.GetComponentInParent<Rigidbody>())
            {
                var rb = raycastHit.collider.GetComponentInParent<Rigidbody>();
                
                // A rigidbody on the same object as the damaged health gets no extra impulse.
                if (hitObject != rb.gameObject)
                {
                    OnHitRB(rb, raycastHit);
                }
            }
        }
        else
        {
            // A miss draws the tracer 1000 times the aim vector out from the muzzle.
            PPRHD_VFX_tools.SpawnTracer(firePoint.position, firePoint.position + targetDir * 1000);
        }
    }

    protected virtual void OnHitHealth(PPRHD_Health_Base pprhdHealthBase, RaycastHit raycastHit, PPRHD_Damage damage)
    {
        pprhdHealthBase.Damage(damage);
    }

    /// <summary>
    /// Impulse along the shooter's forward.
    /// </summary>
    protected virtual void OnHitRB(Rigidbody rb, RaycastHit raycastHit)
    {
        rb.AddForce(transform.forward * HitForce, ForceMode.Impulse);
    }

    private void SpawnHitEffects(RaycastHit raycastHit)
    {
        // Generic hit particles always spawn; a surface tagged geo adds paper particles and a
        // decal, while a health target picks its effects from its hit material.
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.PariclesMuzzleHit, raycastHit, DecalAndParticleScale);
        
        if (raycastHit.collider.CompareTag("geo"))
        {
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesPaperHit, raycastHit, 1f);
            
            PPRHD_VFX_tools.PrintDecal(PPRHD_VFX_tools.Data.BulletHitDecal, raycastHit.point, raycastHit.normal, DecalAndParticleScale);
        }
        else
        {
            var health = raycastHit.collider.GetComponentInParent<PPRHD_Health_Base>();

            if (health != null)
            {
                List<GameObject> effects = new List<GameObject>();
                
                // Flesh gets blood; any other material gets muzzle and paper particles plus a
                // decal parented to Graphics, so the decal moves with the body.
                if(health as PPRHD_Entity_Health)
                {
                    if (((PPRHD_Entity_Health) health).MyHitMaterial ==
                        PPRHD_Entity_Health.PPRHD_hit_material.Flesh)
                    {
                        effects.Add(PPRHD_VFX_tools.Data.ParticlesBloodHit);
                    }
                    else
                    {
                        effects.Add(PPRHD_VFX_tools.Data.PariclesMuzzleHit);
                        effects.Add(PPRHD_VFX_tools.Data.ParticlesPaperHit);
                        
                        var t = Object.Instantiate(PPRHD_VFX_tools.Data.BulletHitDecal,
                            raycastHit.point, Quaternion.LookRotation(raycastHit.normal));

                        t.transform.parent = ((PPRHD_Entity_Health) health).Graphics.transform;
                    }
                }
                
                foreach (var effect in effects)
                {
                    PPRHD_VFX_tools.SpawnParticles(effect, raycastHit, DecalAndParticleScale);
                }
            }
        }
    }
}
