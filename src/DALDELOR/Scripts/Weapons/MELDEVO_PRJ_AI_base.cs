/*
 * Projectile used by AI with optional timed self-destruction, an optional area hit on the player
 * at that moment, and an optional push on the player when hit. Start registers the timer, PrjAIDie
 * runs the same death effects on request, and OnDestroy cancels the timer so it cannot fire on a
 * destroyed object. Damage on hit goes through the base class unless dealDamgaeOnHit is off.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityTimer;

namespace DALDELOR.Scripts.Weapons
{
    public class MELDEVO_PRJ_AI_base : PPRHD_PRJ_base
    {
        [Header("AI PRJ")]

        public bool autoDestroy;
        public bool dealDamgaeOnHit = true;
        public float timeToAutoDestroy = 10f;
        public bool dealDamageOnCollision;

        [FMODUnity.EventRef] public string onAutoDestroyedSound;

        private Timer _autoDestroyTimer;

        public GameObject customVfxOnDeath;
        public float customVFXScale = 1f;
        public bool dieOnBeingKicked;
        public float OppositeForce;
        public float OppositeForceTime = 0.5f;

        
        protected override void Start()
        {
            base.Start();
            if(autoDestroy) 
            {
                // UnityTimer: fires once after timeToAutoDestroy seconds, with no update callback,
                // not looping, in game time, and is tied to this component.
                _autoDestroyTimer = Timer.Register(timeToAutoDestroy, () =>
                {

                    // Death smoke falls back to the shared smoke puff when no custom effect is
                    // set, and the spawned object's scale is multiplied by customVFXScale once
                    // more here.
                    PPRHD_VFX_tools.SpawnParticles(customVfxOnDeath != null ? customVfxOnDeath : PPRHD_VFX_tools.Data.SmokePuff, transform.position,Vector3.up,customVFXScale).transform.localScale *= customVFXScale;
                    GameSounds.Instance.PlayOneShot(onAutoDestroyedSound, transform.position);
                    ProjectileDie();
                    
                    
                    
                    if (dealAOEDamageOnDeath && IgnoresPlayer == false)
                    {

                        // The player takes area damage only if a sphere of AOERadius at the
                        // projectile's position touches the MELDEVO_Player layer.
                        if (Physics.CheckSphere(transform.position, AOERadius,LayerMask.GetMask("MELDEVO_Player")))
                        {
                            PPRHD_Damage damage = new PPRHD_Damage(damageAmount, transform.position,
                                PPRHD_static_tools.DirectionTo(this, Player), 0f, this.owner, Player.Health.MyColliders[0]);
                            Player.Health.Damage(damage);
                        }
                    }

                },null,false, false,this);
            }
        }

        protected override void OnHitHealth(PPRHD_Health_Base meldevoHealthBase,PPRHD_Damage damage)
        {
            // With dealDamgaeOnHit off, the base class is skipped and nothing from this hit is
            // applied.
            if (!dealDamgaeOnHit) return;
            // Hits on the player's object have their hit force zeroed, so only OppositeForce below
            // can push the player.
            if (hitObject == PPRHD_player_locomotion_rb.Instance.gameObject)
                damage.HitForce = 0f;
            
            base.OnHitHealth(meldevoHealthBase,damage);
            
            // The push is applied only to the player's health, only when OppositeForce is
            // positive, and only while the player is truly grounded and not sliding or dashing.
            if(meldevoHealthBase == PPRHD_player_locomotion_rb.Instance.Health && OppositeForce > 0f)
                if (!PPRHD_player_locomotion_rb.Instance.IsSliding && !PPRHD_player_locomotion_rb.Instance.IsDashing && PPRHD_player_locomotion_rb.Instance.IsRealGrounded)
                    PPRHD_player_locomotion_rb.Instance.AddForceToPlayerNoControl(
                        PPRHD_player_locomotion_rb.Instance.OppositeForceDirection(transform.position) * OppositeForce, 
                        ForceMode.Impulse, OppositeForceTime);
        }
        protected override void OnCollided(Collider other, Vector3 point, Vector3 normal)
        {
            base.OnCollided(other, point, normal);
        }

        

        /// <summary>
        /// Same effects, sound and death as the timer path, but without the area damage check.
        /// </summary>
        public void PrjAIDie()
        {
            PPRHD_VFX_tools.SpawnParticles(customVfxOnDeath != null ? customVfxOnDeath : PPRHD_VFX_tools.Data.SmokePuff, transform.position,Vector3.up,customVFXScale).transform.localScale *= customVFXScale;
            GameSounds.Instance.PlayOneShot(onAutoDestroyedSound, transform.position);
            ProjectileDie();
        }
        
        protected override void OnDestroy()
        {
            _autoDestroyTimer?.Cancel();
            base.OnDestroy();
        }
    }
}
