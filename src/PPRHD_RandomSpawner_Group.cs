/*
 * Groups random spawners so level scripts can spawn or refill all of them at once.
 */
using System.Collections.Generic;
using System.Linq;
using GarleRix.Scripting;
using UnityEngine;

public class PPRHD_RandomSpawner_Group : MonoBehaviour
{
    public bool SpawnOnStart = true;
    public List<MELDEVO_RandomSpawner> Spawners = new List<MELDEVO_RandomSpawner>();

    private void Awake()
    {
        // The SpawnOnStart copy and the null report reach only the inspector list. The list is
        // then replaced by every spawner in children, and spawners found only there keep their own
        // SpawnOnStart.
        foreach (MELDEVO_RandomSpawner spawner in Spawners)
        {
            if (spawner == null)
            {
                Debug.LogError("PPRHD_RandomSpawner_Group: Null PPRHD_RandomSpawner in the list", this);
            } else
            {
                spawner.SpawnOnStart = SpawnOnStart;
            }
        }
        Spawners = GetComponentsInChildren<MELDEVO_RandomSpawner>().ToList();
    }

    [SLevelScript(Category = "Spawners")]
    public void SpawnAllSpawners()
    {
        foreach (MELDEVO_RandomSpawner spawner in Spawners)
        {
            spawner.CustomSpawn();
        }
    }
    
    [SLevelScript("Refill All Spawners", Category = "Spawners")]
    public void RefilAllSpawners()
    {
        foreach (MELDEVO_RandomSpawner spawner in Spawners)
        {
            spawner.Refil();
        }
    }

    public void AddAllChildrenToTheList()
    {
        Spawners = GetComponentsInChildren<MELDEVO_RandomSpawner>().ToList();
    }

}
