/*
 * Builds a ring of child objects, each with a BoxCollider, on a circle in the local XZ plane. The
 * ring goes all the way round or along an arc centred on local +Z. Because of ExecuteAlways, Start
 * and Update also run in the editor, so changing an inspector value updates the ring live. Update
 * compares the fields against cached copies. When the child count differs from cubeCount it
 * deletes and recreates the segments; otherwise it moves and resizes the existing children in
 * place. CacheParameters must follow each rebuild or relayout, or the same change is handled again
 * every frame.
 */
using UnityEngine;

[ExecuteAlways]
public class DonutCollider : MonoBehaviour
{
    [Header("Donut Settings")]
    [Tooltip("Distance from the center to the center of the tube (donut major radius)")]
    public float donutRadius = 5f;
    [Tooltip("Number of cubes to approximate the donut shape")]
    public int cubeCount = 12;

    [Header("Cube Dimensions")]
    [Tooltip("Size of each cube along its local Y axis")]
    public float cubeDimensionY = 2f;
    [Tooltip("Size of each cube along its local Z axis")]
    public float cubeDimensionZ = 2f;

    [Header("Angle Limit Settings")]
    [Tooltip("Total angle in degrees for colliders to appear. For a full donut use 360, or for a partial arc use a lower value (e.g., 40).")]
    public float angleLimitDegrees = 360f;

    [Header("Editor Settings")]
    [Tooltip("Set to true to regenerate cubes in the editor")]
    public bool regenerate = false;

    // Track parameters for detecting changes automatically
    private float lastDonutRadius = -1f;
    private int lastCubeCount = -1;
    private float lastCubeDimensionY = -1f;
    private float lastCubeDimensionZ = -1f;
    private float lastAngleLimitDegrees = -1f;

    /// <summary>
    /// A child count that differs from cubeCount, such as a fresh object with no children, triggers
    /// a full rebuild. Otherwise the existing children are only re-laid out, so they keep their
    /// identity and any extra components.
    /// </summary>
    void Start()
    {
        // Initialize the donut cube segments.
        if (transform.childCount != cubeCount)
        {
            RegenerateCubes();
        }
        else
        {
            UpdateCubePositions();
        }
        CacheParameters();
    }

    void Update()
    {
        // Manual regeneration trigger.
        if (regenerate)
        {
            // The flag is cleared first so that one tick of the checkbox causes exactly one
            // rebuild.
            regenerate = false;
            RegenerateCubes();
            CacheParameters();
            return;
        }

        // Automatically update cubes if any inspector parameter changes.
        if (donutRadius != lastDonutRadius ||
            cubeCount != lastCubeCount ||
            cubeDimensionY != lastCubeDimensionY ||
            cubeDimensionZ != lastCubeDimensionZ ||
            angleLimitDegrees != lastAngleLimitDegrees)
        {
            // A changed cubeCount makes the child count mismatch and forces a rebuild. Changes to
            // radius, dimensions or angle only reposition and resize the existing children.
            if (transform.childCount != cubeCount)
            {
                RegenerateCubes();
            }
            else
            {
                UpdateCubePositions();
            }
            CacheParameters();
        }
    }

    void CacheParameters()
    {
        lastDonutRadius = donutRadius;
        lastCubeCount = cubeCount;
        lastCubeDimensionY = cubeDimensionY;
        lastCubeDimensionZ = cubeDimensionZ;
        lastAngleLimitDegrees = angleLimitDegrees;
    }

    /// <summary>
    /// Gathers the Cube_-prefixed children into a list before destroying them, so the transform's
    /// child sequence is not changed while it is being enumerated. Destroy is used in play mode and
    /// DestroyImmediate in edit mode, because Destroy cannot be called outside play mode.
    /// </summary>
    void ClearExistingCubes()
    {
        System.Collections.Generic.List<Transform> children = new System.Collections.Generic.List<Transform>();
        foreach (Transform child in transform)
        {
            if (child.name.StartsWith("Cube_"))
                children.Add(child);
        }
        foreach (var child in children)
        {
            if (Application.isPlaying)
                Destroy(child.gameObject);
            else
                DestroyImmediate(child.gameObject);
        }
    }

    void RegenerateCubes()
    {
        ClearExistingCubes();
        for (int i = 0; i < cubeCount; i++)
        {
            CreateCubeSegment(i);
        }
    }

    /// <summary>
    /// Places segment index on the circle and sizes its box from the spacing between neighbouring
    /// centres. There are three cases: a full ring, an arc with several cubes, and a single cube on
    /// an arc.
    /// </summary>
    void CreateCubeSegment(int index)
    {
        float angle;
        float segmentAngle;
        float boxWidth;

        // When a full donut (360°) is desired, distribute cubes evenly around the full circle.
        if (Mathf.Approximately(angleLimitDegrees, 360f))
        {
            segmentAngle = (2 * Mathf.PI) / cubeCount;
            angle = index * segmentAngle;
            // Full ring example: 12 cubes at radius 5 give 30° steps and a width of 2·5·sin(15°) ≈
            // 2.59, which is the chord between adjacent centres.
            boxWidth = 2 * donutRadius * Mathf.Sin(Mathf.PI / cubeCount);
        }
        else if (cubeCount > 1)
        {
            // Compute the arc span in radians for the partial donut.
            float arcSpan = angleLimitDegrees * Mathf.Deg2Rad;
            // Dividing by cubeCount - 1 puts the first and last cubes exactly on the two ends of
            // the arc. For example, 40° with 5 cubes gives 10° steps at 70°, 80°, 90°, 100° and
            // 110°.
            segmentAngle = arcSpan / (cubeCount - 1);
            // Center the arc on the top (90° = Mathf.PI/2).
            angle = (Mathf.PI / 2) - (arcSpan / 2) + index * segmentAngle;
            // The width is the chord between neighbouring centres, 2·r·sin(step/2). With r = 5 and
            // 10° steps that is about 0.87, so neighbouring boxes roughly meet end to end.
            boxWidth = 2 * donutRadius * Mathf.Sin(segmentAngle / 2);
        }
        else
        {
            // A single cube on a partial arc sits at 90° (local +Z) with zero width, because it
            // has no neighbour to span to.
            angle = Mathf.PI / 2;
            boxWidth = 0f;
        }

        // The angle runs from local +X toward +Z, so 0° is local +X and 90° is local +Z.
        Vector3 position = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * donutRadius;
        GameObject cube = new GameObject("Cube_" + index);
        cube.transform.parent = transform;
        cube.transform.localPosition = position;
        Vector3 tangent = new Vector3(-Mathf.Sin(angle), 0f, Mathf.Cos(angle));
        // Turns the cube's local X axis onto the circle's tangent so the box width, its X size,
        // runs along the ring.
        cube.transform.localRotation = Quaternion.FromToRotation(Vector3.right, tangent);

        BoxCollider boxCol = cube.AddComponent<BoxCollider>();
        boxCol.size = new Vector3(boxWidth, cubeDimensionY, cubeDimensionZ);
    }

    /// <summary>
    /// Repeats the layout maths of CreateCubeSegment for children that already exist, so the two
    /// methods must be changed together. Child i is treated as segment i for the first cubeCount
    /// children. A box is resized only if that child has a BoxCollider.
    /// </summary>
    void UpdateCubePositions()
    {
        // Stays 0 for a single cube on a partial arc, which matches CreateCubeSegment.
        float boxWidth = 0f;
        float maxAngle = angleLimitDegrees * Mathf.Deg2Rad;
        float segmentAngle = 0f;

        if (Mathf.Approximately(angleLimitDegrees, 360f))
        {
            segmentAngle = (2 * Mathf.PI) / cubeCount;
            boxWidth = 2 * donutRadius * Mathf.Sin(Mathf.PI / cubeCount);
        }
        else if (cubeCount > 1)
        {
            segmentAngle = maxAngle / (cubeCount - 1);
            boxWidth = 2 * donutRadius * Mathf.Sin(segmentAngle / 2);
        }

        for (int i = 0; i < cubeCount; i++)
        {
            Transform cube = transform.GetChild(i);
            float angle;
            if (Mathf.Approximately(angleLimitDegrees, 360f))
            {
                angle = i * segmentAngle;
            }
            else if (cubeCount > 1)
            {
                angle = (Mathf.PI / 2) - (maxAngle / 2) + i * segmentAngle;
            }
            else
            {
                angle = Mathf.PI / 2;
            }
            Vector3 position = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * donutRadius;
            cube.localPosition = position;
            Vector3 tangent = new Vector3(-Mathf.Sin(angle), 0f, Mathf.Cos(angle));
            cube.localRotation = Quaternion.FromToRotation(Vector3.right, tangent);
            BoxCollider boxCol = cube.GetComponent<BoxCollider>();
            if (boxCol != null)
            {
                boxCol.size = new Vector3(boxWidth, cubeDimensionY, cubeDimensionZ);
            }
        }
    }
}
