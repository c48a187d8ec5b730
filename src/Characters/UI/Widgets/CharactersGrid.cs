/*
 * Grid of selectable characters for one game mode. Setup builds the grid once from the existing
 * child views, trimming extras and cloning the first view for missing ones. It gives each view its
 * character, the shared preview property and a click callback that calls the selection action.
 * SwitchCharacter steps from the previewed character to a neighbour with wraparound.
 */
using System;
using System.Collections.Generic;
using Extensions;
using UniRx;
using UnityEngine;
using Zenject;
using System.Linq;

namespace Characters.UI.Widgets
{
    public class CharactersGrid : CharacterPopupWidget
    {
        [Inject] private ICharactersService _charactersService;
        
        private List<CharacterGridView> _charactersGrid;
        private Action<Character> _onCharacterSelect;

        public void Setup(IReadOnlyReactiveProperty<Character> previewCharacter, GameMode gameMode, Action<Character> onCharacterSelect)
        {
            // The callback is read only when a view is clicked, so assigning it after the base
            // Setup still reaches every view.
            Setup(previewCharacter, gameMode);
            _onCharacterSelect = onCharacterSelect;
        }
        
        public override void Setup(IReadOnlyReactiveProperty<Character> previewCharacter, GameMode gameMode)
        {
            base.Setup(previewCharacter, gameMode);
            
            // base.Setup runs before this check, so repeated calls still update PreviewCharacter,
            // but the views are built only once.
            if (_charactersGrid?.Count > 0) return;
            _charactersGrid = GetComponentsInChildren<CharacterGridView>(true).ToList();
            var characters = _charactersService.AvailableCharacters.Where(c => c.GameMode == gameMode).ToList();
            while (_charactersGrid.Count > characters.Count)
            {
                var grid = _charactersGrid.Last();
                _charactersGrid.Remove(grid);
                Destroy(grid.gameObject);
            }
            
            for (var i = 0; i < characters.Count; i++)
            {
                if (i >= _charactersGrid.Count)
                    _charactersGrid.Add(_charactersGrid.First().Copy());
                var character = characters[i];
                _charactersGrid[i].Init(character, PreviewCharacter, () =>
                {
                    _onCharacterSelect?.Invoke(character);
                });
            }
        }
        
        public override void OnCharacterPreview(Character character)
        {

        }

        public void SwitchCharacter(int delta)
        {
            // Example with four views: index 3 with delta 1 wraps to 0, and index 0 with delta -1
            // wraps to 3; when the preview is not found, FindIndex gives -1, so delta 1 selects
            // the first view.
            var index = _charactersGrid.FindIndex(c => (Character) c.Character == PreviewCharacter.Value) + delta;
            if (delta < 0 && index < 0)
                index = _charactersGrid.Count - 1;
            if (delta > 0 && index >= _charactersGrid.Count)
                index = 0;
            _onCharacterSelect.Invoke(_charactersGrid[index].Character);
        }
    }
}
