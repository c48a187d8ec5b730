/*
 * Lets the player browse levels one at a time in a popup and start the chosen one. Open builds one
 * item per configured level from a hidden template child, hides all but the selected item, tints
 * the play button by availability and forces a layout rebuild. SwitchLevelNext then cycles the
 * selection with wrap-around. Close fades out and then destroys the items, and this must happen
 * before the next Open because Open appends to the same list. Starting a level is refused with a
 * notification when the level is not in the available set cached at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Extensions;
using Localization;
using Progress;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.MainMenu
{
    public class LevelsPopup : Base.BaseWindow<LevelsPopup>
    {
        [Inject] private PPRHD_MainMenu _mainMenu;
        [Inject] private IGameProfile _gameProfile;
        [Inject] private IGameProgress _gameProgress;
        [Inject] private DiContainer _diContainer;
        [Inject] private ILevelsConfig _levelsConfig;
        [Inject] private UINotification _notification;
        [Inject] private IFadePanelWholeGame _fadePanelWholeGame;
        public Button PlayButton;
        public PPRHD_UI_Button PlayButton_PPRHD;
        /// <summary>
        /// Index into _items of the only item shown. Reset does not clear it, so reopening returns
        /// to the same level, clamped to the new item count.
        /// </summary>
        private int _currentlySelectedLevelIndex;

        public int CurrentlySelectedLevelIndex => _currentlySelectedLevelIndex;

        private readonly List<LevelsPopupItem> _items = new List<LevelsPopupItem>();
        protected override bool HidesWhenOverlapped => true;

        private LevelsPopupItem _itemPrefab;
        private SavedGame _lastSave;
        private Scrollbar _scrollbar;

    /// <summary>
    /// Only filled in Construct, so it holds the levels that were available at that time.
    /// </summary>
    private HashSet<string> _availableLevels;

    private ColorBlock _originalColors;

        protected override void Construct()
        {
            base.Construct();

            // The child item serves only as a template for copies, so it is found even when
            // inactive and is then deactivated.
            _itemPrefab = GetComponentInChildren<LevelsPopupItem>(true).Deactivate();
            _lastSave = _gameProfile.GetLastSave(SaveType.None);

            // Cache availability for fast lookup (no per-frame allocations).
            _availableLevels = _gameProfile.AvailableLevels.ToHashSet();
            
            // The unlocked colours are remembered here so SetButtonLockedVisual can restore them
            // after greying the button out.
            _originalColors = PlayButton.colors;
        }

        private void RebuildGridLayout()
        {
            ForceFullRebuild((RectTransform)transform);
        }

        private static void ForceFullRebuild(RectTransform root)
        {
            if (root == null) return;

            // 0) Ensure TMP meshes/preferred sizes are up-to-date
            foreach (var tmp in root.GetComponentsInChildren<TMPro.TMP_Text>(true))
                tmp.ForceMeshUpdate(ignoreActiveState: false);

            // 1) Rebuild bottom-up: children first, then parent
            RebuildBottomUp(root);

            // 2) Rebuild the whole subtree immediately
            LayoutRebuilder.ForceRebuildLayoutImmediate(root);
        }

        /// <summary>
        /// Recurses depth-first so each child RectTransform is rebuilt before its parent. Children
        /// that are not RectTransforms are skipped together with their subtrees.
        /// </summary>
        private static void RebuildBottomUp(RectTransform rt)
        {
            for (int i = 0; i < rt.childCount; i++)
            {
                if (rt.GetChild(i) is RectTransform childRT)
                    RebuildBottomUp(childRT);
            }

            // Rebuild THIS node's layout (for Content this will re-run ContentSizeFitter + GridLayout)
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }


        public void SwitchLevelNext(bool next)
        {
            // Adding _items.Count before the modulo keeps the result non-negative when stepping
            // back from 0. With 5 items, going back from 0 gives (0 - 1 + 5) % 5 = 4, and going
            // forward from 4 gives (4 + 1 + 5) % 5 = 0.
            _currentlySelectedLevelIndex = (_currentlySelectedLevelIndex + (next ? 1 : -1) + _items.Count) % _items.Count;
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }

            _items[_currentlySelectedLevelIndex].gameObject.SetActive(true);
            UpdatePlayButtonState();
            
            RebuildGridLayout();
        }

        private void UpdatePlayButtonState()
        {
            var selected = _items[_currentlySelectedLevelIndex];
            var levelName = selected.LevelName;

            // If level is NOT available -> set button to disabled/locked
            bool isAvailable = _availableLevels.Contains(levelName);
            // Only the colours change here. Playing a locked level is actually blocked by the
            // check in PlaySelectedLevel.
            SetButtonLockedVisual(!isAvailable);
        }

        public void OnPressedOpen()
        {
            Open();
        }

        public override LevelsPopup Open(params object[] args)
        {
            var i = 0;
            foreach (var item in _levelsConfig.Levels)
            {
                // The menu scene is listed among the levels but is not offered. It also takes no
                // number, so the shown indices start at 1 and stay consecutive.
                if (item == "Main_Menu") continue;

                // Each copy is injected before Setup so its services are available inside Setup.
                // It is then added to _items, which is the list Reset later destroys.
                _itemPrefab.Copy().Inject(_diContainer).AddTo(_items).Setup(++i, item, OnLevelSelected);
            }
            
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }

            // Clamping keeps a remembered index valid if the level list is shorter than on the
            // last open.
            _currentlySelectedLevelIndex = Mathf.Clamp(_currentlySelectedLevelIndex, 0, _items.Count - 1);
            _items[_currentlySelectedLevelIndex].gameObject.SetActive(true);

            UpdatePlayButtonState();
            var open = base.Open();
            RebuildGridLayout();
            return open;
        }

        public override void Close()
        {
            // While the window is being destroyed, the fade is skipped and cleanup runs at once.
            // Otherwise cleanup and the base close are passed to FadeInOut as its first callback.
            if (IsDestroying)
            {
                Reset();
                base.Close();
            }
            else
            {
                _fadePanelWholeGame.FadeInOut(delegate
                    {
                        Reset();
                        base.Close();
                    },
                    null, 0.2f, 0.5f);
            }
        }

        /// <summary>
        /// Destroys every item copy and empties the list. The template is not in _items, so it
        /// survives.
        /// </summary>
        private void Reset()
        {
            foreach (var levelsPopupItem in _items)
            {
                Destroy(levelsPopupItem.gameObject);
            }
            
            _items.Clear();
        }

        public void PlaySelectedLevel()
        {
            var selected = _items[_currentlySelectedLevelIndex];
            var levelName = selected.LevelName;

            if (!_availableLevels.Contains(levelName))
            {
                _notification.Show("cant_select_level_notification", FeedbackColor.Red);
                Debug.Log("Level locked. Play blocked.");
                return;
            }
            // Transient player state is reset only when a level is actually started, after the
            // lock check has passed.
            _gameProgress.ResetTransientPlayerState();
            // Starting from the Play button always uses difficulty 0. Items call OnLevelSelected
            // through the callback they were given in Setup.
            OnLevelSelected(selected, 0);
        }

        public void OpenStatistics()
        {
            _mainMenu.OnStatisticsPressed();
        }

        private void OnLevelSelected(LevelsPopupItem item, int difficulty)
        {
            _mainMenu.OnLoadLevelPressed(item.LevelName, difficulty);
        }

        private void SetButtonLockedVisual(bool locked)
        {
            if (locked)
            {
                // ColorBlock is a struct, so this edits a copy and _originalColors stays intact
                // for unlocking. Every interactive state gets the disabled colour, so hover and
                // press show no change.
                ColorBlock lockedColor = _originalColors;
                lockedColor.normalColor = lockedColor.disabledColor;
                lockedColor.highlightedColor = lockedColor.disabledColor;
                lockedColor.pressedColor = lockedColor.disabledColor;
                lockedColor.selectedColor = lockedColor.disabledColor;
                PlayButton.colors = lockedColor;
            }
            else
            {
                PlayButton.colors = _originalColors;
            }
        }
    }
}
