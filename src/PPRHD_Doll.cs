/*
 * Marker object for level layout. It turns its own GameObject off when play starts. In the Scene
 * view, OnDrawGizmos draws wire shapes around its position, each switched on by a public bool:
 * flat circles of radius 6, 12 and 24, boxes 12×4×12 at ground level or raised by 4, and a 2-unit
 * cube.
 */
using UnityEngine;

public class PPRHD_Doll : MonoBehaviour
{
    public bool DrawRefJumpPlatformMin = true;
    public bool DrawRefJumpPlatformMid;
    public bool DrawRefJumpPlatformMax;
    public bool DrawRefJumpHeight;
    public bool DrawRefDoubleJumpHeight;
    public bool DrawRefMin;
    
    /// <summary>
    /// Used both as the smallest circle's radius and by DrawCube for the box width and depth, so
    /// those boxes are 12 units across.
    /// </summary>
    private float radius = 6.0f;
    private int segments = 50; 

    private void Start()
    {
        this.gameObject.SetActive(false);
    }

    private void OnDrawGizmos()
    {
        Vector3 myPosition = transform.position;
           
        if(DrawRefJumpPlatformMin)
        {
            DrawCircle(myPosition, this.radius, segments);  
        }
        if(DrawRefJumpPlatformMid)
        {
            DrawCircle(myPosition, 12.0f, segments);
        }
        if(DrawRefJumpPlatformMax)
        {
            DrawCircle(myPosition, 24.0f, segments);
        }
        if(DrawRefJumpHeight)
        {
            DrawCube(myPosition); 
        }
        if(DrawRefDoubleJumpHeight)
        {
            DrawCube(myPosition + Vector3.up * 4.0f);   
        }
        if(DrawRefMin)
        {
            Gizmos.DrawWireCube(myPosition + Vector3.up, Vector3.one * 2); 
        }
    }

    private void DrawCircle(Vector3 center, float radius, int segments)
    {
        // Example: 50 segments give a step of 2π/50 ≈ 0.126 radians.
        float angleStep = 2 * Mathf.PI / segments;
        Vector3 previousPoint = Vector3.zero;

        // The bound is inclusive, so the last point (angle 2π) lands on the first and closes the
        // circle.
        for (int i = 0; i <= segments; i++)
        {
            float angle = i * angleStep;
            float x = center.x + Mathf.Cos(angle) * radius;
            float z = center.z + Mathf.Sin(angle) * radius;

            Vector3 newPoint = new Vector3(x, center.y, z);

            // The first point has no predecessor, so 51 points produce 50 lines.
            if (i > 0)
            {
                Gizmos.DrawLine(previousPoint, newPoint);
            }
            previousPoint = newPoint;
        }
    }

    private void DrawCube(Vector3 position)
    {
        // Raised by half the 4-unit height so the box's bottom sits at position.y.
        Vector3 cubeCenter = new Vector3(position.x, position.y + 2f, position.z); 
        Vector3 cubeSize = new Vector3(radius * 2, 4f, radius * 2);                
        Gizmos.DrawWireCube(cubeCenter, cubeSize);    
    }
}
