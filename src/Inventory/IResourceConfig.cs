/*
 * Per-resource config: max and starting amounts, reset-on-start, and which stat alters the max.
 */
using Characters.Stats;

namespace Inventory
{
    public interface IResourceConfig
    {
        PPRHD_ResourceType Type { get; }
        float MaxAmount { get; }
        float AmountOnStart { get; }
        bool ResetOnStart { get; }
        StatType StatTypeAffectsMaxAmount { get; }
    }
}
