/*
 * Spawns pickup prefabs at a point and throws them outward, either at random with a ballistic arc
 * or evenly spaced around a circle. Each spawned object must have a PPRHD_ItemPickup and a
 * Rigidbody. Its rigidbody is switched on, then a VelocityChange impulse is applied. The four
 * serialized prefabs are references that callers can pass in as the pickup argument.
 */
using UnityEngine;

/// <summary>
/// Is used to spawn item pickups on level.
/// </summary>
public class PPRHD_item_pickups_global_spawner : DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_item_pickups_global_spawner>
{
    [SerializeField] public GameObject healthPickup;
    [SerializeField] public GameObject pistolAmmoPickup;
    [SerializeField] public GameObject shotgunAmmoPickup;
    [SerializeField] public GameObject bloodPieces;

    /// <summary>
    /// Spawns nothing when amount is 0 or less. VelocityChange sets the speed change directly and
    /// ignores the body's mass.
    /// </summary>
    public void SpawnPickup(GameObject pickup, int amount, Vector3 spawnPosition)
    {
        for (int i = 0; i < amount; i++)
        {
            var item = Instantiate(pickup, spawnPosition, Quaternion.identity);
        
            item.GetComponent<PPRHD_ItemPickup>().EnableRB(true);
            
            // The target point lies up to 4 units off on each horizontal axis at the spawn height,
            // so each item flies to a different point nearby. The third argument, 3, is passed to
            // VelocityByHeight as the height.
            Vector3 p = Blobcreate.ProjectileToolkit.Projectile.VelocityByHeight
                (spawnPosition, spawnPosition + new Vector3(Random.Range(-4F,4F), 0F, Random.Range(-4F,4F)), 3F);

            item.GetComponent<Rigidbody>().AddForce(p, ForceMode.VelocityChange);
        }
    }
    
    /// <summary>
    /// Picks an angle in 0 to 360 degrees and returns a point at that distance from center in the
    /// x-y plane; z is copied unchanged.
    /// </summary>
    Vector3 RandomCircle(Vector3 center, float radius)
    {
        float ang = Random.value * 360f;
        Vector3 pos;
        pos.x = center.x + radius * Mathf.Sin(ang * Mathf.Deg2Rad);
        pos.y = center.y + radius * Mathf.Cos(ang * Mathf.Deg2Rad);
        pos.z = center.z;
        return pos;
    }
    
    public void SpawnPickupsRadial(GameObject pickup, Vector3 spawnPosition, int _numberOfProjectiles)
    {
        // Spaces the items evenly by angle. For example, 4 items get 0, 90, 180 and 270 degrees,
        // giving pushes along +z, +x, -z and -x. With 0 items the loop does not run.
        float _angleStep = 360f / _numberOfProjectiles;
        float _angle = 0F;
        float y_distance = 1f;
    
        for (int i = 0; i <= _numberOfProjectiles - 1; i++)
        {
            float projectileDirXposition = spawnPosition.x + Mathf.Sin((_angle * Mathf.PI) / 180)*y_distance;
            float projectileDirYposition = spawnPosition.y + Mathf.Cos((_angle * Mathf.PI) / 180)*y_distance;
   
            Vector3 projectileVector = new Vector3(projectileDirXposition, projectileDirYposition, 0);
            // Only the x and y offsets survive the conversion to Vector2, which drops z. The
            // vector (sin a, cos a) is already unit length, so the push is a horizontal velocity
            // change of 1 whatever spawnPosition.z is.
            Vector2 projectileDirection = (projectileVector - spawnPosition).normalized;

            var item = Instantiate(pickup, spawnPosition, Quaternion.identity);
            item.GetComponent<PPRHD_ItemPickup>().EnableRB(true);
            item.GetComponent<Rigidbody>().AddForce(new Vector3(projectileDirection.x,0,projectileDirection.y), ForceMode.VelocityChange);

           _angle += _angleStep;
        }
    }

}
