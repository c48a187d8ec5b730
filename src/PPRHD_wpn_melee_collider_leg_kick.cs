/*
 * Handles the leg kick's trigger collider. Each collider touched during a swing is processed once
 * in OnTriggerEnter, which applies enemy damage, combo and cooldown rewards, and then the player's
 * reactions: stopping, a hop, slow motion, recoil. Non-kinematic rigidbodies are launched by
 * KickRB. For light bodies, PathKick tweens them with DOTween, either toward the target nearest
 * the screen centre or toward the first wall along the kick direction; otherwise JustKick sets a
 * plain velocity. During a tween, per-frame sweeps stop the body at walls or targets, damage what
 * is around the impact, and can pass the kick on: DispatchKickedPropHit calls
 * PropagateKickToTarget, which re-enters OnTriggerEnter under three fields that are set beforehand
 * and cleared in a finally block. BeginKick and OnDisable call ResetKickState, which clears the
 * per-swing hit lists and counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Sigtrap.Relays;
using Characters;
using Progress;
using Zenject;
using AI.Agents;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Extensions;
using DALDELOR.Scripts.Weapons;

/// <summary>
/// player, myCollider, damageAmount, _sounds, already_punched and already_punched_rbs are inherited
/// members used throughout this class.
/// </summary>
public class PPRHD_wpn_melee_collider_leg_kick : PPRHD_wpn_melee_collider
{
    /// <summary>
    /// Static, so listeners receive prop hits from every kick collider instance; raised only when
    /// the flying body is itself a kickable prop.
    /// </summary>
    public static readonly Relay<PPRHD_KickedPropHit> OnKickedPropHitTarget = new();

    /// <summary>
    /// Its CurrentCharacter selects the fourfold damage multiplier on grounded normal enemies.
    /// </summary>
    [Inject] IGameProfile _gameProfile;
    /// <summary>
    /// Receives Pencil_Bomb cooldown progress from enemy kicks and from kicked bodies reaching
    /// walls.
    /// </summary>
    [Inject] IAbilities _abilities;

    /// <summary>
    /// Base melee damage for kicked enemies. On a grounded kickableIfNormal enemy it is scaled: 10
    /// × 4 for character Hp1 = 40, before the overworlder and buff multipliers.
    /// </summary>
    private readonly float _damageOnWallHit = 10;
    /// <summary>
    /// Per-swing budget for health targets. OnTriggerEnter stops processing them once hitCount
    /// reaches it, except during propagated kicks; a grounded kickable enemy adds 4 and uses it up
    /// at once.
    /// </summary>
    private readonly int maxHitCount = 3;
    bool CanJumpOnHit = true;

    /// <summary>
    /// Colliders already handled this swing, checked before anything else. A collider is processed
    /// at most once until ResetKickState, and PropagateKickToTarget cannot re-enter a collider that
    /// was already hit.
    /// </summary>
    readonly List<Collider> alreadyPunched = new List<Collider>();

    /// <summary>
    /// Overrides the kick direction during a propagated kick dispatch. Consumed immediately.
    /// </summary>
    Vector3? _propagatedKickDir;

    /// <summary>
    /// True while dispatching a self-kick from a prop hit. Blocks further propagation.
    /// </summary>
    bool _isPropagatedKick;

    /// <summary>
    /// The body that delivered a propagated kick — ignored by the path sweeps, wall detection
    /// and surrounding damage so the chain cannot re-target it.
    /// </summary>
    Rigidbody _propagatedKickIgnore;

    /// <summary>
    /// Used by the surrounding-damage overlap and the swing-start capsule scan; set in Start, and
    /// again in ScanOverlapsAlreadyInside if it is still empty.
    /// </summary>
    private LayerMask KickCheck;
    PPRHD_leg_kick_ability _legKickAbility;
    /// <summary>
    /// Weighted hit count for the current swing, compared against maxHitCount and zeroed by
    /// ResetKickState.
    /// </summary>
    protected int hitCount = 0;

    /// <summary>
    /// Runs base.Start first, then builds the KickCheck mask that DealDamageSurroundingsOnCollision
    /// depends on.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        _legKickAbility = GetComponentInParent<PPRHD_leg_kick_ability>();
        KickCheck = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_AI", "PPRHD_Explosives", "PPRHD_Projectiles");
    }

    /// <summary>
    /// Entered from Unity's trigger callback, from ScanOverlapsAlreadyInside at swing start, and
    /// recursively from PropagateKickToTarget. Flags start permissive and are narrowed by what was
    /// hit; a propagated call returns before the player-reaction section at the end.
    /// </summary>
    protected void OnTriggerEnter(Collider other)
    {
        if (alreadyPunched.Contains(other)) return;

        // Recorded before processing, so a propagated kick that reaches this collider again during
        // the same swing returns immediately.
        alreadyPunched.Add(other);

        // kicked gates the player reactions at the end; the other flags are defaults that target
        // settings below may turn off.
        bool kicked = false;
        bool CanJumpOnHit = true;
        bool CanTimeSlowDown = true;
        bool canStopDashOnHit = true;
        bool pauseBeforeSlomo = true;

        // slowMoTimeOnHit is replaced by the target's own value when a health target is hit;
        // pauseDuration delays the slow-motion start.
        float slowMoTimeOnHit = 0.2f;
        float pauseDuration = 0.2f;

        // x is the recoil impulse on the player and y its no-control time; x of zero means no
        // recoil unless realsquid is set.
        Vector2 kickOppositeForceParams = new Vector2(0, 0);
        // Set by KickRB when the kicked body's path ended within 5 units of a wall; it also
        // triggers the recoil at the end, with the default force.
        bool realsquid = false;

        // Components flagged dieOnBeingKicked die via PrjAIDie first; the rest of the method still
        // runs on the same collider.
        if (other.GetComponent<MELDEVO_PRJ_AI_base>() && other.GetComponent<MELDEVO_PRJ_AI_base>().dieOnBeingKicked)
        {
            other.GetComponent<MELDEVO_PRJ_AI_base>().PrjAIDie();
        }

        // child kick (like chains)
        if (other.GetComponentInParent<MELDEVO_RbKickParams>())
        {
            // The params component may sit on a parent, and its own Rigidbody is kicked rather
            // than the child's. PlayerIsStaticWhenKickThisObject disables the hop and slow motion;
            // CancelKick still counts as kicked, so the player stops, but no force is applied.
            MELDEVO_RbKickParams MELDEVO_RbKickParams = other.GetComponentInParent<MELDEVO_RbKickParams>();

            if (MELDEVO_RbKickParams.PlayerIsStaticWhenKickThisObject)
            {
                Rigidbody rb = MELDEVO_RbKickParams.GetComponent<Rigidbody>();

                CanJumpOnHit = false;
                CanTimeSlowDown = false;
                canStopDashOnHit = true;

                kicked = true;

                if (!MELDEVO_RbKickParams.CancelKick)
                    KickRB(rb, other, out realsquid);
            }
        }

        // Objects marked useAsTargetForKickableObjects only get their OnKicked relay and
        // UnityEvent fired here; no force or damage comes from this block.
        if (other.GetComponentInParent<MELDEVO_Rigidbody>())
        {
            MELDEVO_Rigidbody prb = other.GetComponentInParent<MELDEVO_Rigidbody>();
            if (prb.useAsTargetForKickableObjects)
            {
                prb.OnKicked?.Dispatch();
                prb.OnKickedUE?.Invoke();
            }
        }

        // The rigidbody-only branch below runs only when no PPRHD_Health_Base exists in the
        // collider's parents, so health targets take priority.
        if (other.GetComponentInParent<PPRHD_Health_Base>())
        {
            PPRHD_Health_Base health_base = other.GetComponentInParent<PPRHD_Health_Base>();

            PPRHD_AI_Health PPRHD_AI_Health = health_base as PPRHD_AI_Health;

            // A corpse ends the call outright: no launch, no shake and no player reaction.
            if (health_base is PPRHD_Corpse)
            {
                return;
            }

            // A prop carrying a live target propagates the kick — that is not an enemy hit,
            // so the three-hits budget must not cap it.
            if (!_isPropagatedKick && hitCount >= maxHitCount) return;

            // Several colliders of one body resolve to the same health component, so only the
            // first of them is processed.
            if (already_punched.Contains(health_base)) return;

            // Target settings override the reaction flags: noTimeSlowdown, stopDashingAfterHit,
            // noJumpAfterHit and its own slow-motion time.
            CanTimeSlowDown = !health_base.noTimeSlowdown;
            canStopDashOnHit = health_base.stopDashingAfterHit;
            CanJumpOnHit = !health_base.noJumpAfterHit;
            slowMoTimeOnHit = health_base.slowMoTimeOnHit;

            // Non-AI health targets go through the check below to be recorded and counted here; AI
            // targets are recorded and counted in the state branches further down.
            if (PPRHD_AI_Health == false)
            {
                if (!(health_base is PPRHD_Destructible) || !(health_base is PPRHD_TimedExplosive))
                {
                    already_punched.Add(health_base);
                    hitCount++;
                }
            }

            Vector3 hitDir = PPRHD_static_tools.GetDirectionAtoB(player.transform.position, other.transform.position);
            float dmg = damageAmount;

            if (health_base is PPRHD_Entity_Health)
            {
                // A positive PushPlayerBackForceOnMelee shoves the player from the target toward
                // themselves, tilted by 0.5 upward, scaled by that force and without control for
                // PushPlayerBackControlDisableTime; the normal hop is cancelled.
                if (((PPRHD_Entity_Health)health_base).PushPlayerBackForceOnMelee > 0)
                {
                    CanJumpOnHit = false;

                    var health = ((PPRHD_Entity_Health)health_base);

                    var dir = PPRHD_static_tools.GetDirectionAtoB(other.transform.position, player.transform.position);
                    dir += Vector3.up * 0.5f;

                    // A grounded player first gets a manual jump, so the push-back impulse starts
                    // from the air.
                    if (Singleton<PPRHD_player_locomotion_rb>.Instance.IsRealGrounded)
                        Singleton<PPRHD_player_locomotion_rb>.Instance.ManualJump(1, 0);

                    player.AddForceToPlayerNoControl(dir * health.PushPlayerBackForceOnMelee, ForceMode.Impulse, health.PushPlayerBackControlDisableTime);
                }
            }

            if (PPRHD_AI_Health != null)
            {
                // Alerts AI sensors within 20 units of the player, with an upward direction
                // argument.
                MELDEVO_AI_Sensor.NotifyNearbySensors(player.transform.position, 20, Vector3.up);

                // Bonus damage is 5 per upgrade level, e.g. level 3 gives 15, applied as
                // PlayerJumpOn damage before the kick logic.
                if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Player_Kick_Damage_Upgrade) > 0)
                {
                    float dmgx = 5f;
                    PPRHD_AI_Health.Damage(new PPRHD_Damage(dmgx * Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Player_Kick_Damage_Upgrade), base.transform.position, player.PlayerCamera.Forward, 10f, player.gameObject, null, false, PPRHD_damage_type.PlayerJumpOn));
                }

                // Enemies with kickOppositeDamage hurt the player back, ignoring invincibility
                // frames.
                if (PPRHD_AI_Health.kickOppositeDamage > 0)
                {
                    PPRHD_Damage dmgp = new PPRHD_Damage(PPRHD_AI_Health.kickOppositeDamage);
                    dmgp.IgnoreInvFrames = true;

                    player.Health.Damage(dmgp);
                }

                // Rewards are given only when the enemy is kickable in its current state: combo
                // Kick and 0.25 cooldown progress, plus combo AirKick and another 1 when the enemy
                // is airborne, for 1.25 in total.
                if ((PPRHD_AI_Health.kickableIfFall && PPRHD_AI_Health.Agent.CurrentState == PPRHD_AI_State.Fall) || PPRHD_AI_Health.kickableIfNormal)
                {
                    Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.Kick);
                    _abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(0.25f);

                    if (!PPRHD_AI_Health.Agent.IsGrounded)
                    {
                        Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.AirKick);
                        _abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(1);
                    }
                }

                // A falling enemy that is kickableIfFall takes 10 damage; if it is grounded,
                // hitCount also rises by 4, so the budget is spent. A falling enemy that is not
                // kickableIfFall only gets freeze frame and shake.
                if (PPRHD_AI_Health.Agent.CurrentState == PPRHD_AI_State.Fall)
                {
                    if (PPRHD_AI_Health.kickableIfFall)
                    {
                        if (PPRHD_AI_Health.Agent.IsGrounded)
                        {
                            // Occasional screen blood, drawn when RandomUtil.GetChance(10)
                            // succeeds.
                            if (Assets.Scripts.Utils.RandomUtil.GetChance(10))
                                Singleton<PPRHD_player_feedback>.Instance.DrawBloodOnScreen(1);

                            PPRHD_AI_Health.MeleeDamage(_damageOnWallHit);

                            already_punched.Add(PPRHD_AI_Health);
                            // Adding 4 exceeds maxHitCount (3), so no further non-propagated
                            // health target is processed this swing.
                            hitCount += 4;
                        }
                        else
                        {
                            already_punched.Add(PPRHD_AI_Health);
                            
                            if (PPRHD_AI_Health.Agent.CurrentState == PPRHD_AI_State.Fall)
                            {
                                hitCount += 1;
                                PPRHD_AI_Health.MeleeDamage(_damageOnWallHit);
                            }
                            else
                            {
                                hitCount += 1;
                            }
                        }
                    }
                    else
                    {
                        Singleton<PPRHD_player_feedback>.Instance.freeze_frame(0.2f);
                        Singleton<PPRHD_player_feedback>.Instance.ShakeMid(2f);

                        // pauseBeforeSlomo also gates the launch below, so clearing it keeps this
                        // enemy's rigidbody from being kicked.
                        pauseBeforeSlomo = false;
                    }
                }
                else if (PPRHD_AI_Health.kickableIfNormal)
                {
                    // A grounded normal enemy takes scaled damage. For example, Hp1 with an
                    // OverworlderDamageMp of 1.5 and a buff multiplier of 2 gives 10 × 4 × 1.5 × 2
                    // = 120.
                    if (PPRHD_AI_Health.Agent.IsGrounded)
                    {
                        if (Assets.Scripts.Utils.RandomUtil.GetChance(10))
                            Singleton<PPRHD_player_feedback>.Instance.DrawBloodOnScreen(1);

                        var dmgMultipler = 1f;
                        if (_gameProfile.CurrentCharacter == CharacterType.Hp1)
                            dmgMultipler *= 4;
                    
                        if (PPRHD_Game.OverworlderHealDamageActive)
                            dmgMultipler *= PPRHD_Game.OverworlderDamageMp;
                    
                        dmgMultipler *= Gameplay.PlayerBuffs.DamageMultiplier;

                        PPRHD_AI_Health.MeleeDamage(_damageOnWallHit * dmgMultipler);

                        already_punched.Add(PPRHD_AI_Health);
                        hitCount += 4;
                    }
                    else
                    {
                        // An airborne normal enemy is recorded and counts one hit, but takes no
                        // melee damage in this branch.
                        already_punched.Add(PPRHD_AI_Health);
                        if (PPRHD_AI_Health.Agent.CurrentState == PPRHD_AI_State.Fall)
                        {
                            hitCount += 1;
                        }
                        else
                        {
                            hitCount += 1;
                        }
                    }
                }
                else // not kickable at all
                {
                    // A blocked kick plays the blocked sound and shakes the camera. It takes the
                    // enemy's kickOppositeForce and kickOppositeForceTime for the recoil and
                    // prevents the launch.
                    GameSounds.Instance.PlayOneShot("event:/SFX/Enemies/KickBlocked", transform.position);

                    Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1f);
                    kickOppositeForceParams = new Vector2(PPRHD_AI_Health.kickOppositeForce, PPRHD_AI_Health.kickOppositeForceTime);

                    pauseBeforeSlomo = false;
                }

                // Every non-corpse AI hit, in any state, takes 1 point of PlayerLegKickImpact at
                // the collider point nearest the player and fires the melee and thrown relays. It
                // relies on an IAgent being on the same object.
                IAgent agent = PPRHD_AI_Health.GetComponent<IAgent>();

                PPRHD_AI_Health.Damage(new PPRHD_Damage(1, other.ClosestPoint(player.transform.position), Vector3.up, 0, player.gameObject, other, false, PPRHD_damage_type.PlayerLegKickImpact));
                agent.Health.OnHitByMelee?.Dispatch();
                agent.Health.OnThrownInAir?.Dispatch();

                // OVERWORLDER: kick general damage
                if (PPRHD_Game.OverworlderHealDamageActive)
                {
                    if (!((PPRHD_AI_Health.kickableIfFall && PPRHD_AI_Health.Agent.CurrentState == PPRHD_AI_State.Fall) || PPRHD_AI_Health.kickableIfNormal)) // if enemy is not fall and not normal, do additional effects
                    {
                        // Enemies that are not kickable in their current state also give recoil
                        // and are put into Pain, unless they are already in it.
                        kickOppositeForceParams = new Vector2(PPRHD_AI_Health.kickOppositeForce, PPRHD_AI_Health.kickOppositeForceTime);
                        if (PPRHD_AI_Health.Agent.CurrentState != PPRHD_AI_State.Pain)
                            PPRHD_AI_Health.Agent.RunState(PPRHD_AI_State.Pain);
                    }

                    // Extra overworlder damage ignores invincibility frames.
                    var kickDamage = new PPRHD_Damage(PPRHD_Game.OverworlderKickDamage, other.ClosestPoint(player.transform.position), Vector3.up, 0,
                        player.gameObject, other, false, PPRHD_damage_type.PlayerLegKickImpact);
                    kickDamage.IgnoreInvFrames = true;

                    PPRHD_AI_Health.Damage(kickDamage);

                    Singleton<PPRHD_player_feedback>.Instance.freeze_frame(0.1f);
                    Singleton<PPRHD_player_feedback>.Instance.ContShakeStart(10, 0.5f);
                    Singleton<PPRHD_player_feedback>.Instance.ShakeMid(2f);

                    // Restores OverworlderKickBloodRestorePercent of the maximum blood; with a max
                    // of 100 and 0.2 that adds 20.
                    Singleton<PPRHD_player_inventory>.Instance.AddResourceAmount(PPRHD_ResourceType.blood, Singleton<PPRHD_player_inventory>.Instance.GetMaxResourceAmount(PPRHD_ResourceType.blood) * PPRHD_Game.OverworlderKickBloodRestorePercent);
                }
            }

            // Destructibles also get their own melee-hit callback.
            if (health_base is PPRHD_Destructible)
            {
                health_base.GetComponent<PPRHD_Destructible>().OnHitByMelee();
            }

            // Any health target that gets this far counts as kicked, including blocked enemies, so
            // the player reactions below still run.
            kicked = true;

            // Diagnostic log for enemies reached through a propagated kick.
            if (_isPropagatedKick && PPRHD_AI_Health != null)
            {
                Debug.Log($"[PROPKICK enemy] {PPRHD_AI_Health.name} hp={PPRHD_AI_Health.HealthAmount} state={PPRHD_AI_Health.Agent.CurrentState} grnd={PPRHD_AI_Health.Agent.IsGrounded} kickRB={pauseBeforeSlomo} hasRb={health_base.rb != null} kin={health_base.rb != null && health_base.rb.isKinematic}");
            }

            // Only dynamic bodies are launched, and only while pauseBeforeSlomo is still true;
            // blocked enemies and falling enemies that are not kickableIfFall stay put.
            if (health_base.rb != null && !health_base.rb.isKinematic && pauseBeforeSlomo)
                KickRB(health_base.rb, other, out realsquid);
        }
        else if (other.GetComponent<Rigidbody>() && !other.transform.CompareTag("geo") && other.transform.gameObject.layer != LayerMask.NameToLayer("PPRHD_Projectiles"))
        {
            Rigidbody rb = other.GetComponent<Rigidbody>();

            // Per-rigidbody dedupe. Kinematic bodies return here, so there is no shake or reaction
            // at all.
            if (already_punched_rbs.Contains(rb) || rb.isKinematic)
            {
                return;
            }

            already_punched_rbs.Add(rb);

            // kicked may already be true from the chain-params branch, and then no second force is
            // applied to this body.
            if (!kicked)
            {
                kicked = true;
                KickRB(rb, other, out realsquid);
            }
        }

        // A heavy equipped weapon always suppresses the hop.
        if (Singleton<PPRHD_player_weapon_manager>.Instance.EquippedWeapon != null && Singleton<PPRHD_player_weapon_manager>.Instance.EquippedWeapon.WeaponIsHeavy)
            CanJumpOnHit = false;

        // A propagated kick is the second (and deeper) sweep of a prop chain. It must not
        // take control of the player (Stop / ManualJump / time dilation) nor flip the combo
        // HUD. The recursion would otherwise fire these on every prop in the chain.
        if (_isPropagatedKick)
            return;

        // kicked is false only if nothing above handled the collider, which gives just a small
        // shake.
        if (kicked)
        {
            if (canStopDashOnHit)
            {
                // Stops movement and any dash, unless the target cleared stopDashingAfterHit.
                player.Stop();
                player.ManualStopDash();
            }

            if (CanJumpOnHit)
            {
                player.ManualJump(1, 0);
            }

            // Slow motion starts after pauseDuration (0.2 s) of game time and lasts
            // slowMoTimeOnHit.
            if (CanTimeSlowDown)
                UnityTimer.Timer.Register(pauseDuration, () =>
                {
                    Singleton<PPRHD_player_feedback>.Instance.slowdown_time(slowMoTimeOnHit, 0.5f);

                }, useRealTime: false);

            Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1f);

            // Recoil pushes the player back and up. Facing +z, the direction normalises to about
            // (0, 0.71, -0.71), times 25 by default or times kickOppositeForce when one was set.
            if ((kickOppositeForceParams.x > 0 || realsquid))
            {
                float forcePower = 25;

                if (kickOppositeForceParams.x > 0)
                {
                    forcePower = kickOppositeForceParams.x;
                }

                player.Stop();
                player.AddForceToPlayerNoControl((player.Orientation.forward * -1 + Vector3.up * 1).normalized * forcePower, ForceMode.Impulse, kickOppositeForceParams.y);

                // Alerts AI sensors within 10 units.
                MELDEVO_AI_Sensor.NotifyNearbySensors(player.transform.position, 10);

                _sounds.PlayOneShot(Sfx.SFX_Enemies_EnemyLegKickImpact);
            }
        }
        else
        {
            Singleton<PPRHD_player_feedback>.Instance.ShakeSmall();
        }
    }

    /// <summary>
    /// Picks layer masks and a direction, tries PathKick, and falls back to JustKick when no path
    /// was started. nearWall reports PathKick's short path to a close wall.
    /// </summary>
    private void KickRB(Rigidbody rb, Collider collider, out bool nearWall)
    {
        nearWall = false;

        MELDEVO_RbKickParams MELDEVO_RbKickParams = rb.GetComponent<MELDEVO_RbKickParams>();

        bool noRotateForce = false;

        if (MELDEVO_RbKickParams)
        {
            noRotateForce = MELDEVO_RbKickParams.noRotateForce;
        }

        // Caps spin at 20 rad/s for the torques applied later.
        rb.maxAngularVelocity = 20;

        // layerMaskFirst selects homing targets; layerMaskWithGeo is used to find the wall in the
        // kick direction.
        LayerMask layerMaskFirst = LayerMask.GetMask("PPRHD_Explosives", "PPRHD_AI");
        LayerMask layerMaskWithGeo = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_AI", "PPRHD_Explosives", "PPRHD_SharpObjs", "PPRHD_Doors");

        PPRHD_Health_Base PPRHD_Health_Base_Comp = rb.GetComponentInParent<PPRHD_Health_Base>();

        PPRHD_AI_Health PPRHD_AI_Health = rb.GetComponentInParent<PPRHD_AI_Health>();
        PPRHD_CollisionChecker PPRHD_CollisionChecker = rb.GetComponent<PPRHD_CollisionChecker>();
        // Enemies that cannot be kicked into other AIs lose the AI layer from both masks.
        if (PPRHD_AI_Health && !PPRHD_AI_Health.CanBeKickedIntoOtherAis)
        {
            layerMaskFirst = LayerMask.GetMask("PPRHD_Explosives");
            layerMaskWithGeo = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Explosives", "PPRHD_SharpObjs", "PPRHD_Doors");
        }

        // Explosive-layer bodies, or enemies that can hit other AIs, get the AI layer back; this
        // second mask set has no PPRHD_SharpObjs.
        if (rb.gameObject.layer == LayerMask.NameToLayer("PPRHD_Explosives") || (PPRHD_AI_Health && PPRHD_AI_Health.CanBeKickedIntoOtherAis))
        {
            layerMaskFirst = LayerMask.GetMask("PPRHD_AI", "PPRHD_Explosives");
            layerMaskWithGeo = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Explosives", "PPRHD_AI", "PPRHD_Doors");
        } 

        // Camera forward by default. Looking down switches to a flat forward raised by 0.12, a
        // slope overrides both, and a propagated direction overrides everything.
        Vector3 direction = player.PlayerCamera.Forward;

        if (player.PlayerCamera.Forward.y < 0)
        {
            direction = player.Orientation.forward + Vector3.up * 0.12f;
        }
        
        if (player.OnSlope())
        {
            direction = player.GetSlopeMoveDirection();
        }

        if (_propagatedKickDir.HasValue)
        {
            direction = _propagatedKickDir.Value;
        }

        // Alerts AI sensors within 10 units of the player.
        MELDEVO_AI_Sensor.NotifyNearbySensors(player.transform.position, 10);

        // true means a tween was started or the avoiding agent was already kicked; false leaves
        // the body for JustKick.
        bool foundEndPoint = PathKick(rb, collider, layerMaskFirst, PPRHD_Health_Base_Comp, PPRHD_CollisionChecker, noRotateForce, direction, layerMaskWithGeo, out nearWall);

        if (_isPropagatedKick)
        {
            Debug.Log($"[PROPKICK kickrb] {rb.name} pathFound={foundEndPoint} nearWall={nearWall} dir={direction}");
        }

        if (foundEndPoint)
        {
            return;
        }

        JustKick(rb, noRotateForce, direction);
    }

    /// <summary>
    /// Sends a light rigidbody along a path: toward the target closest to the screen centre
    /// when one is in clear view, otherwise along <paramref name="direction"/> to the first
    /// geometry hit. A per-frame sweep stops it at walls on the way.
    /// </summary>
    private bool PathKick(Rigidbody rb, Collider collider, LayerMask layerMaskToCheckCoolObjs, PPRHD_Health_Base healthBase, PPRHD_CollisionChecker collisionChecker, bool noRotateForce, Vector3 direction, LayerMask layerMaskWithGeo, out bool nearWall)
    {
        // ignoreRb copies the field into a local so the tween and collision lambdas still see the
        // kicker after PropagateKickToTarget's finally clears the field.
        nearWall = false;
        bool flyingIsEnemy = healthBase is PPRHD_AI_Health;
        Rigidbody ignoreRb = _propagatedKickIgnore;
        // Sweeps run at rb.position + centerOffset: one unit up by default, or the offset to
        // CenterTransform when that is more than 0.1 units away.
        Vector3 centerOffset = Vector3.up;

        if (healthBase != null)
        {
            Vector3 centerDelta = healthBase.CenterTransform.position - rb.transform.position;
            if (centerDelta.sqrMagnitude > 0.01f)
                centerOffset = centerDelta;
        }

        // Homing is skipped for propagated kicks. The search reaches 100 units with an 8-unit
        // prefilter sphere and excludes the kicked collider.
        if (!_isPropagatedKick && FindClosestToScreenCenter(100f, 8f, layerMaskToCheckCoolObjs, layerMaskWithGeo, collider, out RaycastHit checkTarget))
        {
            var bounds = checkTarget.collider.bounds;
            // For an enemy flyer, the path ends where its centre meets the target's bounds centre,
            // but never below the bounds' bottom.
            Vector3 scanCenter = flyingIsEnemy ? centerOffset : Vector3.zero;
            Vector3 endPosTransform = bounds.center - scanCenter;

            if (endPosTransform.y < bounds.min.y)
            {
                endPosTransform.y = bounds.min.y;
            }

            // A zero point, which Unity reports for casts that start inside a collider, is
            // replaced by the bounds centre.
            if (checkTarget.point == Vector3.zero)
                checkTarget.point = bounds.center;

            // An explosive target closer than 5 units is not homed; false hands the body to
            // JustKick.
            if (checkTarget.collider.gameObject.layer == LayerMask.NameToLayer("PPRHD_Explosives") &&
                Vector3.Distance(rb.transform.position, endPosTransform) < 5)
            {
                return false;
            }

            // Requires a clear wall-layer line between the centres. Only bodies lighter than 5
            // home in; otherwise control falls through to the wall push.
            if (EasyRaycastVisualizer3D.Linecast(
                rb.transform.position + centerOffset,
                endPosTransform + centerOffset, LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Doors")).collider == null)
            {
                if (rb.mass < 5)
                {
                    // The targeted agent is told what is coming. If its DamageAvoidState avoids on
                    // the next check, the body is only kicked plainly, and returning true keeps
                    // KickRB from kicking again.
                    if (checkTarget.transform.TryGetComponent<IAgent>(out var lAgent))
                    {
                        lAgent.OnSomethingWasTargeted.Dispatch(rb.gameObject);

                        if (lAgent.GetState<AI.States.DamageAvoidState>()?.AvoidOnNextTriggerCheck??false)
                        {
                            JustKick(rb, noRotateForce, direction);

                            return true;
                        }
                    }

                    // Flags explosives as kicked by the player before they fly.
                    if (rb.TryGetComponent<PPRHD_Destructibe_Explosive>(out var explosive))
                    {
                        explosive.justKickedByPlayer = true;
                    }

                    // Arc apex is the midpoint raised 2 units.
                    var calcTopPath = Vector3.Lerp(rb.transform.position, endPosTransform, 0.5f) + Vector3.up * 2;

                    if (healthBase)
                    {
                        // One-shot surrounding damage when the body reports reaching a wall.
                        healthBase.RBKickedByPlayerReachedWall.AddOnce(hit => DealDamageSurroundingsOnCollision(healthBase, hit.point, hit.normal, ignoreRb));
                    }

                    if (collisionChecker)
                    {
                        // On a physical collision, other than with the kicker, the body is bumped
                        // up 3 and spun, the tween is stopped, and the pending wall callback is
                        // swapped for immediate surrounding damage. Explosives are detonated with
                        // 9999 damage.
                        collisionChecker.OnCollisionEnterEvent.AddOnce(collision =>
                        {
                            if (ignoreRb != null && collision.rigidbody == ignoreRb)
                                return;

                            rb.AddForce(Vector3.up * 3, ForceMode.Impulse);
                            rb.AddTorque(rb.transform.right * 3, ForceMode.Impulse);

                            rb.DOKill();

                            if (healthBase)
                            {
                                healthBase.RBKickedByPlayerReachedWall.RemoveAll(true);
                                DealDamageSurroundingsOnCollision(healthBase, collision.GetContact(0).point, collision.GetContact(0).normal, ignoreRb);
                            }

                            var isExploslove = rb.GetComponent<PPRHD_Destructibe_Explosive>();

                            if (isExploslove)
                            {
                                var dmg = new PPRHD_Damage();
                                dmg.DamageAmount = 9999;

                                rb.GetComponent<PPRHD_Destructibe_Explosive>()?.InstantDeath(dmg);
                            }
                        });
                    }

                    Vector3[] PPRHD_Path_Array = new Vector3[] { rb.transform.position, calcTopPath, endPosTransform };
                    float pushForce = 10f;
                    // Speed ranges from 50 to 64, since the integer Random.Range excludes 15.
                    float pathSpeed = 50 + UnityEngine.Random.Range(0, 15);

                    // Targets within 10 units get a straight two-point path with no final push.
                    if (Vector3.Distance(rb.transform.position, endPosTransform) <= 10)
                    {
                        PPRHD_Path_Array = new Vector3[] { rb.transform.position, endPosTransform };
                        pushForce = 0;
                    }

                    // VelocityChange spins regardless of mass; with noRotateForce the same torque
                    // is an impulse, so heavier bodies spin less.
                    if (!noRotateForce)
                    {
                        rb.AddTorque((player.Orientation.right + Vector3.up * 0.12f) * 25, ForceMode.VelocityChange);
                    }
                    else
                    {
                        rb.AddTorque((player.Orientation.right + Vector3.up * 0.12f) * 25, ForceMode.Impulse);
                    }

                    // Per-frame wall sweep using the same wall mask as the linecast.
                    Vector3 prevPos = rb.position + centerOffset;
                    LayerMask wallMask = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Doors");
                    float sweepRadius = GetKickSweepRadius(collider, centerOffset);

                    // Speed-based linear tween along a CatmullRom curve. Every update sweeps from
                    // the previous centre to the current one, first for walls and otherwise for
                    // targets.
                    rb.DOPath(PPRHD_Path_Array, pathSpeed, PathType.CatmullRom).SetSpeedBased().SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        if (WallSweepIgnoreSelf(prevPos, rb.position + centerOffset, sweepRadius, wallMask, rb, collider, out var hit, out var safeCenter, ignoreRb))
                        {
                            // An enemy flyer hitting a kickable prop bounces; anything else stops
                            // at the safe centre, gets pushed along the wall normal, fires the
                            // wall relay and passes the kick on.
                            if (flyingIsEnemy && EnemyBounceOffProp(rb, collider, hit, collisionChecker, healthBase))
                            {
                                // An enemy flyer bounced off a prop.
                            }
                            else
                            {
                                rb.DOKill();
                                PlaceRbCenter(rb, safeCenter, centerOffset);
                                rb.AddForce(hit.normal * pushForce, ForceMode.Impulse);

                                if (collisionChecker != null)
                                    collisionChecker.OnCollisionEnterEvent.RemoveAll(true);

                                healthBase?.RBKickedByPlayerReachedWall?.Dispatch(hit);
                                DispatchKickedPropHit(rb, hit);
                                LiftOutOfGround(rb, collider);
                            }
                        }
                        else
                        {
                            // No wall in this segment, so it checks for targets crossed along it.
                            TryHitTargetDuringPath(rb, collider, prevPos, layerMaskToCheckCoolObjs, healthBase, collisionChecker, centerOffset, ignoreRb);
                        }

                        // Updated after the checks, so each sweep covers exactly one frame's
                        // travel.
                        prevPos = rb.position + centerOffset;
                    }).OnComplete(() =>
                    {
                        // On arrival, the body is pushed along the target's surface normal, the
                        // wall relay fires with the target hit, and the kick passes on to the
                        // target.
                        if (collisionChecker != null)
                            collisionChecker.OnCollisionEnterEvent.RemoveAll(true);

                        rb.AddForce(checkTarget.normal * pushForce, ForceMode.Impulse);
                        healthBase?.RBKickedByPlayerReachedWall?.Dispatch(checkTarget);
                        DispatchKickedPropHit(rb, checkTarget);
                        LiftOutOfGround(rb, collider);

                    });

                    return true;
                }
            }
        }

        // No target — push along kick direction until a geo wall. A propagated
        // self-kick runs this unconditionally so the body always gets a direction.
        if (!SphereCastIgnoreKicker(rb.transform.position + centerOffset - direction.normalized, 1f, direction, out RaycastHit GeoWallhit, 100f, layerMaskWithGeo, rb, collider, ignoreRb) && !_isPropagatedKick)
        {
            return false;
        }

        if (rb.mass < 5)
        {
            // The end point sits 1 unit off the wall along its normal; with no wall it is 20 units
            // along the direction.
            Vector3 endPosTransform = GeoWallhit.collider
                ? GeoWallhit.point + GeoWallhit.normal * 1f
                : rb.transform.position + direction.normalized * 20f;

            if (_isPropagatedKick)
            {
                // Keep the body level with its centre — don't drive into the ground.
                endPosTransform.y = Mathf.Max(endPosTransform.y, rb.transform.position.y + centerOffset.y);
            }

            var calcTopPath = Vector3.Lerp(rb.transform.position, endPosTransform, 0.5f) + Vector3.up * 2;

            if (healthBase)
            {
                healthBase.RBKickedByPlayerReachedWall.AddOnce(hit => DealDamageSurroundingsOnCollision(healthBase, hit.point, hit.normal, ignoreRb));
            }

            if (collisionChecker)
            {
                collisionChecker.OnCollisionEnterEvent.AddOnce(collision =>
                {
                    if (ignoreRb != null && collision.rigidbody == ignoreRb)
                        return;

                    rb.DOKill();

                    if (healthBase)
                    {
                        healthBase.RBKickedByPlayerReachedWall.RemoveAll(true);
                        DealDamageSurroundingsOnCollision(healthBase, collision.GetContact(0).point, collision.GetContact(0).normal, ignoreRb);
                    }

                    var isExploslove = rb.GetComponent<PPRHD_Destructibe_Explosive>();

                    if (isExploslove)
                    {
                        var dmg = new PPRHD_Damage();
                        dmg.DamageAmount = 9999;

                        rb.GetComponent<PPRHD_Destructibe_Explosive>()?.InstantDeath(dmg);
                    }
                });
            }

            Vector3[] PPRHD_Path_Array = new Vector3[] { rb.transform.position, calcTopPath, endPosTransform };
            float pushForce = 10f;
            float pathSpeed = 50 + UnityEngine.Random.Range(0, 15);

            // A wall within 5 units gives a straight path ending 1 unit lower, but not below the
            // start, with no push; nearWall makes OnTriggerEnter recoil the player.
            if (!_isPropagatedKick && Vector3.Distance(rb.transform.position, endPosTransform) <= 5)
            {
                var endPosTransform2 = endPosTransform - Vector3.up;

                if (endPosTransform2.y < rb.transform.position.y)
                {
                    endPosTransform2.y = rb.transform.position.y;
                }
                
                PPRHD_Path_Array = new Vector3[] { rb.transform.position, endPosTransform2 };
                pushForce = 0;

                nearWall = true;
            }

            if (!noRotateForce)
            {
                rb.AddTorque((player.Orientation.right + Vector3.up * 0.12f) * 25, ForceMode.VelocityChange);
            }
            else
            {
                rb.AddTorque((player.Orientation.right + Vector3.up * 0.12f) * 25, ForceMode.Impulse);
            }

            // Per-frame sweep stops the body at the first wall on the way.
            Vector3 prevPos = rb.position + centerOffset;
            LayerMask wallMask = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Doors");
            float sweepRadius = GetKickSweepRadius(collider, centerOffset);

            // Same per-frame sweep as the homing path, but a wall stop also zeroes velocity, adds
            // 15 upward, and gives 0.25 Pencil_Bomb cooldown progress.
            rb.DOPath(PPRHD_Path_Array, pathSpeed, PathType.CatmullRom).SetSpeedBased().SetEase(Ease.Linear).OnUpdate(() =>
            {
                if (WallSweepIgnoreSelf(prevPos, rb.position + centerOffset, sweepRadius, wallMask, rb, collider, out var hit, out var safeCenter, ignoreRb))
                {
                    if (flyingIsEnemy && EnemyBounceOffProp(rb, collider, hit, collisionChecker, healthBase))
                    {
                        // An enemy flyer bounced off a prop.
                    }
                    else
                    {
                        rb.DOKill();
                        PlaceRbCenter(rb, safeCenter, centerOffset);
                        rb.linearVelocity = Vector3.zero;
                        rb.AddForce(hit.normal.normalized * pushForce, ForceMode.Impulse);
                        rb.AddForce(Vector3.up * 15, ForceMode.Impulse);

                        if (collisionChecker != null)
                            collisionChecker.OnCollisionEnterEvent.RemoveAll(true);

                        healthBase?.RBKickedByPlayerReachedWall?.Dispatch(hit);
                        _abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(0.25f);
                        DispatchKickedPropHit(rb, hit);
                        LiftOutOfGround(rb, collider);
                    }
                }
                else
                {
                    TryHitTargetDuringPath(rb, collider, prevPos, layerMaskToCheckCoolObjs, healthBase, collisionChecker, centerOffset, ignoreRb);
                }

                prevPos = rb.position + centerOffset;
            }).OnComplete(() =>
            {
                // With no wall hit, hit.rigidbody is null and the bounce check returns false.
                if (flyingIsEnemy && EnemyBounceOffProp(rb, collider, GeoWallhit, collisionChecker, healthBase))
                {
                    return; // Bounced off a prop at the end of the path — skip static wall push.
                }

                if (collisionChecker != null)
                    collisionChecker.OnCollisionEnterEvent.RemoveAll(true);

                // Velocity is cleared so the tween's motion does not add to the final push.
                rb.linearVelocity = Vector3.zero;

                if (GeoWallhit.collider)
                    rb.AddForce(GeoWallhit.normal.normalized * pushForce, ForceMode.Impulse);

                rb.AddForce(Vector3.up * 15, ForceMode.Impulse);

                if (GeoWallhit.collider)
                    healthBase?.RBKickedByPlayerReachedWall?.Dispatch(GeoWallhit);

                _abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(0.25f);
                // Returns early inside when GeoWallhit has no collider.
                DispatchKickedPropHit(rb, GeoWallhit);
                LiftOutOfGround(rb, collider);
            });

            return true;
        }

        // Bodies of mass 5 or more return false here and are handled by JustKick.
        return false;
    }

    /// <summary>
    /// Computes the velocity to travel 25 units along kickDir in 0.5 s using the projectile
    /// toolkit.
    /// </summary>
    private void JustKick(Rigidbody rb, bool noRotateForce, Vector3 kickDir)
    {
        var force = Blobcreate.ProjectileToolkit.Projectile.VelocityByTime(
            rb.transform.position, rb.transform.position + kickDir.normalized * 25, 0.5f);

        if (_isPropagatedKick)
        {
            Debug.Log($"[PROPKICK justkick] {rb.name} kin={rb.isKinematic} mass={rb.mass} velMag={force.magnitude:F1} velNow={rb.linearVelocity}");
        }

        // Grabbable props, but not enemies or explosives, are handed to the grab system's
        // KeepContinuousWhileFlying.
        var grabIt = Singleton<PPRHD_GrabIt>.Instance;
        if (grabIt && !rb.isKinematic && rb.GetComponent<PPRHD_Grabbable>()
                   && !rb.GetComponentInParent<PPRHD_AI_Health>()
                   && !rb.GetComponentInParent<PPRHD_Destructibe_Explosive>())
        {
            grabIt.KeepContinuousWhileFlying(rb);
        }

        // Above mass 5, only a tenth of that velocity is applied as an impulse. Exactly 5 still
        // gets the full velocity change, while PathKick already treats 5 as heavy.
        if (rb.mass > 5)
        {
            rb.AddForce(force * 0.1f, ForceMode.Impulse);
        }
        else
        {
            rb.AddForce(force, ForceMode.VelocityChange);
        }

        if (!noRotateForce)
        {
            rb.AddTorque((player.Orientation.right + Vector3.up * 0.12f) * 25, ForceMode.VelocityChange);
        }
        else
        {
            rb.AddTorque((player.Orientation.right + Vector3.up * 0.12f) * 25, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Casts down through the collider's bounds to the highest surface below its top and lifts
    /// the rb by the overlap (+ small skin), so a flying object is not left sunk into the ground.
    /// </summary>
    private void LiftOutOfGround(Rigidbody rb, Collider col)
    {
        // Casts from 0.5 above the bounds top, 30 units past the bottom. It keeps the highest hit
        // that is not the body or its relatives; e.g. a bottom at 0.8 over ground at 1.0 is raised
        // by 0.25.
        if (rb == null || col == null) return;

        LayerMask mask = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Doors");
        var b = col.bounds;
        Vector3 from = new Vector3(b.center.x, b.max.y + 0.5f, b.center.z);

        RaycastHit[] hits = Physics.RaycastAll(from, Vector3.down, b.size.y + 30f, mask, QueryTriggerInteraction.Ignore);

        float best = float.NegativeInfinity;
        bool found = false;
        foreach (var h in hits)
        {
            if (h.collider == null) continue;
            if (h.collider == col) continue;
            if (h.collider.transform.IsChildOf(rb.transform)) continue;
            if (rb.transform.IsChildOf(h.collider.transform)) continue;
            if (h.point.y <= best) continue;
            best = h.point.y;
            found = true;
        }

        if (found && b.min.y < best)
        {
            rb.transform.position += Vector3.up * (best - b.min.y + KickSweepSkin);
        }
    }

    // ------------------------------------------------------------------ sweep helpers

    private const float KickSweepSkin = 0.05f;

    /// <summary>
    /// Wall linecast that skips the flying body's own colliders, whatever it's parented
    /// to and the ignored kicker. Returns the nearest remaining hit.
    /// </summary>
    private bool WallLinecastIgnoreSelf(Vector3 from, Vector3 to, LayerMask mask,
        Rigidbody self, Collider selfCollider, out RaycastHit wallHit, Rigidbody ignoreRb = null)
    {
        // RaycastAll is unordered, so the nearest non-self hit is picked by hand; a zero-length
        // segment reports nothing.
        wallHit = default;
        Vector3 delta = to - from;
        float dist = delta.magnitude;
        if (dist < 0.0001f) return false;

        RaycastHit[] hits = Physics.RaycastAll(from, delta / dist, dist, mask, QueryTriggerInteraction.UseGlobal);
        float best = float.MaxValue;
        bool found = false;
        foreach (var h in hits)
        {
            if (IsSelfOrIgnoredHit(h, self, selfCollider, ignoreRb)) continue;
            if (h.distance < best)
            {
                best = h.distance;
                wallHit = h;
                found = true;
            }
        }
        return found;
    }

    /// <summary>
    /// Sphere sweep that skips the flyer's own/descendant colliders before reporting a blocking
    /// wall, and gives the last safe centre position before it.
    /// </summary>
    private bool WallSweepIgnoreSelf(Vector3 from, Vector3 to, float radius, LayerMask mask,
        Rigidbody self, Collider selfCollider, out RaycastHit wallHit, out Vector3 safeCenter, Rigidbody ignoreRb = null)
    {
        // safeCenter defaults to the segment end. A linecast hit at 3 with radius 0.3 gives a safe
        // distance of 2.7; a sphere hit at 2.5 lowers it to 2.45 and replaces the hit.
        safeCenter = to;
        Vector3 delta = to - from;
        float dist = delta.magnitude;
        if (dist < 0.0001f)
        {
            wallHit = default;
            return false;
        }

        Vector3 dir = delta / dist;
        bool found = WallLinecastIgnoreSelf(from, to, mask, self, selfCollider, out wallHit, ignoreRb);
        float safeDist = found ? Mathf.Max(0f, wallHit.distance - radius) : dist;

        RaycastHit[] hits = Physics.SphereCastAll(from, radius, dir, dist, mask, QueryTriggerInteraction.UseGlobal);
        foreach (var h in hits)
        {
            // Overlaps at the start (distance 0) and surfaces with |normal.y| above 0.7 are
            // ignored.
            if (h.collider == null || h.distance <= 0f) continue;
            if (Mathf.Abs(h.normal.y) > 0.7f) continue; // walkable support, not a blocking wall
            if (IsSelfOrIgnoredHit(h, self, selfCollider, ignoreRb)) continue;

            float candidateSafeDist = Mathf.Max(0f, h.distance - KickSweepSkin);
            if (candidateSafeDist < safeDist)
            {
                safeDist = candidateSafeDist;
                wallHit = h;
                found = true;
            }
        }

        if (found)
            safeCenter = from + dir * safeDist;

        return found;
    }

    /// <summary>
    /// Radius of the wall sweep, scaled to the kicked body's size and clamped.
    /// </summary>
    private float GetKickSweepRadius(Collider col, Vector3 centerOffset)
    {
        // Radius is 80% of the smaller horizontal extent, capped by 80% of a positive centre
        // height, then clamped to 0.1–0.4. Extents of 0.5 and 0.3 give 0.24; a large crate is
        // clamped to 0.4.
        float radius = 0.25f;

        if (col != null)
        {
            Vector3 ext = col.bounds.extents;
            radius = Mathf.Min(ext.x, ext.z) * 0.8f;
        }

        if (centerOffset.y > 0f)
            radius = Mathf.Min(radius, centerOffset.y * 0.8f);

        return Mathf.Clamp(radius, 0.1f, 0.4f);
    }

    /// <summary>
    /// Moves an rb so its body center sits at <paramref name="center"/>. Rigidbody
    /// and transform move together.
    /// </summary>
    private static void PlaceRbCenter(Rigidbody rb, Vector3 center, Vector3 centerOffset)
    {
        // Inverse of the rb.position + centerOffset convention used by the sweeps.
        Vector3 position = center - centerOffset;
        rb.position = position;
        rb.transform.position = position;
    }

    /// <summary>
    /// true means skip: the body's own collider or rigidbody, its children or parents, and the
    /// ignored kicker with its relatives.
    /// </summary>
    private static bool IsSelfOrIgnoredHit(RaycastHit hit, Rigidbody self, Collider selfCollider, Rigidbody ignoreRb)
    {
        if (hit.collider == null) return true;
        if (hit.collider == selfCollider) return true;
        if (hit.rigidbody == self) return true;
        if (hit.collider.transform.IsChildOf(self.transform)) return true;
        if (self.transform.IsChildOf(hit.collider.transform)) return true;
        return ignoreRb != null && (hit.rigidbody == ignoreRb ||
            hit.collider.transform.IsChildOf(ignoreRb.transform) ||
            ignoreRb.transform.IsChildOf(hit.collider.transform));
    }

    /// <summary>
    /// A flying enemy body meeting a kickable prop bounces off it instead of
    /// pushing the prop into the wall.
    /// </summary>
    private bool EnemyBounceOffProp(Rigidbody rb, Collider collider, RaycastHit hit,
        PPRHD_CollisionChecker collisionChecker, PPRHD_Health_Base healthBase)
    {
        // Only hits with a rigidbody count, and only when IsKickableProp accepts them.
        if (hit.rigidbody == null)
            return false;

        var targetBase = hit.rigidbody.GetComponentInParent<PPRHD_Health_Base>();
        if (!IsKickableProp(hit.rigidbody, targetBase))
            return false;

        rb.DOKill();

        if (collisionChecker != null)
            collisionChecker.OnCollisionEnterEvent.RemoveAll(true);

        // Pending wall callbacks are dropped, so the bounce deals no surrounding damage.
        healthBase?.RBKickedByPlayerReachedWall?.RemoveAll(true);
        DispatchKickedPropHit(rb, hit);

        rb.linearVelocity = Vector3.zero;
        // Bounces 14 along the prop's normal plus 10 upward, after the kick has been passed on to
        // the prop.
        rb.AddForce(hit.normal.normalized * 14f, ForceMode.Impulse);
        rb.AddForce(Vector3.up * 10f, ForceMode.Impulse);
        LiftOutOfGround(rb, collider);
        return true;
    }

    /// <summary>
    /// Sphere cast that skips the body's own/descendant colliders and, while a kicker is
    /// ignored, the kicker and floor-like hits. Returns the nearest remaining hit.
    /// </summary>
    private bool SphereCastIgnoreKicker(Vector3 origin, float radius, Vector3 dir, out RaycastHit hit,
        float dist, LayerMask mask, Rigidbody self, Collider selfCollider, Rigidbody ignoreRb)
    {
        hit = default;
        RaycastHit[] hits = Physics.SphereCastAll(origin, radius, dir.normalized, dist, mask, QueryTriggerInteraction.UseGlobal);
        float best = float.MaxValue;
        bool found = false;
        foreach (var h in hits)
        {
            if (h.collider == null || h.distance <= 0f) continue;
            if (h.collider == selfCollider) continue;
            if (h.rigidbody == self) continue;
            if (h.collider.transform.IsChildOf(self.transform)) continue;
            if (self.transform.IsChildOf(h.collider.transform)) continue;
            // While a kicker is ignored, floor-like hits are skipped too, so a propagated body can
            // still find a wall.
            if (ignoreRb != null && (Mathf.Abs(h.normal.y) > 0.7f ||
                h.rigidbody == ignoreRb ||
                h.collider.transform.IsChildOf(ignoreRb.transform) ||
                ignoreRb.transform.IsChildOf(h.collider.transform)))
            {
                continue;
            }
            if (h.distance < best) { best = h.distance; hit = h; found = true; }
        }
        return found;
    }

    /// <summary>
    /// Sphere sweep from the rb's previous position to its current center
    /// (rb.position + <c>centerOffset</c>); stops the path at the first target hit.
    /// </summary>
    private bool TryHitTargetDuringPath(Rigidbody rb, Collider selfCollider, Vector3 prevPos, LayerMask targetMask,
        PPRHD_Health_Base healthBase, PPRHD_CollisionChecker collisionChecker, Vector3 centerOffset = default,
        Rigidbody ignoreRb = null)
    {
        Vector3 from = rb.position + centerOffset;
        Vector3 delta = from - prevPos;
        float dist = delta.magnitude;
        if (dist < 0.0001f) return false;

        // Radius is half of the bounds extents' length, at least 0.25; extents of (0.5, 0.5, 0.5)
        // give about 0.43.
        float radius = 0.5f;
        if (selfCollider != null)
            radius = Mathf.Max(0.25f, selfCollider.bounds.extents.magnitude * 0.5f);

        RaycastHit[] hits = Physics.SphereCastAll(prevPos, radius, delta.normalized, dist, targetMask,
            QueryTriggerInteraction.Ignore);

        // The first hit that passes the filters ends the path; triggers are ignored by the cast.
        foreach (var h in hits)
        {
            if (h.collider == null) continue;
            if (h.collider == selfCollider) continue;
            if (h.rigidbody == rb) continue;
            if (h.collider.transform.IsChildOf(rb.transform)) continue;
            if (rb.transform.IsChildOf(h.collider.transform)) continue;
            if (ignoreRb != null &&
                (h.rigidbody == ignoreRb ||
                 h.collider.transform.IsChildOf(ignoreRb.transform) ||
                 ignoreRb.transform.IsChildOf(h.collider.transform)))
            {
                continue;
            }

            rb.DOKill();

            // A zero-distance hit, where the body started inside the target, leaves it where it
            // is.
            if (h.distance > 0f)
                PlaceRbCenter(rb, prevPos + delta.normalized * Mathf.Max(0f, h.distance - KickSweepSkin), centerOffset);
            if (collisionChecker != null)
                collisionChecker.OnCollisionEnterEvent.RemoveAll(true);

            healthBase?.RBKickedByPlayerReachedWall?.Dispatch(h);

            PPRHD_Destructibe_Explosive explosive;
            if (rb.TryGetComponent(out explosive))
            {
                // Explosive flyers detonate on reaching a target.
                var dmg = new PPRHD_Damage { DamageAmount = 9999 };
                explosive.InstantDeath(dmg);
            }

            DispatchKickedPropHit(rb, h);

            return true;
        }

        return false;
    }

    private bool IsKickableProp(Rigidbody rb, PPRHD_Health_Base healthBase)
    {
        // Kinematic or null bodies are never props. A body without health always is; otherwise
        // only entity health that is not AI, explosive or corpse counts.
        if (rb == null || rb.isKinematic) return false;

        if (healthBase == null)
            return true;

        return healthBase is PPRHD_Entity_Health
               && healthBase is not PPRHD_AI_Health
               && healthBase is not PPRHD_Destructibe_Explosive
               && healthBase is not PPRHD_Corpse;
    }

    /// <summary>
    /// Classifies a hit collider as an enemy, explosive, or kickable prop target.
    /// Prop targets are any non-kinematic rigidbody under a <see cref="PPRHD_Entity_Health"/>
    /// that is not a living/dead enemy or an explosive.
    /// </summary>
    private bool TryClassifyKickTarget(Collider col, out PPRHD_KickedPropHitType type, out GameObject target)
    {
        // Order decides overlaps: an AI parent wins over an explosive, and an explosive wins over
        // a prop.
        type = PPRHD_KickedPropHitType.Enemy;
        target = null;
        if (col == null) return false;

        var aiHealth = col.GetComponentInParent<PPRHD_AI_Health>();
        if (aiHealth)
        {
            type = PPRHD_KickedPropHitType.Enemy;
            target = aiHealth.gameObject;
            return true;
        }

        var explosive = col.GetComponentInParent<PPRHD_Destructibe_Explosive>();
        if (explosive)
        {
            type = PPRHD_KickedPropHitType.Explosive;
            target = explosive.gameObject;
            return true;
        }

        var prb = col.GetComponentInParent<Rigidbody>();
        var healthBase = col.GetComponentInParent<PPRHD_Health_Base>();
        if (IsKickableProp(prb, healthBase))
        {
            type = PPRHD_KickedPropHitType.Prop;
            target = prb.gameObject;
            return true;
        }

        return false;
    }

    private void DispatchKickedPropHit(Rigidbody flying, RaycastHit hit)
    {
        // Hits with no collider and self-hits end here.
        if (flying == null || hit.collider == null) return;
        bool flyingIsKickableProp = IsKickableProp(flying, flying.GetComponentInParent<PPRHD_Health_Base>());

        if (!TryClassifyKickTarget(hit.collider, out var type, out var target)) return;
        if (target == flying.gameObject) return;
        // A non-prop flyer, such as an enemy or explosive, passes its kick on only when it hits a
        // prop.
        if (!flyingIsKickableProp && type != PPRHD_KickedPropHitType.Prop) return;

        if (flyingIsKickableProp)
        {
            OnKickedPropHitTarget.Dispatch(new PPRHD_KickedPropHit
            {
                Kicked = flying.gameObject,
                Target = target,
                Type   = type,
            });
        }

        Debug.Log($"[PROPKICK] flying={flying.name} -> target={target?.name} type={type} mom={-hit.normal}");

        // Momentum is taken as the reverse of the surface normal, into what was hit.
        PropagateKickToTarget(hit.collider, -hit.normal, flying);
    }

    /// <summary>
    /// Re-runs the kick on <paramref name="targetCollider"/> along the momentum direction,
    /// ignoring <paramref name="kicker"/>, so a flying body passes the kick on to what it hits.
    /// </summary>
    private void PropagateKickToTarget(Collider targetCollider, Vector3 momentumDir, Rigidbody kicker)
    {
        if (targetCollider == null) return;

        // Downward momentum is flattened. A normal of (0, 0.6, -0.8) gives (0, -0.6, 0.8), then
        // (0, 0, 0.8), which normalises to (0, 0, 1); a zero result falls back to the player's
        // forward.
        if (momentumDir.y < 0f) momentumDir.y = 0f;
        if (momentumDir.sqrMagnitude < 0.0001f)
            momentumDir = player.Orientation.forward;

        _propagatedKickDir    = momentumDir.normalized;
        _isPropagatedKick     = true;
        _propagatedKickIgnore = kicker;

        // The fields apply only during this synchronous call; finally clears them even if
        // processing throws, so the next normal kick is unaffected.
        try
        {
            OnTriggerEnter(targetCollider);
        }
        finally
        {
            _propagatedKickDir    = null;
            _isPropagatedKick     = false;
            _propagatedKickIgnore = null;
        }
    }

    private void DealDamageSurroundingsOnCollision(PPRHD_Health_Base kickedHealth, Vector3 point, Vector3 normal, Rigidbody ignoreKicker = null)
    {
        // Diagnostic log of each surrounding-damage call.
        Debug.Log($"[PROPKICK aoe] kicked={kickedHealth?.name} hp={kickedHealth?.HealthAmount} point={point}");

        MELDEVO_AI_Sensor.NotifyNearbySensors(point, 10);

        // Deals 15 KickedObjectImpact damage pushed away from the surface, and spawns blood
        // particles on flesh when the damage was not ignored.
        PPRHD_Damage Dmg(PPRHD_Health_Base health)
        {
            var dmg = new PPRHD_Damage
            {
                DamageAmount = 15,
                Attacker = player.gameObject,
                DamageType = PPRHD_damage_type.KickedObjectImpact,
                HitPosition = point,
                HitDirection = normal * -1,
                HitForce = 25,
            };

            health.Damage(dmg);
            if (!dmg.IsIgnored)
            {
                if (health is PPRHD_Entity_Health entityHealth
                    && entityHealth.MyHitMaterial == PPRHD_Entity_Health.PPRHD_hit_material.Flesh)
                {
                    PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHit, point, normal);
                }
            }

            return dmg;
        }

        // Every health within 1 unit of the impact on KickCheck layers, each counted once.
        var near = Physics.OverlapSphere(point, 1f, KickCheck)
            .Select(c => c.GetComponentInParent<PPRHD_Health_Base>())
            .Where(h => h != null)
            .Distinct()
            .ToList();

        bool noCallback = false;

        foreach (var health in near)
        {
            if (kickedHealth == health)
                continue;

            if (ignoreKicker != null && (health.transform == ignoreKicker.transform ||
                health.transform.IsChildOf(ignoreKicker.transform) ||
                ignoreKicker.transform.IsChildOf(health.transform)))
            {
                continue;
            }

            // An enemy kicked into an explosive with 15 health or less scores the EnemyToBomb
            // combo.
            if (kickedHealth is PPRHD_AI_Health && health is PPRHD_Destructibe_Explosive)
            {
                if (health.HealthAmount - 15 <= 0)
                {
                    Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.EnemyToBomb);
                }
            }

            var dmg = Dmg(health);

            if (!dmg.IsIgnored)
                noCallback = true;
        }

        // If any neighbour accepted damage, the kicked body takes 15 itself. Otherwise it re-arms
        // for its next wall impact and is shoved with a 30 impulse in a direction picked at random
        // from GetRadialDirections(10, transform.rotation, 120f).
        if (noCallback)
        {
            Dmg(kickedHealth);
        }
        else
        {
            kickedHealth.RBKickedByPlayerReachedWall.AddOnce(hit => DealDamageSurroundingsOnCollision(kickedHealth, hit.point, hit.normal, ignoreKicker));

            var dir = Extensions.RandomExtensions.GetRandomItem(PPRHD_static_tools.GetRadialDirections(10, transform.rotation, 120f));

            var dirNormal = dir.normalized;

            if (kickedHealth.TryGetComponentInChildren<Rigidbody>(out var rb))
                rb.AddForce(dirNormal * 30, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// FOV cone + linecast: prefilter sphere, then ray to each candidate's true
    /// <c>ClosestPoint</c>. Picks the unblocked candidate nearest the screen centre.
    /// </summary>
    private bool FindClosestToScreenCenter(float maxDistance, float prefilterRadius,
        LayerMask targetMask, LayerMask obstacleMask,
        Collider ballObjectCollider,
        out RaycastHit closestHit)
    {
        closestHit = default;

        // Without a camera there is no homing.
        var cam = player.PlayerCamera.Camera;
        if (cam == null)
            return false;

        Vector3 camPos = cam.transform.position;
        Vector3 camFwd = cam.transform.forward;

        // Prefilter sphere.
        var hits = Physics.SphereCastAll(camPos, prefilterRadius, camFwd,
            maxDistance, targetMask, QueryTriggerInteraction.Ignore);

        float bestScore   = float.MaxValue;
        bool  found       = false;

        // A collider can appear more than once in the cast results; only its first hit is kept.
        var seen = new System.Collections.Generic.Dictionary<Collider, RaycastHit>();
        foreach (var hit in hits)
        {
            if (hit.collider == null) continue;
            if (seen.ContainsKey(hit.collider)) continue;
            seen[hit.collider] = hit;
        }

        foreach (var kv in seen)
        {
            var hit     = kv.Value;
            var collider = hit.collider;

            if (collider == ballObjectCollider)
                continue;

            // Aims at the collider's nearest point to just in front of the camera.
            Vector3 target   = collider.ClosestPoint(camPos + camFwd * 0.1f);
            Vector3 to       = target - camPos;
            float   distToPt = to.magnitude;

            if (distToPt > maxDistance) continue;
            // The candidate must lie within 60° of camera forward, since cos 60° = 0.5.
            if (Vector3.Dot(camFwd, to.normalized) < 0.5f) continue;

            var obstacles = Physics.RaycastAll(camPos, to.normalized, distToPt,
                obstacleMask, QueryTriggerInteraction.Ignore);

            bool blocked = false;
            // Hits on the kicked body itself do not block the view.
            Rigidbody kickerRb = ballObjectCollider ? ballObjectCollider.attachedRigidbody : null;
            foreach (var o in obstacles)
            {
                if (o.collider == null) continue;
                if (o.collider == collider) continue;
                if (o.collider == ballObjectCollider) continue;
                if (ballObjectCollider != null)
                {
                    if (kickerRb != null && o.rigidbody == kickerRb) continue;
                    if (o.collider.transform.IsChildOf(ballObjectCollider.transform)) continue;
                    if (ballObjectCollider.transform.IsChildOf(o.collider.transform)) continue;
                }
                blocked = true;
                break;
            }
            if (blocked) continue;

            // Points behind the camera (negative viewport z) are rejected.
            Vector3 viewportPoint = cam.WorldToViewportPoint(target);
            if (viewportPoint.z < 0) continue;

            Vector2 offset = new Vector2(viewportPoint.x - 0.5f, viewportPoint.y - 0.5f);
            // Squared distance from the viewport centre; (0.6, 0.5) scores 0.01.
            float   score  = offset.sqrMagnitude;

            if (score < bestScore)
            {
                bestScore   = score;
                closestHit  = hit;
                found       = true;
            }
        }

        return found;
    }

    /// <summary>
    /// Reset must come first; otherwise the previous swing's lists would block the overlaps found
    /// by the scan.
    /// </summary>
    public void BeginKick()
    {
        ResetKickState();
        ScanOverlapsAlreadyInside();
    }

    /// <summary>
    /// Clears the per-health, per-rigidbody and per-collider lists and the hit counter.
    /// </summary>
    public void ResetKickState()
    {
        already_punched.Clear();
        already_punched_rbs.Clear();
        alreadyPunched.Clear();
        hitCount = 0;
    }

    /// <summary>
    /// Manual capsule overlap so the kick reacts to anything already inside the sole at swing start.
    /// </summary>
    private void ScanOverlapsAlreadyInside()
    {
        // Works only for a capsule kick collider. player is fetched here if it is not set yet.
        if (!(myCollider is CapsuleCollider cap)) return;
        if (player == null)
            player = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;

        if (KickCheck.value == 0)
            KickCheck = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_AI", "PPRHD_Explosives", "PPRHD_Projectiles");

        GetCapsuleWorld(cap, out Vector3 p0, out Vector3 p1, out float radius);

        var overlaps = Physics.OverlapCapsule(p0, p1, radius, KickCheck, QueryTriggerInteraction.Ignore);
        foreach (var c in overlaps)
        {
            if (c == null || c == myCollider) continue;
            // Colliders without an attached rigidbody are skipped by this scan.
            if (c.attachedRigidbody == null) continue;

            OnTriggerEnter(c);
        }
    }

    /// <summary>
    /// Direction 0 is x, 2 is z, and anything else is y. The radius scales by the larger of the
    /// other two axes, and the height is at least twice the radius. Radius 0.5, height 2 at scale 2
    /// gives radius 1, height 4 and endpoints 1 unit either side of the centre.
    /// </summary>
    private void GetCapsuleWorld(CapsuleCollider cap, out Vector3 p0, out Vector3 p1, out float radius)
    {
        Transform t = cap.transform;
        Vector3 s = t.lossyScale;

        Vector3 axis;
        float radiusScale;
        float heightScale;

        switch (cap.direction)
        {
            case 0:
                axis = Vector3.right;
                radiusScale = Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z));
                heightScale = Mathf.Abs(s.x);
                break;
            case 2:
                axis = Vector3.forward;
                radiusScale = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
                heightScale = Mathf.Abs(s.z);
                break;
            default:
                axis = Vector3.up;
                radiusScale = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
                heightScale = Mathf.Abs(s.y);
                break;
        }

        radius = cap.radius * radiusScale;
        float height = Mathf.Max(cap.height * heightScale, radius * 2f);

        float halfSeg = Mathf.Max(0f, height * 0.5f - radius);
        Vector3 center = t.TransformPoint(cap.center);
        Vector3 worldAxis = t.TransformDirection(axis).normalized;

        p0 = center + worldAxis * halfSeg;
        p1 = center - worldAxis * halfSeg;
    }

    /// <summary>
    /// Clears the swing state so a re-enabled collider starts with nothing recorded as already hit.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        ResetKickState();
    }

    System.Timers.Timer CooldownTimer = null;
}
