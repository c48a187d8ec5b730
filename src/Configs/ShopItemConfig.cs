/*
 * Shop item config that adds requirement fields, a flag to reverse those rules and an amount.
 * FormerlySerializedAs lets assets saved with fields named WeaponType and ResourceType load into
 * the renamed fields.
 */
using Characters;
using Characters.Stats;
using Configs;
using EnhancedEditor;
using Extensions;
using Inventory;
using UnityEngine;
using UnityEngine.Serialization;

namespace Configs
{
    [CreateAssetMenu(fileName = "ShopItemConfig", menuName = "DALDELOR/ShopItemConfig")]
    public class ShopItemConfig : ItemConfig<ShopItemConfig>
    {
        [FormerlySerializedAs("WeaponType")] public PPRHD_weapon_type ReqWeaponType;
        [FormerlySerializedAs("ResourceType")] public PPRHD_ResourceType ReqResourceType;
        public StatType ReqStatType = StatType.None;
        public bool ReverseRules = false;
        public int Amount = 1;
    }
}
