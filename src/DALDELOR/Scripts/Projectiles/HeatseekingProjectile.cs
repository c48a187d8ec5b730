/*
 * Moves like a base projectile, and once homingDelay seconds have passed after SetUp it also turns
 * its forward direction toward the target a little each frame.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Projectiles
{
    public class HeatseekingProjectile : Projectile
    {
        [SerializeField] private float homingSpeed = 1;
        [SerializeField] private float homingDelay = 0.5f;
        private float homingStartTimestamp;

        public override void SetUp(ProjectileStats projectileStats)
        {
            base.SetUp(projectileStats);
            homingStartTimestamp = Time.time + homingDelay;
        }

        protected override void Move()
        {
            base.Move();
            if (Time.time < homingStartTimestamp)
            {
                return;
            }

            Vector3 direction = target.transform.position - transform.position;

            // The turn per frame is capped at homingSpeed × deltaTime radians. For example, 1 ×
            // 0.02 gives 0.02 rad, so turning takes time instead of snapping onto the target.
            Vector3 newDir = Vector3.RotateTowards(transform.forward, direction, homingSpeed * Time.deltaTime, 0);
            transform.rotation = Quaternion.LookRotation(newDir);
        }
    }
}
