/*
 * Flow-graph node that either spawns a number of enemies from spawners or adopts the enemies an AI
 * group already holds, then counts their deaths to fire EnemyDied, OnPercentDied and
 * AllEnemiesAreDead. The spawners come from AIGroup when it is set, otherwise from the AI_Spawner
 * list. Each enemy goes to a random spawner, which is then removed from a working copy, and the
 * copy is refilled once it is empty. This way every spawner is used once before any is reused.
 * Spawning happens at once (FastSpawn), one second after warning particles, or through a coroutine
 * with DelayBetweenSpawns between enemies. The counters are shared fields, so a new call resets
 * them while listeners from earlier enemies still count into them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI.Agents;
using ParadoxNotion.Design;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Services;
using NodeCanvas.Framework;
using DALDELOR.Scripts;
using UnityTimer;

public class PPRHD_Node_SpawnEnemies : FlowControlNode
{
    private FlowOutput OnEnemiesSpawned;
    private FlowOutput OnAllEnemiesAreDead;
    private FlowOutput EnemyDied;
    private FlowOutput OnPercentDied;
    
    private ValueInput<List<PPRHD_AI_Spawner>> EnemySpawnPoints;
    private int EnemiesDeathCounter;
    public ValueInput<int> AmountOfAIs;
    /// <summary>
    /// This is the death total that CountDeath compares against. It is set from AmountOfAIs, from
    /// the number of adopted group enemies, or cut down to alreadySpawnedAIs when spawning is
    /// stopped.
    /// </summary>
    private int amountOfAis;
    /// <summary>
    /// Only DelayedSpawn increments this, since the stop entry can only interrupt that coroutine.
    /// </summary>
    private int alreadySpawnedAIs;
    public ValueInput<PPRHD_EnemyType> EnemyType;
    public ValueInput<bool> StandStillForever;
    public ValueInput<bool> FastSpawn;
    public ValueInput<float> DelayBetweenSpawns;
    public ValueInput<int> PercentDied;
    public ValueInput<PPRHD_AI_Group> AIGroup;

    private List<PPRHD_AI_Spawner> _spawners;
    private Coroutine spawnCoroutine;
    /// <summary>
    /// Each spawned enemy's health is appended here, and nothing in this class clears the list. The
    /// spawnedEnemiesHealths output therefore keeps enemies from every earlier call.
    /// </summary>
    private List<PPRHD_Health_Base> _aiHealths = new List<PPRHD_Health_Base>();

    public ValueInput<bool> spawnInIdle;
    /// <summary>
    /// No method here resets this flag, so OnPercentDied fires at most once in the node's lifetime.
    /// </summary>
    private bool _percentDiedFiredOnce = false;
    
    protected override void RegisterPorts()
    {
        OnEnemiesSpawned = AddFlowOutput("EnemiesSpawned");
        EnemySpawnPoints = AddValueInput<List<PPRHD_AI_Spawner>>("AI_Spawner");
        OnAllEnemiesAreDead = AddFlowOutput("AllEnemiesAreDead");
        EnemyDied = AddFlowOutput("EnemyDied");
        AmountOfAIs = AddValueInput<int>("AmountOfAIs").SetDefaultAndSerializedValue(1);
        EnemyType = AddValueInput<PPRHD_EnemyType>("EnemyType").SetDefaultAndSerializedValue(PPRHD_EnemyType.Zombie);
        StandStillForever = AddValueInput<bool>("StandStillForever");
        FastSpawn = AddValueInput<bool>("FastSpawn");
        DelayBetweenSpawns = AddValueInput<float>("DelayBetweenSpawns");
        PercentDied = AddValueInput<int>("PercentDied").SetDefaultAndSerializedValue(50);
        OnPercentDied = AddFlowOutput("OnPercentDied");
        AIGroup = AddValueInput<PPRHD_AI_Group>("AIGroup");

        AddFlowInput("SpawnEnemies", SpawnEnemies);
        AddFlowInput("RegisterEnemiesFromAIGroup", RegisterEnemiesFromAIGroup);

        AddFlowInput("StopEnemiesSpawn", flow =>
        {
            // Stopping fires EnemiesSpawned in place of the coroutine. It also lowers the target
            // so the death count matches what exists: if 10 were requested and 4 had spawned,
            // AllEnemiesAreDead fires after 4 deaths.
            StopCoroutine(spawnCoroutine);
            OnEnemiesSpawned.Call(flow);
            amountOfAis = alreadySpawnedAIs;
        });

        spawnInIdle = AddValueInput<bool>("SpawnInIdle");

        AddValueOutput("spawnedEnemiesHealths", () => _aiHealths);
    }

    /// <summary>
    /// Hooks the deaths of enemies the group's spawners already hold, and counts only those.
    /// </summary>
    void RegisterEnemiesFromAIGroup(Flow f)
    {
        // This path spawns nothing, fires no output and does not add to spawnedEnemiesHealths. It
        // needs AIGroup to be set.
        EnemiesDeathCounter = 0;
        amountOfAis = 0;
        _spawners = new List<PPRHD_AI_Spawner>(AIGroup.value.AISpawners);

        foreach (var spawner in _spawners)
        {
            foreach (var enemy in spawner.SpawnedEnemies)
            {
                enemy.Health.OnDied.AddListener(damage => { CountDeath(f); });
                amountOfAis++;
            }
        }
    }

    void SpawnEnemies(Flow f)
    {
        amountOfAis = AmountOfAIs.value;
        EnemiesDeathCounter = 0;
        alreadySpawnedAIs = 0;
        

        // A Unity object converts to false when it is null or destroyed, so the AI_Spawner list is
        // used only when no live group is connected.
        if (AIGroup.value)
        {
            _spawners = new List<PPRHD_AI_Spawner>(AIGroup.value.AISpawners);
        }
        else
        {
            _spawners = new List<PPRHD_AI_Spawner>(EnemySpawnPoints.value);
        }

        if (_spawners.Count == 0)
        {
            if (AIGroup.value)
            {
                _spawners.AddRange(AIGroup.value.AISpawners);
            }
            else
            {
                _spawners.AddRange(EnemySpawnPoints.value);
            }

        }

        // A delay of zero or less picks one of the immediate paths. Only a positive delay starts
        // the coroutine that StopEnemiesSpawn can stop.
        if (DelayBetweenSpawns.value <= 0)
        {
            if (FastSpawn.value)
            {
                SpawnEnemiesOnEachPoint(f);
            }
            else
            {
                for (int i = 0; i < _spawners.Count; i++)
                {
                    // Warning particles appear at every candidate spawner, not only the ones that
                    // will be picked. The enemies follow one second later.
                    PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.SpawnLong,
                        _spawners[i].transform.position);
                }

                Timer.Register(1, () => SpawnEnemiesOnEachPoint(f));




            }
        }
        else spawnCoroutine = StartCoroutine(DelayedSpawn(f));
        

    }

    private void SpawnEnemiesOnEachPoint(Flow f)
    {
        // Example with 3 spawners and 5 enemies: the first three enemies land on three different
        // spawners, the list is then refilled, and the last two land on two different spawners.
        for (int i = 0; i < amountOfAis; i++)
        {
            if (_spawners.Count == 0)
            {
                if (AIGroup.value)
                {
                    _spawners.AddRange(AIGroup.value.AISpawners);
                }
                else
                {
                    _spawners.AddRange(EnemySpawnPoints.value);
                }
            }

            int randomIndex = UnityEngine.Random.Range(0, _spawners.Count);

            var spawnState = PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Chase;
            // Only this path honours SpawnInIdle. DelayedSpawn always spawns in Chase.
            if (spawnInIdle.value) spawnState = PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Idle;

            // One enemy is requested per call, so only element 0 of the result is used.
            var spawnedAI = _spawners[randomIndex].SpawnEnemies(EnemyType.value, 1, StandStillForever.value,
                spawnState, 0, null, 0f, Singleton<PPRHD_player_locomotion_rb>.Instance.transform);
            spawnedAI[0].Health.OnDied.AddListener(damage => { CountDeath(f); });
            _aiHealths.Add((PPRHD_Health_Base)spawnedAI[0].Health);
            _spawners.RemoveAt(randomIndex);
        }
        
        f.Call(OnEnemiesSpawned);
    }

    private void CountDeath(Flow f)
    {
        f.Call(EnemyDied);
        EnemiesDeathCounter++;

        // Float division. With 4 enemies and PercentDied at 50, the second death gives 2/4 = 0.5 ≥
        // 0.5 and fires. With amountOfAis at 0, the first death gives infinity and fires at once.
        if (EnemiesDeathCounter / (float)amountOfAis >= PercentDied.value / 100f && !_percentDiedFiredOnce)
        {
            _percentDiedFiredOnce = true;
            f.Call(OnPercentDied);
        }
        
        // This is an exact match, so deaths beyond the target, such as from enemies of an earlier
        // call after a reset, never fire it again.
        if (EnemiesDeathCounter == amountOfAis)
        {
            f.Call(OnAllEnemiesAreDead);
        }
    }

    IEnumerator DelayedSpawn(Flow f)
    {
        for (int i = 0; i < amountOfAis; i++)
        {
            if (_spawners.Count == 0)
            {
                if (AIGroup.value)
                {
                    _spawners.AddRange(AIGroup.value.AISpawners);
                }
                else
                {
                    _spawners.AddRange(EnemySpawnPoints.value);
                }
            }

            int randomIndex = UnityEngine.Random.Range(0, _spawners.Count);

            var spawnedAI = _spawners[randomIndex].SpawnEnemies(EnemyType.value, 1, StandStillForever.value,
                PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Chase, 0, null, 0f, Singleton<PPRHD_player_locomotion_rb>.Instance.transform);
            alreadySpawnedAIs++; 
            spawnedAI[0].Health.OnDied.AddListener(damage => { CountDeath(f); });
            _aiHealths.Add((PPRHD_Health_Base)spawnedAI[0].Health);
            _spawners.RemoveAt(randomIndex);

            // The wait also follows the last enemy, so EnemiesSpawned comes one delay after the
            // final spawn.
            yield return new WaitForSeconds(DelayBetweenSpawns.value);
        }

        f.Call(OnEnemiesSpawned);
    }
}
