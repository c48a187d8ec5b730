/*
 * Display sizes for lore map nodes: small, medium or large.
 */
namespace Lore.UI
{
    public enum LoreNodeSize
    {
        Small,
        Medium,
        Large
    }
}
