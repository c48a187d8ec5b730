/*
 * Gives an AI agent sight of nearby objects and a flag that marks the player as detected. Update
 * runs Scan at a fixed rate. Scan refills DetectedObjects with colliders on the chosen layers that
 * are within distance, inside the view angle, and not blocked by an obstacle. Each frame the
 * player counts as found if something on those layers is within CloseDetectionRange while the
 * player is not crouching, or if a detected object belongs to the player. TryDetectPlayer then
 * sets IsPlayerDetected, may start a taunt, and dispatches OnPlayerDetected, and from then on
 * LastDetectedPlayerPosition follows the player. Noise and hit events reach sensors through
 * NotifyNearbySensors and NotifyMe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using AI.Agents;
using AI.Behaviours;
using DALDELOR.Scripts.ToolsEngine;
using Sigtrap.Relays;
using UnityEngine;
using Zenject;
using GameObject = UnityEngine.GameObject;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;

public class MELDEVO_AI_Sensor : MonoBehaviour
{
    [Header("Main")]
    public float distance = 10;
    /// <summary>
    /// Half-angle in degrees. IsInSight rejects targets more than this far from forward, so 30
    /// gives a 60-degree cone, and the wedge mesh spans -angle to +angle.
    /// </summary>
    public float angle = 30;
    /// <summary>
    /// Height of the debug wedge. CanHitPointCastDirect also raises its cast origin by half of this
    /// value.
    /// </summary>
    public float height = 1;
    public Color meshColor = Color.blue;
    public LayerMask layers;
    /// <summary>
    /// Start overwrites this, so any value set in the inspector is replaced at runtime.
    /// </summary>
    public LayerMask obstaclesLayer;
    /// <summary>
    /// Scans per second. The default of 10 gives a scanInterval of 0.1 s.
    /// </summary>
    private int scanFrequency = 10;
    public bool IsPlayerDetected = false;

    /// <summary>
    /// Rebuilt on every Scan. IsTransformInSight also removes entries between scans.
    /// </summary>
    public List<GameObject> DetectedObjects = new List<GameObject>();
    public float castOffset = 0;

    [Header("Add detection params")]
    public float castRadius = 0.5f;

    public float CloseDetectionRange = 2;

    /// <summary>
    /// Fixed buffer for OverlapSphereNonAlloc. Hits beyond 50 in one scan are not returned.
    /// </summary>
    Collider[] _colliders = new Collider[50];
    private Mesh mesh;
    /// <summary>
    /// Number of valid entries in _colliders from the last scan. The gizmo drawing reads only up to
    /// this count.
    /// </summary>
    private int count;
    private float scanInterval;
    private float scanTimer;
    [Header("Debug")]
    public bool DrawDebug = false;

    [HideInInspector]
    public Vector3 LastDetectedPlayerPosition = new Vector3();

    private PPRHD_player_locomotion_rb _player;
    public Relay OnPlayerDetected = new Relay();
    public bool IsAmbush;
    public bool IsAlmostIngnorePlayer;
    public bool SpookAttack;
    public bool IgnoreEverything;

    private AIAgent _agent;

    /// <summary>
    /// Looks up the AIAgent on first access and caches it in _agent. Methods that use _agent
    /// directly first go through this property.
    /// </summary>
    private AIAgent Agent => this._agent ?? (this._agent = this.GetComponent<AIAgent>());

    void Start()
    {
        obstaclesLayer = LayerMask.GetMask("Default", "MELDEVO_Doors", "MELDEVO_Explosives");
        scanInterval = 1.0f / scanFrequency;
        _player = Singleton<PPRHD_player_locomotion_rb>.Instance;
        if (IsAmbush)
        {
            angle = 360;
        }
        // Checked after IsAmbush, so if both flags are set the angle ends up at 5.
        if (IsAlmostIngnorePlayer)
        {
            angle = 5;
        }
    }

    void Update()
    {
        // The timer starts at 0, so the first frame scans immediately. Adding the interval instead
        // of resetting to it keeps the average rate at scanFrequency when frames overshoot.
        scanTimer -= Time.deltaTime;
        if (scanTimer < 0)
        {
            scanTimer += scanInterval;
            Scan();
        }

        // && binds tighter than ||, so this reads as (something close and the player not
        // crouching) or a player in DetectedObjects. The close sphere is centred one unit above
        // the sensor.
        if (Physics.CheckSphere(transform.position + Vector3.up, CloseDetectionRange, layers)&&_player.currentMoveState!=PPRHD_player_locomotion_rb.playerMovementState.crouch || IsPlayerInSight())
        {
            // Returning here also skips the LastDetectedPlayerPosition update below for this
            // frame.
            if (IgnoreEverything)
                return;
            TryDetectPlayer();
        }

        if (IsPlayerDetected)
        {
            LastDetectedPlayerPosition = Singleton<PPRHD_player_locomotion_rb>.Instance.Position;
        }
    }

    void Scan()
    {
        // QueryTriggerInteraction.Collide makes trigger colliders count too.
        count = Physics.OverlapSphereNonAlloc(transform.position, distance, _colliders, layers, QueryTriggerInteraction.Collide);

        DetectedObjects.Clear();
        for (int i = 0; i < count; ++i)
        {
            GameObject obj = _colliders[i].gameObject;
            if (IsInSight(obj)&&!IgnoreEverything)
            {
                DetectedObjects.Add(obj);
            }
        }
    }

    public bool IsInSight(GameObject gobj)
    {
        // Measured from the agent's centre, not from this transform, although the angle is taken
        // against this transform's forward. Vector3.Angle is three-dimensional, so a target far
        // above or below can fall outside the cone.
        Vector3 origin = this.Agent.CenterPosition;
        Vector3 dest = gobj.transform.position;
        Vector3 direction = dest - origin;
        if (Vector3.Angle(direction, transform.forward) > angle)
        {
            return false;
        }

        // Any obstacle-layer collider between the agent centre and the target's pivot hides the
        // target.
        if (Physics.Linecast(origin, dest, obstaclesLayer))
        {
            return false;
        }

        return true;
    }

    public bool CanHitObjectCastDirect(Transform target, float maxDistance = 0, float radius = 0)
    {
        return this.CanHitPointCastDirect(target.position, maxDistance, radius);
    }

    /// <summary>
    /// Spherecastir Гео, если есть коллизия, то нет попадания, если нет коллизии - есть попадание
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    public bool CanHitPointCastDirect(Vector3 point, float maxDistance = 0, float radius = 0)
    {
        // direction and dist are taken from the unraised position, before the height and
        // castOffset lifts are applied to the origin.
        var origin = this.transform.position;
        var direction = point - origin;
        float dist = direction.magnitude;
        origin.y += this.height / 2;
        
        // 0 means "just past the point". For example, a point 8 units away gives a maxDistance of
        // 8.1. Any other value also fails the check when the point lies beyond it.
        if (maxDistance == 0)
        {
            maxDistance = dist + 0.1f;
        }

        // A radius of 0 or less falls back to castRadius.
        float rad = radius > 0 ? radius : this.castRadius;
        var spherecastOrigin = origin + new Vector3(0, castOffset);
        // Blocked if the sphere cast hits any obstacle within maxDistance.
        if (EasyRaycastVisualizer3D.SphereCast(spherecastOrigin, rad, direction.normalized, maxDistance, obstaclesLayer).collider != null || dist > maxDistance)
        {
            return false; //ее блокирует какая-то штука
        }

        // A second, thin ray of length dist ignores triggers, so a gap narrower than the sphere
        // can still fail here.
        if (Physics.Raycast(spherecastOrigin, direction.normalized,dist,obstaclesLayer, QueryTriggerInteraction.Ignore))
        {
            return false; 
        }

        return true;
    }

    public bool CanHitObjectCastParabola(Vector3 startPos,Vector3 targetPosition, float launchAngle, LayerMask layerMask)
    {
        // Returns the trajectory helper's result unchanged, using a step of 0.1.
        return PPRHD_static_tools.CheckTrajectoryForCollisions(startPos, targetPosition, launchAngle, 0.1f, layerMask);
    }


    Mesh CreateWedgeMesh()
    {
        Mesh mesh = new Mesh();

        // 10 arc segments of 4 triangles each (two far-side, one top, one bottom), plus 2 left and
        // 2 right, gives 44 triangles and 132 vertices.
        int numTriangles = (10 * 4) + 2 + 2;
        int numVertices = numTriangles * 3;

        Vector3[] vertices = new Vector3[numVertices];
        int[] triangles = new int[numVertices];

        Vector3 bottomCenter = Vector3.zero;
        Vector3 bottomLeft = Quaternion.Euler(0, -angle, 0) * Vector3.forward * distance;
        Vector3 bottomRight = Quaternion.Euler(0, angle, 0) * Vector3.forward * distance;

        Vector3 topCenter = bottomCenter + Vector3.up * height;
        Vector3 topRight = bottomRight + Vector3.up * height;
        Vector3 topLeft = bottomLeft + Vector3.up * height;
        int vert = 0;
        //left side
        vertices[vert++] = bottomCenter;
        vertices[vert++] = bottomLeft;
        vertices[vert++] = topLeft;

        vertices[vert++] = topLeft;
        vertices[vert++] = topCenter;
        vertices[vert++] = bottomCenter;

        //right side
        vertices[vert++] = bottomCenter;
        vertices[vert++] = topCenter;
        vertices[vert++] = topRight;

        vertices[vert++] = topRight;
        vertices[vert++] = bottomRight;
        vertices[vert++] = bottomCenter;

        float currentangle = -angle;
        // Splits the arc into 10 equal steps, so angle 30 gives 6 degrees per segment.
        float deltaAngle = (angle * 2) / 10;
        for (int i = 0; i < 10; i++)
        {
            bottomLeft = Quaternion.Euler(0, currentangle, 0) * Vector3.forward * distance;
            bottomRight = Quaternion.Euler(0, currentangle + deltaAngle, 0) * Vector3.forward * distance;

            topRight = bottomRight + Vector3.up * height;
            topLeft = bottomLeft + Vector3.up * height;

            // far side
            vertices[vert++] = bottomLeft;
            vertices[vert++] = bottomRight;
            vertices[vert++] = topRight;

            vertices[vert++] = topRight;
            vertices[vert++] = topLeft;
            vertices[vert++] = bottomLeft;

            //top
            vertices[vert++] = topCenter;
            vertices[vert++] = topLeft;
            vertices[vert++] = topRight;

            //bottom
            vertices[vert++] = bottomCenter;
            vertices[vert++] = bottomRight;
            vertices[vert++] = bottomLeft;
            currentangle += deltaAngle;
        }

        // Every triangle has its own three vertices, so the index buffer is just 0..131.
        for (int i = 0; i < numVertices; i++)
        {
            triangles[i] = i;
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        return mesh;
    }

    private void OnValidate()
    {
        // Rebuilds the wedge whenever inspector values change. The gizmo draws it only once it
        // exists.
        mesh = CreateWedgeMesh();
        scanInterval = 1.0f / scanFrequency;
    }

    public bool IsPlayerInSight()
    {
        // Reads the list from the last scan, so the answer can be up to one scan interval old.
        if (DetectedObjects.Count<=0)
        {
            return false;
        }
        else if (DetectedObjects.Any(x => x.GetComponentInParent<PPRHD_player_locomotion_rb>()))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool IsTransformInSight(Transform transform)
    {
        if (DetectedObjects.Count <= 0)
        {
            return false;
        }

        // The queried transform is matched through its PPRHD_Health_Base, so any collider of the
        // same body counts.
        var health = transform.GetComponentInParent<PPRHD_Health_Base>();

        // This prunes DetectedObjects for every caller, not only for this query. Entries without
        // PPRHD_Health_Base stay gone until the next Scan.
        DetectedObjects.RemoveAll(x => !x.GetComponentInParent<PPRHD_Health_Base>());
        
        if (DetectedObjects.Any(x => x.GetComponentInParent<PPRHD_Health_Base>().transform == health.transform))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public List<PPRHD_Health_Base> AllDetectedHealthObjects()
    {
        var list = new List<PPRHD_Health_Base>();
        for (int i = 0; i < DetectedObjects.Count; i++)
        {
            if (DetectedObjects[i].GetComponentInParent<PPRHD_Health_Base>())
            {
                list.Add(DetectedObjects[i].GetComponentInParent<PPRHD_Health_Base>());
            }
        }

        // Several colliders can share one health component, and Distinct keeps one entry for each.
        list = list.Distinct().ToList();
        return list;
    }

    /// <summary>
    /// A default position of zero skips the line-of-sight check, so an event exactly at the world
    /// origin is treated as having no position.
    /// </summary>
    public void NotifyMe(Vector3 position = default, Vector3 normal = default)
    {
        // Returns when this object has no AIAgent.
        if (Agent == null)
        {
            return;
        }

        if (position != default)
        {
            EasyRaycastVisualizer3D.Linecast(_agent.CenterPosition, position + normal * 0.1f,
                            LayerMask.GetMask("Default", "MELDEVO_Doors"));
            // The end point is moved 0.1 units out along the normal so the struck surface itself
            // does not block. Only the Default and door layers occlude here.
            if (Physics.Linecast(_agent.CenterPosition, position + normal * 0.1f,
                            LayerMask.GetMask("Default", "MELDEVO_Doors")))
            {
                return;
            }
        }


        // Aggro stare is triggered even when the flags below prevent detection.
        if (Agent.GetState<AggroStareState>("") != null)
        {
            Agent.GetState<AggroStareState>("").MakeMeAggroed();
        }
        if (IgnoreEverything  || IsAmbush || SpookAttack)
        {
            return;
        }
        TryDetectPlayer();
    }

    public bool CheckObjectInFront(Transform target)
    {
        var direction = target.position - this.transform.position;

        // A fixed 60-degree half-angle, independent of the angle field.
        return Vector3.Angle(this.transform.forward, direction) <= 60;
    }
    
    private void OnDrawGizmosSelected()
    {
        if (!DrawDebug)
        {
            return;
        }

        Gizmos.DrawWireSphere(this.transform.position + Vector3.up, CloseDetectionRange);
        if (mesh)
        {
            Gizmos.color = meshColor;
            Gizmos.DrawMesh(mesh, transform.position, transform.rotation);
        }

        Gizmos.DrawWireSphere(transform.position, distance);
        // Draws every collider found by the last overlap, then the ones that passed IsInSight in
        // green.
        for (int i = 0; i < count; ++i)
        {
            Gizmos.DrawSphere(_colliders[i].transform.position, 0.2f);
        }

        Gizmos.color = Color.green;
        foreach (var obj in DetectedObjects)
        {
            Gizmos.DrawSphere(obj.transform.position, 0.2f);
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(LastDetectedPlayerPosition, 0.2f);
    }

    public void DetectPlayerOnLoad()
    {
        // Updates the position only when this call newly detects the player. An already-detected
        // sensor returns false.
        var detect = TryDetectPlayer();
        if (detect)
        {
            LastDetectedPlayerPosition = Singleton<PPRHD_player_locomotion_rb>.Instance.Position;
        }
    }

    private bool TryDetectPlayer()
    {
        // Detection happens once. A false result here therefore does not mean the player is
        // unseen.
        if (IsPlayerDetected)
        {
            return false;
        }

        if (Singleton<PPRHD_player_locomotion_rb>.Instance == null || Agent == null)
        {
            return false;
        }

        // A player with no Health component is treated as alive.
        if (Singleton<PPRHD_player_locomotion_rb>.Instance.Health != null &&
            Singleton<PPRHD_player_locomotion_rb>.Instance.Health.IsDead)
        {
            return false;
        }

        // The taunt starts before the flag is set and listeners are notified. Facehugger enemies
        // never taunt.
        if (_agent.EnemyType != PPRHD_EnemyType.Facehugger && CanTauntOnDetect())
        {
            _agent.RunState(PPRHD_AI_State.Taunt);
        }
        IsPlayerDetected = true;
        OnPlayerDetected?.Dispatch();
        return true;
    }

    /// <summary>
    /// Blocks the taunt while the agent is jumping, in a TriggerableAIState, overridden or mad, or
    /// in pain, fall, stun or final-blow states.
    /// </summary>
    private bool CanTauntOnDetect()
    {
        if (_agent.Flags.Has(AgentFlag.Jumping))
        {
            return false;
        }

        if (_agent.CurrentState.Value is TriggerableAIState)
        {
            return false;
        }

        if (_agent is AggroEnemy aggro)
        {
            if (aggro.HasTargetOverride || aggro.IsMad)
            {
                return false;
            }
        }

        switch (_agent.CurrentStateType)
        {
            case PPRHD_AI_State.Pain:
            case PPRHD_AI_State.Fall:
            case PPRHD_AI_State.Stun:
            case PPRHD_AI_State.FinalBlow:
                return false;
        }

        return true;
    }

    public static void NotifyNearbySensors(Vector3 position, float radius, Vector3 normal = default)
    {
        // A sensor with several colliders on the MELDEVO_AI layer is notified once per collider.
        Collider[] colliders = Physics.OverlapSphere(position, radius, LayerMask.GetMask("MELDEVO_AI"));
        if (colliders.Length > 0)
        {
            foreach (var c in colliders)
            {
                var sensor = c.GetComponentInParent<MELDEVO_AI_Sensor>();
                if (sensor)
                {
                    sensor.NotifyMe(position, normal);
                }
            }
        }
    }
}
