/*
 * Wraps one AI spawner with usage bookkeeping. Spawn forwards the enemy type and amount, then
 * increments UseCount; LastUseOrder is not changed here.
 */
using UnityEngine;

namespace Survival
{
    [System.Serializable]
    public class SurvivalModeSpawner
    {
        public PPRHD_AI_Spawner Spawner;
        public int UseCount;
        public int LastUseOrder;

        /// <summary>
        /// Reads the wrapped spawner's transform, so Spawner must be assigned first.
        /// </summary>
        public Vector3 Position => Spawner.transform.position;

        public SurvivalModeSpawner(PPRHD_AI_Spawner spawner)
        {
            Spawner = spawner;
        }

        public void Spawn(PPRHD_EnemyType enemyType, int amount)
        {
            Spawner.SpawnEnemies(enemyType, amount);
            UseCount++;
        }
    }
}
