/*
 * Spawns enemies of one configured type and count at this object's position through the injected
 * enemy manager. Each enemy gets its tier, sensor flags, health scaling, chase target and starting
 * AI state. The spawner tracks the enemies in SpawnedEnemies and AliveAmount and raises relays
 * when an enemy spawns, when one dies and when a batch is complete. Start resolves the tier before
 * any spawn, because SpawnEnemies reads Tier. Save records the spawned flag and the ids of live
 * enemies. After Load, the next non-forced SpawnEnemyFromSpawnerParams call re-links those enemies
 * from level progress, once, instead of creating new ones.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using System.Collections.Generic;
using Sigtrap.Relays;
using Zenject;
using System.Linq;
using System;
using AI.Agents;
using AI.Behaviours;
using AI.States;
using AI.States.Patrol;
using EncounterManager;
using Proto;
using Saves;
using GarleRix.Scripting;
using DALDELOR.Scripts;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;

//-------------------------------------------
// Спаунер врагов
//-------------------------------------------
public class PPRHD_AI_Spawner : MELDEVO_ScriptingEntity_base, ISavable
{
    /// <summary>
    /// Starting mode for spawned agents. SpawnEnemies maps each value to a PPRHD_AI_State; Idle has
    /// no case there, so it falls back to PPRHD_AI_State.Idle.
    /// </summary>
    public enum PPRHD_AI_SpawnState
    {
        Idle,
        Wander,
        Patrol,
        Chase,
        Animation // спавн в состоянии анимации
    }

    /// <summary>
    /// Filled by Zenject injection and used by SpawnEnemies to create agents and read their
    /// stationary radius.
    /// </summary>
    [Inject]
    private PPRHD_EnemyManager _enemyManager;
    /// <summary>
    /// Resolves saved enemy ids on restore and filters the live enemies written by Save.
    /// </summary>
    [Inject]
    private ILevelProgress _levelProgress;
    [Inject]
    private ILevelInfo _levelInfo;

    // ----------------------------------------------------------------[Basic]
    [Space, SerializeField,
     Tooltip("Флаг для того, чтобы во время отладки находить конкретного тестируемого агента")]
    private bool _isDebugging;

    /// <summary>
    /// When true, each enemy created by SpawnEnemies gets the spawn VFX right after its events are
    /// dispatched.
    /// </summary>
    [Header("Basic")] public bool SpawnVFX2 = true;

    /// <summary>
    /// Only read when _spawnByDifficulty is set, as the argument to Tier.GetByDifficulty.
    /// </summary>
    [SerializeField, Range(1, 5)] private int _difficulty = 1;

    /// <summary>
    /// Empty makes Start skip spawning. With _spawnByDifficulty set, InitializeTier overwrites this
    /// and AmountToSpawn.
    /// </summary>
    [EnemyTypePicker(48)] public PPRHD_EnemyType EnemyToSpawn = PPRHD_EnemyType.Empty;
    public int AmountToSpawn = 1;
    public bool SpawnOnStart = true;
    /// <summary>
    /// Percent of the prefab's health. Above 100 both max and current health scale, so 150 gives
    /// 1.5×. Below 100 only current health scales, so 50 halves it and leaves the max unchanged.
    /// </summary>
    public float HPAmountPercent = 100;

    /// <summary>
    /// When set, InitializeTier replaces the inspector enemy type and count with the tier for
    /// _difficulty.
    /// </summary>
    [SerializeField] private bool _spawnByDifficulty;
    /// <summary>
    /// Gates the prefab lookup in OnValidate; while false, _enemyToSpawn keeps its last value.
    /// </summary>
    private bool _showEnemyDetails;

    /// <summary>
    /// Agent component of the selected prefab, cached by OnValidate; null when the lookup fails.
    /// </summary>
    private UnityEngine.Component _enemyToSpawn;

    //Пользовательский цвет в редакторе, чтобы различать в игровом мире
    public Color MyGroupColor = Color.black;

    //-------------------------------------------------------------[insp. enemy params]
    private bool ShowEnemyParametersInInspector => EnemyToSpawn != PPRHD_EnemyType.Empty;

    /// <summary>
    /// Grows with every SpawnEnemies call. A save restore replaces the whole list.
    /// </summary>
    public List<AI.Agents.IAgent> SpawnedEnemies = new();

    /// <summary>
    /// Copied onto each spawned agent's sensor as IsAmbush and SpookAttack.
    /// </summary>
    public bool Ambush, SpookAttack;

    //Чтобы ии останавливался не доходя до игрока немного
    [Header("SpawnState")]
    public bool JustIgnorePlayer;

    /// <summary>
    /// Passed through as standStillForever and written to the agent's Aggro.StandStillOnAggro.
    /// </summary>
    [Header("SpawnState")]
    public bool StandStillForever;
    
    /// <summary>
    /// Limits the agent's path area mask to the single NavMesh area named Walkable.
    /// </summary>
    public bool DoNotJumpAround;

    /// <summary>
    /// Starting mode used by SpawnEnemyFromSpawnerParams.
    /// </summary>
    public PPRHD_AI_SpawnState SpawnState;

    //-------------------------------------------------------------[Patrol State]
    private bool ShowPatrolSetup => SpawnState == PPRHD_AI_SpawnState.Patrol;
    /// <summary>
    /// One setup object shared by every patrol enemy of this spawner; SpawnEnemies updates its
    /// Spawner and wait time before each use.
    /// </summary>
    [SerializeField] private PatrolSetup _patrolSetup;
    /// <summary>
    /// Rebuilt by ValidatePatrolState from the PatrolPoint components found under this spawner.
    /// </summary>
    public List<Transform> PatrolPoints;

    //-------------------------------------------------------------[Chase State]
    [Header("Chase")]
    public bool ChasePlayerWhenSpawned;

    /// <summary>
    /// Chase target used only when ChasePlayerWhenSpawned is false.
    /// </summary>
    public Transform ChaseTarget;

    //-------------------------------------------------------------[Wander State]
    [Header("Wander")]
    public float WanderAroundRadius = 2.5f;

    // ----------------------------------------------------------------[Animation]
    public string AnimationName;

    //----------------------------------------------------------------[Spawned]
    private bool _isSpawned;

    //----------------------------------------------------------------[Debug]
    [Header("Debug")]
    public bool ignorePlayer; // Don't be angry - be debugging

    /// <summary>
    /// Applied only in SpawnEnemyFromSpawnerParams after a fresh spawn, not to restored enemies.
    /// </summary>
    public bool immortal; // GOD MOD
    /// <summary>
    /// Keeps values that were serialized under the name damageNumbers.
    /// </summary>
    [FormerlySerializedAs("damageNumbers")]
    public bool damageDoll;
    /// <summary>
    /// Freezes every rigidbody axis of each freshly spawned enemy.
    /// </summary>
    public bool freezeInSpace; // AMERICAN COSMONAUT

    //----------------------------------------------------------------[Events]
    public readonly Relay<IAgent> OnEnemySpawned = new();
    /// <summary>
    /// Dispatched at most once per enemy, since the death handlers use AddOnce.
    /// </summary>
    public readonly Relay<IAgent> OnEnemyDied = new();
    /// <summary>
    /// Carries the batch from SpawnEnemyFromSpawnerParams, or the whole restored list.
    /// </summary>
    public readonly Relay<List<IAgent>> OnAllEnemiesSpawned = new();

    //--------------------------------------------------[Событие Точной смерти врага для того, чтобы удалить его из коллекции врагов спавнера]

    public IAgent AliveEnemy => SpawnedEnemies.Find(e => !e.Health.IsDead);

    /// <summary>
    /// Builds a new list of health components on every read.
    /// </summary>
    [SLevelScript("Spawned Enemies", Category = "Enemies")]
    public List<PPRHD_AI_Health> SpawnedEnemiesHealths => SpawnedEnemies.Select(x => x.Health).ToList();

    //--------------------------------------------------[All enemies is Dead]
    public bool AllDead => SpawnedEnemies.Any() && SpawnedEnemies.All(e => !e.Health || e.Health.IsDead);

    /// <summary>
    /// Incremented for each spawned or restored enemy and decremented in its one-shot death
    /// handler.
    /// </summary>
    public int AliveAmount { get; private set; }

    /// <summary>
    /// Tier of the enemy type and count after any difficulty override, fixed once Start has run.
    /// </summary>
    public int InitialTier { get; private set; }

    /// <summary>
    /// Current tier; SpawnEnemies applies it to new enemies, so IncreaseTier affects only later
    /// spawns.
    /// </summary>
    public int Tier { get; private set; }

    /// <summary>
    /// ApplyTier may run first and rewrite EnemyToSpawn and AmountToSpawn. InitialTier is then
    /// computed from that pair, so it matches the difficulty tier.
    /// </summary>
    private void InitializeTier()
    {
        if (_spawnByDifficulty)
        {
            var tierByDifficulty = Proto.Tier.GetByDifficulty(_difficulty);
            ApplyTier(tierByDifficulty);
        }

        InitialTier = Proto.Tier.Get(EnemyToSpawn, AmountToSpawn);
        Tier = InitialTier;
    }

    /// <summary>
    /// Copies the tier's enemy and count into the spawner and recomputes Tier from them.
    /// </summary>
    private void ApplyTier(Proto.Tier tier)
    {
        EnemyToSpawn = tier.Enemy;
        AmountToSpawn = tier.Amount;
        Tier = Proto.Tier.Get(EnemyToSpawn, AmountToSpawn);
    }

    /// <summary>
    /// Steps Tier forward by one. When GetNext returns the current tier, nothing changes.
    /// </summary>
    public void IncreaseTier()
    {
        var nextTier = Proto.Tier.GetNext(Tier, 1);
        
        if (nextTier != Tier)
        {
            ApplyTier(Proto.Tier.Get(nextTier));
        }
    }

    /// <summary>
    /// base.Start runs first, then the tier is resolved. The spawn is non-forced, so a spawner
    /// loaded as already spawned takes the restore path.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        InitializeTier();

        //Заспавнить
        if (SpawnOnStart)
        {
            if (EnemyToSpawn != PPRHD_EnemyType.Empty)
            {
                SpawnEnemyFromSpawnerParams(false);
            }
        }
    }

    /// <summary>
    /// Patrol points are cleaned on every inspector change; the prefab lookup follows only when
    /// details are shown.
    /// </summary>
    private void OnValidate()
    {
        ValidatePatrolState();

        if (!_showEnemyDetails)
        {
            return;
        }

        // Loads game data from Resources to find the prefab for EnemyToSpawn.
        var sGameData = Resources.Load<PPRHD_GameData>("PPRHD/PPRHD_GameData");

        if (sGameData != null && sGameData.TryGetEnemyPrefab(EnemyToSpawn, out var enemyPrefab))
        {
            if (enemyPrefab.TryGetComponent(out IAgent enemy))
            {
                _enemyToSpawn = (UnityEngine.Component)enemy;
                return;
            }
        }
        
        // Any failed step clears the cache.
        _enemyToSpawn = null;
    }

    //----------------------------------------------------------------
    // Spawn Enemy
    //----------------------------------------------------------------
    public List<IAgent> SpawnEnemyFromSpawnerParams(bool force = false)
    {
        // Once spawned, a non-forced call reuses or restores enemies instead of spawning more.
        if (_isSpawned && !force)
        {
            // Without save data, the existing list is returned only if it is non-empty; an empty
            // list falls through and spawns a new batch.
            if (_saved == null)
            {
                if (SpawnedEnemies.Count > 0)
                {
                    return SpawnedEnemies;
                }
            }
            else
            {
                // The restore runs once; later calls return the restored list.
                if (_restoreDispatched)
                {
                    return SpawnedEnemies;
                }

                // Set before restoring so a call made during the relay dispatches returns early.
                _restoreDispatched = true;

                // Saved ids that no longer resolve to an agent come back null and are dropped.
                SpawnedEnemies = _levelProgress.GetSavables<IAgent>(_saved.AliveEnemies).Where(e => e != null).ToList();

                foreach (var enemy in SpawnedEnemies)
                {
                    if (ignorePlayer)
                    {
                        enemy.Sensor.IgnoreEverything = true;
                    }
                    OnEnemySpawned.Dispatch(enemy);
                    AliveAmount++;

                    var capturedEnemy = enemy;
                    // Mirrors the one-shot death handler that SpawnEnemies attaches to fresh
                    // enemies.
                    capturedEnemy.Health.OnDied.AddOnce(_ =>
                    {
                        AliveAmount--;
                        OnEnemyDied.Dispatch(capturedEnemy);
                    });
                }

                OnAllEnemiesSpawned?.Dispatch(SpawnedEnemies);

                return SpawnedEnemies;
            }
        }

        // The player singleton is the target when chasing on spawn; otherwise ChaseTarget, which
        // may be null.
        var target = ChasePlayerWhenSpawned ? ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject.transform : ChaseTarget;

        // Patrol points are passed as null, so patrol enemies use _patrolSetup.
        var res = SpawnEnemies(EnemyToSpawn, AmountToSpawn, StandStillForever, SpawnState, WanderAroundRadius, null, null, target, Ambush, SpookAttack);
        
        foreach (var enemy in res)
        {
            if (immortal)
            {
                enemy.Health.Immortal = true;
            }

            if (ignorePlayer)
            {
                enemy.Sensor.IgnoreEverything = true;
            }

            if (freezeInSpace)
            {
                enemy.Health.rb.constraints = RigidbodyConstraints.FreezeAll;
            }

            if (damageDoll)
            {
                enemy.GameObject.AddComponent<DpsMeter>().DamageDoll = true;
            }
        }

        OnAllEnemiesSpawned?.Dispatch(res);

        // Set only after the batch and its relay, so the next non-forced call returns this list.
        _isSpawned = true;

        return res;
    }

    /// <summary>
    /// Spawns amount agents, configures each, starts its AI state and registers it, then returns
    /// only this call's agents.
    /// </summary>
    public List<IAgent> SpawnEnemies(PPRHD_EnemyType enemyType, int amount = 1, bool standStillForever = false, // Параметры для врагов
        PPRHD_AI_SpawnState spawnState = PPRHD_AI_SpawnState.Idle,
        float wanderAroundRadius = 5.0f,
        List<Transform> patrolPoints = null, float? patrolWaitAtPointTime = null, Transform chaseTarget = null, bool ambush = false, bool spookAttack = false)
    {

        var spawnedEnemies = new List<IAgent>();
        // One tier object for the whole batch, built from the current Tier.
        var tier = Proto.Tier.Get(Tier);
        var stationaryRadius = _enemyManager.GetStationaryRadius(enemyType);

        //Спауним врагов
        for (var i = 0; i < amount; i++)
        {
            // A positive stationary radius picks a free spot around the spawner for each enemy;
            // otherwise all spawn on the spawner's own position.
            var spawnPosition = stationaryRadius > 0
                ? PPRHD_AI_PositionLock.FindFreePosition(transform.position, stationaryRadius)
                : transform.position;

            var spawnedEnemy = _enemyManager.SpawnEnemy(enemyType, spawnPosition, transform.rotation);

            spawnedEnemy.ApplyTier(tier);
            spawnedEnemy.IsDebugging = _isDebugging;

            ((AggroEnemy)spawnedEnemy).Aggro.StandStillOnAggro = standStillForever;
            spawnedEnemy.Sensor.IsAmbush = ambush;
            spawnedEnemy.Sensor.SpookAttack = spookAttack;

            if (DoNotJumpAround)
            {
                // GetAreaFromName returns an area index. Shifting 1 by that index sets only that
                // area's bit in the mask.
                spawnedEnemy.PathController.AreaMask = 1 << NavMesh.GetAreaFromName("Walkable");
            }

            if (JustIgnorePlayer)
            {
                spawnedEnemy.Sensor.IsAlmostIngnorePlayer = true;
            }

            // At exactly 100 health is untouched.
            if (HPAmountPercent != 100)
            {
                if (HPAmountPercent > 100)
                {
                    spawnedEnemy.Health.HealthAmountMax *= HPAmountPercent / 100;
                }

                spawnedEnemy.Health.HealthAmount *= HPAmountPercent / 100;
            }

            // Only aggro-capable agents accept a target; others ignore chaseTarget.
            if (chaseTarget != null && spawnedEnemy is IAggroAgent agroEnemy)
            {
                agroEnemy.TargetTransform = chaseTarget;
            }

            // A SpawnPool in Chase mode skips CheckSpawnState and is forced into Attack1 further
            // down.
            var isSpawnPoolChase = spawnedEnemy.EnemyType == PPRHD_EnemyType.SpawnPool && spawnState == PPRHD_AI_SpawnState.Chase;

            if (!isSpawnPoolChase)
            {
                spawnedEnemy.CheckSpawnState(spawnState);
            }

            // Idle spawn state has no case below, so it keeps this default.
            var nextState = PPRHD_AI_State.Idle;

            switch (spawnState)
            {
                case PPRHD_AI_SpawnState.Wander:
                    spawnedEnemy.GetState<WanderAroundState>().Radius = wanderAroundRadius;
                    nextState = PPRHD_AI_State.WanderAround;
                    break;

                case PPRHD_AI_SpawnState.Patrol:
                    // The shared setup is pointed back at this spawner before each patrol enemy
                    // uses it.
                    _patrolSetup.Spawner = this;

                    if (patrolWaitAtPointTime.HasValue)
                    {
                        _patrolSetup.WaitAtPointTime = patrolWaitAtPointTime.Value;
                    }

                    // Setup may return a spawn transform; if so, the enemy is moved onto it.
                    var spawnPoint = spawnedEnemy.GetState<PatrolState>().Setup(_patrolSetup).GetSpawnTransform;

                    if (spawnPoint != null)
                    {
                        spawnedEnemy.Transform.position = spawnPoint.position;
                        spawnedEnemy.Transform.rotation = spawnPoint.rotation;

                        if (spawnedEnemy.Transform.TryGetComponent(out PPRHD_AntiTunneling antiTunneling))
                        {
                            // The enemy was just teleported, so its anti-tunneling tracking is
                            // reset.
                            antiTunneling.ResetTracking();
                        }
                    }
                    nextState = PPRHD_AI_State.Patrol;
                    break;

                case PPRHD_AI_SpawnState.Chase:
                    nextState = PPRHD_AI_State.Chase;
                    break;

                case PPRHD_AI_SpawnState.Animation:
                    spawnedEnemy.GetState<AI.States.AnimationState>().PlayAnimation(AnimationName);
                    nextState = PPRHD_AI_State.Animation;
                    break;
            }

            if (isSpawnPoolChase)
            {
                var player = ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
                if (player)
                {
                    // Keeps a target already given through chaseTarget and falls back to the
                    // player only when none is set.
                    if (spawnedEnemy is IAggroAgent aggroAgent && aggroAgent.TargetTransform is null)
                    {
                        aggroAgent.TargetTransform = player.transform;
                    }
                }
                
                spawnedEnemy.Sensor.IsPlayerDetected = true;
                // Overrides the state chosen by the switch.
                nextState = PPRHD_AI_State.Attack1;
            }

            // Runs after every setting above, so the state starts with the final target, radius
            // and patrol setup.
            spawnedEnemy.RunState(nextState);

            // Раздаем события
            SpawnedEnemies.Add(spawnedEnemy);
            // Added to both the spawner-wide list and this call's result.
            spawnedEnemies.Add(spawnedEnemy);
            OnEnemySpawned.Dispatch(spawnedEnemy);
            AliveAmount++;

            // One-shot, so AliveAmount drops once per enemy.
            spawnedEnemy.Health.OnDied.AddOnce(_ =>
            {
                AliveAmount--;
                OnEnemyDied.Dispatch(spawnedEnemy);
            });

            if (SpawnVFX2)
            {
                PPRHD_VFX_tools.SpawnEnemySpawnVfx(spawnedEnemy);
            }
        }

        return spawnedEnemies;
    }

    /// <summary>
    /// Starts a coroutine that spawns the enemies one at a time. The death relay is not passed, so
    /// it stays default and never fires.
    /// </summary>
    public void SpawnEnemiesWithDelayAndAttackPlayer(PPRHD_EnemyType enemyType, int amount, bool StandStillForever,
        Relay<int, IAgent> OnAISpawned = default,
        Relay OnSequenceComplete = default)
    {
        StartCoroutine(SpawnEnemiesWithDelayAndAttackPlayerCoroutine(enemyType, amount, StandStillForever,
            OnAISpawned: OnAISpawned, OnSequenceComplete: OnSequenceComplete));
    }
    private System.Collections.IEnumerator SpawnEnemiesWithDelayAndAttackPlayerCoroutine(PPRHD_EnemyType enemyType, int amount, bool StandStillForever,
        Relay<int, IAgent> OnAISpawned = default,
        Relay OnSequenceComplete = default,
        Relay<PPRHD_AI_Health> OnAIDied = default)
    {
        // One Chase-mode enemy per step, with a random pause of 0.5 to 1 second after each,
        // including the last.
        for (var i = 0; i < amount; i++)
        {
            var enemies = SpawnEnemies(enemyType, 1, StandStillForever,
                PPRHD_AI_SpawnState.Chase, wanderAroundRadius: 0f, patrolWaitAtPointTime: 0f, chaseTarget: Player.transform);
            OnAISpawned?.Dispatch(i, enemies[0]);

            // A persistent listener, unlike the one-shot handler SpawnEnemies adds.
            enemies[0].Health.OnDied.AddListener(damage =>
            {
                OnAIDied?.Dispatch(enemies[0].Health);
            });

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.0f));
        }

        // Dispatched after the final pause.
        OnSequenceComplete?.Dispatch();
    }

    #region PUBLIC INTERFACE

    //Вызов принудительный спауна здесь
    [SLevelScript("Force Spawn", Category = "Enemies")]
    public void CustomSimpleForceSpawn()
    {
        // Non-forced: once spawned, it returns the existing non-empty list or runs the one-time
        // restore.
        SpawnEnemyFromSpawnerParams();
    }


    /// <summary>
    /// Drops null entries, adds PatrolPoint to entries lacking it, then rebuilds the list from
    /// child PatrolPoints. Points outside the hierarchy are discarded.
    /// </summary>
    public void ValidatePatrolState()
    {
        _patrolSetup.Spawner = this;

        if (PatrolPoints.Count > 0)
        {
            PatrolPoints.RemoveAll(p => p == null);

            foreach (var point in PatrolPoints.Where(point => !point.TryGetComponent<PatrolPoint>(out _)))
            {
                point.gameObject.AddComponent<PatrolPoint>();
            }

            PatrolPoints = GetComponentsInChildren<PatrolPoint>().Select(p => p.transform).ToList();
        }
    }

    #endregion

    #region Save/Load

    public Type SavedDataType => typeof(Saved);
    /// <summary>
    /// A spawner that never spawned is left out of saves.
    /// </summary>
    public bool DontSave => !_isSpawned;

    public object Save()
    {
        return new Saved
        {
            IsSpawned = _isSpawned,
            AliveEnemies = _levelProgress.FilterActualSavables(SpawnedEnemies),
            IgnorePlayer = ignorePlayer
        };
    }

    /// <summary>
    /// Stores the data only; enemies are re-linked on the next non-forced
    /// SpawnEnemyFromSpawnerParams call.
    /// </summary>
    public void Load(object data)
    {
        _saved = (Saved)data;
        _isSpawned = _saved.IsSpawned;
        ignorePlayer = _saved.IgnorePlayer;
    }

    [Serializable]
    public class Saved
    {
        public bool IsSpawned;
        /// <summary>
        /// Ids of live enemies, resolved back to agents through level progress on restore.
        /// </summary>
        public List<string> AliveEnemies;
        public bool IgnorePlayer;
    }

    private Saved _saved;
    /// <summary>
    /// Guards the restore so it happens only once per loaded save.
    /// </summary>
    private bool _restoreDispatched;

    public bool IsRestoredFromSave => _saved != null && _isSpawned;

    /// <summary>
    /// Restores only when save data marked the spawner as spawned; otherwise does nothing.
    /// </summary>
    public void NotifyLoadedFromSave()
    {
        if (IsRestoredFromSave)
        {
            SpawnEnemyFromSpawnerParams();
        }
    }

    #endregion

}
