/*
 * Whenever the object is enabled, it turns by a random angle on each axis that is switched on.
 */
using UnityEngine;

public class FPSRandomRotateAngle : MonoBehaviour 
{
    public bool RotateX;
    public bool RotateY;
	public bool RotateZ = true;
    private Transform t;

    void Awake()
    {
        t = transform;
    }

    void OnEnable() 
	{
        Vector3 eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        if (RotateX) eulerAngles.x = Random.Range(0, 360);
        if (RotateY) eulerAngles.y = Random.Range(0, 360);
        if (RotateZ) eulerAngles.z = Random.Range(0, 360);
        // Rotate adds to the current orientation, so the angles build up over repeated enables.
        t.Rotate(eulerAngles);
	}
}
