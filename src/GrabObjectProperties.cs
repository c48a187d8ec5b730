/*
 * Serializable Rigidbody settings shown as one inspector field: no gravity, heavy drag and frozen
 * rotation by default.
 */
using UnityEngine;

[System.Serializable]
public class GrabObjectProperties {

    public bool m_useGravity = false;
    public float m_drag = 10;
    public float m_angularDrag = 10;
    public RigidbodyConstraints m_constraints = RigidbodyConstraints.FreezeRotation;

}
