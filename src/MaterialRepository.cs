/*
 * A ScriptableObject asset holding an ordered material list, which MaterialCycler reads front to
 * back by index.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "MaterialRepository", menuName = "ScriptableObjects/MaterialRepository")]
public class MaterialRepository : ScriptableObject
{
    public List<Material> materials;
}
