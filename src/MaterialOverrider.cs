/*
 * Stores one public FootstepMaterial.FootstepType value, set per GameObject, on whatever object
 * carries this component.
 */
using UnityEngine;

public class MaterialOverrider : MonoBehaviour
{
    public FootstepMaterial.FootstepType materialType;
}
