/*
 * Coordinates a set of enemy spawners as one encounter group. Construct wires each spawner's spawn
 * events into OnEnemySpawned, which subscribes to every new enemy's detection, damage and death,
 * counts it and publishes it in SubTargets. Deaths are tallied in CountDeath, and the all-dead
 * event is held back while spawns announced through AddPendingSpawns have not been settled by
 * RemovePendingSpawns. Spawner picking draws from a refillable stack that leaves out the last used
 * spawner and prefers spawners whose position PPRHD_AI_PositionLock reports free for a given
 * radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Agents;
using Extensions;
using Gameplay;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class PPRHD_AI_Group : MELDEVO_ScriptingEntity_base, ITargetsGroup
{
    public bool ifOneDetectedNotifyAll = true;
    public bool UseVFX = true;
    public EncounterManager.Encounter MyEncounter;
    public Color waveColor = Color.black;
    public bool connectionLines = true;
    public bool endComboOnEncounterEnded = false;
    /// <summary>
    /// Spawners owned by the group. When left empty, Construct fills it from child components, and
    /// the editor gizmo pass rebuilds it from direct children.
    /// </summary>
    public List<PPRHD_AI_Spawner> AISpawners = new List<PPRHD_AI_Spawner>();
    /// <summary>
    /// Spawners not yet handed out in the current round. GetFreeSpawner removes from it, and
    /// RefillSpawnersStack refills it only once it is empty.
    /// </summary>
    private readonly List<PPRHD_AI_Spawner> _spawnersStack = new List<PPRHD_AI_Spawner>();

    /// <summary>
    /// Each enemy is added once, guarded in OnEnemySpawned, so this list also serves as the
    /// duplicate check.
    /// </summary>
    [NonSerialized] private List<IAgent> allSpawnedEnemies = new List<IAgent>();

    public bool OverrideVfxUse = false;
    public UnityEvent OnAllSpawnersSpawned;

    [SLevelScript("On All Enemies Dead", Category = "Enemies")]
    public UnityEvent AllEnemiesAreDead;

    [SLevelScript("On One Enemy Died", Category = "Enemies")]
    public UnityEvent OneEnemyDied;

    /// <summary>
    /// Backing store for SubTargets, holding the GameObject of each registered enemy's health
    /// component.
    /// </summary>
    private readonly ReactiveCollection<GameObject> _targets = new ReactiveCollection<GameObject>();

    private PPRHD_AI_Spawner _lastUsedSpawner;
    
    public PPRHD_AI_Spawner RandomSpawner
    {
        get
        {
            // The stack is refilled only when empty, and the chosen spawner is recorded so the
            // next refill leaves it out.
            RefillSpawnersStack();
            var spawner = _spawnersStack.PeekRandomItem();
            _lastUsedSpawner = spawner;
            return spawner;
        }
    }

    private void RefillSpawnersStack()
    {
        // A partly used stack is kept as it is, so each spawner is handed out once per round.
        if (_spawnersStack.Count > 0) return;

        // 1. Пробуем наполнить исключая last from list
        _spawnersStack.AddRange(AISpawners.Where(s => s != _lastUsedSpawner));

        // When every spawner equals the last used one, as in a group with a single spawner, the
        // exclusion leaves nothing, so the full list is added instead.
        if (_spawnersStack.Count == 0)
        {
            _spawnersStack.AddRange(AISpawners);
        }
    }

    /// <summary>
    /// Picks a spawner with free space for the given radius, falling back from the current stack,
    /// to all spawners, to the most spacious one, and finally to RandomSpawner when no non-null
    /// spawner exists.
    /// </summary>
    public PPRHD_AI_Spawner GetFreeSpawner(float radius)
    {
        RefillSpawnersStack();
        
        // 1. Пробуем найти среди стека
        var spawner = PickRandomFree(_spawnersStack, radius);
        // Only a pick taken from the stack is removed from it; fallback picks leave the stack
        // untouched.
        if (spawner)
            _spawnersStack.Remove(spawner); // удаляем из стека
        else
        {
            // 2. Стек пустой или все заняты — ищем во всём пуле
            spawner = PickRandomFree(AISpawners, radius);
            if (!spawner)
            {
                // 3. Ничего свободного нет вообще — берём самый свободный
                spawner = PickMostSpacious(radius);
                if (!spawner) return RandomSpawner;
            }
        }
        

        // Recorded so the next refill of the stack skips this spawner.
        _lastUsedSpawner = spawner;
        return spawner;
    }

    /// <summary>
    /// Scratch list shared by every group. Both pickers clear it before and after use, so no
    /// entries carry over between calls.
    /// </summary>
    private static readonly List<PPRHD_AI_Spawner> _freeSpawnersBuffer = new List<PPRHD_AI_Spawner>();

    /// <summary>
    /// Returns a uniformly random non-null spawner whose position is free for the radius, or null
    /// when none is.
    /// </summary>
    private static PPRHD_AI_Spawner PickRandomFree(List<PPRHD_AI_Spawner> spawners, float radius)
    {
        _freeSpawnersBuffer.Clear();
        foreach (var s in spawners)
            if (s && PPRHD_AI_PositionLock.IsFree(s.transform.position, radius))
                _freeSpawnersBuffer.Add(s);

        var result = _freeSpawnersBuffer.Count > 0
            ? _freeSpawnersBuffer[UnityEngine.Random.Range(0, _freeSpawnersBuffer.Count)]
            : null;

        _freeSpawnersBuffer.Clear();
        return result;
    }

    /// <summary>
    /// Keeps every spawner whose clearance lies within 0.1 of the best seen so far and picks one of
    /// them at random. For example, clearances 2.0, 2.05 and 3.0 give the buffer [2.0], then [2.0,
    /// 2.05]; 3.0 then exceeds 2.1 and resets it to [3.0].
    /// </summary>
    private PPRHD_AI_Spawner PickMostSpacious(float radius)
    {
        _freeSpawnersBuffer.Clear();
        float best = float.NegativeInfinity;

        foreach (var s in AISpawners)
        {
            if (!s) continue;
            float clearance = PPRHD_AI_PositionLock.GetClearance(s.transform.position, radius);

            // best rises only on a gain of more than 0.1, so near-ties join the buffer without
            // moving the reference value.
            if (clearance > best + 0.1f)
            {
                best = clearance;
                _freeSpawnersBuffer.Clear();
                _freeSpawnersBuffer.Add(s);
            }
            else if (clearance >= best - 0.1f)
            {
                _freeSpawnersBuffer.Add(s);
            }
        }

        var result = _freeSpawnersBuffer.Count > 0
            ? _freeSpawnersBuffer[UnityEngine.Random.Range(0, _freeSpawnersBuffer.Count)]
            : null;

        _freeSpawnersBuffer.Clear();
        return result;
    }

    public IReadOnlyReactiveCollection<GameObject> SubTargets => _targets;

    protected override void Construct()
    {
        base.Construct();

        // An empty list in the inspector means every spawner found by GetComponentsInChildren
        // belongs to the group.
        if (AISpawners.Count == 0)
        {
            AISpawners = GetComponentsInChildren<PPRHD_AI_Spawner>().ToList();
        }

        foreach (var spawner in AISpawners)
        {
            // Only when OverrideVfxUse is set does the group's UseVFX replace each spawner's own
            // SpawnVFX2 setting.
            if (OverrideVfxUse) spawner.SpawnVFX2 = UseVFX;
            spawner.OnEnemySpawned
                .AddListener(OnEnemySpawned);

            // Copied into a local so each lambda reports its own spawner.
            var localSpawner = spawner;
            spawner.OnAllEnemiesSpawned.AddListener(enemies => SubscribeAllSpawnedEnemies(localSpawner, enemies));
        }
    }

    /// <summary>
    /// Spawners that have reported OnAllEnemiesSpawned. A set is used so repeated reports from one
    /// spawner count once.
    /// </summary>
    private readonly HashSet<PPRHD_AI_Spawner> _finishedSpawners = new HashSet<PPRHD_AI_Spawner>();

    private void SubscribeAllSpawnedEnemies(PPRHD_AI_Spawner spawner, List<IAgent> enemies)
    {
        // Enemies already registered are skipped inside OnEnemySpawned, so passing the whole batch
        // again does no harm.
        foreach (var enemy in enemies)
        {
            OnEnemySpawned(enemy);
        }

        // Only a spawner's first report can complete the group, and only once every spawner in
        // AISpawners has reported.
        if (!_finishedSpawners.Add(spawner)) return;
        if (_finishedSpawners.Count != AISpawners.Count) return;
        // This is true only when there is at least one spawner and each is non-null with
        // IsRestoredFromSave set. OnAllSpawnersSpawned fires only when that does not hold, so a
        // group fully restored from a save stays silent.
        var anySpawnerNotRestored = AISpawners.Count > 0 && AISpawners.All(s => s != null && s.IsRestoredFromSave);
        if (!anySpawnerNotRestored) OnAllSpawnersSpawned?.Invoke();
    }

    private void OnEnemySpawned(IAgent enemy)
    {
        
        if (allSpawnedEnemies.Contains(enemy)) return;
        // Detection, first damage and death each alert the whole group once through AddOnce
        // subscriptions, and death also feeds the death tally.
        enemy.Sensor.OnPlayerDetected.AddOnce(IfOneDetectedNotifyAll);
        enemy.Health.OnDamaged.AddOnce(damage => IfOneDetectedNotifyAll());
        enemy.Health.OnDied.AddOnce(damage => IfOneDetectedNotifyAll());
        enemy.Health.OnDied.AddOnce(damage => CountDeath());
        // enemyCount counts unique enemies, so it matches enemyDeathCount only when every
        // registered enemy has died once.
        enemyCount++;
        allSpawnedEnemies.Add(enemy);
        _targets.Add(enemy.Health.gameObject);
    }

    private int enemyCount = 0;
    private int enemyDeathCount = 0;

    /// <summary>
    /// Fires OneEnemyDied on every death, then the all-dead event once deaths catch up with
    /// registered enemies, unless spawns are still pending. For example, with 3 enemies and 2
    /// pending spawns, the third death sets _allDeadWhilePending. A later RemovePendingSpawns(2)
    /// then raises the event if no new enemy registered meanwhile.
    /// </summary>
    void CountDeath()
    {
        OneEnemyDied.Invoke();
        enemyDeathCount++;
        if (enemyCount != enemyDeathCount)
            return;
        if (_pendingSpawns > 0)
        {
            _allDeadWhilePending = true;
            return;
        }

        NotifyAllEnemiesAreDead();

    }

    /// <summary>
    /// Raises AllEnemiesAreDead and, when endComboOnEncounterEnded is set, stops the combo meter.
    /// </summary>
    private void NotifyAllEnemiesAreDead()
    {
        AllEnemiesAreDead?.Invoke();

        if (endComboOnEncounterEnded)
        {
            Singleton<PPRHD_ComboMeter>.Instance.ManualStopCombo();
        }

    }

    /// <summary>
    /// Spawns that have been announced but not yet finished. While this is above zero, the all-dead
    /// event is deferred.
    /// </summary>
    private int _pendingSpawns;
    private bool _allDeadWhilePending;

    public void AddPendingSpawns(int count) => _pendingSpawns += count;

    /// <summary>
    /// The count is clamped at zero so that removing too many cannot leave it negative. Once
    /// nothing is pending, a deferred all-dead event is raised only if deaths still equal the enemy
    /// count. The flag is cleared either way, and a later death that completes the tally goes
    /// through CountDeath.
    /// </summary>
    public void RemovePendingSpawns(int count)
    {
        _pendingSpawns -= count;
        if (_pendingSpawns < 0) _pendingSpawns = 0;

        if (_pendingSpawns > 0) return;
        if (!_allDeadWhilePending) return;
        _allDeadWhilePending = false;
        if (enemyCount != enemyDeathCount) return;
        NotifyAllEnemiesAreDead();
    }
    
    [SLevelScript(Category = "Enemies")]
    public void SpawnAllSpawners()
    {
        // Asks every spawner to spawn, passing false to SpawnEnemyFromSpawnerParams.
        foreach (var WAISpawner in AISpawners)
        {
            WAISpawner.SpawnEnemyFromSpawnerParams(false);
        }
    }

    [SLevelScript(Category = "Enemies")]
    public void DisableAllSpawnedEnemies()
    {
        // Destroyed enemies compare equal to null in Unity and are skipped.
        foreach (var enemy in allSpawnedEnemies.Where(e => e.GameObject != null))
        {
            enemy.GameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Alerts each enemy listed in every spawner's SpawnedEnemies, unless group alerting is turned
    /// off. It is called from the per-enemy detection, damage and death hooks.
    /// </summary>
    public void IfOneDetectedNotifyAll()
    {
        if (!ifOneDetectedNotifyAll) return;

        foreach (var WAISpawner in AISpawners)
        {
            foreach (var spawnedEnemy in WAISpawner.SpawnedEnemies)
            {
                spawnedEnemy.Sensor.NotifyMe(default, default);
            }
        }
    }

    [SLevelScript(Category = "Enemies")]
    public void AggroAllEnemiesToPlayer()
    {
        // Unlike IfOneDetectedNotifyAll, this ignores the ifOneDetectedNotifyAll flag and uses the
        // group's own record of every enemy ever registered.
        foreach (var spawnedEnemy in allSpawnedEnemies)
        {
            spawnedEnemy.Sensor.NotifyMe(default, default);
        }
    }

    /// <summary>
    /// Editor gizmo that first rebuilds AISpawners from direct children. It then draws a
    /// translucent grey sphere outlined in waveColor at the spawners' centroid and labels it with
    /// the object's name.
    /// </summary>
    private void OnDrawGizmos()
    {
        AddAllChildrenToTheList();

        var _oldColor = Gizmos.color;
        
        var clr = Color.grey;
        clr.a = 0.2f;
        Gizmos.color = clr;
       
        var centerPoint = CalculateCenterPoint();
        Gizmos.DrawSphere(centerPoint, 0.5f);
        Gizmos.color = waveColor;
        Gizmos.DrawWireSphere(centerPoint, 0.5f);
        GizmoUtility.HandleLabel(centerPoint  + Vector3.down, this.gameObject.name, 0.5f, waveColor );
        
        DrawDottedLinesBetweenTransforms(AISpawners,waveColor);
        
        Gizmos.color = _oldColor;
    }

  /// <summary>
  /// Averages the spawner positions, so spawners at (0,0,0) and (4,0,2) give (2,0,1). Returns the
  /// origin for a null or empty list.
  /// </summary>
  public   Vector3 CalculateCenterPoint() {
        if (AISpawners == null || AISpawners.Count == 0) {
            return Vector3.zero;
        }

        Vector3 sum = Vector3.zero;
        foreach (var point in AISpawners) {
            sum += point.transform.position;
        }

       
        return sum / AISpawners.Count;
    }
  
  public void DrawDottedLinesBetweenTransforms(List<PPRHD_AI_Spawner> transforms, Color color)
  {
      if (transforms == null || transforms.Count == 0) return;
      if (transforms.Count < 2) return;
	
      var lineStipple = connectionLines ? 3 : 1;

  }
  
  

  /// <summary>
  /// Replaces the list with the spawners on direct children only, not deeper descendants, and gives
  /// each one the group's waveColor.
  /// </summary>
  public void AddAllChildrenToTheList()
  {
      AISpawners.Clear();
      AISpawners.RemoveAll(x => !x);
      foreach (Transform item in transform)
      {
          if (item == null) continue;
          if (!item.GetComponent<PPRHD_AI_Spawner>()) continue;

          AISpawners.Add(item.GetComponent<PPRHD_AI_Spawner>());
          item.GetComponent<PPRHD_AI_Spawner>().MyGroupColor = waveColor;
      }
  }
  
 
   
   
   /// <summary>
   /// Unity calls Reset when the component is added or reset in the editor, which gives each new
   /// group a random gizmo color.
   /// </summary>
   void Reset() {
       waveColor = Assets.Scripts.Utils.RandomUtil.GetRandomColor8();
   }
}
