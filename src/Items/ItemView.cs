/*
 * Fills an item card from an item config: title, icon and a description. Stat items take their
 * description from the linked stat and show a level progress label. Other items use their own
 * localized description and hide that label. Setup stores the config and renders once, and
 * subclasses re-render through UpdateDescription.
 */
using Characters.Stats;
using Configs;
using Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Items
{
    public class ItemView : BaseBehaviour
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _description;

        [SerializeField] private Image _icon;
        [SerializeField] protected TextMeshProUGUI _progress;

        [SerializeField] private Color _valuesColor = Color.white;

        public ItemConfig Item { get; private set; }

        public ItemView Setup(ItemConfig item)
        {
            Item = item;

            _title.text = item.Localized;
            _icon.sprite = item.Sprite;

            // Setup renders with nextLevel false, while UpdateDescription defaults to true when a
            // subclass calls it without arguments.
            UpdateDescription(false);
            
            return this;
        }

        protected void UpdateDescription(bool nextLevel = true)
        {
            // Item must already be set by Setup. Only Stat-group items read live stat data.
            if (Item.Group == ItemGroup.Stat)
            {
                var stat = Item.StatType.GetStat();
                _description.text = stat.GetLocalizedDescription(nextLevel, _valuesColor, Item.DescriptionToken);
                // The label shows the stat's current level over its configured maximum, for
                // example level 3 of 10 gives 3/10.
                _progress.text = $"المستوى {stat.Level.Value}/{stat.Config.MaxLevel}";
                _progress.SetActive(true);
            }
            else
            {
                _description.text = Item.LocalizedDescription;
                _progress.SetActive(false);
            }
        }
    }
}
