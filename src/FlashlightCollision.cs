using UnityEngine;

public class FlashlightCollision : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Camera that this item is attached to")]
    public Transform cameraTransform;

    [Header("Distances")]
    [Tooltip("Minimum distance from the camera so it never goes inside the camera")]
    public float minZ = 0.02f;

    [Tooltip("How far in front of the camera the item sits normally (local Z). If 0, will be taken from current localPosition.z")]
    public float defaultZ = 0f;

    [Tooltip("How close to a wall before we start pushing back (max ray distance). Should be >= defaultZ.")]
    public float maxCheckDistance = 1f;

    [Tooltip("Extra gap between item and wall so they never visibly intersect")]
    public float wallGap = 0.03f;

    [Header("Collision")]
    [Tooltip("Layers considered as walls/geometry")]
    public LayerMask wallMask = ~0;

    [Header("Smoothing")]
    [Tooltip("How fast the item slides in/out")]
    public float positionLerpSpeed = 15f;

    private Vector3 defaultLocalPos;
    private float targetZ;

    void Start()
    {
        if (cameraTransform == null)
        {
            // Try to use main camera as fallback
            var cam = Camera.main;
            if (cam != null)
            {
                cameraTransform = cam.transform;
            }
        }

        // X and Y stay as they are at start; only local z is ever changed.
        defaultLocalPos = transform.localPosition;

        if (Mathf.Approximately(defaultZ, 0f))
        {
            defaultZ = defaultLocalPos.z;
        }

        targetZ = defaultZ;
    }

    void LateUpdate()
    {
        // Without a camera, from the Inspector or from Camera.main, the item is left where it is.
        if (cameraTransform == null)
        {
            return;
        }

        Vector3 origin = cameraTransform.position;
        Vector3 dir = cameraTransform.forward;

        float wantedZ = defaultZ;

        // Raycast to see if a wall is in front of the camera
        if (Physics.Raycast(origin, dir, out RaycastHit hit, maxCheckDistance, wallMask, QueryTriggerInteraction.Ignore))
        {
            // Distance from camera to wall along the view direction
            float distToWall = hit.distance;

            // We want the item to sit just before the wall:
            // item is in local space of the camera, so +Z goes forward toward the wall.
            float desiredZ = distToWall - wallGap;

            // Only adjust if the wall is closer than our normal distance
            if (desiredZ < defaultZ)
            {
                // The result never goes below minZ or above defaultZ.
                wantedZ = Mathf.Clamp(desiredZ, minZ, defaultZ);
            }
        }

        // With no hit, or none closer than normal, the target goes back to defaultZ and the item
        // slides back.
        targetZ = wantedZ;

        // Smoothly move along local Z only, keep X/Y as set in inspector
        Vector3 localPos = transform.localPosition;
        // This smoothing does not depend on frame rate. At speed 15 and 60 fps, t ≈ 0.22, so about
        // 22% of the remaining gap closes each frame.
        float t = 1f - Mathf.Exp(-positionLerpSpeed * Time.deltaTime);
        localPos.z = Mathf.Lerp(localPos.z, targetZ, t);
        transform.localPosition = localPos;
    }

    void OnDrawGizmosSelected()
    {
        if (cameraTransform == null)
        {
            return;
        }

        Gizmos.color = Color.cyan;
        // Shows the checked ray length in the Scene view while selected.
        Gizmos.DrawLine(cameraTransform.position, cameraTransform.position + cameraTransform.forward * maxCheckDistance);
    }
}
