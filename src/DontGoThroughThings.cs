using UnityEngine;

/// <summary>
/// Keeps a fast rigidbody from passing through thin colliders between two physics steps: each step it
/// casts a ray along the distance moved and, on a hit, puts the body back at the hit point.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class DontGoThroughThings : MonoBehaviour
{
    public LayerMask layerMask = -1;
    [Tooltip("How much of the body's smallest extent it may move in one step before the check runs.")]
    public float skinWidth = 0.1f;

    private float _minimumExtent;
    private float _partialExtent;
    private float _sqrMinimumExtent;
    private Vector3 _previousPosition;
    private Rigidbody _rb;
    private Collider _collider;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _collider = GetComponent<Collider>();
        if (_collider)
        {
            Vector3 extents = _collider.bounds.extents;
            _minimumExtent = Mathf.Min(Mathf.Min(extents.x, extents.y), extents.z);
        }
        _partialExtent = _minimumExtent * (1f - skinWidth);
        _sqrMinimumExtent = _minimumExtent * _minimumExtent;
    }

    private void OnEnable()
    {
        // Enabled again after a pause in the checks: measure from where the body is now.
        if (_rb)
            _previousPosition = _rb.position;
    }

    private void FixedUpdate()
    {
        Vector3 movementThisStep = _rb.position - _previousPosition;
        float movementSqrMagnitude = movementThisStep.sqrMagnitude;

        if (movementSqrMagnitude > _sqrMinimumExtent)
        {
            float movementMagnitude = Mathf.Sqrt(movementSqrMagnitude);
            if (Physics.Raycast(_previousPosition, movementThisStep, out RaycastHit hitInfo, movementMagnitude, layerMask.value, QueryTriggerInteraction.Ignore)
                && hitInfo.collider != _collider)
            {
                _rb.position = hitInfo.point - (movementThisStep / movementMagnitude) * _partialExtent;
            }
        }

        _previousPosition = _rb.position;
    }
}
