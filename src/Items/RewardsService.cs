/*
 * Selects survival-mode level-up rewards and applies reward, stat and shop items to the player.
 * Selection keeps only available rewards that are still useful given a game snapshot and picks a
 * random subset of them. Applying an item records its type on the current character and then,
 * depending on its type, picks up weapons, adds ammo or resources, upgrades stats and derives new
 * caps from them, changes scene pickups, heals, adds armor or shows a localized notification.
 * Player systems come from singletons, while the reward list, abilities and notifications are
 * injected.
 */
using System.Collections.Generic;
using System.Linq;
using Characters;
using Characters.Stats;
using Configs;
using Extensions;
using Inventory;
using Localization;
using DALDELOR.Scripts.ToolsEngine;
using UI;
using UnityEngine;
using Zenject;

namespace Items
{
    public class RewardsService : IRewardsService
    {
        /// <summary>
        /// The constructor sets this, so it always points to the most recently constructed service.
        /// </summary>
        public static IRewardsService Instance { get; set; }
        
        [Inject] private List<RewardConfig> _allRewards;
        [Inject] private IAbilities _abilities;
        [Inject] private IUINotification _uiNotification;
        
        public RewardsService()
        {
            Instance = this;
        }

        /// <summary>
        /// The result has at most minCount rewards. With 2 useful rewards and minCount 3, both are
        /// returned as they are; with 5 useful rewards and minCount 3, three distinct ones are
        /// drawn at random.
        /// </summary>
        public List<RewardConfig> GetSurvivalModeLevelUpRewards(int minCount)
        {
            var gameSnapshot = new GameSnapshot(null);
            var actualRewards = _allRewards
                .Where(r => r.IsAvailable)
                .Where(r => IsActualReward(r, gameSnapshot))
                .ToList();
            
            if (actualRewards.Count <= minCount)
            {
                // With nothing useful left, the Bonus_Ammo25 config from the full list is
                // returned, so the result is not empty.
                if (actualRewards.Count == 0)
                {
                    var fallback = _allRewards.Find(r => r.ItemType == ItemType.Bonus_Ammo25);
                    actualRewards.Add(fallback);
                }
                
                return actualRewards;
            }

            var rewards = new List<RewardConfig>();

            // PeekRandomItem removes each pick from the filtered pool, so no reward repeats.
            while (rewards.Count < minCount)
            {
                rewards.Add(actualRewards.PeekRandomItem());
            }

            return rewards;
        }

        /// <summary>
        /// Only stat, weapon, pencil mode and ability rewards can be filtered out; every other
        /// group always counts as useful. When no snapshot is passed, a new one built from null is
        /// used.
        /// </summary>
        public bool IsActualReward(ItemConfig reward, GameSnapshot gameSnapshot = null)
        {
            gameSnapshot ??= new GameSnapshot(null);
            
            var actual = true;
            
            switch (reward.Group)
            {
                case ItemGroup.Stat:
                {
                    var stat = reward.StatType.GetStat();
                    
                    // A stat reward stops being useful when its stat cannot be resolved or has
                    // reached its max level.
                    if (stat == null || stat.IsMaxLevel)
                        actual = false;
                    break;
                }
                
                case ItemGroup.Weapon:
                {
                    // Weapons, pencil modes and abilities are useful only while the snapshot does
                    // not already hold that type.
                    if (gameSnapshot.Weapons.Contains(reward.WeaponType))
                        actual = false;
                    break;
                }
                
                case ItemGroup.PencilMode:
                {
                    if (gameSnapshot.PencilModes.Contains(reward.PencilModeType))
                        actual = false;
                    break;
                }
                
                case ItemGroup.Ability:
                {
                    if (gameSnapshot.Abilities.Contains(reward.AbilityType))
                        actual = false;
                    break;
                }
            }

            return actual;
        }
        
        public void ApplyRewards<T>(IEnumerable<T> items) where T : ItemConfig
        {
            // Items are applied in enumeration order, one ApplyReward call for each.
            foreach (var item in items)
            {
                ApplyReward(item);
            }
        }

        public void ApplyReward(ItemConfig item)
        {
            var weaponManager = Singleton<PPRHD_player_weapon_manager>.Instance;
            var inventory = Singleton<PPRHD_player_inventory>.Instance;
            var playerRb = Singleton<PPRHD_player_locomotion_rb>.Instance;
            
            // The item type is recorded before the switch, so it is recorded even for types the
            // switch does not handle and when the pencil mode case returns early.
            Character.Current.AppliedItems.Add(item.ItemType);
            
            switch (item.ItemType)
            {
                case ItemType.Weapon_Pencil:
                case ItemType.Weapon_Pistol:
                case ItemType.Weapon_Shotgun:
                {
                    var w = weaponManager.PickUp(item.WeaponType);
                    // These weapons are topped up with a flat 999 ammo, and the resource clamp
                    // holds the result to the ammo max when that max is positive.
                    w.Ammo.Add(999);
                    break;
                }
                case ItemType.Weapon_Grenades:
                case ItemType.Weapon_MachineGun:
                {
                    var w = weaponManager.PickUp(item.WeaponType);
                    // Half the ammo max is added, so a max of 40 adds 20.
                    w.Ammo.Add(w.Ammo.MaxAmount * .5f);
                    break;
                }
                case ItemType.Weapon_RailGun:
                {
                    var w = weaponManager.PickUp(item.WeaponType);
                    w.Ammo.Add(w.Ammo.MaxAmount);
                    break;
                }
                case ItemType.Weapon_RocketLauncher:
                {
                    var w = weaponManager.PickUp(item.WeaponType);
                    // Exactly three rockets are added after pickup.
                    w.Ammo.Add(3f);
                    break;
                }
                case ItemType.Bonus_tier1_ammo:
                {
                    // Each ammo tier adds fixed amounts to the player inventory resources; the
                    // inventory is responsible for any cap.
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_pistol, 999);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_shotgun, 5);
                    break;
                }
                case ItemType.Bonus_tier2_ammo:
                {
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_railgun, 30);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_machinegun, 25);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_grenades, 5);
                    break;
                }
                case ItemType.Bonus_tier3_ammo:
                {
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_rockets, 1);
                    break;
                }
                case ItemType.Stat_surv_pencil_ammoCap:
                {
                    // In each ammo cap case the stat is upgraded before its value is read, so the
                    // new cap uses the upgraded level's value.
                    Character.Current.TryUpgrade(item.StatType, true);
                    
                    inventory.SetResourceAmountMax(PPRHD_ResourceType.ink, 
                        inventory.GetMaxResourceAmount(PPRHD_ResourceType.ammo_pistol) * item.StatType.GetStat().Value);
                    break;
                }
                case ItemType.Stat_surv_pistol_ammoCap:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    
                    // A stat value of exactly 999 turns on infinite pistol ammo instead of raising
                    // the max; any other value multiplies the cap.
                    if (item.StatType.GetStat().Value == 999)
                    {
                        weaponManager.Get(PPRHD_weapon_type.Pistol).infiniteAmmo = true;
                    }
                    else
                    {
                        inventory.SetResourceAmountMax(PPRHD_ResourceType.ammo_pistol, 
                            inventory.GetMaxResourceAmount(PPRHD_ResourceType.ammo_pistol) * item.StatType.GetStat().Value);
                    }

                    break;
                }
                case ItemType.Stat_surv_shotgun_ammoCap:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    
                    inventory.SetResourceAmountMax(PPRHD_ResourceType.ammo_shotgun, 
                        inventory.GetMaxResourceAmount(PPRHD_ResourceType.ammo_pistol) * item.StatType.GetStat().Value);
                    break;
                }
                case ItemType.Stat_surv_grenades_ammoCap:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    
                    inventory.SetResourceAmountMax(PPRHD_ResourceType.ammo_grenades, 
                        inventory.GetMaxResourceAmount(PPRHD_ResourceType.ammo_pistol) * item.StatType.GetStat().Value);
                    break;
                }
                case ItemType.Stat_surv_railgun_ammoCap:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    
                    inventory.SetResourceAmountMax(PPRHD_ResourceType.ammo_railgun, 
                        inventory.GetMaxResourceAmount(PPRHD_ResourceType.ammo_pistol) * item.StatType.GetStat().Value);
                    break;
                }
                case ItemType.Stat_surv_machinegun_ammoCap:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    
                    inventory.SetResourceAmountMax(PPRHD_ResourceType.ammo_machinegun, 
                        inventory.GetMaxResourceAmount(PPRHD_ResourceType.ammo_pistol) * item.StatType.GetStat().Value);
                    break;
                }
                case ItemType.Stat_surv_rocket_ammoCap:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    
                    inventory.SetResourceAmountMax(PPRHD_ResourceType.ammo_rockets,
                        inventory.GetMaxResourceAmount(PPRHD_ResourceType.ammo_pistol) * item.StatType.GetStat().Value);
                    break;
                }
                case ItemType.Stat_surv_player_speed:
                case ItemType.Stat_surv_pencil_heal:
                {
                    // These stats only need the upgrade; no other object is changed here.
                    Character.Current.TryUpgrade(item.StatType, true);
                    break;
                }                
                case ItemType.Stat_surv_player_maxhealth:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    // The health max is multiplied, not replaced, so a max of 100 and a stat value
                    // of 1.2 give 120, and each further level multiplies the already raised max
                    // again.
                    playerRb.Health.HealthAmountMax *= item.StatType.Value();
                    break;
                }
                case ItemType.Stat_surv_player_coinup:
                {
                    Character.Current.TryUpgrade(item.StatType, true);

                    // Only coin pickups present in the scene right now get the new amount, taken
                    // from the stat after the upgrade; pickups created later are not changed here.
                    foreach (var c in Object.FindObjectsOfType<PPRHD_ItemPickup>())
                    {
                        if (c.PprhdPickupType == PPRHD_ItemPickupType.coin)
                        {
                            c.amount = StatType.surv_player_coinup.Value();
                        }
                    }
                    
                    break;
                }
                case ItemType.Stat_surv_coin_magnet:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    
                    foreach (var c in Object.FindObjectsOfType<PPRHD_ItemPickup>())
                    {
                        if (c.PprhdPickupType == PPRHD_ItemPickupType.coin)
                        {
                            // The magnet start distance is set from the upgraded stat on every
                            // coin pickup in the scene at this moment.
                            c.distanceToPlayerToStartMagnetRB = StatType.surv_coin_magnet.Value();
                        }
                    }
                    
                    break;
                }
                case ItemType.PencilMode_Bombs:
                {
                    var pencil = weaponManager.Get<PPRHD_WPN_Pencil>();

                    // Without a pencil weapon the method returns early, but the item has already
                    // been recorded on the character.
                    if (pencil == null)
                        return;
                    
                    pencil.UnlockDrawing(item.PencilModeType);
                    break;
                }
                case ItemType.Bonus_Ammo25:
                {
                    foreach (var weaponType in weaponManager.AvailableWeapons)
                    {
                        // Each available weapon gets a quarter of its own ammo max, so a max of 40
                        // adds 10 and a max of 200 adds 50.
                        weaponManager.Get(weaponType).Ammo.Add(weaponManager.Get(weaponType).Ammo.MaxAmount * .25f);
                    }
                    break;
                }
                case ItemType.Bonus_heal_25:
                {
                    // Heals by a quarter of the max health amount.
                    playerRb.Health.Heal(playerRb.Health.HealthAmountMax * .25f, false, true, true);
                    break;
                }
                case ItemType.Bonus_ammo_restore:
                {
                    foreach (var weaponType in weaponManager.AvailableWeapons)
                    {
                        weaponManager.Get(weaponType).Ammo.Add(weaponManager.Get(weaponType).Ammo.MaxAmount * .25f);
                    }
                    // Besides the quarter ammo refill, the pencil bomb ability gets one unit of
                    // cooldown progress.
                    _abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(1f);
                    break;
                }
                case ItemType.Stat_KickStaminaRestoringSpeed:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    break;
                }
                case ItemType.Stat_FlashlightLevel:
                {
                    Character.Current.TryUpgrade(item.StatType, true);
                    break;
                }
                case ItemType.Shop_heal:
                {
                    // A heal by the full max health, which fills health from any level.
                    playerRb.Health.Heal(playerRb.Health.HealthAmountMax, false, true, true);
                    _uiNotification.Show("health_bought".Localized(), FeedbackColor.Green);
                    break;
                }
                case ItemType.Shop_armor:
                {
                    // Shop items with an amount must be ShopItemConfig instances; any other config
                    // of this type throws an InvalidCastException on the cast.
                    var shopItem = (ShopItemConfig)item;
                    playerRb.Armor.Increase(shopItem.Amount);
                    _uiNotification.Show("armor_bought".Localized(), FeedbackColor.Green);
                    break;
                }
                case ItemType.Shop_Ammo_Pistol:
                {
                    var shopItem = (ShopItemConfig)item;
                    _uiNotification.Show("ammo_bought".Localized(), FeedbackColor.Green);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_pistol, shopItem.Amount);
                    break;
                }
                case ItemType.Shop_Weapon_Pistol:
                {
                    _uiNotification.Show("pickup_weapon_pistol".Localized(), FeedbackColor.Green);
                    // Buying the pistol always grants a fixed 100 pistol ammo, not a config
                    // amount.
                    weaponManager.PickUp(PPRHD_weapon_type.Pistol);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_pistol, 100);
                    break;
                }
                case ItemType.Shop_Ammo_Shotgun:
                {
                    var shopItem = (ShopItemConfig)item;
                    _uiNotification.Show("ammo_bought".Localized(), FeedbackColor.Green);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_shotgun, shopItem.Amount);
                    break;
                }
                case ItemType.Shop_Ammo_Chaingun:
                {
                    var shopItem = (ShopItemConfig)item;
                    _uiNotification.Show("ammo_bought".Localized(), FeedbackColor.Green);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_machinegun, shopItem.Amount);
                    break;
                }
                case ItemType.Shop_Ammo_Railgun:
                {
                    var shopItem = (ShopItemConfig)item;
                    _uiNotification.Show("ammo_bought".Localized(), FeedbackColor.Green);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_railgun, shopItem.Amount);
                    break;
                }
                case ItemType.Shop_Ammo_Rocket:
                {
                    var shopItem = (ShopItemConfig)item;
                    _uiNotification.Show("ammo_bought".Localized(), FeedbackColor.Green);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_rockets, shopItem.Amount);
                    break;
                }
                case ItemType.Shop_Ammo_Nuke:
                {
                    var shopItem = (ShopItemConfig)item;
                    _uiNotification.Show("ammo_bought".Localized(), FeedbackColor.Green);
                    inventory.AddResourceAmount(PPRHD_ResourceType.ammo_nuke, shopItem.Amount);
                    break;
                }
                case ItemType.Shop_Gold_Clip:
                {
                    var shopItem = (ShopItemConfig)item;
                    // The notification shows the bought amount followed by a localized sprite tag.
                    _uiNotification.Show($"+{shopItem.Amount}{"<sprite=6>".Localized()}", FeedbackColor.Green);
                    inventory.AddResourceAmount(PPRHD_ResourceType.gold_coins, shopItem.Amount);
                    // After the coins are added, the shop gold coin stat is upgraded one level,
                    // and both its computed value and the stat's value are logged.
                    StatType.GoldCoin_Shop_Mp.UpgradeStat();
                    Debug.Log(StatType.GoldCoin_Shop_Mp.Value());
                    Debug.Log(StatType.GoldCoin_Shop_Mp.GetStat().Value);
                    break;
                }
            }
        }
    }
}
