/*
 * Holds game resources by type: adds amounts, gets a resource, creating it by default if absent,
 * checks fullness, resets amounts, and saves to or loads from another inventory.
 */
using System.Collections.Generic;

namespace Inventory
{
    public interface IInventory
    {
        IGameResource Add(PPRHD_ResourceType type, float amount);
        IGameResource Get(PPRHD_ResourceType type, bool createIfNotExists = true);
        bool IsResourceFull(PPRHD_ResourceType type);
        IEnumerable<IGameResource> Resources { get; }
        void ResetAmount(params PPRHD_ResourceType[] types);
        IResourceConfig GetConfig(PPRHD_ResourceType type);
        void Load(IInventory source);
        BaseInventory Save();
    }
}
