/*
 * Shop window that lists one shop's items, browsed and bought with keys or clicks. Open recycles
 * earlier item views through the pool and filters the shop's configs by weapon and stat
 * requirements. It then sets up one ShopItemView per remaining config, binds the currency label,
 * selects the first view and unlocks two lore entries. Selection is a single index into _items
 * shared by clicks, Up/Down and the Ok key; each change redraws the outlines and scrolls the item
 * into view. Close disposes the subscription that Open created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters.Stats;
using Controls;
using Extensions;
using TMPro;
using UI.Base;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Shop.UI
{
    public class ShopPopup : BaseWindow<ShopPopup>
    {
        [Inject] private IInput _input;
        [Inject] private IWeapons _weapons;

        [SerializeField] private Button _addCoinsButton;
        [SerializeField] private TextMeshProUGUI _resourceText;
        [SerializeField] private List<ShopItemView> _items;
        [SerializeField] private ScrollRect scrollRect;
        
        private ChildrenPool<ShopItemView> _itemsPool;
        /// <summary>
        /// -1 means no selection; BuySelectedItem ignores it, and SelectNextItem from -1 moves to
        /// index 0.
        /// </summary>
        private int _selectedItemIndex = -1;

        private CompositeDisposable _disposables;
        private Action _onAddCoinsPressed;

        protected override void Construct()
        {
            base.Construct();
            
            _itemsPool = new ChildrenPool<ShopItemView>(this);

            // Registered once; the lambda calls whichever action the latest Open stored, so the
            // button always serves the currently open shop.
            _addCoinsButton.onClick.AddListener(() => _onAddCoinsPressed?.Invoke());
        }

        public ShopPopup Open(ShopLevelObject shop)
        {
            base.Open();
            
            _disposables = new CompositeDisposable();
            // The add-coins button adds 5 to this shop's currency.
            _onAddCoinsPressed = () => shop.Resource.Add(5);

            // Returns the views from the previous opening to the pool before new ones are popped.
            _itemsPool.Push(_items);
            
            // ToList makes a copy, so the RemoveAll calls never change the list GetItems returned,
            // which can be the shared injected list.
            List<Configs.ShopItemConfig> items = shop.GetItems().ToList();

            // Weapon-gated items need the weapon unless ReverseRules is set; in that case owning
            // the weapon removes them. Items with a ReqStatType are dropped while that ReqStatType's
            // level is 0 or below.
            items.RemoveAll(x => x.ReqWeaponType != PPRHD_weapon_type.None && 
                                !_weapons.HasWeapon(x.ReqWeaponType) && x.ReverseRules == false);
            
            items.RemoveAll(x => (x.ReqStatType != StatType.None && x.ReqStatType.Level() <= 0));
            
            items.RemoveAll(x => x.ReqWeaponType != PPRHD_weapon_type.None && 
                                  _weapons.HasWeapon(x.ReqWeaponType) && x.ReverseRules == true);
            
            for (int i = 0; i < items.Count; i++)
            {
                var itemConfig = items[i];

                // Each view is bound to the shop and added to _items, and both a click and a buy
                // press route to selection.
                var view = _itemsPool.Pop().Setup(shop, itemConfig).AddTo(_items);
                view.OnClicked += OnItemClicked;
                view.OnPressedBuyEvent += OnItemClicked;
                
                // Sibling index i keeps the on-screen order equal to the filtered config order.
                view.transform.SetSiblingIndex(i);
            }
            
            shop.Resource.AmountRx.Subscribe(value => _resourceText.text = Mathf.RoundToInt(value).ToString()).AddTo(_disposables);

            // First throws when _items is empty, so Open expects at least one item to survive the
            // filters.
            SelectItem(_items.First());
            
            DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_shop");
            DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_clips");

            return this;
        }

        private void OnItemClicked(ShopItemView view)
        {
            SelectItem(view);
        }

        protected override void OnUpdate()
        {
            // Each key is checked separately, so several actions can run in the same frame.
            if (_input.GetKeyDown(GameKey.Use))
            {
                Sfx.UI_Select.PlayOneShot();

                Close();
            }
            
            if (_input.GetKeyDown(GameKey.Up))
            {
                SelectPreviousItem();
            }
            
            if (_input.GetKeyDown(GameKey.Down))
            {
                SelectNextItem();
            }
            
            if (_input.GetKeyDown(GameKey.Ok))
            {
                BuySelectedItem();
            }
        }

        private void SelectNextItem()
        {
            if (_items.Count == 0)
            {
                return;
            }

            // Wraps forward: with 5 items, index 4 goes to 0.
            SelectItem((_selectedItemIndex + 1) % _items.Count);
            
            Sfx.UI_Scroll.PlayOneShot();
        }

        private void SelectPreviousItem()
        {
            if (_items.Count == 0)
            {
                return;
            }

            // Adding Count keeps the value non-negative: with 5 items, index 0 gives (0 - 1 + 5) %
            // 5 = 4.
            SelectItem((_selectedItemIndex - 1 + _items.Count) % _items.Count);
            
            Sfx.UI_Scroll.PlayOneShot();
        }

        private void UpdateSelectionVisuals()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].SetSelected(i == _selectedItemIndex);
            }
        }

        private void BuySelectedItem()
        {
            if (_selectedItemIndex >= 0 && _selectedItemIndex < _items.Count)
            {
                _items[_selectedItemIndex].OnPressedBuy();
            }
        }

        /// <summary>
        /// Returns false when the view is not in _items; otherwise the index overload decides.
        /// </summary>
        public bool SelectItem(ShopItemView itemView)
        {
            var index = _items.IndexOf(itemView);
            
            return index >= 0 && SelectItem(index);
        }

        public bool SelectItem(int index)
        {
            if (index >= 0 && index < _items.Count)
            {
                _selectedItemIndex = index;
                UpdateSelectionVisuals();

                if (scrollRect != null)
                {
                    ScrollToVisible(_items[index]);
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrolls vertically by the smallest amount that brings the item inside the viewport, with
        /// 2 units of padding, working in content-local coordinates.
        /// </summary>
        private void ScrollToVisible(ShopItemView item)
        {
            float padding = 2f;
            if (item == null || scrollRect == null)
            {
                return;
            }

            var itemRect = item.transform as RectTransform;
            var viewportRect = scrollRect.viewport;
            var content = scrollRect.content;

            if (itemRect == null || viewportRect == null || content == null)
            {
                return;
            }

            // Forces a layout pass so that rect sizes and corners are current for views set up
            // this frame.
            Canvas.ForceUpdateCanvases();

            float contentHeight = content.rect.height;
            float viewportHeight = viewportRect.rect.height;
            float maxScroll = Mathf.Max(0f, contentHeight - viewportHeight);

            // The content fits in the viewport, so it is pinned to the top.
            if (maxScroll <= 0f)
            {
                scrollRect.verticalNormalizedPosition = 1f;
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0f);
                return;
            }

            Vector3[] itemWorldCorners = new Vector3[4];
            Vector3[] viewportWorldCorners = new Vector3[4];
            itemRect.GetWorldCorners(itemWorldCorners);
            viewportRect.GetWorldCorners(viewportWorldCorners);

            // Convert to content space
            Vector3[] itemLocal = new Vector3[4];
            Vector3[] viewportLocal = new Vector3[4];
            for (int i = 0; i < 4; i++)
            {
                itemLocal[i] = content.InverseTransformPoint(itemWorldCorners[i]);
                viewportLocal[i] = content.InverseTransformPoint(viewportWorldCorners[i]);
            }

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 1 is
            // a top corner and index 0 a bottom one.
            float itemTop = itemLocal[1].y;
            float itemBottom = itemLocal[0].y;
            float viewportTop = viewportLocal[1].y - padding;
            float viewportBottom = viewportLocal[0].y + padding;

            // A positive offset means the item sticks out above the viewport, and a negative one
            // means below. An item taller than the viewport is aligned by its top.
            float offset = 0f;
            if (itemTop > viewportTop)
            {
                offset = itemTop - viewportTop;
            }
            else if (itemBottom < viewportBottom)
            {
                offset = itemBottom - viewportBottom;
            }

            if (Mathf.Approximately(offset, 0f))
            {
                return;
            }

            // Example: anchored y 200 and an item 30 units above the viewport top give offset 30
            // and a target of 170, kept within 0 and maxScroll.
            float targetY = content.anchoredPosition.y - offset;
            targetY = Mathf.Clamp(targetY, 0f, maxScroll);

            content.anchoredPosition = new Vector2(content.anchoredPosition.x, targetY);
            // Normalized 1 is the top, so with maxScroll 400 a target of 170 gives 1 - 0.425 =
            // 0.575.
            scrollRect.verticalNormalizedPosition = 1f - (targetY / maxScroll);
        }

        public override void Close()
        {
            _disposables.Dispose();
            
            base.Close();
        }
    }
}
