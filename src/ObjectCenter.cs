/*
 * On Awake, hides its own mesh. When a parent has PPRHD_Health_Base, it stores this object's local
 * height there, scaled by that parent's y scale.
 */
using Extensions;
using QFSW.QC;
using UnityEngine;

public class ObjectCenter : MonoBehaviour
{
    public float Height { get; private set; }

    private void Awake()
    {
        GetComponent<MeshRenderer>().enabled = false;
        if (this.TryGetComponentInParent(out PPRHD_Health_Base health, false))
        {
            var trans = health.transform;
            var localPos = trans.InverseTransformPoint(transform.position);
            Height = localPos.y * trans.localScale.y;
        }
    }
}
