/*
 * Base for scene entities that level scripts look up by their serialized MELDEVO_EntityTag. It
 * gets the player through Zenject injection and gives subclasses virtual Construct, Start, Update
 * and FixedUpdate methods to override.
 */
using Lore.UI;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using UnityEngine;
using Zenject;

public class MELDEVO_ScriptingEntity_base : BaseBehaviour, PPRHD_Entity
{
    [field: SerializeField] public string MELDEVO_EntityTag { get; set; }

    [Inject] protected PPRHD_player_locomotion_rb Player { get; private set; }

    protected float selectionSphereOffset = 0;

    /// <summary>
    /// Starts at the pivot; a MeshCollider in the children moves it to that collider's bounds
    /// centre, and a BoxCollider then overrides that, because it is checked second.
    /// </summary>
    protected Vector3 GizmoPosition {
        get {
            var createPosition = transform.position;
            //if collider - center otherwise pivot
            if (GetComponentInChildren<MeshCollider>())
            {
                createPosition = GetComponentInChildren<MeshCollider>().bounds.center;
            }
            if (GetComponentInChildren<BoxCollider>())
            {
                createPosition = GetComponentInChildren<BoxCollider>().bounds.center;
            }
            return createPosition;
        }
    }

    [Inject] protected virtual void Construct() {  }
    protected virtual void Start() { }
    protected virtual void Update() { }
    protected virtual void FixedUpdate() { }
}
