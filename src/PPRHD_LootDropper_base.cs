/*
 * Supplies the shared spawn routine for loot. It rolls a chance, spawns a random number of pickups
 * at a position, and flings each one outward with a physics velocity.
 */
using DALDELOR.Scripts.ToolsEngine;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using UnityEngine;

public class PPRHD_LootDropper_base : BaseBehaviour
{
    protected virtual void Awake()
    {
    }

    public virtual List<PPRHD_ItemPickup> SpawnLoot(PPRHD_ItemPickupType pickupType, int chanceToSpawn, float Min, float Max, Vector3 position)
    {
        // Returns null when the chance roll fails or this component is disabled; otherwise returns
        // a list, which can be empty if every spawn comes back null.
        if (!RandomUtil.GetChance(chanceToSpawn) || !enabled)
            return null;
            
        var spawnedObjs = new List<PPRHD_ItemPickup>();

        float _AmountDrop = UnityEngine.Random.Range(Min, Max);

        // The float count is compared with an integer counter, so the pickup count is the roll
        // rounded up. A roll of 1.4 spawns two pickups, and a roll of exactly 0 spawns none.
        for (int i = 0; i < _AmountDrop; i++)
        {
            PPRHD_ItemPickup spawnedobj = Singleton<PPRHD_Game>.Instance.SpawnPickup(pickupType, position);
            if (spawnedobj == null)
                continue;
            
            spawnedObjs.Add(spawnedobj);
            AddForceToPickup(position, spawnedobj);
        }

        return spawnedObjs;
    }

    public static void AddForceToPickup(Vector3 position, PPRHD_ItemPickup spawnedobj)
    {
        spawnedobj.GetComponent<PPRHD_ItemPickup>().EnableRB(true);
        // Aims at a random point up to 4 units away on each horizontal axis, at the same height,
        // with a height argument of 3. VelocityChange applies the result regardless of mass.
        Vector3 aux = Blobcreate.ProjectileToolkit.Projectile.VelocityByHeight(
            position,
            position + new Vector3(UnityEngine.Random.Range(-4f, 4f), 0.0f, UnityEngine.Random.Range(-4f, 4f))
            , 3.0f);
        spawnedobj.GetComponent<Rigidbody>().AddForce(aux, ForceMode.VelocityChange);
    }
}
