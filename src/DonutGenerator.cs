using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class DonutGenerator : MonoBehaviour
{
    [Header("Torus (Donut) Settings")]
    [Tooltip("Radius of the major (central) circle of the torus.")]
    public float curveRadius = 5f;

    [Tooltip("Radius of the tube (minor circle) of the torus.")]
    public float torusRadius = 1f;

    [Tooltip("Number of segments along the major circle.")]
    public int curveSegmentCount = 12;

    [Tooltip("Number of segments around the tube.")]
    public int torusSegmentCount = 16;

    [Header("Angle Limit Settings")]
    [Tooltip("Total angle in degrees along the major circle over which the torus is generated. " +
             "Use 360 for a full torus, or a smaller value (e.g., 40) for a partial arc (centered on forward) that will be capped on both ends.")]
    public float angleLimitDegrees = 360f;

    private Mesh mesh;

    private void Awake()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        mesh = new Mesh();
        mesh.name = "Torus";
        meshFilter.mesh = mesh;
    }

    private void Update()
    {
        GenerateMesh();
    }

    private void GenerateMesh()
    {
        // Determine if we are generating a full torus.
        bool fullTorus = Mathf.Approximately(angleLimitDegrees, 360f);

        // For a full torus, the major circle is closed, so no extra vertex is needed.
        // For a partial arc, the arc is open, so one extra row is needed; its ends are capped separately.
        int major = fullTorus ? curveSegmentCount : curveSegmentCount + 1; // Rows along the major circle.
        // One extra column repeats the seam. At j = torusSegmentCount, phi is 2π and lands on j =
        // 0, so 16 segments give 17 columns and no index wrap is needed around the tube.
        int minor = torusSegmentCount + 1; // Columns around the tube (always closed).

        // Compute start and end angles (in radians) over which to sample the major circle.
        float startAngle, endAngle;
        if (fullTorus)
        {
            startAngle = 0f;
            endAngle = 2 * Mathf.PI;
        }
        else
        {
            float halfAngleRad = angleLimitDegrees * Mathf.Deg2Rad * 0.5f;
            startAngle = -halfAngleRad;
            endAngle = halfAngleRad;
        }

        // Compute the step size.
        float theta = fullTorus ? (2 * Mathf.PI / curveSegmentCount) : (endAngle - startAngle) / curveSegmentCount;
        // Both segment counts must be above zero, or this step or theta divides by zero.
        float stepPhi = 2 * Mathf.PI / torusSegmentCount; // Step along the tube circle.

        // Generate a grid of vertices.
        Vector3[,] vertices = new Vector3[major, minor];
        for (int i = 0; i < major; i++)
        {
            // For a partial arc, starting at startAngle ensures the arc is symmetric about forward (Z).
            float angle = startAngle + i * theta;
            for (int j = 0; j < minor; j++)
            {
                float phi = j * stepPhi;
                // Compute the coordinates for the torus.
                // curveRadius + torusRadius * cos(phi) is the distance from the torus center to a point on the tube.
                float dist = curveRadius + torusRadius * Mathf.Cos(phi);
                // Sin for x and Cos for z put angle 0 on +Z. A 40 degree arc with 12 segments
                // spans -20 to 20 degrees in steps of about 3.33.
                float x = dist * Mathf.Sin(angle);
                float z = dist * Mathf.Cos(angle);
                float y = torusRadius * Mathf.Sin(phi);
                vertices[i, j] = new Vector3(x, y, z);
            }
        }

        // Flatten the 2D grid into a 1D list.
        List<Vector3> verticesList = new List<Vector3>();
        for (int i = 0; i < major; i++)
        {
            for (int j = 0; j < minor; j++)
            {
                verticesList.Add(vertices[i, j]);
            }
        }

        // Create triangles.
        // For each quad defined by four neighboring vertices, two triangles are generated.
        List<int> triangles = new List<int>();
        // When generating the main torus surface, if fullTorus is true, we wrap around; otherwise, the caps will be added separately.
        int quadCount = fullTorus ? major : (major - 1);
        for (int i = 0; i < quadCount; i++)
        {
            // Only a full torus links its last row back to row 0 through the modulo.
            int nextRow = fullTorus ? (i + 1) % major : i + 1;
            for (int j = 0; j < minor - 1; j++)
            {
                int current = i * minor + j;
                int next = nextRow * minor + j;
                triangles.Add(current);
                triangles.Add(next);
                triangles.Add(current + 1);

                triangles.Add(current + 1);
                triangles.Add(next);
                triangles.Add(next + 1);
            }
        }

        // If we are only using part of the major circle, add caps to both ends.
        if (!fullTorus)
        {
            // Cap the beginning of the arc.
            // Compute the center of the first row.
            Vector3 startCenter = Vector3.zero;
            for (int j = 0; j < minor; j++)
            {
                startCenter += vertices[0, j];
            }
            startCenter /= minor;
            int startCenterIndex = verticesList.Count;
            verticesList.Add(startCenter);
            for (int j = 0; j < minor - 1; j++)
            {
                int curr = j;
                int next = j + 1;
                triangles.Add(startCenterIndex);
                triangles.Add(curr);
                triangles.Add(next);
            }

            // Cap the end of the arc.
            Vector3 endCenter = Vector3.zero;
            for (int j = 0; j < minor; j++)
            {
                endCenter += vertices[major - 1, j];
            }
            endCenter /= minor;
            int endCenterIndex = verticesList.Count;
            verticesList.Add(endCenter);
            for (int j = 0; j < minor - 1; j++)
            {
                int curr = (major - 1) * minor + j;
                int next = (major - 1) * minor + (j + 1);
                triangles.Add(endCenterIndex);
                // The end cap lists next before curr, the reverse of the start cap, so the two
                // caps wind in opposite directions.
                triangles.Add(next);
                triangles.Add(curr);
            }
        }

        // Update the mesh.
        mesh.Clear();
        // The vertex count, major * minor plus 2 for the caps, must fit the mesh's index format.
        // The 16-bit default caps it at 65535.
        mesh.vertices = verticesList.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals(); // Ensures proper lighting.
    }
}
