/*
 * Holds the prefab references for effects, enemies, pickups and other spawnables in one
 * inspector-edited asset. Enemy lookups read EnemyArchetypesList, not the _EnemyArchetypes
 * dictionary. GetAllSpawnableObjects yields every non-null prefab across the list and both
 * dictionaries.
 */
using AI;
using Sirenix.OdinInspector;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[CreateAssetMenu(fileName = "PPRHD_GameData", menuName = "DALDELOR/PPRHD_GameData", order = 1)]
public class PPRHD_GameData : SerializedScriptableObject
{
    [Header("GAME")]
    public GameObject ExplosionPrefab;
    public GameObject FirePrefab;
    public GameObject DeathWave;

    
    public Dictionary<PPRHD_EnemyType, GameObject> _EnemyArchetypes = new Dictionary<PPRHD_EnemyType, GameObject>();
    public List<EnemyTypeReference> EnemyArchetypesList = new List<EnemyTypeReference>();
    public Dictionary<PPRHD_ItemPickupType, GameObject> PickUpArchetypes = new Dictionary<PPRHD_ItemPickupType, GameObject>();
    public Dictionary<PPRHD_SpawnableObjects, GameObject> SpawnableObjects = new Dictionary<PPRHD_SpawnableObjects, GameObject>();
    [Header("DEBUG")]
    public GameObject DamageNumbers;
    public bool TryGetEnemyPrefab(PPRHD_EnemyType enemyType, out GameObject prefab)
    {
        // The null-conditional makes prefab null both when no entry has this type and when the
        // matching entry's prefab is unassigned.
        prefab = EnemyArchetypesList.FirstOrDefault(x => x.EnemyType == enemyType)?.EnemyPrefab;
        if (prefab == null)
        {
            Debug.LogError($"No archetype {enemyType} was found in enemy manager! (or it has null prefab)", this);
            // Falls back to the Zombie archetype after logging, so the call still returns true for
            // a missing type when Zombie exists. The recursion stops after one step because a
            // failed Zombie lookup returns false.
            if (enemyType != PPRHD_EnemyType.Zombie)
                return TryGetEnemyPrefab(PPRHD_EnemyType.Zombie, out prefab);
            return false;

        }

        return true;
    }

    /// <summary>
    /// The iterator is lazy and yields enemies first, then pickups, then other spawnables.
    /// </summary>
    public IEnumerable<GameObject> GetAllSpawnableObjects()
    {
        // The implicit bool conversion on UnityEngine.Object skips both unassigned and destroyed
        // prefabs.
        foreach (EnemyTypeReference enemyReference in EnemyArchetypesList.Where(o => o.EnemyPrefab))
        {
            yield return enemyReference.EnemyPrefab;
        }
        foreach (GameObject item in PickUpArchetypes.Values.Where(o => o != null))
        {
            yield return item;
        }
        foreach (GameObject item in SpawnableObjects.Values.Where(o => o != null))
        {
            yield return item;
        }
    }
}

[System.Serializable]
public class EnemyTypeReference
{
    public PPRHD_EnemyType EnemyType;
    public GameObject EnemyPrefab;
}
