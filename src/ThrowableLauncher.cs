/*
 * Launches a projectile prefab from a throw point so that it arcs onto a target at a fixed launch
 * angle. ThrowObject remembers the last target it was given and solves the launch speed in the
 * throw point's local frame. It then turns the throw point horizontally toward the target and
 * converts that velocity to world space for the spawned Rigidbody.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityTimer;

public class ThrowableLauncher : MonoBehaviour
{
    [SerializeField]
    private GameObject grenage;
    [SerializeField]
    private Transform throwTransform;
    [SerializeField]
    private float launchAngle = 30;
    private GameObject target;
    /// <summary>
    /// Passing null reuses the stored target, and with no stored target the call does nothing.
    /// </summary>
    public void ThrowObject(GameObject targetToSet = null)
    {
        if (targetToSet != null)
        {
            target = targetToSet;
        }
        else if (target == null)
        {
            return;
        }
        Vector3 targetPos = target.transform.position;
        Vector3 velocity = CalculateParabolicTrajectory(throwTransform.position, targetPos, launchAngle);
        // The flight time is estimated as straight-line distance over launch speed and is used
        // only for the position prediction.
        float time = Vector3.Distance(throwTransform.position, targetPos) / velocity.magnitude;
        Vector3 predictedPlayerPosition = PredictPlayerPosition(targetPos, time);
        velocity = CalculateParabolicTrajectory(throwTransform.position, predictedPlayerPosition, launchAngle);
        // A target at zero level distance gives zero speed, and one too high to reach at this
        // angle makes the square root NaN; in either case a unit-length fallback vector is used.
        if (velocity == Vector3.zero || float.IsNaN(velocity.z))
        {
            velocity = transform.forward;
        }
        GameObject nade = Instantiate(grenage, throwTransform.position, Quaternion.identity);
        // Facing the real target horizontally makes the local (0, vy, v) velocity point toward it once
        // transformed to world space.
        throwTransform.LookAt(new Vector3(targetPos.x, throwTransform.position.y, targetPos.z));
         nade.GetComponent<Rigidbody>().linearVelocity = throwTransform.TransformDirection(velocity);

    }
    private Vector3 PredictPlayerPosition(Vector3 playerPos, float time)
    {
        Vector3 playerVelocity = Vector3.zero;
        return playerPos + playerVelocity * time;
    }
    private Vector3 CalculateParabolicTrajectory(Vector3 startPos, Vector3 targetPos, float angle)
    {
        // Physics.gravity.y is negative; ds carries the height, so only the flat distance is the
        // range.
        float G = Physics.gravity.y;
        float distance = Vector2.Distance(new Vector2(startPos.x, startPos.z), new Vector2(targetPos.x, targetPos.z));
        float angleRadians = angle * Mathf.Deg2Rad;
        float alpa = Mathf.Tan(angleRadians);
        float ds = targetPos.y - startPos.y;
        // Solves the launch speed for a 30 degree throw: with gravity -9.81, a 10 m flat range and
        // ds 0, v = sqrt(-981 / (2 * -5.77)) ≈ 9.2 forward, and vy ≈ 0.577 * 9.2 ≈ 5.3 upward.
        float v = Mathf.Sqrt((G * distance * distance) / (2 * (ds - (distance * alpa))));
       float vy = alpa * v;
        return new Vector3(0, vy, v);
    }
}
