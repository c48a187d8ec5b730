/*
 * One row of the shop list that shows an item's cost, a progress readout and a purchase state, and
 * carries out the purchase. Setup binds the row to a shop and config and subscribes to the shop
 * currency, so every amount change runs UpdateState. UpdateState recomputes the state and
 * refreshes the cost text, description and progress. OnPressedBuy notifies the popup, rejects
 * unaffordable or pointless purchases with a notification, and otherwise charges Cost, applies the
 * reward and recomputes. The subscription lives in _disposables until OnDisable.
 */
using System;
using Characters;
using Characters.Stats;
using Configs;
using Extensions;
using Inventory;
using Items;
using Localization;
using TMPro;
using UI;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using ColorUtility = UnityEngine.ColorUtility;
using MathExtensions = Extensions.MathExtensions;

namespace Shop.UI
{
    public class ShopItemView : ItemView, IPointerClickHandler
    {
        [Inject] private IRewardsService _rewardsService;
        [Inject] private IPlayer _player;
        [Inject] private IPlayerInventory _inventory;
        [Inject] private IWeapons _weapons;
        [Inject] private IUINotification _uiNotification;
        [Inject] private IGameSounds _sounds;
        [Inject] private Progress.IGameProfile _gameProfile;

        [SerializeField] private TMPro.TextMeshProUGUI _costText;
        [SerializeField] private Color _notAvailableColor = Color.red;
        [SerializeField] private Gradient _amountGradient = new();

        [SerializeField] private RectTransform _selectionOutline;
        [SerializeField] private RectTransform _selectionCircle;

        /// <summary>
        /// Current purchase state; others read it through State, and only UpdateState writes it.
        /// </summary>
        private readonly ReactiveProperty<ShopItemState> _state = new();

        private CompositeDisposable _disposables = new();

        private Color _ogColor;

        public ShopItemConfig ItemConfig { get; private set; }
        public ShopLevelObject Shop { get; private set; }
        
        public IReadOnlyReactiveProperty<ShopItemState> State => _state;
        
        /// <summary>
        /// Price as shown and charged: config cost times the shop's CostMultiplier, and for
        /// Shop_Gold_Clip also times the GoldCoin_Shop_Mp stat value. Example: cost 10 with
        /// multiplier 1.5 gives 15, and a gold clip with stat 0.8 then gives 12.
        /// </summary>
        public float Cost
        {
            get
            {
                if (ItemConfig.ItemType == ItemType.Shop_Gold_Clip)
                {
                    return ItemConfig.Cost * Characters.Stats.StatExtensions.Value(StatType.GoldCoin_Shop_Mp) * Shop.CurrentState.CostMultiplier;
                }

                return ItemConfig.Cost * Shop.CurrentState.CostMultiplier;
            }
        }

        public Action<ShopItemView> OnClicked;
        public Action<ShopItemView> OnPressedBuyEvent;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only left clicks select the item.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnClicked?.Invoke(this);
            }
        }
        
        protected override void Construct()
        {
            base.Construct();
            
            _ogColor = _costText.color;
        }

        /// <summary>
        /// Must run before any other call, since Cost, UpdateState and the purchase logic all read
        /// Shop and ItemConfig.
        /// </summary>
        public ShopItemView Setup(ShopLevelObject shop, ShopItemConfig itemConfig)
        {
            Shop = shop;
            ItemConfig = itemConfig;
            Setup(itemConfig);
            
            UpdateDescription();
            UpdateProgressText(itemConfig);

            // A fresh container is needed because OnDisable disposes the previous one; the new
            // subscription reruns UpdateState whenever the shop currency amount changes.
            _disposables = new CompositeDisposable();
            Shop.Resource.AmountRx.Subscribe(_ => UpdateState()).AddTo(_disposables);
            
            return this;
        }
        
        /// <summary>
        /// Returns only an opening rich-text color tag chosen from the gradient by fill ratio.
        /// Example: 30 of 120 evaluates the gradient at 0.25; a max of 0 or less evaluates it at 0
        /// instead of dividing.
        /// </summary>
        private string GradientColorTag(float current, float max)
        {
            var t = max > 0f ? Mathf.Clamp01(current / max) : 0f;

            Color col = _amountGradient.Evaluate(t);
            return "<color=#" + ColorUtility.ToHtmlStringRGB(col) + ">";
        }

        /// <summary>
        /// Uses the first matching readout in this order: a required inventory resource, player
        /// health for heal items, player armor for armor items. When none matches, the progress
        /// label is left as it was.
        /// </summary>
        private void UpdateProgressText(ShopItemConfig itemConfig)
        {
            if (itemConfig.ReqResourceType != PPRHD_ResourceType.None &&
                _inventory.Get(itemConfig.ReqResourceType) != null)
            {
                _progress.gameObject.SetActive(true);

                IGameResource resource = _inventory.Get(itemConfig.ReqResourceType);

                String col = GradientColorTag(resource.Amount, resource.MaxAmount);

                _progress.text = $"{col}{resource.Amount}/{resource.MaxAmount}";

                return;
            }

            if (itemConfig.ItemType == ItemType.Shop_heal)
            {
                _progress.gameObject.SetActive(true);
                
                var col = GradientColorTag(_player.Health.HealthAmount, _player.Health.HealthAmountMax);

                _progress.text = $"{col}{MathExtensions.RoundToInt(_player.Health.HealthAmount)}/{_player.Health.HealthAmountMax}";
                return;
            }

            if (itemConfig.ItemType == ItemType.Shop_armor)
            {
                _progress.gameObject.SetActive(true);
                
                var col = GradientColorTag(_player.Armor.Value, _player.ArmorAmountMax);

                _progress.text = $"{col}{MathExtensions.RoundToInt(_player.Armor.Value)}/{_player.ArmorAmountMax}";
                return;
            }
        }

        /// <summary>
        /// When IsActualReward is true, the state is CanBeBought or CantBeBought by comparing the
        /// currency amount with Cost. Otherwise it is MaxLevel if the item's stat is at max level,
        /// and NotNeeded if it is not or there is no stat.
        /// </summary>
        private void UpdateState()
        {
            var stat = ItemConfig.StatType;
            var characterStat = stat == StatType.None ? null : stat.GetStat();

            if (_rewardsService.IsActualReward(ItemConfig))
            {
                var isCanBeBought = Shop.Resource.Amount >= Cost;
                _state.Value = isCanBeBought ? ShopItemState.CanBeBought : ShopItemState.CantBeBought;
            }
            else
            {
                bool isMaxLevel = characterStat is {IsMaxLevel: true};
                _state.Value = isMaxLevel ? ShopItemState.MaxLevel : ShopItemState.NotNeeded;
            }
            
            // NotNeeded hides the row; deactivating it makes Unity call OnDisable, which disposes
            // the currency subscription.
            gameObject.SetActive(_state.Value != ShopItemState.NotNeeded);

            // Cost is rounded for display, for example 14.6 shows as 15, followed by the localized
            // currency sprite tag.
            String costText = $"{Mathf.RoundToInt(Cost)}{"<sprite=5>".Localized()}";
            if (_state.Value == ShopItemState.MaxLevel)
            {
                costText = "max".Localized();
            }

            _costText.text = costText ?? "";
            _costText.SetActive(true);

            UpdateDescription();
            UpdateProgressText(ItemConfig);
        }

        public void SetSelected(bool isSelected)
        {
            _selectionOutline?.SetActive(isSelected);
            _selectionCircle?.gameObject.SetActive(isSelected);
        }

        /// <summary>
        /// The popup is notified first, so the item is selected even when the purchase is refused.
        /// Affordability is checked next, then full health, armor, ammo or an owned pistol, and
        /// only then is the currency charged.
        /// </summary>
        public void OnPressedBuy()
        {
            OnPressedBuyEvent.Invoke(this);
            
            if (_state.Value != ShopItemState.CanBeBought)
            {
                _uiNotification.Show
                    ("not_enough_shop".Localized() ?? "", FeedbackColor.Red);
                
                _sounds.PlayOneShot(Sfx.Shop_ShopCantAfford);
                
                return;
            }

            // Heal is refused at 100 percent health and always for the Hp1 character.
            if (ItemConfig.ItemType == ItemType.Shop_heal &&
                (_player.Health.HealthPercent >= 100 || _gameProfile.CurrentCharacter == CharacterType.Hp1))
            {
                _uiNotification.Show("health_is_full".Localized() ?? "");
                return;
            }
            
            // Armor is refused at 100, and for Hp1 once armor is 1 or more.
            if (ItemConfig.ItemType == ItemType.Shop_armor &&
                (_player.Armor.Value >= 100 || (_gameProfile.CurrentCharacter == CharacterType.Hp1 &&_player.Armor.Value >= 1)))
            {
                _uiNotification.Show("armor_is_full".Localized() ?? "");

                return;
            }

            // Each ammo item is refused when its matching inventory resource is full; chaingun
            // items check ammo_machinegun.
            if (ItemConfig.ItemType == ItemType.Shop_Ammo_Shotgun && _inventory.IsResourceFull(PPRHD_ResourceType.ammo_shotgun))
            {
                _uiNotification.Show("ammo_is_full".Localized() ?? "");

                return;
            }
            
            if (ItemConfig.ItemType == ItemType.Shop_Ammo_Chaingun && _inventory.IsResourceFull(PPRHD_ResourceType.ammo_machinegun))
            {
                _uiNotification.Show("ammo_is_full".Localized() ?? "");

                return;
            }
            
            if (ItemConfig.ItemType == ItemType.Shop_Ammo_Railgun && _inventory.IsResourceFull(PPRHD_ResourceType.ammo_railgun))
            {
                _uiNotification.Show("ammo_is_full".Localized() ?? "");

                return;
            }
            
            if (ItemConfig.ItemType == ItemType.Shop_Ammo_Rocket && _inventory.IsResourceFull(PPRHD_ResourceType.ammo_rockets))
            {
                _uiNotification.Show("ammo_is_full".Localized() ?? "");

                return;
            } 
            
            if (ItemConfig.ItemType == ItemType.Shop_Ammo_Nuke && _inventory.IsResourceFull(PPRHD_ResourceType.ammo_nuke))
            {
                _uiNotification.Show("ammo_is_full".Localized() ?? "");

                return;
            }
            
            if (ItemConfig.ItemType == ItemType.Shop_Ammo_Pistol && _inventory.IsResourceFull(PPRHD_ResourceType.ammo_pistol))
            {
                _uiNotification.Show("ammo_is_full".Localized() ?? "");

                return;
            }
            
            if (ItemConfig.ItemType == ItemType.Shop_Weapon_Pistol && _weapons.HasWeapon(PPRHD_weapon_type.Pistol))
            {
                _uiNotification.Show("already_bought".Localized() ?? "");

                return;
            }

            _uiNotification.Show("", FeedbackColor.Green);

            // Charges the current Cost, multiplier included, by adding its negative to the shop
            // currency.
            Shop.Resource.Add(-Cost);
            _rewardsService.ApplyReward(ItemConfig);
            _sounds.PlayOneShot(Sfx.Shop_ShopBuy);
            
            // Refreshes state, cost text and progress so the row reflects the new currency and
            // reward at once.
            UpdateState();
        }

        /// <summary>
        /// Ends the currency subscription created in Setup.
        /// </summary>
        private void OnDisable()
        {
            _disposables.Dispose();
        }
    }
}
