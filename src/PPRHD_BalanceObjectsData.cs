using AI;
using Configs;
using Sirenix.OdinInspector;
using UnityEngine;
/// <summary>
/// Asset holding the resource configs and the item, ability, weapon and AI prefabs, created from
/// the DALDELOR asset menu.
/// </summary>
[CreateAssetMenu(fileName = "PPRHD_BalanceObjectsData", menuName = "DALDELOR/PPRHD_BalanceObjectsData", order = 1)]
public class PPRHD_BalanceObjectsData : SerializedScriptableObject
{
    public GameObject REQSetup;

    public ResourceConfig RES_Blood;
    public ResourceConfig RES_ShotgunAmmo;
    
    public GameObject ITEM_BloodPiece;
    public GameObject ITEM_ShotGunAmmo;
    
    public GameObject ABIL_DashKick;
    public GameObject ABIL_HealthRestore;
    public GameObject ABIL_AmmoRestore;
    
    public GameObject WPN_Pencil;
    public GameObject WPN_Pistol;
    public GameObject WPN_Shotgun;
    
    public GameObject AI_Zombie;
    public GameObject AI_Shooter;
}
