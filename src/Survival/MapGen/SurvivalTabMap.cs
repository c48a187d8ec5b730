/*
 * Links the built survival map to the map manager and the enemy manager. The constructor sets up
 * navmesh-based floors from the builder's bounds, root height and floor height, then subscribes to
 * enemy spawns. Each living spawned enemy gets a marker scaled by its body radius, and the marker
 * is removed when that enemy dies. Dispose unsubscribes from the spawn event.
 */
using System;
using AI.Agents;
using UnityEngine;

namespace Survival.MapGen
{
    /// <summary>
    /// Карта на вкладке Tab: этажи строятся по навмешу построенной карты, новые враги получают маркеры,
    /// которые снимаются при их смерти.
    /// </summary>
    public sealed class SurvivalTabMap : IDisposable
    {
        const float NormalBodyRadius = 1.25f;

        // Маркер крупного врага растёт не больше чем вдвое.
        const float MaxIconScale = 2f;

        readonly IMapManager _map;
        readonly PPRHD_EnemyManager _enemies;

        public SurvivalTabMap(IMapManager map, PPRHD_EnemyManager enemies, SurvivalMapBuilder builder)
        {
            _map = map;
            _enemies = enemies;
            // Without a map root, floors are counted from height 0.
            var floor = builder.MapRoot ? builder.MapRoot.position.y : 0f;
            _map.UseNavMeshFloors(builder.NavBounds, floor, builder.Config.FloorHeight);
            _enemies.OnEnemySpawned.AddListener(OnEnemySpawned);
        }

        public void Dispose()
        {
            _enemies.OnEnemySpawned.RemoveListener(OnEnemySpawned);
        }

        void OnEnemySpawned(IAgent enemy)
        {
            var target = enemy.GameObject;
            // Skips enemies that are missing, have no health or are already dead.
            if (!target || enemy.Health == null || enemy.Health.IsDead)
            {
                return;
            }

            var marker = _map.AddMapMarker(target, Vector3.zero, MapManager.MarkerType.Enemy);
            if (marker == null)
            {
                return;
            }

            marker.sizeScale = IconScale(enemy);
            // target is captured so the marker is removed for the same GameObject it was added
            // for, once, on the first death.
            enemy.Health.OnDied.AddOnce(_ => _map.RemoveMapMarker(target));
        }

        static float IconScale(IAgent enemy)
        {
            // Example: BodyRadius 2.5 gives 2.5 / 1.25 = 2, the cap. Agents that are not AIAgent,
            // or are smaller than 1.25, get scale 1.
            return Mathf.Clamp(((enemy as AIAgent)?.BodyRadius ?? 0f) / NormalBodyRadius, 1f, MaxIconScale);
        }
    }
}
