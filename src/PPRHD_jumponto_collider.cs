/*
 * Handles the player landing on an enemy's head. A trigger box grows with the player's speed and
 * downward gaze. On entering a jumpable enemy it damages that enemy and heals or hurts the player.
 * It then plays feedback, bounces the player and fires the enemy's jumped-on event. A 0.2 second
 * cooldown and a list of enemies already hit keep one landing from hitting repeatedly.
 */
using System.Collections.Generic;
using Gameplay;
using UnityEngine;
using DALDELOR.Scripts.ToolsEngine;

using UnityTimer;
using Zenject;
using Characters;
using Characters.Stats;
using Assets.Scripts.Utils;
using System.Linq;
using Progress;

public class PPRHD_jumponto_collider : MonoBehaviour
{
    [Inject] private IGameProfile _gameProfile;
    [Inject] private IAbilities _abilities;
    bool cooldown;
    PPRHD_player_locomotion_rb player;
    PPRHD_player_camera _cameraController;
    BoxCollider _myCollider;
    Vector3 initialScale;
    float speed_collider_radius_multiplier;
    float lookdown_collider_radius_multiplier;
    Timer CoolDownTimer;
    /// <summary>
    /// Enemies hit during the current cooldown window; the timer that clears the cooldown also
    /// removes each one.
    /// </summary>
    List<PPRHD_AI_Health> already_punched = new List<PPRHD_AI_Health>();

    void Awake()
    {
        player = Singleton<PPRHD_player_locomotion_rb>.Instance;
        _myCollider = GetComponent<BoxCollider>();
        initialScale = _myCollider.transform.localScale;
        _cameraController = FindObjectOfType<PPRHD_player_camera>();
    }

    void FixedUpdate()
    {
        speed_collider_radius_multiplier = player.IsPlayerReachedMaxSpeed() ? 2.0f : 1.0f;
        
        // The dot product runs from -1 to 1 and is halved, and Lerp clamps its factor. Looking
        // level or up gives 1, straight down gives 2, so at max speed the box reaches 4 times its
        // initial scale.
        lookdown_collider_radius_multiplier = Mathf.Lerp(1.0f, 3.0f, Vector3.Dot(_cameraController.transform.forward, Vector3.down) * 0.5f);
        
        Vector3 newScale = initialScale * (speed_collider_radius_multiplier * lookdown_collider_radius_multiplier);
        _myCollider.transform.localScale = newScale;
    }

    void OnTriggerEnter(Collider other)
    {
        if (player.IsSliding || cooldown)
            return;
        
        if (player.IsRealGrounded)
        {
            return;
        }
        
        // The integer Range excludes its upper bound, so the heal candidate is 1 to 5.
        float nearbyheal = UnityEngine.Random.Range(1, 6); 

        PPRHD_AI_Health objToDamage = other.GetComponentInParent<PPRHD_AI_Health>();

        if (objToDamage != null && objToDamage.jumpableOn && !already_punched.Contains(objToDamage))
        {
            if (objToDamage.Agent.CurrentState == PPRHD_AI_State.Fall)
            {
                Debug.Log("DoJump!");
            }
            else if (player.BottomPosition.y + 0.2f <= objToDamage.transform.position.y) //THIS PREVENT Jump on AI IF HIGHER THAN THEM
            {
                return;
            }

            // Damage enemie if it specify damage
            if (objToDamage.JumpableOnDamage > 0)
            {
                // Add damage
                PPRHD_Damage pprhdDamage = new PPRHD_Damage(objToDamage.JumpableOnDamage);
                // Such enemies hurt the player on landing. The hit bypasses invincibility frames
                // and records the enemy as the attacker.
                pprhdDamage.IgnoreInvFrames = true;
                pprhdDamage.Attacker = objToDamage.gameObject;
                nearbyheal = 0; // pierde derecho a vida extra al atacar con el jump
                player.Health.Damage(pprhdDamage);
            }
        }
        else
        {
            return;
        }

        MELDEVO_AI_Sensor.NotifyNearbySensors(player.transform.position, 10,
            default);

        cooldown = true;

        player.PlayerCamera.Animator.SetTrigger("JumpDown");

        player.Health.PPRHD_invincibility_frames = 0.10f;

        // Read before the enemy is damaged, then used below both to size the damage and for the
        // super-kill test.
        bool wasEnemyOnFallState = objToDamage.Agent.CurrentState == PPRHD_AI_State.Fall;

        already_punched.Add(objToDamage);
        
        CoolDownTimer?.Cancel();
        // After 0.2 s the collider accepts landings again and this enemy can be hit again.
        CoolDownTimer = UnityTimer.Timer.Register(0.2f, () =>
        {
            cooldown = false;
            already_punched.Remove(objToDamage);
        });

        // Jumping on
        float _amountJumpDamage = 10;

        // Base damage is 10; only a falling enemy landed on while dashing down takes 35.
        if (wasEnemyOnFallState)
        {
            if (!player.IsDashingDown)
            {
                Singleton<PPRHD_player_feedback>.Instance.DrawBloodOnScreen(UnityEngine.Random.Range(1, 2));
                Singleton<PPRHD_player_feedback>.Instance.ShakeMid(2);
                Singleton<PPRHD_player_feedback>.Instance.freeze_frame(0.2f);
            }
            else
            {
                _amountJumpDamage = 35;
                Singleton<PPRHD_player_feedback>.Instance.ShakeBig(1);
                Singleton<PPRHD_player_feedback>.Instance.freeze_frame(0.2f);
            }
        }
        else
        {
            Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1);
        }

        // Heals 1 to 5 only when the enemy deals no jump-on damage.
        if (nearbyheal > 0 && objToDamage.JumpableOnDamage <= 0)
        {
            player.Health.Heal(nearbyheal, false, false, false);
        }

        if ((!objToDamage.MeleeDealsZeroDamage) && _amountJumpDamage > 0)
        {
            bool criticalHit = RandomUtil.GetChance(25);

            // The multipliers stack: the Hp1 character quadruples the damage, the overworlder and
            // buff multipliers scale it further, and the head-jump upgrade applies in the final
            // product. For example, 35 × 4 × 1 × 1 × 1 = 140.
            float totalDamageMultiplier = 1.0f;
            if (_gameProfile.CurrentCharacter == CharacterType.Hp1)
            {
                totalDamageMultiplier *= 4.0f;
            }
            if (PPRHD_Game.OverworlderHealDamageActive)
            {
                totalDamageMultiplier *= PPRHD_Game.OverworlderDamageMp;
            }

            totalDamageMultiplier *= Gameplay.PlayerBuffs.DamageMultiplier;

            // A super kill needs a falling enemy, a dash down, and damage at least equal to the
            // enemy's current health. It feeds the combo meter and adds 0.5 cooldown progress to
            // Pencil Bomb.
            bool isKillBySuperGoomba = wasEnemyOnFallState && 
                                       objToDamage.HealthAmount - totalDamageMultiplier * _amountJumpDamage * StatType.Player_HeadJump_Damage_Upgrade.Value() <= 0 && 
                                       player.IsDashingDown;

            if (isKillBySuperGoomba)
            {
                Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.SuperGoombaKill);

                _abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(0.5f);

                Singleton<PPRHD_player_feedback>.Instance.freeze_frame(0.2f);
            }
            
            float finalDamageResult = _amountJumpDamage * totalDamageMultiplier * StatType.Player_HeadJump_Damage_Upgrade.Value();
            
            objToDamage.Damage(
                new PPRHD_Damage(
                    finalDamageResult,
                    other.ClosestPoint(player.transform.position),
                    Vector3.down,
                    10,
                    player.gameObject,
                    other,
                    false,
                    PPRHD_damage_type.PlayerJumpOn,
                    criticalHit));
        }

        // The bounce and extra speed apply even when no damage is dealt, as with enemies flagged
        // MeleeDealsZeroDamage.
        player.HeadJump();
        player.rb.AddForce(player.Orientation.forward * 0.1f, ForceMode.Impulse);

        var playerExtraSpeed = player.ExtraSpeedConfig;
        if (playerExtraSpeed != null && playerExtraSpeed.JumpOnHeadExtraSpeed > 0)
        {
            player.AddExtraSpeed(playerExtraSpeed.JumpOnHeadExtraSpeed);
        }

        // Raised last; the AI loot dropper listens to this event and drops blood when Heal is
        // unlocked.
        objToDamage.OnJumpedOn?.Dispatch();
    }

    void HeavyLanding(Vector3 velocity)
    {
        Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1);

        player.PlayerCamera.Animator.SetTrigger("JumpDown");
    }
}
