/*
 * ScriptableObject asset created from the DALDELOR menu that groups prefab, material and list
 * references in one place; it holds data only and has no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName = "MELDEVO_Editor_Data", menuName = "DALDELOR/MELDEVO_Editor_Data", order = 1)]
public class MELDEVO_Editor_Data : ScriptableObject
{
    public PPRHD_BalanceObjectsData BalanceObjectsData;
    public List<MELDEVO_Tools_SpawnableObject> SpawnableObjects;
    public GameObject RulerCube;
    public Material PickedSwapperToolMaterial;

    [Header("ObjectSwapper")]
    public List<MELDEVO_ObjectSwapperList> ObjectSwapperLists;
        
    [Header("PosterPrefabs")]
    public GameObject PosterSquare_A;
    public GameObject PosterLong_B;
    public GameObject PosterFramedSquare_A;
    public GameObject PosterFramedLong_B;

    [Header("DEVMats")]
    public Material triggerMaterial;
    public Material invGeoMaterial;
    public Material hatchingDrawable;
        
    /// <summary>
    /// Still serialized because the field is public, so the selection is saved with the asset but
    /// hidden from the inspector; it starts as an empty list, not null.
    /// </summary>
    [HideInInspector]
    public List<GameObject> MELDEVO_SelectedObjects = new List<GameObject>();
        
    [Header("MaterialSwapper")]
    public List<Material> SwapperToolMaterials = new List<Material>();
}
