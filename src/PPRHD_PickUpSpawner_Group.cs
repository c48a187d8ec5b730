/*
 * Groups pickup spawners, pushes its SpawnOnStart onto each, and counts their pickups. It raises
 * OnPickupPickedUp for every pickup taken and AllItemsPickedUp when the taken count reaches the
 * counted total. Each spawner reports its pickups through OnAllPickupsSpawned, and each pickup's
 * relay is hooked with AddOnce.
 */
using System.Collections.Generic;
using System.Linq;
using GarleRix.Scripting;
using UnityEngine;
using UnityEngine.Events;

public class PPRHD_PickUpSpawner_Group : MonoBehaviour
{
    public bool SpawnOnStart = true;
    public List<PPRHD_pickup_spawner> PickupSpawners = new List<PPRHD_pickup_spawner>();
    public UnityEvent AllItemsPickedUp;
    [SLevelScript(Category = "Pickups")]
    public UnityEvent OnPickupPickedUp;
    
    private readonly List<PPRHD_ItemPickup> _allSpawnedItems = new();
    
    private int _pickupCount;
    private int _pickupPickedUpCount;

    private List<PPRHD_ItemPickup> _currentlyExistingSpawnedPickups = new List<PPRHD_ItemPickup>();

    private void Awake()
    {
        // An empty list means every spawner in children is gathered; a filled list only drops null
        // entries.
        if (PickupSpawners.Count == 0)
        {
            PickupSpawners = GetComponentsInChildren<PPRHD_pickup_spawner>().ToList();
        }
        else
        {
            PickupSpawners = PickupSpawners.Where(x => x != null).ToList();
        }

        foreach (var spawner in PickupSpawners)
        {
            spawner.SpawnOnStart = SpawnOnStart;
            // Pickups a spawner already holds go into _allSpawnedItems but are not counted or
            // hooked.
            _allSpawnedItems.AddRange(spawner.spawnedPickups);
            spawner.OnAllPickupsSpawned.AddOnce(SubscribeAllSpawnedPickups);
        }
    }

    private void SubscribeAllSpawnedPickups(List<PPRHD_ItemPickup> pickups)
    {
        foreach (var pickUp in pickups)
        {
            pickUp.OnItemPickedUpRelay.AddOnce(CountPickedUpPickups);
            // Only pickups reported through the relay add to the count compared in
            // CountPickedUpPickups.
            _pickupCount++;
            _allSpawnedItems.Add(pickUp);
        }
    }

    private void CountPickedUpPickups()
    {
        OnPickupPickedUp?.Invoke();
        
        _pickupPickedUpCount++;
        // With 3 counted pickups, taking the third raises AllItemsPickedUp.
        if (_pickupCount == _pickupPickedUpCount)
        {
            AllItemsPickedUp?.Invoke();
        }
    }

    public void RefilAllSpawners()
    {
        foreach (var item in PickupSpawners)
        {
            item.Refil();
        }
    }
    
    [SLevelScript("Spawn Pickups", Category = "Pickups")]
    public void SimpleSpawn()
    {
        foreach (var item in PickupSpawners)
        {
            item.SpawnPickupSimple();
        }
    }

    /// <summary>
    /// This replaces the list without repeating Awake's wiring.
    /// </summary>
    public void AddAllChildrenToTheList()
    {
        PickupSpawners = GetComponentsInChildren<PPRHD_pickup_spawner>().ToList();
    }
}
