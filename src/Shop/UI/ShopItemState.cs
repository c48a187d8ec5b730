/*
 * Purchase states of a shop item, including max level and lacking resources.
 */
namespace Shop.UI
{
    public enum ShopItemState
    {
        None, 
        MaxLevel,
        NotNeeded,
        NotEnoughResources,
        CanBeBought,
        CantBeBought
    }
}
