/*
 * Asset listing the available leg skins, with lookup by id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Abilities
{
    [CreateAssetMenu(fileName = "LegSkinsConfig", menuName = "DALDELOR/Data/LegSkinsConfig")]
    public class LegSkinsConfig : ScriptableObject, ILegSkinsConfig
    {
        [SerializeField] private List<LegSkinConfig> _skins;
        
        public IReadOnlyList<LegSkinConfig> Skins => _skins;

        public LegSkinConfig GetSkin(string id)
        {
            // Returns the first skin whose id matches exactly, or null when none matches or the
            // list is unset.
            return _skins?.Find(s => s.Id == id);
        }
    }
}
