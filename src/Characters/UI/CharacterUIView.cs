/*
 * Preview model for one character type. It hides its question marks on Awake until ShowQuestions
 * is called, can swap all its mesh materials for one material, fires the configured animator
 * trigger when start is pressed, and points its child canvas at a given camera.
 */
using Extensions;
using UnityEngine;
using System.Linq;

namespace Characters.UI
{
	public class CharacterUIView : MonoBehaviour
	{
		[SerializeField] private CharacterType _characterType;

		[SerializeField] private string _triggerOnPressedStart;

		[SerializeField] private GameObject _questions;

		public CharacterType Type => _characterType;

		private void Awake()
		{
			_questions.SetActive(false);
		}

		public void ShowQuestions()
		{
			_questions.SetActive(true);
		}

		public void SetMeshMaterials(Material mat)
		{
			foreach (var renderer in GetComponentsInChildren<Renderer>(true))
			{
				// Keeps each renderer's slot count and fills every slot with the same material; a
				// renderer with 3 slots gets mat three times.
				renderer.materials = renderer.materials.Select(_ => mat).ToArray();
			}
		}

		public void OnStartPressed()
		{
			if (this.TryGetComponentInChildren(out Animator animator))
			{
				// Nothing happens when no child Animator exists.
				animator.SetTriggerIfExists(_triggerOnPressedStart);
			}
		}

		public void SetCamera(Camera cam)
		{
			if (this.TryGetComponentInChildren(out Canvas canvas, true))
				canvas.worldCamera = cam;
		}
	}
}
