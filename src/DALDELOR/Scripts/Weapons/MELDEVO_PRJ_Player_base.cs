/*
 * Projectile fired by the player, with the player's damage multipliers applied to both direct hits
 * and explosions before the base handling. Start widens aim help when the player moves faster than
 * walking speed. OnHitHealth also drives hit feedback, and SpawnExplosion builds, sets up and
 * detonates the explosion and then destroys the projectile.
 */
using Gameplay;
using DALDELOR.Scripts.ToolsEngine;
using Progress;
using Characters;
using UnityEngine;
using Zenject;

namespace DALDELOR.Scripts.Weapons
{
    public class MELDEVO_PRJ_Player_base : PPRHD_PRJ_base
    {

        [Inject] private IGameProfile _gameProfile;

        protected override void Start()
        {
            base.Start();
            if (PPRHD_player_locomotion_rb.Instance.currentPlayerSpeed > PPRHD_player_locomotion_rb.Instance.WalkSpeed)
            {
                // Example: a radius of 0.5 becomes 0.65.
                AimHelpRadius *= 1.3f;
            }
        }

        protected override void OnHitHealth(PPRHD_Health_Base meldevoHealthBase, PPRHD_Damage damage)
        {
            // The multipliers stack in order: 4 for the Hp1 character, the overworlder multiplier
            // while that mode is active, then the buff multiplier. Ten damage with Hp1 and a buff
            // of 1.5, without overworlder mode, gives 60.
            if (_gameProfile.CurrentCharacter == CharacterType.Hp1)
            {
                damage.DamageAmount *= 4f;
            }

            if (PPRHD_Game.OverworlderHealDamageActive)
                damage.DamageAmount *= PPRHD_Game.OverworlderDamageMp;

            damage.DamageAmount *= PlayerBuffs.DamageMultiplier;

            // Immortal targets get no hit marker or shake.
            if (!meldevoHealthBase.Immortal)
            {
                if (meldevoHealthBase.HealthAmount - damageAmount <= 0f)
                    PPRHD_player_feedback.Instance.ShakeSmall(meldevoHealthBase.transform.position);
                PPRHD_player_feedback.Instance.show_hitmarker();
            }


            base.OnHitHealth(meldevoHealthBase, damage);
        }

        protected override void SpawnExplosion(Vector3 point, Vector3? wallNormal)
        {
            // Explosion damage gets the same chain of multipliers as direct hits.
            float explosionDamage = ExplosionDamage;
            if (_gameProfile.CurrentCharacter == CharacterType.Hp1)
            {
                explosionDamage *= 4f;
            }

            if (PPRHD_Game.OverworlderHealDamageActive)
                explosionDamage *= PPRHD_Game.OverworlderDamageMp;

            explosionDamage *= PlayerBuffs.DamageMultiplier;

            var explosionObj = PPRHD_Game.Instance.SpawnExplosion(false, point, owner, ExplosionScale,
                ExplosionDamageToPlayer, explosionDamage, 50f, false, 1f, monoShakeForExplosion, shakeMp);

            explosionObj.DamageType = ExplosionDamageType;
            explosionObj.StripsArmor = ExplosionStripsArmor;
            if (StatusEffectToApplyOnExplosion != null)
                explosionObj.StatusEffectToApply = StatusEffectToApplyOnExplosion;

            // Without a wall normal the explosion is not fitted to a surface.
            if (wallNormal.HasValue)
                explosionObj.SetSurface(point, wallNormal.Value);
            explosionObj.DetonateExplosion();
            // The projectile is destroyed right after the explosion detonates.
            Destroy(gameObject);
        }
    }
}
