/*
 * Offers a singleton facade over the Zenject-injected player inventory for reading, adding to and
 * capping resource amounts by type.
 */
using Inventory;
using DALDELOR.Scripts.ToolsEngine;
using Zenject;

public class PPRHD_player_inventory : Singleton<PPRHD_player_inventory>
{
    [Inject] private IPlayerInventory _playerInventory;
    
    /// <summary>
    /// Every other member routes through this lookup, so the injected inventory must be set before
    /// any call.
    /// </summary>
    public IGameResource Get(PPRHD_ResourceType resourceType) => ((IInventory)_playerInventory).Get(resourceType, true);
    public float GetResourceAmount(PPRHD_ResourceType resourceType) => Get(resourceType).Amount;
    public float GetMaxResourceAmount(PPRHD_ResourceType resourceType) => Get(resourceType).MaxAmount;
    public void AddResourceAmount(PPRHD_ResourceType resourceType, float amount) => Get(resourceType).Add(amount);
    public void SetResourceAmountMax(PPRHD_ResourceType resourceType, float amount) => Get(resourceType).SetMax(amount);
}
