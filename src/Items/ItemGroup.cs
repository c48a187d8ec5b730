/*
 * Categories of items, with Other as the zero default.
 */
namespace Items
{
    public enum ItemGroup
    {
        Other,
        Stat,
        Weapon,
        PencilMode,
        Resource,
        Ability
    }
}
