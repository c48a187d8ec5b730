/*
 * Publishes this component's wind settings through static fields every frame, in edit mode too, so
 * any script can read them without holding a reference.
 */
using UnityEngine;
[ExecuteInEditMode]
public class GlobalWind : MonoBehaviour
{
    public static float _globalWindFriction;
    public static Vector2 _globalWindStrength;
    public static Vector3 _globalWindDirection;
    public float _WindFriction;
    public Vector2 _WindStrength;
    public Vector3 _WindDirection;
    void Start()
    {
     
    }
    void Update()
    {
        _globalWindFriction = _WindFriction;
        _globalWindStrength = _WindStrength;
        _globalWindDirection = _WindDirection;
    }
}
