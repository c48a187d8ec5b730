/*
 * Asset holding an ordered prefab array; the next and previous lookups step through it by index
 * and wrap around at either end.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MELDEVO_ObjectSwapperList", menuName = "DALDELOR/MELDEVO_ObjectSwapperList", order = 1)]
public class MELDEVO_ObjectSwapperList : ScriptableObject {

    public GameObject[] objectList;

    public bool Contains (GameObject prefab)
    {
        return false;
    }

    public int GetIndexOf (GameObject prefab)
    {
        return -1;
    }

    /// <summary>
    /// With 3 prefabs, index 0 returns element 1, while index 2 (the last), index -1 or any index
    /// past the end return element 0; an empty array returns null.
    /// </summary>
    public GameObject GetNextPrefab (int index)
    {
        if (index < objectList.Length - 1 && index != -1)
        {
            return objectList[index + 1];
        }
        if (objectList.Length != 0)
        {
            return objectList[0];
        }
        return null;
    }

    /// <summary>
    /// With 3 prefabs, index 2 returns element 1 and index 0 wraps to element 2; indexes below 0 or
    /// at or past the length, or an empty array, return null.
    /// </summary>
    public GameObject GetPreviousPrefab (int index)
    {
        if (index > 0 && index < objectList.Length)
        {
            return objectList[index - 1];
        }
        if (index == 0 && objectList.Length != 0)
        {
            return objectList[objectList.Length - 1];
        }
        return null;
    }

}
