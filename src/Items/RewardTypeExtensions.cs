/*
 * Lets an item type report whether the current character has already applied it.
 */
using Configs;

namespace Items
{
    public static class RewardTypeExtensions
    {
        public static bool IsApplied(this ItemType itemType) => Characters.Character.Current.HasAppliedItem(itemType);
    }
}
