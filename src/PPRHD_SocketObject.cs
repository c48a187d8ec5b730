/*
 * Locks a physics object into a socket. When a receiver hands it a target transform, the object
 * leaves the grab, turns off its colliders and physics, and is pinned to that transform every
 * frame. OnReceived makes the switch, SnapToTarget copies the pose, and LateUpdate repeats the
 * snap while a target is set. Saving covers only received objects. Loading restores the stored
 * pose and re-applies the received state, but sets no follow target.
 */
using DALDELOR.Scripts.ToolsEngine;
using DG.Tweening;
using UnityEngine;

public class PPRHD_SocketObject : BaseBehaviour, Saves.ISavable
{
    public Rigidbody rb;

    /// <summary>
    /// Runs after every Update of the frame, so a socket moved during Update is followed in that
    /// same frame.
    /// </summary>
    private void LateUpdate()
    {
        if (_followTarget)
        {
            SnapToTarget();
        }
    }

    [SerializeField] private bool _isReceived;
    private Transform _followTarget;


    protected override void Construct()
    {
        base.Construct();

        rb = GetComponent<Rigidbody>();
    }


    public void OnReceived(Transform socketPluggedTransform)
    {
        _isReceived = true;

        if (TryGetComponent(out PPRHD_Grabbable grb) && grb.meGrabbed)
        {
            Singleton<PPRHD_GrabIt>.Instance.Reset(true);
        }

        foreach (var col in GetComponentsInChildren<Collider>())
        {
            col.enabled = false;
        }

        // Stops any running tweens on this transform so they do not keep moving the object away
        // from the socket.
        transform.DOKill(false);

        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        rb.interpolation = RigidbodyInterpolation.None;
        rb.isKinematic = true;
        rb.constraints = RigidbodyConstraints.FreezeAll;

        // Load passes null here, so a loaded object keeps its saved pose and follows nothing.
        if (socketPluggedTransform)
        {
            _followTarget = socketPluggedTransform;
            SnapToTarget();
        }

        if (TryGetComponent(out DontGoThroughThings dgt))
        {
            dgt.enabled = false;
        }

        Singleton<PPRHD_Game>.Instance.HideTargetMarker(this.gameObject);
    }


    private void SnapToTarget()
    {
        transform.SetPositionAndRotation(_followTarget.position, _followTarget.rotation);

        // Keep physics pose in sync
        rb.position = transform.position;
        rb.rotation = transform.rotation;
    }

    #region SAVE/LOAD

    public System.Type SavedDataType => typeof(Saved);
    /// <summary>
    /// True until OnReceived runs, which marks an unplugged object as one not to save.
    /// </summary>
    public bool DontSave => !_isReceived;

    public object Save()
    {
        // Position and Rotation come from the base Saved class, and the rotation is stored as
        // Euler angles.
        return new Saved
        {
            IsReceived = _isReceived,
            Position = transform.position,
            Rotation = transform.eulerAngles
        };
    }

    public void Load(object data)
    {
        var savedData = (Saved)data;

        // Restores it at the saved position.
        transform.position = savedData.Position;
        transform.eulerAngles = savedData.Rotation;

        if (savedData.IsReceived)
        {
            OnReceived(null);
        }
    }

    [System.Serializable]
    public class Saved : Saves.SimpleSavable.Saved
    {
        public bool IsReceived;
    }

    #endregion
}
