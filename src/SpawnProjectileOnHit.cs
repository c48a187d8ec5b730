/*
 * Makes a damageable object throw projectiles in arcs. On each damage event it plays a sound and,
 * with probability fireProjectileChance, lobs one projectile toward the player. On death it plays
 * the sound and rolls ten times, each success throwing at a random point around itself. Throwing
 * needs a projectile whose MELDEVO_PRJ_AI_base uses a rigidbody; its speed is zeroed and the
 * launch is left to PPRHD_static_tools.ThrowRigidbody.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Assets.Scripts.Utils;
using FMODUnity;
using DALDELOR.Scripts.Weapons;

public class SpawnProjectileOnHit : BaseBehaviour
{
    public GameObject projectile;
    [EventRef]
    public string projectileSpawnSound;
    
    public float fireProjectileChance = 0.5f;
    public Vector2 angleMinMax = new Vector2(25, 45);
    public Vector2 spreadAmountForParabola = new Vector2(10, 10);
    
    void Start()
    {
        // Both listeners need a PPRHD_Health_Base on this same object when Start runs.
        GetComponent<PPRHD_Health_Base>().OnDamaged.AddListener(damage => {
            GameSounds.Instance.PlayOneShot(projectileSpawnSound, transform.position);

            if (RandomUtil.GetChance(fireProjectileChance))
            {
                // The launch point is 3 units above this object, and the target is the player's
                // position at the moment of damage.
                FireProjectileParabola(transform.position + Vector3.up * 3, Singleton<PPRHD_player_locomotion_rb>.Instance.transform.position);
            }  
        });
        GetComponent<PPRHD_Health_Base>().OnDied.AddListener(damage =>
        {
            GameSounds.Instance.PlayOneShot(projectileSpawnSound, transform.position);

            // The rolls are independent: at chance 0.5, on average 5 of the 10 throws happen.
            for (int i = 0; i < 10; i++)
            {
                if (RandomUtil.GetChance(fireProjectileChance))
                {
                    FireProjectileParabola(transform.position + Vector3.up * 3, PPRHD_static_tools.FindRandomPositionInRadius(transform.position, 5, 7));
                }             
            }
        });
    }
    
    private void FireProjectileParabola(Vector3 firePointPosition, Vector3 targetPosition)
    {
        // The target is shifted on X and Z only, e.g. by up to ±10 units each with the default
        // (10, 10).
        float randomX = UnityEngine.Random.Range(-spreadAmountForParabola.x, spreadAmountForParabola.x);
        float randomZ = UnityEngine.Random.Range(-spreadAmountForParabola.y, spreadAmountForParabola.y);

        var spread = new Vector3(randomX, 0, randomZ);

        var projObj = Instantiate(projectile, firePointPosition, Quaternion.identity);
        var projComp = projObj.GetComponent<MELDEVO_PRJ_AI_base>();

        // A projectile without a rigidbody stays where it was instantiated, and only a log line is
        // written.
        if (projComp.IsUsingRigidbody)
        {
            projComp.speed = 0;
            projComp.owner = gameObject;
            projComp.RigidBody.useGravity = true;
            // The launch angle is drawn from angleMinMax, 25 to 45 by default.
            PPRHD_static_tools.ThrowRigidbody(firePointPosition, targetPosition + spread, projComp.RigidBody, RandomUtil.Range(angleMinMax));
        }
        else
        {
            Debug.Log("Can't fire projectile parabola because projectile is not using rigidbody");
        }
    }
}
