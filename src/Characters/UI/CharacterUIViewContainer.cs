/*
 * Shows one preview model at a time. Placeholder children are destroyed on construction, and each
 * ShowCharacter destroys the previous model and instantiates the config's preview under the
 * container. Locked characters get the unavailable material and question marks. Each frame the
 * model spins until start is pressed, after which its angles are scaled toward zero.
 */
using DG.Tweening;
using Extensions;
using UnityEngine;
using Zenject;

namespace Characters.UI
{
	public class CharacterUIViewContainer : BaseBehaviour
	{
		[SerializeField] private Transform _charactersContainer;
		[SerializeField] private Material _unavailableMaterial;
		[SerializeField] private float _rotationSpeed = 2f;
		[SerializeField] private CharacterUIView _currentCharacter;

		private Camera _camera;
		private bool _startPressed;

		protected override void Construct()
		{
			base.Construct();

			for (int i = _charactersContainer.childCount - 1; i >= 0; i--)
			{
				Destroy(_charactersContainer.GetChild(i).gameObject);
			}
		}

		public void ShowCharacter(Character character)
		{
			if (_currentCharacter != null)
			{
				Destroy(_currentCharacter.gameObject);
				_currentCharacter = null;
			}

			var config = character?.Config;
			// A null character or a config without a preview leaves the container empty.
			if (config?.Preview == null)
				return;

			_currentCharacter = Instantiate(config.Preview, _charactersContainer)
				.GetComponent<CharacterUIView>();

			// The camera is looked up on first use and then reused.
			_currentCharacter.SetCamera(_camera ?? (_camera = GetComponentInChildren<Camera>()));

			if (!character.IsUnlocked)
			{
				_currentCharacter.SetMeshMaterials(_unavailableMaterial);
				_currentCharacter.ShowQuestions();
			}
		}

		private void Update()
		{
			if (_currentCharacter == null)
				return;

			if (!_startPressed)
			{
				_currentCharacter.transform.localEulerAngles -=
					360f / _rotationSpeed * Time.unscaledDeltaTime * Vector3.up;
			}
			else
			{
				// Each frame multiplies the angles by 0.8, so 100 becomes 80 and then 64, easing
				// toward zero at a pace that depends on frame rate.
				_currentCharacter.transform.localEulerAngles *= 0.8f;
			}
		}

		public void OnStartPressed()
		{
			_startPressed = true;
			_currentCharacter.OnStartPressed();
		}

		private void OnDestroy()
		{
			if(_currentCharacter)
				_currentCharacter.transform.DOKill();
		}
	}
}
