/*
 * Places pickups of one type along a spline and saves which of them are left. On a fresh run it
 * spawns evenly spaced pickups and marks its state as spawned. When loaded state says spawning
 * already happened, it fetches the saved pickups by id instead. Taken pickups leave
 * spawnedPickups, so Save stores only the ids still present.
 */
using System.Collections.Generic;
using System.Linq;
using Saves;
using UnityEngine;
using UnityEngine.Splines;
using Zenject;

public class PPRHD_SplinePickupSpawner : BaseBehaviour, ISavable
{
    [Inject] private ILevelProgress _levelProgress;

    public SplineContainer spline;

    public PPRHD_ItemPickupType PprhdPickupType = PPRHD_ItemPickupType.coin;
    public int amountOfItemsTotal = 5;
    public float itemAfterNUnits = -1;

    [Header("Pickup Settings")] public bool canBePickedUp = true;

    public bool spawnWithGroundOffset = true;
    public bool lyingOnGround;

    public List<PPRHD_ItemPickup> spawnedPickups = new List<PPRHD_ItemPickup>();

    private void Start()
    {
        SplineInstantiate _splineInstantiate = GetComponent<SplineInstantiate>();
        if (_splineInstantiate != null)
        {
            // A SplineInstantiate on this object supplies the count, truncating MinSpacing to an
            // int, and is then disabled.
            amountOfItemsTotal = (int)_splineInstantiate.MinSpacing;
            _splineInstantiate.enabled = false;
        }

        SpawnAlongSpline(true);
    }

    public void SpawnAlongSpline(bool tryLoad = false)
    {
        if (spline == null || spline.Spline == null)
        {
            return;
        }

        // Only Start passes tryLoad, so a call with no argument always spawns fresh.
        if (tryLoad && _state.Spawned)
        {
            if (_state.LeftPickupsIds != null && _state.LeftPickupsIds.Any())
            {
                var saved = _levelProgress.GetSavables<PPRHD_ItemPickup>(_state.LeftPickupsIds).ToList();
                // The ids are cleared after the lookup; Save rebuilds them from spawnedPickups.
                _state.LeftPickupsIds.Clear();
                
                foreach (var pickup in saved)
                {
                    pickup.OnItemPickedUp.AddListener(() => OnPickedUp(pickup));
                }
                    
                spawnedPickups.AddRange(saved);
            }
            
            return;
        }

        int count = GetSpawnCount();
        var splineContainer = spline.Spline;

        for (int i = 0; i < count; i++)
        {
            // t spans 0 to 1 inclusive, so 5 items give 0, 0.25, 0.5, 0.75 and 1; a single item
            // sits at the midpoint.
            float t = count > 1 ? (float)i / (count - 1) : 0.5f;

            splineContainer.Evaluate(t, out var position, out var tangent, out var up);

            // Spline evaluation gives local-space points, so they are moved into world space with
            // the container's transform.
            Vector3 worldPosition = spline.transform.TransformPoint(position);

            if (spawnWithGroundOffset && !lyingOnGround)
            {
                worldPosition += Vector3.up;
            }

            var pickup = PPRHD_Game.Instance.SpawnPickup(PprhdPickupType, worldPosition);

            if (pickup == null)
                continue;
            
            pickup.lyingOnGround = lyingOnGround;

            pickup.MakePickable(canBePickedUp);
            pickup.OnItemPickedUp.AddListener(() => OnPickedUp(pickup));
            spawnedPickups.Add(pickup);
        }

        _state.Spawned = true;
    }

    private int GetSpawnCount()
    {
        if (itemAfterNUnits > 0 && spline != null && spline.Spline != null)
        {
            float totalLength = spline.Spline.GetLength();
            // Length 10 with spacing 3 gives floor(3.33) + 1 = 4 items, covering both ends, and
            // never fewer than one.
            return Mathf.Max(1, Mathf.FloorToInt(totalLength / itemAfterNUnits) + 1);
        }

        return amountOfItemsTotal;
    }

    private void OnPickedUp(PPRHD_ItemPickup pickup)
    {
        spawnedPickups.Remove(pickup);
    }

    private State _state = new();

    [System.Serializable]
    public class State
    {
        public bool Spawned;
        public List<string> LeftPickupsIds;
    }

    public System.Type SavedDataType => typeof(State);
    /// <summary>
    /// Nothing is saved until pickups have spawned.
    /// </summary>
    public bool DontSave => !_state.Spawned;

    public object Save()
    {
        _state.LeftPickupsIds = _levelProgress.FilterActualSavables(spawnedPickups);
        return _state;
    }

    public void Load(object data)
    {
        _state = (State)data;
    }
}
