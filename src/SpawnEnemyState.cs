/*
 * Attack state that spawns an enemy through the agent's GameplaySpawnerComponent on each
 * AttackAction. When a second type is configured, enemyToSpawn2Chance picks between the two types.
 * IsTriggered refuses while the spawner reports its maximum reached, then triggers from finished
 * chase, reached random direction or finished wander.
 */
using Assets.Scripts.Utils;
using UnityEngine;

public class SpawnEnemyState : AI.States.AttackState {
    [Header("SpawnerState")]
    public PPRHD_EnemyType EnemyTypeToSpawn = PPRHD_EnemyType.Empty;
    public PPRHD_EnemyType EnemyTypeToSpawn2 = PPRHD_EnemyType.Empty;
    public float enemyToSpawn2Chance;
    
    /// <summary>
    /// Looked up once in Construct; when absent, AttackAction spawns nothing and only the base
    /// auto-trigger checks apply.
    /// </summary>
    private GameplaySpawnerComponent _spawnerComponent;

    public override void Construct(AI.Agents.AIAgent agent) {
        base.Construct(agent);
        _spawnerComponent = Agent.GetComponent<GameplaySpawnerComponent>();
    }

    public override void AttackAction() {
        base.AttackAction();
        
        if (_spawnerComponent && !_spawnerComponent.MaxEnemiesReached) {
            // Empty as the second type means the first type is always spawned and no chance is
            // rolled.
            if (EnemyTypeToSpawn2 == PPRHD_EnemyType.Empty) {
                _spawnerComponent.SpawnEnemy(EnemyTypeToSpawn);
            }
            else {
                if (RandomUtil.GetChance(enemyToSpawn2Chance))
                    _spawnerComponent.SpawnEnemy(EnemyTypeToSpawn2);
                else
                    _spawnerComponent.SpawnEnemy(EnemyTypeToSpawn);
            }
        }
    }

    public override bool IsTriggered() {
        // Checked before everything else, so a full spawner vetoes the attack regardless of the
        // agent's state.
        if (_spawnerComponent && _spawnerComponent.MaxEnemiesReached)
            return false;
        
        bool triggered = false;
        
        // If not available for random choice, no more actions required
        if (!CanBeTriggeredOnAuto) {
            return false;
        }

        // If possible to hit target and chase is finished, shoot
        if (Agent.CurrentStateType == PPRHD_AI_State.Chase)
            if (Agent.GetState<AI.States.ChaseState>().IsChaseFinished || Agent.GetState<AI.States.ChaseState>().IsAtMinDistance)
                triggered = true;

        // If chase is impossible and dir reached, shoot
        if (Agent.CurrentStateType == PPRHD_AI_State.RandomDirMove && Agent.GetState<RandomDirMove>().IsDirReached)
            triggered = true;

        // If wander is finished and there is a target, shoot
        if (Agent.CurrentStateType == PPRHD_AI_State.WanderAround && Agent.TargetTransform &&
            Agent.GetState<AI.States.WanderAroundState>().IsWanderFinished)
            triggered = true;

        return triggered;
    }
}
