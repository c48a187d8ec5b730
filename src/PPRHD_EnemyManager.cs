/*
 * Creates enemies from prefabs that the injected game data looks up by enemy type. Instances are
 * made through the Zenject container so their injections are filled, and each is announced on
 * OnEnemySpawned. An overload also sets the sensor's player-detected flag, and GetStationaryRadius
 * reports and caches the PPRHD_AI_PositionLock radius of a type's prefab.
 */
using System;
using System.Collections.Generic;
using AI.Agents;
using Installers.Base;
using DALDELOR.Scripts.ToolsEngine;
using Sigtrap.Relays;
using UnityEngine;
using Zenject;

public class PPRHD_EnemyManager : BaseBehaviour, IBindable
{
    [Inject] private DiContainer diContainer;
    [Inject] private PPRHD_GameData gameData;

    public readonly Relay<IAgent> OnEnemySpawned = new Relay<IAgent>();

    [Obsolete]
    public string DbgSpawnEnemy(PPRHD_EnemyType archetypeToSpawn)
    {
        // Debug path: it raycasts 100 units from the screen center and uses plain Instantiate, so
        // the enemy gets no injection and no OnEnemySpawned dispatch.
        if (gameData.TryGetEnemyPrefab(archetypeToSpawn, out var prefab) == false)
        {
            return $"No archetype {archetypeToSpawn} was found in enemy manager!";
        }

        if (Physics.Raycast(Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)), out var hit, 100))
        {
            var pos = hit.point;
            Instantiate(prefab, pos, Quaternion.identity);
            return $"{archetypeToSpawn} was spawned  at {pos}";
        }
        else
        {
            return $"No archetype {archetypeToSpawn} was found in enemy manager!";
        }
    }

    public IAgent SpawnEnemy(PPRHD_EnemyType archetypeToSpawn, Vector3 posToSpawn, Quaternion rotation)
    {
        if (gameData.TryGetEnemyPrefab(archetypeToSpawn, out var prefab) == false)
        {
            // An unknown type returns null, and the overload below passes that null on.
            return null;
        }
        
        var agent = diContainer.InstantiatePrefabForComponent<IAgent>(prefab, posToSpawn, rotation, null);
        agent.EnemyType = archetypeToSpawn;
        // Listeners receive the agent after EnemyType is set.
        OnEnemySpawned.Dispatch(agent);
        return agent;
    }

    public IAgent SpawnEnemy(PPRHD_EnemyType archetypeToSpawn, Vector3 posToSpawn, Quaternion rotation, bool attackPlayerImmediately)
    {
        var enemy = SpawnEnemy(archetypeToSpawn, posToSpawn, rotation);
        if (enemy == null) return null;
        enemy.Sensor.IsPlayerDetected = attackPlayerImmediately;
        return enemy;
    }

    /// <summary>
    /// Keyed by the enum's integer value.
    /// </summary>
    private readonly Dictionary<int, float> _stationaryRadius = new Dictionary<int, float>();

    // приближённый радиус недвижимого врага
    public float GetStationaryRadius(PPRHD_EnemyType enemyType)
    {
        if (_stationaryRadius.TryGetValue((int)enemyType, out var cached)) return cached;

        var radius = 0f;
        if (gameData.TryGetEnemyPrefab(enemyType, out var prefab))
        {
            // Inactive children are included; on a prefab Awake has not run, so GetRadius looks up
            // the NavMeshAgent itself and uses the prefab's scale.
            var lockComp = prefab.GetComponentInChildren<PPRHD_AI_PositionLock>(true);
            if (lockComp) radius = lockComp.GetRadius();
        }

        // A type with no prefab or no lock component caches 0 and is never looked up again.
        _stationaryRadius[(int)enemyType] = radius;
        return radius;
    }
}
