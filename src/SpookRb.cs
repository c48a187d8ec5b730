/*
 * Gives a rigidbody a one-off kick when Spook is called: an impulse force and torque along the set
 * directions, with optional random jitter. It then plays an optional sound and fires OnSpooked.
 */
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

[RequireComponent(typeof(Rigidbody))]
public class SpookRb : MonoBehaviour
{
    [Header("Force")]
    public Vector3 ForceDirection = Vector3.up;
    public float ForceAmount = 10f;
    public bool RandomizeForce = false;
    public float ForceRandomRange = 2f;

    [Header("Rotation")]
    public Vector3 TorqueDirection = Vector3.forward;
    public float TorqueAmount = 5f;
    public bool RandomizeTorque = false;
    public float TorqueRandomRange = 1f;

    [Header("Sound")]
    [EventRef]
    public string SpookSound;

    [Header("Options")]
    public bool ResetVelocity = false;
    public UnityEvent OnSpooked;

    [Header("Gizmo")]
    public bool ShowForceGizmo = true;
    public bool ShowTorqueGizmo = true;

    private Rigidbody _rb;

    void Awake()
    {
        _rb = GetComponent<Rigidbody>();
    }

    public void Spook()
    {
        // Fetches the body here as well, in case Spook runs before Awake.
        if (_rb == null)
            _rb = GetComponent<Rigidbody>();

        // Clearing the velocity first makes the kick the same whatever the body was already doing.
        if (ResetVelocity)
        {
            _rb.linearVelocity = Vector3.zero;
            _rb.angularVelocity = Vector3.zero;
        }

        // Calculate force
        float finalForce = ForceAmount;
        // Jitter is uniform around the base value: amount 10 with range 2 gives 8 to 12. A range
        // larger than the amount can make the value negative, which reverses the push.
        if (RandomizeForce)
            finalForce += Random.Range(-ForceRandomRange, ForceRandomRange);

        // Calculate torque
        float finalTorque = TorqueAmount;
        // The direction vectors are normalized when the impulse is applied, so only these amounts
        // set the strength, for torque as for force.
        if (RandomizeTorque)
            finalTorque += Random.Range(-TorqueRandomRange, TorqueRandomRange);

        // Apply force
        _rb.AddForce(ForceDirection.normalized * finalForce, ForceMode.Impulse);

        // Apply torque
        _rb.AddTorque(TorqueDirection.normalized * finalTorque, ForceMode.Impulse);

        // Play sound
        if (!string.IsNullOrEmpty(SpookSound))
        {
            GameSounds.Instance.PlayOneShot(SpookSound, transform.position);
        }

        // Fire event
        OnSpooked?.Invoke();
    }

}
