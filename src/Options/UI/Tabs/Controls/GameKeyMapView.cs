/*
 * Shows one binding row: a key's localized name and its current binding as a glyph or text.
 * Clicking the row starts a remap, and a reset button appears when the binding differs from the
 * default. Remaps and resets go through the mapper, whose change events trigger a redraw.
 */
using System;
using Controls;
using Extensions;
using Localization;
using TMPro;
using UI;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Options.UI.Tabs.Controls
{
	public class GameKeyMapView : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _name;
		[SerializeField]
		private TextMeshProUGUI _map;
		[SerializeField]
		private Image _icon;
		[SerializeField]
		private Button _resetButton;

		private IGameInputMapper _inputMapper;
		private GameKey _key;
		private GameInputSource _inputSource;

		public void Init(IGameInputMapper mapper, GameKey key, GameInputSource inputSource)
		{
			_inputMapper = mapper;
			_key = key;
			_inputSource = inputSource;

			// Only change events for this row's key redraw it; the subscription ends with the
			// object.
			_inputMapper.OnMapChanged.Where(k => k == _key).Subscribe(_ => Redraw()).AddTo(this);

			var trigger = GetComponentInChildren<EventTrigger>(true);
			if (trigger != null)
				trigger.AddEventTrigger(EventTriggerType.PointerClick, OnPress);

			if (_resetButton != null)
			{
				_resetButton.onClick.AddListener(OnResetPressed);
			}
		}

		private void OnResetPressed()
		{
			// Ignored while any key is being remapped, because None means none is.
			if (_inputMapper.CurrentMappingKey.Value != GameKey.None)
				return;

			_inputMapper.ResetKey(_key, _inputSource);
		}

		public void OnPress()
		{
			if (_inputMapper.CurrentMappingKey.Value != GameKey.None)
				return;

			EventSystem.current.SetSelectedGameObject(null);
			Remap();
		}

		private void Remap()
		{
			// Redraw is passed as the remap callback and also runs right away, which shows the
			// prompt if the mapper already marks this key as being mapped.
			_inputMapper.Remap(_key, _inputSource, Redraw);
			Redraw();
		}

		public void Show()
		{
			_name.text = LocalizationService.Localized(_key);
			Redraw();
		}

		private void Redraw()
		{
			// While this key is being mapped, the row shows the prompt and hides the icon and
			// reset button.
			if (_inputMapper.CurrentMappingKey.Value == _key)
			{
				_map.text = LocalizationService.Localized("press_any_key");
				_icon.Deactivate();
				UpdateResetButton(false);
				return;
			}

			var map = _inputMapper.GetMapFor(_key, _inputSource);
			// When the binding has a glyph sprite, it replaces the text.
			if (map.ActionElementMap?.elementIdentifierGlyph is Sprite icon)
			{
				_icon.Activate().sprite = icon;
				_map.text = string.Empty;
			}
			else
			{
				_icon.Deactivate();
				_map.text = map.ElementStr;
			}
			
			UpdateResetButton(!_inputMapper.IsKeyDefault(_key, _inputSource));
		}

		private void UpdateResetButton(bool visible)
		{
			if (_resetButton == null)
				return;

			_resetButton.gameObject.SetActive(visible);
		}
	}
}
