/*
 * Popup that either picks a character to start a run or picks a survival skin, switching its
 * buttons, header and info widgets by mode. When the characters feature is unavailable, it reports
 * the current or Classic type at once without opening. Otherwise it wires the action button, opens
 * the base popup, previews an initial character, and lets a gamepad step through the grid. Closing
 * without a confirmed choice invokes the cancel callback passed to Open.
 */
using System;
using System.Linq;
using Controls;
using Features;
using DG.Tweening;
using Extensions;
using UI;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;
using Zenject;
using Localization;
using Progress;
using Storage;
using TMPro;

namespace Characters.UI
{
	public class CharacterSelectionPopup : CharacterPopupBase<CharacterSelectionPopup>
	{
		[Inject] private IFeaturesAvailabilityService _featuresAvailabilityService = null;
		[Inject] private ICharactersService _charactersService = null;
		[Inject] private IGameProfile _gameProfile = null;
		[Inject] private IInput _input = null;
		[Inject] private UINotification _uiNotification;

		private bool _characterSelected;
		private bool _skinSelectionMode;
		private Widgets.CharactersGrid _charactersGrid;
		private Action _onCancel;

		[SerializeField] private Button _startButton;
		[SerializeField] private Button _closeButton;
		[SerializeField] private Button _selectSkinButton;
		[SerializeField] private TMP_Text _startButtonText;
		[SerializeField] private TMP_Text _headerText;
		[SerializeField] private GameObject _characterInfo;

		private ColorBlock _originalColors;

		/// <summary>
		/// Back can close the popup only until a choice is confirmed.
		/// </summary>
		public override bool CanBeClosedByPressedBack => !_characterSelected;

		protected override void Construct()
		{
			base.Construct();
			// The start button's colors are saved once, so the locked styling can be undone later.
			_originalColors = _startButton.colors;
		}

		public CharacterSelectionPopup Open(Action<CharacterType> onSelected, GameMode gameMode = GameMode.Campaign, Action onCancel = null)
		{
			_skinSelectionMode = false;
			// Cleared first so the early return below leaves no stale cancel callback from an
			// earlier open.
			_onCancel = null;
			ResetInteractivity();
			ApplyModeVisuals();

			if (!_featuresAvailabilityService.IsAvailable(FeatureType.Characters))
			{
				PlayStartGameSound();
				// The popup is not opened on this path; the caller gets the selection immediately.
				onSelected(Character.Current?.Type ?? CharacterType.Classic);
				return this;
			}

			_characterSelected = false;
			_onCancel = onCancel;
			_startButton.SetListener(() =>
			{
				var previewed = PreviewedCharacter.Value;
				// Locked or empty previews are ignored here; the second click listener shows the
				// notification in that case.
				if (previewed == null || !previewed.IsUnlocked) return;

				_characterSelected = true;
				_startButton.Deactivate();
				_closeButton.Deactivate();
				PlayStartGameSound();
				this.GetComponent<CanvasGroup>().interactable = false;
				// Waits 0.4 seconds in real time, so the sound and start animation play even at
				// zero time scale. The preview is read again when the timer fires.
				Timer.Register(0.4f, () => { onSelected(PreviewedCharacter.Value.Type); }, useRealTime: true);
			});
			if (this.TryGetComponentInChildren(out Widgets.CharacterPreview characterPreview))
			{
				// Registered after SetListener, so both listeners run on a click. It plays the
				// preview's start animation for an unlocked character and otherwise shows the
				// refusal notification.
				_startButton.onClick.AddListener(() =>
				{
					if (_skinSelectionMode) return;

					if (PreviewedCharacter.Value?.IsUnlocked == true)
					{
						characterPreview.OnStartPressed();
						return;
					}
					
					_uiNotification.Show(
						"cant_select_character_notification"
						, FeedbackColor.Red
					);
				});
			}
			Open(gameMode);

			var availableCharacters = _charactersService.AvailableCharacters
				.Where(c => c.GameMode == gameMode)
				.ToList();
			// Keeps the current character if it belongs to this mode, otherwise picks the first
			// unlocked one. With none, the preview is null and the button shows as locked.
			Character firstCharacter = availableCharacters.Contains(Character.Current)
				? Character.Current
				: availableCharacters.FirstOrDefault(c => c.IsUnlocked);
			PreviewCharacter(firstCharacter);
			// Cached for OnUpdate's gamepad navigation.
			_charactersGrid = GetComponentInChildren<Widgets.CharactersGrid>(true);
			return this;
		}

		public CharacterSelectionPopup OpenSkinSelection(Action<CharacterType> onSkinSelected, GameMode gameMode = GameMode.Campaign)
		{
			_skinSelectionMode = true;
			_onCancel = null;
			ResetInteractivity();
			ApplyModeVisuals();

			_characterSelected = false;
			_selectSkinButton.SetListener(() =>
			{
				var previewed = PreviewedCharacter.Value;
				// Skin availability is checked against the profile, not the character's own
				// IsUnlocked flag.
				if (previewed == null || !_gameProfile.IsCharacterUnlocked(previewed.Type))
				{
					_uiNotification.Show(
						"cant_select_character_notification"
						, FeedbackColor.Red);
					return;
				}

				_gameProfile.SurvivalSkin = previewed.Type;
				_characterSelected = true;
				_selectSkinButton.Deactivate();
				_closeButton.Deactivate();
				this.GetComponent<CanvasGroup>().interactable = false;
				onSkinSelected?.Invoke(previewed.Type);
				Close();
			});

			Open(gameMode);

			var availableCharacters = _charactersService.AvailableCharacters
				.Where(c => c.GameMode == gameMode)
				.ToList();
			CharacterType savedSkin = _gameProfile.SurvivalSkin;
			// Classic counts as no saved skin. The fallback order is the saved skin, then the
			// first type the profile has unlocked, then the first in the list.
			Character firstCharacter = savedSkin != CharacterType.Classic
				? availableCharacters.FirstOrDefault(c => c.Type == savedSkin)
				: null;
			firstCharacter ??= availableCharacters.FirstOrDefault(c => _gameProfile.IsCharacterUnlocked(c.Type))
				?? availableCharacters.FirstOrDefault();
			PreviewCharacter(firstCharacter);
			_charactersGrid = GetComponentInChildren<Widgets.CharactersGrid>(true);
			return this;
		}

		public override void Close()
		{
			// The callback is taken and cleared before base.Close, so it runs at most once and
			// never after a confirmed choice.
			var onCancel = _characterSelected ? null : _onCancel;
			_onCancel = null;
			base.Close();
			// Skipped while the window is being destroyed.
			if (!IsDestroying)
				onCancel?.Invoke();
		}

		private static void PlayStartGameSound() => GameSounds.Instance.PlayOneShot("event:/SFX/UI/StartGame");

		private void ResetInteractivity()
		{
			var canvasGroup = GetComponent<CanvasGroup>();
			if (canvasGroup != null)
				canvasGroup.interactable = true;
			_startButton.Activate();
			_selectSkinButton.Activate();
			_closeButton.Activate();
		}

		private void ApplyModeVisuals()
		{
			_startButton.gameObject.SetActive(!_skinSelectionMode);
			_selectSkinButton.gameObject.SetActive(_skinSelectionMode);
			if (_headerText)
				_headerText.text = _skinSelectionMode ? "survival_ui_skins".Localized() : "select_character".Localized();
			foreach (var info in GetComponentsInChildren<Widgets.CharacterInfo>(true))
				info.SetSkinSelectionMode(_skinSelectionMode);
		}

		protected override void PreviewCharacter(Character character)
		{
			// Re-previewing the same character is skipped, so the property is not set again and
			// the button is not restyled.
			if (character == PreviewedCharacter.Value) return;

			base.PreviewCharacter(character);

			// In skin mode the start button is hidden, so its styling is left alone.
			if (_skinSelectionMode) return;

			if (character != null && character.IsUnlocked)
			{
				SetButtonLockedVisual(false);
				if (_startButtonText)
					_startButtonText.text = "start".Localized();
			}
			else
			{
				SetButtonLockedVisual(true);
				if (_startButtonText)
					_startButtonText.text = "cant_select_character".Localized();
			}
		}

		private void SetButtonLockedVisual(bool locked)
		{
			if (locked)
			{
				var disabled = _originalColors;
				// Copies the disabled color into every state while the button stays interactable,
				// so clicks on a locked character still reach the notification.
				disabled.normalColor = disabled.disabledColor;
				disabled.highlightedColor = disabled.disabledColor;
				disabled.pressedColor = disabled.disabledColor;
				disabled.selectedColor = disabled.disabledColor;
				_startButton.colors = disabled;
			}
			else
			{
				_startButton.colors = _originalColors;
			}
		}

		protected override void OnUpdate()
		{
			if (!GameInput.IsGamepad) return;

			// Up steps back by one cell and Down steps forward by one.
			if (_input.GetKeyDown(GameKey.Up)) _charactersGrid.SwitchCharacter(-1);
			if (_input.GetKeyDown(GameKey.Down)) _charactersGrid.SwitchCharacter(1);
		}
	}
}
