/*
 * Makes this object's Rigidbody kinematic on Awake; without a Rigidbody, the call throws.
 */
using UnityEngine;

public class rsggeo_hack : MonoBehaviour
{
    void Awake()
    {
        GetComponent<Rigidbody>().isKinematic = true;
    }
}
