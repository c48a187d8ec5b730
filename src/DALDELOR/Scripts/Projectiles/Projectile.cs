/*
 * Moves a spawned projectile along its forward axis each frame, scaling its speed by a curve over
 * normalized lifetime. It destroys itself, spawning an optional hit effect, once its lifetime
 * passes the limit or it enters a trigger. SetUp must be called right after spawning to copy
 * speed, lifetime, damage, owner and target. ReverseDirection turns it around at most once.
 */
using DALDELOR;
using DALDELOR.Scripts;
using DALDELOR.Scripts.Firearms;
using UnityEngine;

namespace DALDELOR.Scripts.Projectiles
{
    public class Projectile : MonoBehaviour
    {
        /// <summary>
        /// The default curve stays flat at 1, so speed is constant. The curve is sampled from 0 to
        /// 1 over the lifetime.
        /// </summary>
        [SerializeField] private AnimationCurve speedCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public GameObject vfxOnHit;

        protected GameObject target;
        protected GameObject owner;
        protected float speed;
        private float currentLifetime;
        private float maxLifetime;
        private float damage;
        private Vector3 velocity;
        private bool damageAI;
        private bool reversedDirectionOnce;

        public virtual void SetUp(ProjectileStats projectileStats)
        {
            speed = projectileStats.Speed;
            target = projectileStats.ProjectileTarget;
            damage = projectileStats.Damage;
            maxLifetime = projectileStats.MaxLifetime;
            owner = projectileStats.ProjectileOwner;
            currentLifetime = 0;
            damageAI = projectileStats.DamageAI;
        }

        private void Update()
        {
            // The check runs before time is added, so destruction comes on the first frame after
            // the lifetime has passed maxLifetime.
            if (currentLifetime > maxLifetime)
            {
                DestroyProjectile();
                return;
            }

            currentLifetime += Time.deltaTime;
            Move();
        }

        protected virtual void Move()
        {
            velocity = transform.forward * GetCurrentSpeed();
            transform.position += velocity * Time.deltaTime;
        }

        protected float GetCurrentSpeed()
        {
            // With maxLifetime 2, at 0.5 seconds the curve is sampled at 0.25 and multiplied by
            // speed.
            return speedCurve.Evaluate(currentLifetime / maxLifetime) * speed;
        }

        protected void DestroyProjectile()
        {
            if (vfxOnHit)
            {
                Instantiate(vfxOnHit, transform.position, Quaternion.identity);
            }
            Destroy(gameObject);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Hits in the first 0.1 seconds are ignored, as are hits on the owner's own
            // GameObject. A collider on a child of the owner still counts as a hit.
            if (currentLifetime < 0.1f || other.gameObject == owner)
            {
                return;
            }
            
            DestroyProjectile();
        }

        public void ReverseDirection()
        {
            if (reversedDirectionOnce)
            {
                return;
            }
            
            // Uses the velocity from the latest Move, so the projectile turns back along its
            // actual path of travel.
            transform.rotation = Quaternion.LookRotation(-velocity);
            speed *= 2f;
            damage = 99f;
            damageAI = true;
            reversedDirectionOnce = true;
        }

        protected virtual void Damage()
        {
        }
    }
}
