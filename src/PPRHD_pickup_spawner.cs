/*
 * Spawns a row of item pickups of one type, tracks those not yet taken, and saves them so a
 * reloaded level restores only the remaining ones. SpawnPickup either rebuilds the list from saved
 * IDs or creates new pickups through the game singleton, subscribing to each pickup's picked-up
 * event. That event removes the pickup from spawnedPickups and raises the spawner's own events.
 * With autoRespawn, once the list is empty it respawns the full row after a delay. Save and Load
 * exchange the State object, whose Spawned flag also decides whether anything is saved.
 */
using UnityEngine;
using UnityEngine.Events;

using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using GarleRix.Scripting;
using Sigtrap.Relays;
using UnityTimer;
using Zenject;

public class PPRHD_pickup_spawner : MELDEVO_ScriptingEntity_base, Saves.ISavable
{
    [Inject]
    private Saves.ILevelProgress _levelProgress;
    
    [Header("ItemSpawner")]
    public bool SpawnOnStart = true;
    public bool SpawnOnEnable;

    public bool autoRespawn;
    public float autoRespawnTime = 10;


    [Header("SpawnedItemParams")]
    public PPRHD_ItemPickupType PprhdPickupType;

    public bool canBePickedUp = true;
	[FMODUnity.EventRef]
    public string PickUpSound;
    public bool SpawnWithGroundOffset = true;

    public bool MakeRBOnSpawn;
    public int ArrayElementsCount = 1;
    public List<PPRHD_ItemPickup> spawnedPickups = new List<PPRHD_ItemPickup>();


    /// <summary>
    /// Save data shared with SpawnPickup, replaced whole by Load.
    /// </summary>
    private State _state = new State();

    public bool SpawnedOnce { get; private set; }
    
   
    
    public bool lyingOnGround;

    [SLevelScript(Category = "Pickups")] public UnityEvent OnPickupPickedUp;
    public Relay OnPickupPickedUpRelay;

    public Relay<List<PPRHD_ItemPickup>> OnAllPickupsSpawned = new Relay<List<PPRHD_ItemPickup>>();
    
    public string PickUpMessageStory;

    /// <summary>
    /// Passing tryLoad lets a spawner already spawned in saved progress restore its leftovers
    /// instead of spawning a new row. This depends on Load having replaced _state before Start
    /// runs.
    /// </summary>
    protected override void Start() {
        if (SpawnOnStart)
        {
            SpawnPickup(true);
        }
    }

    void OnEnable() {
        if (SpawnOnEnable)
        {
            SpawnPickup(false);
        }
    }

    [SLevelScript("Spawn Pickup", Category = "Pickups")]
    public void SpawnPickupSimple() {
        SpawnPickup(false);
    }

    public void MakePickable(bool pickable)
    {
        foreach (PPRHD_ItemPickup _pickup in spawnedPickups)
        {
            _pickup.MakePickable(pickable);
        }
    }

    public void Refil()
    {
        // Does nothing when at least ArrayElementsCount pickups remain. Otherwise only the missing
        // pickups are spawned, in the row's first slots.
        if (spawnedPickups.Count < ArrayElementsCount) {

            SpawnPickup(false, ArrayElementsCount - spawnedPickups.Count);
        }
    }

    public List<PPRHD_ItemPickup> SpawnPickup(bool tryLoad = false, int count = -1)
    {
        var spawned = new List<PPRHD_ItemPickup>();
        // Restore path. It returns here whether or not saved IDs remain, so a spawner whose
        // pickups were all taken spawns nothing. The IDs are cleared so that a later save records
        // the current list.
        if (tryLoad && _state.Spawned) {
            if (_state.LeftPickupsIds.Any()) {
                spawned = _levelProgress.GetSavables<PPRHD_ItemPickup>(_state.LeftPickupsIds).ToList();
                    
                _state.LeftPickupsIds.Clear();
                foreach (PPRHD_ItemPickup pickup in spawned) {
                    pickup.OnItemPickedUp.AddListener(()=> OnSpawnedItemPickedUp(pickup));
                }

                spawnedPickups.AddRange(spawned);
                OnAllPickupsSpawned?.Dispatch(spawned);
            }
 
            SpawnedOnce = true;
            return spawned;
        }

        // A negative count means a full row of ArrayElementsCount. Each pickup sits 3 units
        // further along the spawner's right axis, so 3 pickups get offsets of 0, 3 and 6.
        for (int i = 0;i<(count < 0 ? ArrayElementsCount : count); i++)
        {
            PPRHD_ItemPickup itemPickupSpawn;

            Vector3 PIckupSpawnPosition = Vector3.zero;
            // Raised one unit unless the item is meant to lie on the ground.
            if (SpawnWithGroundOffset && !lyingOnGround)
            {
                PIckupSpawnPosition = Vector3.up ;
            }
            Vector3 PIckupSpawnPosition2 = transform.position + PIckupSpawnPosition + (transform.right * i * 3);
            itemPickupSpawn = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_Game>.Instance.SpawnPickup(PprhdPickupType, PIckupSpawnPosition2);

                


                
            


            if (itemPickupSpawn != null)
            {
                var pickupCore = itemPickupSpawn.GetComponent<PPRHD_ItemPickup>();
                pickupCore.OnItemPickedUp.AddListener(()=> OnSpawnedItemPickedUp(pickupCore));
                itemPickupSpawn.lyingOnGround = lyingOnGround;
                itemPickupSpawn.EnableRB(MakeRBOnSpawn);
                spawned.Add(itemPickupSpawn);
            
                // With SpawnOnStart, the first pickup ever spawned gets no sparks. SpawnedOnce
                // turns true after it, so later pickups, restores and respawns do get sparks.
                // Without SpawnOnStart, every pickup gets sparks.
                if (SpawnOnStart)
                {
                    if (SpawnedOnce)
                    {
                        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Sparks, PIckupSpawnPosition2, Vector3.up, scale: 1f);
                    }
                }
                else
                {
                    PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Sparks, PIckupSpawnPosition2, Vector3.up, scale: 1f);    
                }
                
                itemPickupSpawn.MakePickable(canBePickedUp);
                
                spawnedPickups.Add(itemPickupSpawn);

                SpawnedOnce = true;
            }
        }

        OnAllPickupsSpawned?.Dispatch(spawned);
        
        // Marked even when no pickup was created, which also enables saving.
        _state.Spawned = true;
        return spawned;
    }

    private void OnSpawnedItemPickedUp(PPRHD_ItemPickup itemPickup) {
        spawnedPickups.Remove(itemPickup);
        OnPickupPickedUp?.Invoke();
        OnPickupPickedUpRelay?.Dispatch();
        if (PickUpMessageStory != "")
        {
            DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.DrawMessageStory(PickUpMessageStory, false);
        }
        if (PickUpSound != "")
        {
            GameSounds.Instance.PlayOneShot(PickUpSound, transform.position);
        }
        // Respawns only when the last tracked pickup is taken. The new row is made pickable
        // regardless of canBePickedUp, and autoDestroyOwner ties the timer to this component.
        if (autoRespawn && spawnedPickups.Count == 0) {
            Timer.Register(autoRespawnTime, () => {
                var spawned = SpawnPickup(false);
                foreach (PPRHD_ItemPickup pickupSpawn in spawned)
                {
                    pickupSpawn.MakePickable(true);
                }
            }, autoDestroyOwner: this);
        }
    }

    #region ISavable
    public Type SavedDataType => typeof(State);
    /// <summary>
    /// Nothing is saved until a first spawn has run.
    /// </summary>
    public bool DontSave => !_state.Spawned;

    [Serializable]
    public class State{
        public bool Spawned;
        public List<string> LeftPickupsIds;
    }
    
    public object Save()
    {
        // Stores only the IDs that the level progress keeps from the pickups still in the list.
        _state.LeftPickupsIds = _levelProgress.FilterActualSavables(spawnedPickups);
            
        return _state;
    }

    public void Load(object data)
    {
        _state = (State) data;
    }
    #endregion
}
