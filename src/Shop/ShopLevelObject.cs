/*
 * In-world shop that the player discovers and then opens. Each frame Update checks whether the
 * player is within 50 units with a clear line of sight across several layers. The first time both
 * hold, the saved State is flagged Explored and a shop marker is added to the map. Load restores
 * that State and re-adds the marker for explored shops, and Save hands back the same State object.
 * GetItems supplies the configs that the popup filters.
 */
using System;
using System.Collections.Generic;
using Configs;
using Extensions;
using Inventory;
using UI.Skills;
using UnityEngine;
using Zenject;

namespace Shop
{
    public class ShopLevelObject : BaseBehaviour, Saves.ISavable
    {
        [Space, SerializeField] private PPRHD_ResourceType _resource = PPRHD_ResourceType.coins;
        
        [Inject] private IMapManager _mapManager;
        [Inject] private List<ShopItemConfig> _allShopItemConfigs;
        [Inject] private UI.ShopPopup _shopPopup;
        [Inject] private SkillTree _skillTree;

        [SerializeField] private State _state;
        [SerializeField] private List<ShopItemConfig> _shopItemConfigs;
        
        [Inject] private IMapManager mapManager;
        [Inject] private IPlayer player;

        public State CurrentState => _state;
        
        public Type SavedDataType => typeof(State);
        public bool DontSave => false;
        /// <summary>
        /// Looked up on each access from the current character's inventory, using the serialized
        /// resource type.
        /// </summary>
        public IGameResource Resource => Characters.Character.Current.Inventory.Get(_resource);

        private void Start()
        {
        }

        public object Save()
        {
            return _state;
        }
        
        private void Update()
        {
            CheckMarkerExploration();
        }

        public void Load(object data)
        {
            // The cast expects a State, the type declared by SavedDataType.
            _state = (State) data;

            if (_state.Explored)
            {
                AddMarker();
            }
        }

        public List<ShopItemConfig> GetItems()
        {
            // An empty per-shop list means this shop offers every injected ShopItemConfig.
            if (_shopItemConfigs.Count <= 0)
            {
                return _allShopItemConfigs;
            }

            return _shopItemConfigs;
        }

        public void OpenShop()
        {
            _shopPopup.Open(this);
        }
        
        public void OpenSkillTree()
        {
            _skillTree.SetSurvivalMode(false);
            _skillTree.Open();
        }

        [Serializable]
        public class State
        {
            public bool Explored;
            /// <summary>
            /// Multiplier applied to every item price in ShopItemView.Cost; 1 leaves prices
            /// unchanged.
            /// </summary>
            public float CostMultiplier = 1;
        }
        
        private void CheckMarkerExploration()
        {
            // The distance test comes first, so the linecast only runs near an unexplored shop.
            if (Vector3.Distance(player.Transform.position, transform.position) <= 50 && _state.Explored == false)
            {
                // Linecast is true when any collider on these layers lies between shop and player,
                // so only an unobstructed view marks the shop explored.
                if (Physics.Linecast
                    (transform.position, player.Transform.position, 
                        LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Explosives", "PPRHD_Doors", "PPRHD_MapHider")) == false)
                {
                    _state.Explored = true;
                    AddMarker();
                }
            }
        }
        
        private void AddMarker()
        {
            mapManager.AddMapMarker(gameObject, transform.GetObjectCenter(), MapManager.MarkerType.Shop);
        }
    }
}
