/*
 * Spawns enemies of a requested type around each spawn locator, optionally fanning them over
 * several directions and spreading several shots sideways. Each intended position is moved to a
 * reachable NavMesh spot before the injected enemy manager creates the agent. SpawnEnemy picks one
 * reach target first, then walks every locator and direction, and FindSafeSpawnPosition tries the
 * intended point and then a ring of fallbacks, each checked by TryValidateSpawnPoint. Spawned
 * agents are kept in spawnedEnemies until they die, and MaxEnemiesReached counts against that
 * list.
 */
using System.Collections.Generic;
using AI.Agents;
using AI.Behaviours;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

public class GameplaySpawnerComponent : MonoBehaviour
{
    [Inject]
    private PPRHD_EnemyManager _enemyManager;

    /// <summary>
    /// Zero or a negative value disables the cap, because MaxEnemiesReached needs a positive limit.
    /// </summary>
    public int maxEnemiesAmount = -1;
    
    public int ShotsAmountPerOneFire = 1;
    public int directionsAmount = 4;
    public bool gridStructure = true;
    public float angleLimitForDirections = 360f;
    public float offset = 1f;
    public bool manyPoints;

    [Header("NavMesh")]
    public float shotsSpread = 0.8f;
    public float navMeshSampleRadius = 2f;
    public int fallbackDirections = 8;

    public List<Transform> spawnPointLocators = new List<Transform>();
    public List<AIAgent> spawnedEnemies = new List<AIAgent>();
    
    private static readonly Vector3 WallCheckHeight = Vector3.up;
    private const float AgentRadius = 0.5f;

    /// <summary>
    /// The cap is checked only on entry to SpawnEnemy, so one call can pass it: with a limit of 5,
    /// 4 alive, 2 locators, 4 directions and 1 shot, the call adds 8 and leaves 12 alive.
    /// </summary>
    public bool MaxEnemiesReached => maxEnemiesAmount > 0 && spawnedEnemies.Count >= maxEnemiesAmount;

    private NavMeshPath _path;
    private int _wallMask;

    private void Awake()
    {
        // Both linecasts in TryValidateSpawnPoint use this mask.
        _wallMask = LayerMask.GetMask("Default", "PPRHD_Doors");
    }

    public void SpawnEnemy(PPRHD_EnemyType enemyType)
    {
        if(MaxEnemiesReached) return;

        // The target is found once per call and shared by every position; when none is found,
        // intended positions are used without any NavMesh or wall check.
        var hasTarget = TryGetReachTarget(out var target);

        foreach (var point in spawnPointLocators)
        {
            // Forward is unit length, so the center sits one unit in front of the locator.
            var center = point.transform.position + point.transform.forward;

            var directions = new List<Vector3>();

            if (manyPoints)
            {
                if (gridStructure)
                {
                    // Grid mode bases its directions on this component's rotation turned -90°
                    // about Y, not on the locator, and ignores angleLimitForDirections.
                    var sideBaseRotation = transform.rotation * Quaternion.Euler(0, -90, 0);
                    var localDirections = PPRHD_static_tools.GetRadialDirections(directionsAmount);
                    for (int i = 0; i < localDirections.Count; i++)
                    {
                        directions.Add(sideBaseRotation * localDirections[i]);
                    }
                }
                else
                {
                    directions.AddRange(PPRHD_static_tools.GetRadialDirections(
                        directionsAmount, transform.rotation, angleLimitForDirections));
                }
            }
            else
            {
                directions.Add(point.transform.forward);
            }

            for (int dirIndex = 0; dirIndex < directions.Count; dirIndex++)
            {
                var direction = directions[dirIndex];
                var rotation = Quaternion.LookRotation(direction, Vector3.up);
                var lateral = Vector3.Cross(Vector3.up, direction).normalized;

                for (int shotIndex = 0; shotIndex < ShotsAmountPerOneFire; shotIndex++)
                {
                    // Shots are centered on the direction line: with 3 shots and spread 0.8 the
                    // offsets are -0.8, 0 and 0.8, and with 2 shots they are -0.4 and 0.4.
                    var shotSpread = (shotIndex - (ShotsAmountPerOneFire - 1) * 0.5f) * shotsSpread;

                    var intendedPosition = center + direction * (manyPoints ? offset : 0f) + lateral * shotSpread;
                    var spawnPosition = hasTarget ? FindSafeSpawnPosition(intendedPosition, target) : intendedPosition;

                    var agent = _enemyManager.SpawnEnemy(enemyType, spawnPosition, rotation);
                    agent.Sensor.IsAmbush = true;
                    var agro = (AggroEnemy)agent;
                    agro.TargetTransform = Singleton<PPRHD_player_locomotion_rb>.Instance.transform;
                    // Each agent is flagged as an ambush, given the player as target and put
                    // straight into Chase.
                    agent.RunState(PPRHD_AI_State.Chase);
                    PPRHD_VFX_tools.SpawnEnemySpawnVfx(agent);
                    spawnedEnemies.Add(agro);
                    // Removing the agent on death frees room under the cap for later calls.
                    agro.Health.OnDied.AddOnce(damage =>
                    {
                        spawnedEnemies.Remove(agro);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Prefers a NavMesh point within 3 units of this spawner, then one within 3 units of the
    /// player; when neither exists, it returns false with target left at zero.
    /// </summary>
    private bool TryGetReachTarget(out Vector3 target)
    {
        if (NavMesh.SamplePosition(transform.position, out var hit, 3f, NavMesh.AllAreas))
        {
            target = hit.position;
            return true;
        }

        var player = Singleton<PPRHD_player_locomotion_rb>.Instance;
        if (player && NavMesh.SamplePosition(player.transform.position, out hit, 3f, NavMesh.AllAreas))
        {
            target = hit.position;
            return true;
        }

        target = Vector3.zero;
        return false;
    }
    
    /// <summary>
    /// If all checks fail, the reach target itself is returned, so several enemies may land on the
    /// same point.
    /// </summary>
    private Vector3 FindSafeSpawnPosition(Vector3 desired, Vector3 reachTarget)
    {
        if (TryValidateSpawnPoint(desired, reachTarget, out var point))
        {
            return point;
        }

        var lateral = desired - transform.position;
        lateral.y = 0f;
        // The fallback radius is the horizontal distance to the desired point, at least 1, so the
        // ring never collapses onto the spawner.
        var radius = Mathf.Max(lateral.magnitude, 1f);

        for (int i = 0; i < fallbackDirections; i++)
        {
            // Candidates start at this object's forward and step evenly, e.g. 8 fallback
            // directions give 45° steps.
            var angle = i * 360f / fallbackDirections;
            var direction = Quaternion.Euler(0f, angle, 0f) * transform.forward;
            var candidate = transform.position + direction * radius;

            if (TryValidateSpawnPoint(candidate, reachTarget, out point))
            {
                return point;
            }
        }

        return reachTarget;
    }
    
    /// <summary>
    /// A candidate must be visible from the spawner at one unit of height, lie near the NavMesh,
    /// and have a complete path to the reach target.
    /// </summary>
    private bool TryValidateSpawnPoint(Vector3 candidate, Vector3 reachTarget, out Vector3 point)
    {
        point = default;
        // One NavMeshPath is created on first use and reused for every check.
        _path ??= new NavMeshPath();

        var from = transform.position + WallCheckHeight;
        var to = candidate + WallCheckHeight;

        if (Physics.Linecast(from, to, out var blocker, _wallMask, QueryTriggerInteraction.Ignore))
        {
            var pushBack = (from - to).normalized;
            // A blocked candidate is pulled back to the spawner's side of the hit by AgentRadius,
            // then lowered again by the check height.
            candidate = blocker.point + pushBack * AgentRadius - WallCheckHeight;
        }

        if (!NavMesh.SamplePosition(candidate, out var hit, navMeshSampleRadius, NavMesh.AllAreas))
        {
            return false;
        }

        // The sampled NavMesh point can differ from the candidate, so line of sight is tested
        // again on the final point.
        if (Physics.Linecast(from, hit.position + WallCheckHeight, _wallMask, QueryTriggerInteraction.Ignore))
        {
            return false;
        }

        // Partial or invalid paths are rejected, so enemies never start where they cannot reach
        // the target.
        if (!NavMesh.CalculatePath(hit.position, reachTarget, NavMesh.AllAreas, _path) ||
            _path.status != NavMeshPathStatus.PathComplete)
        {
            return false;
        }

        point = hit.position;
        return true;
    }
}
