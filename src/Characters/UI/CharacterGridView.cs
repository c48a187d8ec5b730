/*
 * One cell of the character grid. It shows the character's localized name and icon, or "???" and a
 * placeholder sprite when locked, and refreshes the name when the language changes. It follows the
 * previewed-character property to toggle the selection marker and simulate hover or hover exit,
 * and spins the marker while it is visible. Subscriptions end with this object through
 * AddTo(this).
 */
using System;
using DG.Tweening;
using Extensions;
using TMPro;
using UI.Base;
using UniRx;
using UnityEngine;
using Localization;
using Options;
using UnityEngine.UI;

namespace Characters.UI
{
	public class CharacterGridView : MonoBehaviour
	{
		[SerializeField] private Image _icon;
		[SerializeField] private Sprite _notAvailableSprite;
		[SerializeField] private GameObject _selected;
		[SerializeField] private float _selectedRotationSpeed = 90;

		private TextMeshProUGUI _name;

		public Character Character { get; private set; }

		public void Init(Character character, IReadOnlyReactiveProperty<Character> previewedCharacter, Action onSelect)
		{
			Character = character;
			bool isUnlocked = character.IsUnlocked;

			// The ??= lookups run once, and later Init calls reuse the found components.
			_name ??= GetComponentInChildren<TextMeshProUGUI>(true);
			_name.text = isUnlocked ? character.Type.Localized() : "???";

			// isUnlocked is captured at Init, so a language refresh keeps the lock state from that
			// moment until Init runs again.
			if (GameOptions.Instance?.Language != null && _name != null)
			{
				GameOptions.Instance.Language.Subscribe(_ =>
				{
					_name.text = isUnlocked ? character.Type.Localized() : "???";
				}).AddTo(this);
			}

			_icon ??= GetComponentInChildren<Image>(true);
			_icon.sprite = isUnlocked ? character.Config.Sprite : _notAvailableSprite;

			previewedCharacter.Subscribe(c =>
			{
				_selected.SetActive(c == Character);
				if (c == Character)
					gameObject.SimulateHover();
				else
					gameObject.SimulateHoverExit();
			}).AddTo(this);

			GetComponent<Button>().SetListener(onSelect);
		}

		private void Update()
		{
			if (_selected != null && _selected.activeInHierarchy)
				RotateSelected(Time.deltaTime);
		}

		private void RotateSelected(float deltaTime)
		{
			// The negative angle turns the marker clockwise at _selectedRotationSpeed degrees per
			// second, so 90 gives a quarter turn each second.
			_selected.transform.Rotate(0, 0, -_selectedRotationSpeed * deltaTime);
		}
	}
}
