/*
 * Turns primary-action input into projectile shots. Start fetches the shared Ammo entry for this
 * weapon type and connects OnPrimaryAction to Fire, so click, hold and release inputs all attempt
 * a shot. Fire checks ammo and the cooldown, then consumes ammo, spawns a projectile at weaponTip
 * with this object's rotation, raises OnFire and sets the next allowed shot time. Hold arrives on
 * every frame a key is down, so holding the key fires at the cooldown rate.
 */
using DALDELOR.Scripts.Projectiles;
using Sigtrap.Relays;
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    public class FirearmBase : WeaponBase
    {
        public Relay OnFire = new();
        public Relay OnDryFire = new ();
        public Relay OnReload = new ();
        
        [Header("General")]
        [SerializeField] private Transform weaponTip;
        
        [Header("Projectile")]
        [SerializeField] private Projectile spawnedProjectilePrefab;
        [SerializeField] private ProjectileStats projectileStats;
        
        [Header("Cooldown")]
        [SerializeField] private float timeBetweenShots = 0.05f;
        [SerializeField] private int ammoPerShot = 1;
        
        private Ammo ammo;
        private float nextAllowedShotTime;

        private void Start()
        {
            ammo = AmmunitionContainer.Instance.GetAmmoForWeapon(weaponType);
            
            OnPrimaryAction.AddListener((inputType) =>
            {
                Fire();
            });
            
            // Projectiles skip trigger hits on this owner object. SetUp copies these stats into
            // each spawned projectile.
            projectileStats.ProjectileOwner = gameObject;
        }

        private void Fire()
        {
            if (!CanFire())
            {
                // OnDryFire is raised only when ammo is out. A shot blocked only by the cooldown
                // stays silent.
                if (!HasAmmo())
                {
                    OnDryFire?.Dispatch();
                }
                return;
            }
            
            ammo.ConsumeAmmo(ammoPerShot);
            
            SpawnProjectile();
            
            OnFire?.Dispatch();
            
            // A shot at time 2.00 with timeBetweenShots 0.05 keeps InCooldown true while Time.time
            // is below 2.05.
            nextAllowedShotTime = Time.time + timeBetweenShots;
        }

        private bool CanFire()
        {
            return HasAmmo() && !InCooldown();
        }

        private bool HasAmmo()
        {
            return !ammo.IsEmpty();
        }

        private bool InCooldown()
        {
            return nextAllowedShotTime > Time.time;
        }
        
        private void SpawnProjectile()
        {
            Projectile projectile = Instantiate(spawnedProjectilePrefab, weaponTip.position, transform.rotation);
            projectile.SetUp(projectileStats);
        }
    }
}
