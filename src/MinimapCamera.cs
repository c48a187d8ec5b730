using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MinimapCamera : MonoBehaviour
{
    private Camera cam;

    void Awake()
    {
    }

    // Positions the camera looking straight down on the geometry.
    public void SetupMinimapCamera()
    {
        cam = GetComponent<Camera>();

        // A perspective camera keeps its transform and size unchanged.
        if (!cam.orthographic)
        {
            Debug.LogWarning("Camera must be orthographic!");
            return;
        }

        // 1) Figure out your overall level bounding box from your layer mask (if needed)
        Bounds levelBounds = CalculateLevelBounds(levelLayers);

        // 2) Center the camera above this bounding box
        Vector3 center = levelBounds.center;
        Vector3 cPos = transform.position;
        cPos.x = center.x;
        cPos.z = center.z;

        // Let's place the camera above the highest point + some offset
        float topY = levelBounds.max.y + 10f;  // 10 extra units of offset
        // Only position and size are set, so the camera's existing rotation has to face down for
        // this fit to apply.
        cPos.y = topY;

        transform.position = cPos;

        // 3) Adjust orthographic size to fit the bounding box fully.
        float pixelSize = 1f;  // 1 world unit = 1 pixel

        // The bounds dimension in X and Z
        float widthInUnits = levelBounds.size.x;   // X dimension
        float heightInUnits = levelBounds.size.z;  // Z dimension

        float halfHeight = heightInUnits * 0.5f;

        // Because orthographic is half-height:
        //   orthoSize = halfHeight  <=>  heightInUnits = 2 * halfHeight
        // So the camera sees heightInUnits in Z if orthographicSize = halfHeight.

        float requiredOrthoSizeForWidth = widthInUnits * 0.5f / pixelSize;

        // The camera's vertical coverage is 2 * orthographicSize
        //   we need that >= heightInUnits
        // => orthographicSize >= halfHeight.
        float requiredOrthoSizeForHeight = halfHeight;

        // Pick whichever is bigger, so both dimensions fit
        float finalOrthoSize = Mathf.Max(
          requiredOrthoSizeForHeight,
          requiredOrthoSizeForWidth
        );

        // Optionally add a bit of margin
        float margin = 5f;
        // Example: bounds 100 by 60 need 50 for width and 30 for height, so the size is 50 plus
        // the margin of 5, i.e. 55.
        cam.orthographicSize = finalOrthoSize + margin;
    }

    // Gathers the bounds of all renderers on the given layers.
    private Bounds CalculateLevelBounds(LayerMask mask)
    {
        // Only active renderers are found, so inactive ones do not count towards the bounds.
        Renderer[] allRenderers = FindObjectsOfType<Renderer>();
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        bool hasAny = false;

        foreach (var r in allRenderers)
        {
            // If in your layer mask
            if ((mask.value & (1 << r.gameObject.layer)) != 0)
            {
                if (!hasAny)
                {
                    b = r.bounds;
                    hasAny = true;
                }
                else
                {
                    b.Encapsulate(r.bounds);
                }
            }
        }

        // With no match, the zero box at the origin is returned, which puts the camera at y 10
        // with size 5.
        if (!hasAny)
            Debug.LogWarning("No renderers found in your levelLayers!");

        return b;
    }

    [Header("If you only want certain layers, set this; otherwise leave empty")]
    public LayerMask levelLayers = ~0;
}
