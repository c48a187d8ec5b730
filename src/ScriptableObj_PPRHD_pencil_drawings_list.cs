using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset holding drawing prefabs, created from the Create menu under DALDELOR.
/// </summary>
[CreateAssetMenu(fileName = "PPRHD_pencil_drawings_list", menuName = "DALDELOR/PPRHD_pencil_drawings_list", order = 1)]
public class ScriptableObj_PPRHD_pencil_drawings_list : ScriptableObject
{
    public List<GameObject> drawings = new List<GameObject>();
}
