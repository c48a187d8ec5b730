/*
 * Config asset for one resource type. It gives the resource's localized name, sprite and start
 * values, and scales its maximum by the value of an optional stat.
 */
using EnhancedEditor;
using Inventory;
using Localization;
using UnityEngine;
using UnityEngine.Serialization;
using Characters;
using JetBrains.Annotations;
using Characters.Stats;

namespace Configs
{
    [CreateAssetMenu(fileName = "ResourceConfig", menuName = "DALDELOR/ResourceConfig", order = 1)]
    public class ResourceConfig : ConfigScriptableObject<ResourceConfig>, IResourceConfig, IConfig
    {
        [SerializeField] private PPRHD_ResourceType type;
        [SerializeField] private Sprite _sprite;
        [SerializeField] bool resetOnStart = true, maxOnStart = false;
        [SerializeField] private float amountOnStart = 0;
        [SerializeField] private float maxAmount;
        [SerializeField] StatType _statTypeAffectsMaxAmount;

        public PPRHD_ResourceType Type => type;
        PPRHD_ResourceType IResourceConfig.Type => type;
        object IConfig.Type => Type;

        public string Localized => type.Localized();
        public string LocalizedDescription => type.LocalizedDescription();
        public Sprite Sprite => _sprite;
        /// <summary>
        /// Example: maxAmount 100 with a stat whose Value is 1.5 gives 150. AmountOnStart with
        /// maxOnStart returns the unscaled maxAmount.
        /// </summary>
        public float MaxAmount => maxAmount * StatTypeMaxMp();
        public float AmountOnStart => maxOnStart ? maxAmount : amountOnStart;
        public bool ResetOnStart => resetOnStart;
        public StatType StatTypeAffectsMaxAmount => _statTypeAffectsMaxAmount;
        bool IConfig.IsEnabled => true;

        /// <summary>
        /// Keeps the serialized amountOnStart equal to maxAmount while maxOnStart is set.
        /// </summary>
        private void UpdateAmountOnStart()
        {
            if (maxOnStart)
            {
                amountOnStart = maxAmount;
            }
        }

        /// <summary>
        /// Multiplier for MaxAmount. It is 1 when no stat is chosen, when the stat's level is zero
        /// or below, or when the stat lookup throws ArgumentNullException; otherwise it is the
        /// stat's current value.
        /// </summary>
        private float StatTypeMaxMp()
        {
            if (_statTypeAffectsMaxAmount == StatType.None)
            {
                return 1;
            }
            
            try
            {
                if (_statTypeAffectsMaxAmount.Level() <= 0)
                {
                    return 1;
                }

                return _statTypeAffectsMaxAmount.Value();
            }
            catch (System.ArgumentNullException)
            {
                Debug.LogWarning($"Unable to get stat value for {_statTypeAffectsMaxAmount}, defaulting to 1");
                return 1;
            }
        }
    }
}
