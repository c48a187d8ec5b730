/*
 * Melee hitbox driven by trigger contacts: it damages or launches what it touches and tosses loose
 * physics props upward. OnTriggerEnter first skips the object held by the grab singleton and
 * anything a Default-layer linecast from the player shows to be blocked. It then handles a health
 * component on the target, then a rigidbody. Each health and each rigidbody is hit only once until
 * the component is disabled, which empties both hit lists. With MakeEnemyFallOnContact set,
 * throwable AI enemies are knocked into a Fall state instead of taking normal damage, and
 * non-throwable ones shove the player back.
 */
using System.Collections.Generic;
using AI.Agents;
using DALDELOR.Scripts;
using Sigtrap.Relays;
using UnityEngine;
using Zenject;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;

public class PPRHD_wpn_melee_collider : MonoBehaviour
{
    [Inject] private IAbilities _abilities;
    [Inject] protected GameSounds _sounds;

    protected PPRHD_player_locomotion_rb player;

    /// <summary>
    /// Health components already hit while enabled; a repeat overlap with one of them returns
    /// before any further handling.
    /// </summary>
    protected List<PPRHD_Health_Base> already_punched = new List<PPRHD_Health_Base>();
    /// <summary>
    /// Rigidbodies already tossed; kinematic bodies are never added because they return first.
    /// </summary>
    protected List<Rigidbody> already_punched_rbs = new List<Rigidbody>();
    /// <summary>
    /// Dispatched before damage is applied, judged from current health minus damageAmount.
    /// </summary>
    public Relay<GameObject> OnKilledAnything = new Relay<GameObject>();
    public Relay<GameObject> OnDamagedAnything = new Relay<GameObject>();

    public float damageAmount;
    /// <summary>
    /// Used as an impulse on AI agents and as a velocity change on props; torque gets 1.5 times
    /// this.
    /// </summary>
    public float forceAmount;
    public bool MakeEnemyFallOnContact;
    public bool ThrowUpPhysObjs;

    public Collider myCollider;

    protected virtual void Start()
    {
        // Cached once; later hits use it for the linecast origin, the slide timer and any
        // pushback.
        player = ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        PPRHD_GrabIt grab = ToolsEngine.Singleton<PPRHD_GrabIt>.Instance;
        // Ignores the collider of the object currently held, matched by the grabbable found in its
        // parents.
        if (grab != null && grab.IsGrabbing && grab.CurrentGrabbable != null && other.GetComponentInParent<PPRHD_Grabbable>() == grab.CurrentGrabbable)
        {
            return;
        }

        Vector3 contact = other.ClosestPoint(transform.position);
        // Direction from the contact point toward this hitbox, used only to orient hit particles.
        Vector3 punchDirection = PPRHD_static_tools.GetDirectionAtoB(contact, transform.position, true);

        // Line-of-sight test from the player to the target's bounds centre; a hit on some other
        // body means something is in the way, while IsSameBody lets another collider of the same
        // rigidbody count as clear.
        RaycastHit hit = EasyRaycastVisualizer3D.Linecast(player.transform.position, other.bounds.center, LayerMask.GetMask("Default"));
        if (hit.collider && !IsSameBody(hit.collider, other))
        {
            return;
        }

        // Check for hitting enemies
        if (other.GetComponentInParent<PPRHD_Health_Base>())
        {
            PPRHD_Health_Base enemyHealth = other.GetComponentInParent<PPRHD_Health_Base>();
            // This return leaves the whole method, so the rigidbody handling below is skipped too.
            if (already_punched.Contains(enemyHealth)) return;

            already_punched.Add(enemyHealth);
            player.RestartSlidingTimer();

            OnDamagedAnything?.Dispatch(enemyHealth.gameObject);

            Debug.Log("DAMAGES");
            Debug.Log(other.name);

            // For example health 10 and damageAmount 10 gives 0, so the kill event fires; this
            // check runs in either mode.
            if (enemyHealth.HealthAmount - damageAmount <= 0)
                OnKilledAnything?.Dispatch(enemyHealth.gameObject);

            // In slide mode the normal damage is skipped; throwable enemies may still take the
            // upgrade damage below.
            if (!MakeEnemyFallOnContact)
                enemyHealth.Damage(new PPRHD_Damage(damageAmount));

            if (enemyHealth is PPRHD_AI_Health)
            {
                PPRHD_Damage tempDamage;
                IAgent agent = enemyHealth.GetComponent<AI.Agents.IAgent>();
                if (enemyHealth is PPRHD_AI_Health)
                {
                    PPRHD_AI_Health aiHealth = (PPRHD_AI_Health)enemyHealth;
                    // The enemy hurts the player back, ignoring invulnerability frames, and alerts
                    // sensors within 10 units of the player.
                    if (aiHealth.slideOppositeDamage > 0)
                    {
                        tempDamage = new PPRHD_Damage(aiHealth.slideOppositeDamage);
                        tempDamage.IgnoreInvFrames = true;
                        player.Health.Damage(tempDamage);
                        MELDEVO_AI_Sensor.NotifyNearbySensors(player.transform.position, 10, Vector3.zero);
                    }
                }

                if (MakeEnemyFallOnContact)
                {

                    if (agent.Health.trowableOnSlide)
                    {
                        // Upgrade damage is 4 per level, so level 3 deals 12. Both velocities are
                        // saved and restored so the damage call leaves the body's motion as it
                        // was.
                        if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Player_Slide_Damage_Upgrade)> 0)
                        {
                            Vector3 vel = enemyHealth.rb.linearVelocity;
                            Vector3 agv = enemyHealth.rb.angularVelocity;
                            float baseDamage = 4f;
                            enemyHealth.Damage(new PPRHD_Damage(baseDamage * Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Player_Slide_Damage_Upgrade), player.PlayerCamera.transform.position, Vector3.up, 0f, player.gameObject, null, false, PPRHD_damage_type.PlayerJumpOn));

                            if (enemyHealth != null)
                            {
                                enemyHealth.rb.linearVelocity = vel;
                                enemyHealth.rb.angularVelocity = agv;
                            }
                        }


                        ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1);
                        PlayTossSound();

                        agent.Health.OnThrownInAir?.Dispatch();

                        ToolsEngine.Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.SlidingUnderEnemy, false, 1);

                        // Enters Fall, lifts the enemy one unit and zeroes its velocity, then
                        // launches it: with forceAmount 10 that is an upward impulse of 10 and a
                        // torque of 15 about its right axis.
                        agent.RunState(PPRHD_AI_State.Fall, "");
                        agent.Transform.position += Vector3.up;
                        agent.Rigidbody.linearVelocity = Vector3.zero;

                        agent.Rigidbody.AddForce(Vector3.up * forceAmount, ForceMode.Impulse);
                        agent.Rigidbody.AddTorque(enemyHealth.rb.transform.right * forceAmount * 1.5f, ForceMode.Impulse);

                        // Each toss advances the Pencil_Bomb cooldown by 0.1.
                        _abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(0.1f);
                    }
                    else
                    {
                        ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1);
                    }


                }

            }

            if (enemyHealth is PPRHD_Entity_Health)
            {
                if (enemyHealth is PPRHD_AI_Health)
                { 
                    // Non-throwable AI always returns here, in either mode, so it gets no hit
                    // particles and no rigidbody toss.
                    if (!((PPRHD_AI_Health)enemyHealth).trowableOnSlide)
                    {
                        PPRHD_AI_Health aiHealth = (PPRHD_AI_Health)enemyHealth;
                        if (aiHealth.slideOppositeForce > 0)
                        {
                            player.CustomCrouch(false);
                            player.EnableDisableSlide(false);
                            // Pushes the player back and up; with forward (0,0,1) the direction is
                            // about (0, 0.707, -0.707) times slideOppositeForce.
                            player.AddForceToPlayerNoControl(
                                (player.Orientation.forward * -1 + Vector3.up).normalized * aiHealth.slideOppositeForce,
                                ForceMode.Impulse, aiHealth.slideOppositeForceTime
                            );
                            MELDEVO_AI_Sensor.NotifyNearbySensors(player.transform.position, 10);
                            _sounds.PlayOneShot(Sfx.PLAYER_JUMP_IMPACT);
                        }
                        return;
                    }
                }

                var hitMat = ((PPRHD_Entity_Health)enemyHealth).MyHitMaterial;
                // Only Paper and Flesh spawn particles; any other material spawns none.
                switch (hitMat)
                {
                    case PPRHD_Entity_Health.PPRHD_hit_material.Paper:
                        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesPaperHit, contact, punchDirection);
                        break;
                    case PPRHD_Entity_Health.PPRHD_hit_material.Flesh:
                        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHit, contact, punchDirection);
                        break;                        
                }
            }
        }

        // Check for hitting rigidbodies
        if (other.GetComponentInParent<Rigidbody>())
        {
            Rigidbody rb = other.GetComponentInParent<Rigidbody>();
            if (already_punched_rbs.Contains(rb) || rb.isKinematic) return;

            player.RestartSlidingTimer();

            already_punched_rbs.Add(rb);

            // Only props on these two layers are tossed; other non-kinematic bodies are still
            // recorded and restart the slide timer but stay in place.
            if (other.gameObject.layer == LayerMask.NameToLayer("PPRHD_Dynamic") || other.gameObject.layer == LayerMask.NameToLayer("PPRHD_Explosives"))
            {
                ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1);
                PlayTossSound();

                // Raised two units and stopped first, so the VelocityChange launch is the same
                // whatever the prop's mass.
                other.GetComponentInParent<Rigidbody>().position += Vector3.up * 2;
                other.GetComponentInParent<Rigidbody>().linearVelocity = Vector3.zero;

                other.GetComponentInParent<Rigidbody>().AddForce(Vector3.up * forceAmount, ForceMode.VelocityChange);
                other.GetComponentInParent<Rigidbody>().AddTorque(other.transform.right * forceAmount * 1.5f, ForceMode.VelocityChange);
            }
        }
    }

    private static void PlayTossSound()
    {
        // A static method cannot reach the injected _sounds, so it plays through the GameSounds
        // instance instead.
        GameSounds.Instance.PlayOneShot("event:/SFX/Player/Dash", default, true);
    }
    /// <summary>
    /// True for the same collider, or for two colliders attached to the same rigidbody; a target
    /// with no rigidbody matches only itself.
    /// </summary>
    private static bool IsSameBody(Collider hit, Collider target)
    {
        if (hit == target) return true;
        Rigidbody rb = target.attachedRigidbody;
        return rb && hit.attachedRigidbody == rb;
    }

    protected virtual void OnDisable()
    {
        // Fresh lists mean every enemy and prop can be hit again once the hitbox is re-enabled.
        already_punched = new List<PPRHD_Health_Base>();
        already_punched_rbs = new List<Rigidbody>();
    }


}
