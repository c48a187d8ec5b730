/*
 * Keeps loot lists for several events (jump, jump kill, death, director death, player hit) and
 * routes the event methods to a list. SpawnPickups spawns each entry of a list through the global
 * pickup spawner at this object's position, optionally with a randomized amount.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class prop_loot_drop : MonoBehaviour
{
    public List<pprhd_loot_obj> object_to_spawn_on_jump = new List<pprhd_loot_obj>();
    public List<pprhd_loot_obj> objects_to_spawn_on_jump_death = new List<pprhd_loot_obj>();
    public List<pprhd_loot_obj> objects_to_spawn_on_death = new List<pprhd_loot_obj>();
    public List<pprhd_loot_obj> objects_to_spawn_on_death_by_director = new List<pprhd_loot_obj>();

    public List<pprhd_loot_obj> objects_to_spawn_on_hit_by_player = new List<pprhd_loot_obj>();

    private GameObject player_collider;

    /// <summary>
    /// Hidden in the inspector and set from code; when true, a death also spawns the director list.
    /// </summary>
    [HideInInspector] public bool spawn_director_loot;

    private void Start()
    {
    }

    private void OnGotDamageByPlayer(float damage, Vector3 pos, Vector3 force, GameObject attacker)
    {
    }

    private void on_player_jumped()
    {
        spawn_objects(object_to_spawn_on_jump);
    }

    private void on_death()
    {
        spawn_objects(objects_to_spawn_on_death);

        // The director list is spawned in addition to the normal death list, not instead of it.
        if (spawn_director_loot) spawn_objects(objects_to_spawn_on_death_by_director);
    }

    private void on_jump_killed_object()
    {
        spawn_objects(objects_to_spawn_on_jump_death);
    }

    private void spawn_objects(List<pprhd_loot_obj> lootObjs)
    {
    }
    
    //pickups
    
    private void SpawnPickups(List<pprhd_loot_obj> lootObjs)
    {
        foreach (var item in lootObjs)
        {
            int amount = item.amount;
            // The integer Random.Range excludes its upper bound, so amount 2 with randomAmountMax
            // 5 gives 2, 3 or 4.
            if(item.randomAmountMax > 0)
                 amount = Random.Range(item.amount, item.randomAmountMax);
            
            // Every pickup appears at this object's position, whatever the entry.
            Singleton<PPRHD_item_pickups_global_spawner>.Instance.SpawnPickup(item.loot_object.gameObject, amount, transform.position);
        }
    }
}

/// <summary>
/// One loot entry; a randomAmountMax of zero or less keeps amount fixed.
/// </summary>
[System.Serializable]
public class pprhd_loot_obj
{
    public GameObject loot_object;
    public int amount;
    public int randomAmountMax;
}
