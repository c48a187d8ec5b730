/*
 * Keeps a trigger sphere centred on the player and starts the pull on pickups inside it that
 * qualify. On each physics step a pickup in the sphere is checked in order: line of sight from the
 * camera, a disabled magnet, full pistol or shotgun ammo, already being pulled, and distance to
 * the player. The first check that fails stops it.
 */
using UnityEngine;
using DALDELOR.Scripts.ToolsEngine;
using Zenject;
using Extensions;

[RequireComponent(typeof(SphereCollider))]
public class PPRHD_pickup_magnet : MonoBehaviour
{
    [Inject]
    PPRHD_player_locomotion_rb        _player;
    [Inject]
    PPRHD_player_inventory _inventory;
    [Inject]
    private PPRHD_player_camera _playerCamera;
    
   
    public float  magnet_speed_mp = 10f;
    

    void Start()
    {
        _player = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
        // Detached so that the sphere follows only the player position set in Update, not a parent
        // transform.
        transform.parent = null;



    }

    void Update()
    {
        transform.position = _player.transform.position;
    }

    void OnTriggerStay(Collider other)
    {
        PPRHD_ItemPickup _pickup;
        if (other.TryGetComponent<PPRHD_ItemPickup>(out _pickup))
        {
            if (_playerCamera.HasObstaclesBetween(_pickup))
                return;
            
            
            // A distance of -1 marks a pickup that is never pulled.
            if (_pickup.distanceToPlayerToStartMagnet.EqualsTo(-1))
            {
                return; // magnet disabled
            }
            if (_pickup.PprhdPickupType == PPRHD_ItemPickupType.pistol_ammo && _inventory.GetResourceAmount(PPRHD_ResourceType.ammo_pistol) >= _inventory.GetMaxResourceAmount(PPRHD_ResourceType.ammo_pistol)) {
                return;
            }
            
            if(_pickup.PprhdPickupType == PPRHD_ItemPickupType.shotgun_ammo && _inventory.GetResourceAmount(PPRHD_ResourceType.ammo_shotgun) >= _inventory.GetMaxResourceAmount(PPRHD_ResourceType.ammo_shotgun)) {
                return;
            }
            if (_pickup.isMagneting)
            {
                return;
            }
            
            // Rigidbody pickups use their own start distance and others use the regular one.
            // Example: at 4 units with a limit of 3, the pickup is left alone until it comes
            // closer.
            if(_pickup.IsMeRB)
            {
                if( Vector3.Distance(_player.transform.position, _pickup.transform.position) > _pickup.distanceToPlayerToStartMagnetRB)
                {
                    return;
                }
            }
            else
            {
                if( Vector3.Distance(_player.transform.position, _pickup.transform.position) > _pickup.distanceToPlayerToStartMagnet)
                {
                    return;
                }
            }
            _pickup.start_magnet();
            
            
            
            
            
        }
        
    }

        
}
