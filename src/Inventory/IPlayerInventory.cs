/*
 * Player inventory that also exposes the currently active inventory reactively.
 */
using UniRx;

namespace Inventory
{
    public interface IPlayerInventory : IInventory
    {
        IReadOnlyReactiveProperty<IInventory> Current { get; }
    }
}
