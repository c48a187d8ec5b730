/*
 * Base for character popups. It owns the previewed character as a reactive property and hands it
 * to every child widget on the first Open only, so the game mode passed on that first call is the
 * one widgets receive. The grid widget also gets the preview callback, so picking a cell changes
 * the preview.
 */
using UI.Base;
using UniRx;
using UnityEngine;

namespace Characters.UI
{
	public class CharacterPopupBase<T> : BaseWindow<T> where T : BaseWindow<T>
	{
		private readonly ReactiveProperty<Character> _previewedCharacter = new ReactiveProperty<Character>();
		private bool _isInitialized;

		protected IReadOnlyReactiveProperty<Character> PreviewedCharacter => _previewedCharacter;

		public T Open(GameMode gameMode)
		{
			if (!_isInitialized)
			{
				foreach (var widget in GetComponentsInChildren<Widgets.CharacterPopupWidget>(true))
				{
					if (widget is Widgets.CharactersGrid grid)
					{
						grid.Setup(_previewedCharacter, gameMode, PreviewCharacter);
						continue;
					}
					widget.Setup(_previewedCharacter, gameMode);
				}
				
				_isInitialized = true;
			}
			return Open();
		}

		protected virtual void PreviewCharacter(Character characterType)
		{
			_previewedCharacter.Value = characterType;
		}
	}
}
