/*
 * ScriptableObject, created from the asset menu, that holds an array of prefab references.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EditorPrefabsSpawner", menuName = "DALDELOR/EditorPrefabsSpawner")]
public class EditorPrefabsSpawner : ScriptableObject
{
    public GameObject[] Prefabs;
}
