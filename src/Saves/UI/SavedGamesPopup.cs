/*
 * Lists the player's manual saves in a window and asks for confirmation before loading or deleting
 * one. Open stores the load callback, rebuilds the rows and shows the window. Rows are cloned from
 * a hidden template child through the DI container so they receive injection. A successful delete
 * rebuilds the list. Close destroys the rows and drops the callback, so a later Open must supply a
 * new one.
 */
using System.Collections.Generic;
using Extensions;
using Progress;
using StateMachine;
using UI.Base;
using UI.Dialogs;
using Zenject;
using UnityEngine;
using System;
using Localization;
using Random = UnityEngine.Random;

namespace Saves.UI
{
    public class SavedGamesPopup : BaseWindow<SavedGamesPopup>
    {
        [Inject] private IGameStateMachine _gameStateMachine;
        [Inject] private IGameProfile _gameProfile;
        [Inject] private DiContainer _diContainer;
        [Inject] private DialogPopup _dialogPopup;

        private readonly List<SavePopupItem> _items = new();
        private SavePopupItem _itemPrefab;
        private Action<int> _loadSaveCallback;

        protected override void Construct()
        {
            base.Construct();
            // The template is found even while inactive and is kept inactive; clones share its
            // parent, so they appear in the same layout.
            _itemPrefab = GetComponentInChildren<SavePopupItem>(true).Deactivate();
        }

        public SavedGamesPopup Open(Action<int> callback)
        {
            _loadSaveCallback = callback;

            RefreshItems();

            return (SavedGamesPopup) Open();
        }

        private void RefreshItems()
        {
            // Destroys the previous rows first, so repeated opens or refreshes never duplicate
            // entries.
            ClearItems();

            foreach (var save in _gameProfile.SavedGameProgresses)
            {
                // None and AutoCheckpoint saves are never listed; every other type gets a row.
                if (save.SaveType is SaveType.None or SaveType.AutoCheckpoint)
                    continue;
                
                var item = _diContainer.InstantiatePrefabForComponent<SavePopupItem>(_itemPrefab,
                        _itemPrefab.transform.parent)
                    .Setup(save, OnPressedLoad, OnPressedDelete)
                    .Activate();

                _items.Add(item);
            }
        }

        private void OnPressedLoad(int saveId)
        {
            var save = _gameProfile.GetSave(saveId);
            _dialogPopup.Open($"تحميل {save.SaveType}؟").AddYes(() => { LoadSave(saveId); }).AddNo(null);
        }

        private void OnPressedDelete(int saveId)
        {
            var save = _gameProfile.GetSave(saveId);
            _dialogPopup.Open($"حذف {save.SaveType}؟").AddYes(() => { DeleteSave(saveId); }).AddNo(null);
        }

        private void LoadSave(int saveId)
        {
            // Null-safe because the window may have been closed, clearing the callback, before a
            // confirmation fires.
            _loadSaveCallback?.Invoke(saveId);
        }

        private void DeleteSave(int saveId)
        {
            // The list is rebuilt only when the profile reports the delete succeeded; otherwise
            // the rows stay as they are.
            if (_gameProfile.TryDeleteSave(saveId))
            {
                RefreshItems();
            }
        }

        public override void Close()
        {
            ClearItems();
            _loadSaveCallback = null;
            base.Close();
        }

        private void ClearItems()
        {
            foreach (var item in _items)
            {
                Destroy(item.gameObject);
            }

            _items.Clear();
        }
    }
}
