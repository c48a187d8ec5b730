/*
 * Spawns an object from a PPRHD_SpawnableObjects set at this position, on Start, on enable, or
 * through level-script calls, and tracks it for saving. If the spawned object has a
 * PPRHD_Health_Base, its death raises _onDied and OnDied. If auto-respawn is on, it also schedules
 * a new spawn after autoRespawnTime seconds. The State records whether anything was spawned and
 * the savable id of the object still present. SpawnObj(true) uses that record to reattach the
 * saved object or to skip spawning.
 */
using AI.Agents;
using System;
using UnityEngine;
using Zenject;
using Sigtrap.Relays;
using Cysharp.Threading.Tasks;
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using Saves;
using UnityEngine.Events;
using UnityTimer;
using Object = UnityEngine.Object;

public class MELDEVO_RandomSpawner : MELDEVO_ScriptingEntity_base, ISavable
{

    [Inject]
    private ILevelProgress _levelProgress;
    [Header("Basic")]
    public PPRHD_SpawnableObjects ObjectToSpawn;
    public bool SpawnOnStart = true;
    public bool SpawnOnEnable = false;
    public bool autoRespawnIfObjectDied = false;
    public float autoRespawnTime = 10f;
    public bool SpawnVFX = true;
    public bool SpawnWithGroundOffset = true;
    private State _state = new State();
    private GameObject _spawnedObject;
    
    Timer _respawnTimer;
    
    [SerializeField]
    private UnityEvent _onDied;

    public Relay OnDied = new Relay();

    private void Start()
    {
        if (SpawnOnStart)
        {
            SpawnObj(true);
        }
    }

    private void OnEnable()
    {
        if (SpawnOnEnable)
        {
            SpawnObj(true);
        }
    }


    [SLevelScript(Category ="Spawners")]
    public void CustomSpawn()
    {
        SpawnObj(false);
    }
    /// <summary>
    /// Spawns only when no tracked object exists. It cancels any pending auto-respawn so the timer
    /// cannot add a second object.
    /// </summary>
    public void Refil()
    {
        if (!_spawnedObject)
        {
            _respawnTimer?.Cancel();
            SpawnObj(false);
        }
    }

    [SLevelScript("Spawn Object", Category = "Spawners")]
    public GameObject SpawnObj(bool tryLoad = false)
    {

        // AddOnce means each spawned object's death is reported once, and re-registering happens
        // only through a later spawn.
        void CheckAutoRespawn()
        {
            if (_spawnedObject != null && _spawnedObject.TryGetComponent<PPRHD_Health_Base>(out var h))
            {
                h.OnDied.AddOnce((_) =>
                {
                    _onDied.Invoke();
                    OnDied.Dispatch();
                    if (autoRespawnIfObjectDied)
                    {
                        _respawnTimer = UnityTimer.Timer.Register(
                            duration: autoRespawnTime,
                            onComplete: () =>
                            {
                                // The default tryLoad is false, so a timed respawn always creates
                                // a new object.
                                SpawnObj();
                            },
                            autoDestroyOwner: this
                        );
                    }
                });
            }
        }
        
        // There are three outcomes when tryLoad is true and something was spawned before. With a
        // saved id, the object is reattached. With no id and auto-respawn off, nothing spawns and
        // null is returned. With no id and auto-respawn on, a fresh object is spawned below.
        if (tryLoad && _state.Spawned)
        {
            if (!_state.LeftPickupId.IsNullOrEmpty())
            {
                // If the lookup finds nothing, _spawnedObject becomes null and CheckAutoRespawn
                // registers nothing.
                _spawnedObject =  _levelProgress.GetSavable<Transform>(_state.LeftPickupId)?.gameObject;
                CheckAutoRespawn();
                return _spawnedObject;
            }

            if (!autoRespawnIfObjectDied)
            {
                return null;
            }
        }
         
        

        
        Vector3 pos = transform.position;
        // Lifts the spawn point by one world unit; the same point is used for the VFX.
        Vector3 offset = SpawnWithGroundOffset ? Vector3.up : Vector3.zero;

        pos += offset;

        GameObject go = Singleton<PPRHD_Game>.Instance.SpawnRandomObj(ObjectToSpawn, pos);
        if (SpawnVFX)
        {
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Spawn, pos, Vector3.up);
        }
        _spawnedObject = go;
        
        // Setting this flag turns DontSave false, so the spawner is saved from now on.
        _state.Spawned = true;
        
        CheckAutoRespawn();
        

        return go;
    }

    public Type SavedDataType => typeof(State);
    /// <summary>
    /// Nothing is written to the save until the first spawn.
    /// </summary>
    public bool DontSave => !_state.Spawned;

    public object Save()
    {
        // An empty id records that the spawned object was gone at save time, which later drives
        // the branch at the top of SpawnObj.
        _state.LeftPickupId = _state.Spawned && _spawnedObject 
            ? _levelProgress.GetSavableGuidIfActual(_spawnedObject) 
            : string.Empty;
        return _state;
    }

    public void Load(object data)
    {
        // The loaded record is used by later SpawnObj(true) calls.
        _state = (State)data;
    }

    [Serializable]
    public class State
    {
        public bool Spawned;
        public string LeftPickupId;
    }
}
