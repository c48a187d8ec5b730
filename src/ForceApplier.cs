/*
 * Pushes and spins the attached Rigidbody in its own local frame, once in Start when applyOnStart
 * is set and then repeatedly from Update whenever applyForceEveryNsec is positive. Both paths
 * choose the call by forceMode, and only Impulse and Force are handled, so any other mode applies
 * nothing. Each call scales the linear force and the torque by separate random factors between 1
 * and randomMp.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class ForceApplier : MonoBehaviour
{
    public Vector3 force;
    public Vector3 forceTorq;

    public ForceMode forceMode = ForceMode.Impulse;
    public float randomMp = 1f;
    public bool applyOnStart;
    public float applyForceEveryNsec = 0;

    
    ManualTimer _forceTimer;

    void Awake()
    {
        // The interval is read once here in Awake, so a later change to applyForceEveryNsec only
        // switches the check in Update on or off and does not change the timer.
        _forceTimer = new ManualTimer(applyForceEveryNsec, true);
    }

    void Start()
    {
        if (applyOnStart)
        {
            if (forceMode == ForceMode.Impulse)
            {
                AddForceImpulse();
            }

            if (forceMode == ForceMode.Force)
            {
                AddForceForce();
            }
        }
    }

    void Update()
    {
        // With an interval of zero or less the timer is never advanced, so only the optional Start
        // push happens.
        if (applyForceEveryNsec > 0)
        {
            _forceTimer.Update();
            if (_forceTimer.IsFinished.Value == true)
            {
                if (forceMode == ForceMode.Impulse)
                {
                    AddForceImpulse();
                }

                if (forceMode == ForceMode.Force)
                {
                    AddForceForce();
                }
            }
        }
    }
    
    public void AddForceImpulse()
    {
        // Float Random.Range between 1 and randomMp: with the default of 1 the factor is exactly
        // 1, and with 2 it falls between 1 and 2. Force and torque each draw their own factor.
        GetComponent<Rigidbody>().AddRelativeForce(force * Random.Range(1, randomMp), ForceMode.Impulse);
        GetComponent<Rigidbody>().AddRelativeTorque(forceTorq * Random.Range(1, randomMp), ForceMode.Impulse);
    }

    public void AddForceForce()
    {
        GetComponent<Rigidbody>().AddRelativeForce(force * Random.Range(1, randomMp), ForceMode.Force);
        GetComponent<Rigidbody>().AddRelativeTorque(forceTorq * Random.Range(1, randomMp), ForceMode.Force);
    }
}
