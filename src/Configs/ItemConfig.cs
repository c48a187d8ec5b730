/*
 * Data asset describing one item. Its ItemType enum value is split at the first underscore into a
 * group prefix and a suffix, and the suffix is parsed into the more specific weapon, stat,
 * ability, pencil-mode and resource enums. Sprite, name and description come from the custom
 * fields when they are set. Otherwise they come from SubConfig, which is the attached scriptable
 * or prefab when it implements IConfig.
 */
using System;
using System.Linq;
using Characters.Stats;
using EnhancedEditor;
using Extensions;
using Items;
using Localization;
using UnityEngine;
using UnityEngine.Serialization;

namespace Configs
{
    public abstract class ItemConfig<T> : ItemConfig where T : ItemConfig<T>
    {
        protected override Type Type => typeof(T);
    }

    public abstract class ItemConfig : ConfigScriptableObject, IConfig
    {
        [SerializeField] private ItemType _type;
        [SerializeField] private Sprite _customSprite;
        [SerializeField] private string _customLocalizationToken;
        [SerializeField] private string _customDescriptionToken;
        [SerializeField] int _cost;

        [SerializeField] private ScriptableObject _scriptable;
        [SerializeField] private Component _prefab;

        private IConfig[] _allConfigs;

        public ItemType ItemType => _type;

        public Sprite Sprite => _customSprite ? _customSprite : SubConfig?.Sprite;

        public string TypeStr => _type.ToString();
        /// <summary>
        /// Strips the group prefix: for a type string A_B where A is a valid ItemGroup, Suffix is
        /// B. When the prefix is not a group, Group is Other and the string stays whole unless it
        /// contains Other_.
        /// </summary>
        public string Suffix => TypeStr.Replace($"{Group}_", string.Empty);

        public string Localized => !_customLocalizationToken.IsNullOrEmpty()
            ? LocalizationService.Localized(_customLocalizationToken)
            : SubConfig?.Localized;

        /// <summary>
        /// A stat config always wins over a custom description token and receives DescriptionToken
        /// as its custom description token.
        /// </summary>
        public string LocalizedDescription => _scriptable is StatConfig sc
            ? sc.Type.GetStat().GetLocalizedDescription(customDescriptionToken: DescriptionToken) : (!_customDescriptionToken.IsNullOrEmpty()
            ? LocalizationService.Localized(_customDescriptionToken)
            : SubConfig?.LocalizedDescription);

        public string DescriptionToken =>
            _customDescriptionToken.IsNullOrEmpty() ? _type.GetLocalizationToken() : _customDescriptionToken;

        object IConfig.Type => ItemType;
        bool IConfig.IsEnabled => true;

        /// <summary>
        /// The scriptable wins over the prefab; this is null when neither implements IConfig.
        /// </summary>
        public IConfig SubConfig => _scriptable as IConfig ?? _prefab as IConfig;

        public PPRHD_weapon_type WeaponType => TryGet<PPRHD_weapon_type>();

        public StatType StatType => TryGet<StatType>();

        public AbilityType AbilityType => TryGet<AbilityType>();

        public PPRHD_Pencil_mode PencilModeType => TryGet<PPRHD_Pencil_mode>();

        public PPRHD_ResourceType ResourceType => TryGet<PPRHD_ResourceType>();

        public int Cost => GetCost();


        /// <summary>
        /// A zero _cost means unset only for stat items, which then cost the current character's
        /// upgrade cost for that stat; any other item with zero cost returns 0.
        /// </summary>
        private int GetCost()
        {
            if (_cost == 0)
            {
                if (_scriptable is StatConfig sc)
                {
                    return Characters.Character.Current.GetUpgradeCost(sc.Type);
                }
            }
            
            return _cost;
        }

        /// <summary>
        /// Case-insensitive parse of Suffix; returns default(T) when it matches no member of T.
        /// </summary>
        private T TryGet<T>() where T : struct, Enum
        {
            return Enum.TryParse(typeof(T), Suffix, true, out var weaponTypeOut) ? (T) weaponTypeOut : default;
        }

        public ItemGroup Group =>
            Enum.TryParse(ItemType.ToString().Split('_').FirstOrDefault(),
                out ItemGroup o) ? o : ItemGroup.Other;

        /// <summary>
        /// Seeds the name token from the type name only when no token was set, so a hand-entered
        /// token survives type changes.
        /// </summary>
        private void OnTypeChanged()
        {
            if (_customLocalizationToken.IsNullOrEmpty())
            {
                _customLocalizationToken = _type.ToString();
            }
        }

        private void OpenRewardsEnum()
        {
        }

        public override string ToString()
        {
            return $"{ItemType}, group: {Group}";
        }
    }
}
