/*
 * Runs a tab bar: it collects every Tab and TabContent under a root, including inactive ones, and
 * keeps the selected type in one reactive property that all tabs watch. SelectTab sets that
 * property, then cross-fades pages through CanvasGroups. It fades the old pages out over 0.1 s,
 * swaps their active state, and fades the new page in over 0.2 s, all on unscaled time. Keyboard
 * input and availability changes move the selection through the same SelectTab path.
 */
using Controls;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;

namespace UI.Tabs
{
    public class TabsController<TTabType>
    {
        private const float CONTENT_FADE_OUT_DURATION = 0.1f;
        private const float CONTENT_FADE_IN_DURATION = 0.2f;

        private readonly ReactiveProperty<TTabType> _currentTab;
        private readonly List<Tab<TTabType>> _tabs;
        private readonly List<TabContent<TTabType>> _content;
        /// <summary>
        /// The pending fade-out sequence; it is killed whenever a new selection starts, so a
        /// delayed swap never shows a page that is no longer selected.
        /// </summary>
        private Sequence _contentSwitch;

        public List<TabContent<TTabType>> Content => _content;

        public IReadOnlyReactiveProperty<TTabType> CurrentTab => _currentTab;

        public TabsController(Transform root)
        {
            // Starts at default, so no tab is highlighted until something is selected.
            _currentTab = new ReactiveProperty<TTabType>(default);
            _tabs = root.GetComponentsInChildren<Tab<TTabType>>(true).ToList();
            _content = root.GetComponentsInChildren<TabContent<TTabType>>(true).ToList();

            foreach (var tab in _tabs)
                tab.Setup(CurrentTab, SelectTab, this);

            foreach (var content in _content)
                content.Init();
        }


        public TTab GetTab<TTab>(TTabType type) where TTab : Tab<TTabType> =>
            _tabs.Find(t => t.Is(type)) as TTab;

        public TContent GetContent<TContent>(TTabType type) where TContent : TabContent<TTabType> =>
            _content.Find(t => t.Is(type)) as TContent;

        public TContent GetContent<TContent>() where TContent : TabContent<TTabType> =>
            _content.OfType<TContent>().FirstOrDefault();

        /// <summary>
        /// Only pages that already have a CanvasGroup are made transparent and non-interactive;
        /// their active state is left unchanged.
        /// </summary>
        public void HideAllContents()
        {
            foreach (var content in _content)
            {
                if (!content.TryGetComponent<CanvasGroup>(out var group))
                    continue;
                group.alpha = 0f;
                group.blocksRaycasts = false;
                group.interactable = false;
            }
        }

        public void SelectTab(TTabType type) => SelectTab(type, instant: false);

        public void SelectTab(TTabType type, bool instant)
        {
            // The property is set before the page lookup, so the headers update even when no page
            // has this type.
            _currentTab.Value = type;
            var toShow = _content.Find(c => c.Is(type));
            if (toShow == null)
                return;

            _contentSwitch?.Kill();
            _contentSwitch = null;

            // Pages that are already inactive need no fade and are skipped.
            var toHide = _content.Where(c => c != toShow && c.IsActive).ToList();
            foreach (var content in toHide)
            {
                var group = GetOrAddCanvasGroup(content.transform);
                group.DOKill();
                // Input is cut off at once, while the fade is still running, and any open dropdown
                // is closed so its list does not stay on screen.
                group.blocksRaycasts = false;
                group.interactable = false;
                CloseDropdowns(content);
            }

            // With nothing to fade out, the swap happens immediately.
            if (instant || toHide.Count == 0)
            {
                SwapContent(toShow, toHide, instant);
                return;
            }

            _contentSwitch = DOTween.Sequence().SetUpdate(true);
            foreach (var content in toHide)
                _contentSwitch.Join(GetOrAddCanvasGroup(content.transform)
                    .DOFade(0f, CONTENT_FADE_OUT_DURATION));
            // The swap runs only after every fade-out joined into the sequence has finished.
            _contentSwitch.AppendCallback(() => SwapContent(toShow, toHide, instant: false));
        }

        private void SwapContent(TabContent<TTabType> toShow, List<TabContent<TTabType>> toHide, bool instant)
        {
            var group = GetOrAddCanvasGroup(toShow.transform);
            group.DOKill();
            // A page that was hidden starts from alpha 0 so it fades in; a page that was already
            // visible fades from whatever alpha it has.
            if (!toShow.IsActive)
            {
                group.alpha = 0f;
                toShow.Show();
            }

            group.blocksRaycasts = true;
            group.interactable = true;
            if (instant)
                group.alpha = 1f;
            else
                group.DOFade(1f, CONTENT_FADE_IN_DURATION).SetUpdate(true);

            foreach (var content in toHide)
            {
                // Hidden pages are left at alpha 0, so the next time they are shown they fade in
                // from transparent.
                GetOrAddCanvasGroup(content.transform).alpha = 0f;
                content.Hide();
            }
        }

        private static void CloseDropdowns(TabContent<TTabType> content)
        {
            foreach (var dropdown in content.GetComponentsInChildren<TMP_Dropdown>())
                if (dropdown.IsExpanded)
                    dropdown.Hide();
        }

        private CanvasGroup GetOrAddCanvasGroup(Transform root)
        {
            var group = root.GetComponent<CanvasGroup>();
            if (group == null)
                group = root.gameObject.AddComponent<CanvasGroup>();
            return group;
        }

        /// <summary>
        /// PrevTab wins if both keys are pressed. delta is left at -1 or 1 only when the selection
        /// really moved; otherwise it is reset to 0.
        /// </summary>
        public void UpdateGameInput(IInput input, out int delta)
        {
            delta = 0;
            if (input.GetKeyDown(GameKey.PrevTab)) delta = -1;
            else if (input.GetKeyDown(GameKey.NextTab)) delta = 1;

            if (delta != 0 && !SwitchTab(delta > 0))
                delta = 0;
        }

        private bool SwitchTab(bool next)
        {
            var index = _tabs.FindIndex(t => t.Is(_currentTab.Value));
            int step = next ? 1 : -1;
            for (int i = 1; i < _tabs.Count; i++)
            {
                // Wraps in both directions: with 4 tabs, index 0 and step -1 gives ((0 - 1) % 4 +
                // 4) % 4 = 3. The loop tries at most Count - 1 positions, skips unavailable tabs,
                // and returns false if none is found, for example when there is only one tab.
                var candidate = ((index + step * i) % _tabs.Count + _tabs.Count) % _tabs.Count;
                var tab = _tabs[candidate];
                if (!tab.IsAvailable)
                    continue;

                SelectTab(tab.Type);
                return true;
            }

            return false;
        }


        public void SetTabAvailability(TTabType type, bool isAvailable)
        {
            // A tab of this type must exist, because Find returns null otherwise.
            _tabs.Find(tab => tab.Is(type)).SetAvailability(isAvailable);
            // Reselects only when the tab being changed is the current one. A null current value
            // does not match the pattern.
            if (_currentTab.Value is { } current && current.Equals(type))
                SelectFirstAvailableTab();
        }

        public void SelectFirstAvailableTab()
        {
            // Going through default first makes the second assignment a real change, so
            // subscribers are notified even when the first available tab was already current,
            // unless its Type equals default.
            SelectTab(default, true);
            var firstAvailable = _tabs.Find(tab => tab.IsAvailable);
            SelectTab(firstAvailable != null ? firstAvailable.Type : default, true);
        }

        /// <summary>
        /// Only clears the selection value; pages keep their current visibility.
        /// </summary>
        public void Reset() => _currentTab.Value = default;
    }
}
