/*
 * Exposes leg skin configurations as a read-only list and by string id.
 */
using System.Collections.Generic;

namespace Abilities
{
    public interface ILegSkinsConfig
    {
        IReadOnlyList<LegSkinConfig> Skins { get; }
        LegSkinConfig GetSkin(string id);
    }
}
