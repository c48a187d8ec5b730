/*
 * Fires bursts of projectiles from an offset point, shaped by ShootingType and
 * projectileSpreadType. ShootAt stores a target and a direction, working the direction out from
 * the target when it is given Vector3.zero. StartProjectile then cancels any running burst and
 * starts one of three coroutines. Each shot passes through ShootProjectile, which spawns a
 * Projectile, aims it along shootingDirection, rotates it by that shot's offset and hands it the
 * shared projectileStats. Update also fires on a left click toward the point the mouse ray hits.
 * The gizmo methods draw the area a burst can cover, sized by GetShootingDistance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DALDELOR.Scripts;
using UnityEngine;

namespace DALDELOR.Scripts.Projectiles
{
    public class MELDEVO_AI_ProjectileLauncher : BaseBehaviour
    {
        /// <summary>
        /// Full spread in degrees. Shot offsets stay within half of it on either side of the aim.
        /// </summary>
        public float SpreadingAngle = 10f;
        /// <summary>
        /// World-space offset added to the position to give the spawn point. It does not rotate
        /// with the object.
        /// </summary>
        public Vector3 ShootingOffset;
        [SerializeField] private int projectilesAmount = 3;
        [SerializeField] private float delayBetweenShots = 0.15f;
        [SerializeField] private bool isPredicting = true;
        /// <summary>
        /// Random makes StartProjectile switch the spread type to Random. Spread keeps the
        /// configured spread type but zeroes the pitch in random bursts.
        /// </summary>
        public ProjectileShootingType ShootingType;
        [SerializeField] private ProjectileSpreadType projectileSpreadType;
        [SerializeField] private ProjectileStats projectileStats;
        [SerializeField] private Projectile projectile;
        [SerializeField] private bool shootHorizontalyOnly;
        [SerializeField] private LayerMask geometryLayerMask;
        
        /// <summary>
        /// Hold the values from the last ShootAt. ShootProjectile reads both for every shot,
        /// including those started by ShootAtNothing.
        /// </summary>
        [SerializeField] private GameObject target;
        [SerializeField] private Vector3 shootingDirection;

        private void Update()
        {
            // A ray from the main camera through the mouse, up to 100 units long. The aim point is
            // one unit above the hit.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100f))
            {
                Debug.DrawLine(transform.position, hit.point + Vector3.up);

                if (Input.GetMouseButtonDown(0))
                {
                    // The direction is non-zero, so ShootAt uses it as given, and the serialized
                    // target only goes to the projectiles.
                    ShootAt(target, (hit.point + Vector3.up - transform.position).normalized);
                }
            }
        }

        public void ShootAt(GameObject targetToSet, Vector3 directionToSet)
        {
            // A zero direction means the direction must come from the target.
            if (directionToSet == Vector3.zero)
            {
                Vector3 targetPosition = targetToSet.transform.position;
                // targetPosition feeds only the non-predicting branch. PredictDirection reads the
                // target's own position, so horizontal flattening applies only when isPredicting
                // is off.
                if (shootHorizontalyOnly)
                {
                    targetPosition.y = transform.position.y;
                }

                if (isPredicting)
                {
                    directionToSet = PredictDirection(targetToSet);
                }
                else
                {
                    directionToSet = (targetPosition - transform.position).normalized;
                }
            }

            // Stored before the burst starts, so every shot reads the same values. A later ShootAt
            // replaces them and restarts the burst.
            target = targetToSet;
            shootingDirection = directionToSet;
            
            Debug.DrawLine(transform.position, transform.position + (directionToSet * 3f), Color.red, 3f);
            
            StartProjectile();
        }

        /// <summary>
        /// Reuses the stored target and direction. If shootingDirection is zero, projectiles keep
        /// the identity rotation plus their offset, so they face world forward.
        /// </summary>
        public void ShootAtNothing()
        {
            StartProjectile();
        }

        private Vector3 PredictDirection(GameObject predictionTarget)
        {
            // Estimated flight time is distance over speed: 20 units at speed 10 gives 2 seconds.
            float shootingDelay = Vector3.Distance(transform.position, predictionTarget.transform.position) /
                                  projectileStats.Speed;
            Vector3 predictedPosition = PredictPlayerPosition(predictionTarget, shootingDelay);
            Vector3 direction = predictedPosition - transform.position;
            
            return direction.normalized;
        }

        private Vector3 PredictPlayerPosition(GameObject player, float timeToPredict)
        {
            return Vector3.zero;
        }

        /// <summary>
        /// Range is speed times lifetime, so speed 20 and lifetime 2 give 40 units. It falls back
        /// to 1 when no stats are assigned.
        /// </summary>
        public float GetShootingDistance()
        {
            if (projectileStats == null)
            {
                return 1f;
            }
            return projectileStats.Speed * projectileStats.MaxLifetime;
        }
        
        private void StartProjectile()
        {
            // A new burst cancels the rest of the previous one. Projectiles already spawned keep
            // flying.
            StopAllCoroutines();
            if (ShootingType == ProjectileShootingType.Random)
            {
                // This overwrites the serialized field, so later bursts stay Random even after
                // ShootingType changes.
                projectileSpreadType = ProjectileSpreadType.Random;
            }
            
            if (projectileSpreadType == ProjectileSpreadType.Random)
            {
                StartCoroutine(ShootingCoroutineRandom());
            }
            else if (projectileSpreadType == ProjectileSpreadType.Ascending)
            {
                StartCoroutine(ShootingCoroutineAscending());
            }
            else if (projectileSpreadType == ProjectileSpreadType.AtOnce)
            {
                StartCoroutine(ShootingCoroutineAtOnce());
            }
        }

        private void ShootProjectile(Vector3 rotationVector)
        {
            // The shared stats object gets the target before each spawn. Projectile.SetUp copies
            // these fields into the projectile.
            projectileStats.ProjectileTarget = target;
            // The projectile spawns with identity rotation, and LookAt then aims it along
            // shootingDirection. Rotate applies the offset in the projectile's local axes, so x is
            // pitch and y is yaw relative to the aim.
            Projectile spawnedProjectile = Instantiate(projectile, transform.position + ShootingOffset, Quaternion.identity);
            if (shootingDirection != Vector3.zero)
            {
                spawnedProjectile.transform.LookAt(transform.position + ShootingOffset + shootingDirection, Vector3.up);
            }
            spawnedProjectile.transform.Rotate(rotationVector);
            spawnedProjectile.SetUp(projectileStats);
        }

        private IEnumerator ShootingCoroutineRandom()
        {
            int shotProjectilesAmount = 0;
            while (shotProjectilesAmount < projectilesAmount)
            {
                // Pitch and yaw are drawn independently for each shot. With a 10-degree angle,
                // both fall between -5 and 5.
                float x = UnityEngine.Random.Range(-SpreadingAngle / 2, SpreadingAngle / 2);
                float y = UnityEngine.Random.Range(-SpreadingAngle / 2, SpreadingAngle / 2);

                // Spread keeps only the yaw, so shots scatter horizontally.
                if (ShootingType == ProjectileShootingType.Spread)
                {
                    x = 0;
                }

                Vector3 rotation = new Vector3(x, y, 0);
                ShootProjectile(rotation);

                shotProjectilesAmount++;
                // The wait follows every shot, the last one included.
                yield return new WaitForSeconds(delayBetweenShots);
            }
            yield return null;
        }
        
        private IEnumerator ShootingCoroutineAscending()
        {
            int shotProjectilesAmount = 0;
            // Shots are spaced evenly across the full angle. With 3 projectiles at 10 degrees the
            // step is 5 and the yaws are -5, 0 and 5. A single projectile goes straight at yaw 0,
            // which also avoids dividing by zero.
            float stepAngle = projectilesAmount > 1 ? SpreadingAngle / (projectilesAmount - 1) : 0f;
            while (shotProjectilesAmount < projectilesAmount)
            {
                Vector3 rotation = new Vector3(0f, projectilesAmount > 1 ? -(SpreadingAngle / 2) + shotProjectilesAmount * stepAngle : 0f, 0);
                shotProjectilesAmount++;
                ShootProjectile(rotation);
                yield return new WaitForSeconds(delayBetweenShots);
            }
            yield return null;
        }
        
        private IEnumerator ShootingCoroutineAtOnce()
        {
            int shotProjectilesAmount = 0;
            // Makes the same fan as the ascending pattern, but with no wait between shots, so
            // every projectile spawns in the same frame.
            float stepAngle = projectilesAmount > 1 ? SpreadingAngle / (projectilesAmount - 1) : 0f;
            while (shotProjectilesAmount < projectilesAmount)
            {
                Vector3 rotation = new Vector3(0f, projectilesAmount > 1 ? -(SpreadingAngle / 2) + shotProjectilesAmount * stepAngle : 0f, 0);
                shotProjectilesAmount++;
                ShootProjectile(rotation);
            }
            yield return null;
        }
        
        /// <summary>
        /// Draws only for the Random and Spread shooting types, and only while the object is
        /// selected in the editor.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (ShootingType == ProjectileShootingType.Random)
            {
                DrawCone();
            }
            else if (ShootingType == ProjectileShootingType.Spread)
            {
                DrawSpread();
            }
        }
        
        private void DrawCone()
        {
            Vector3 origin = transform.position + ShootingOffset;
            Vector3 forwardVector = transform.forward;
            Vector3 endPoint = origin + forwardVector * GetShootingDistance();
            
            Debug.DrawLine(origin, endPoint);
            
            // Cone edges at half the angle: pitch up and down about the local right axis, yaw left
            // and right about the local up axis. The lines joining their ends outline a four-sided
            // shape.
            Vector3 endRightUp = Quaternion.AngleAxis(SpreadingAngle / 2, transform.right) * forwardVector;
            Vector3 endLeftUp = Quaternion.AngleAxis(SpreadingAngle / 2, transform.up) * forwardVector;
            Vector3 endRightDown = Quaternion.AngleAxis(-SpreadingAngle / 2, transform.right) * forwardVector;
            Vector3 endLeftDown = Quaternion.AngleAxis(-SpreadingAngle / 2, transform.up) * forwardVector;
            
            Vector3 endPointRightUp = origin + endRightUp * GetShootingDistance();
            Vector3 endPointLeftUp = origin + endLeftUp * GetShootingDistance();
            Vector3 endPointRightDown = origin + endRightDown * GetShootingDistance();
            Vector3 endPointLeftDown = origin + endLeftDown * GetShootingDistance();
            
            Debug.DrawLine(origin, endPointRightUp);
            Debug.DrawLine(origin, endPointLeftUp);
            Debug.DrawLine(origin, endPointRightDown);
            Debug.DrawLine(origin, endPointLeftDown);
            
            Debug.DrawLine(endPointRightUp, endPointLeftUp);
            Debug.DrawLine(endPointLeftUp, endPointRightDown);
            Debug.DrawLine(endPointRightDown, endPointLeftDown);
            Debug.DrawLine(endPointLeftDown, endPointRightUp);
        }
        
        private void DrawSpread()
        {
            Vector3 origin = transform.position + ShootingOffset;
            Vector3 forwardVector = transform.forward;
            Vector3 endPoint = origin + forwardVector * GetShootingDistance();
            
            // Both fan edges rotate about world up, outlining the horizontal spread.
            Vector3 endRight = Quaternion.AngleAxis(-SpreadingAngle / 2, Vector3.up) * forwardVector;
            Vector3 endPointRight = origin + endRight * GetShootingDistance();
            
            Vector3 endLeft = Quaternion.AngleAxis(SpreadingAngle / 2, Vector3.up) * forwardVector;
            Vector3 endPointLeft = origin + endLeft * GetShootingDistance();
        
            Debug.DrawLine(origin, endPointRight);
            Debug.DrawLine(origin, endPointLeft);
            Debug.DrawLine(endPointRight, endPointLeft);
        }
    }

    /// <summary>
    /// Settings passed to Projectile.SetUp. Target and owner are hidden in the inspector and filled
    /// in at run time by the launcher or FirearmBase.
    /// </summary>
    [Serializable]
    public class ProjectileStats
    {
        [HideInInspector] public GameObject ProjectileTarget;
        [HideInInspector] public GameObject ProjectileOwner;
        public float Speed;
        public float MaxLifetime;
        public float Damage;
        public bool DamageAI;
    }
}
