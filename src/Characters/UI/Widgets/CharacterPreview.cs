/*
 * Shows the previewed character in its own container, created from a prefab on the first preview.
 * The container is not parented to this widget, so its active state is driven by this widget's
 * OnEnable and OnDisable, and it is destroyed in this widget's OnDestroy.
 */
using UnityEngine;

namespace Characters.UI.Widgets
{
    public class CharacterPreview : CharacterPopupWidget
    {
        [SerializeField] private CharacterUIViewContainer _characterContainerPrefab;
        private CharacterUIViewContainer _characterContainer;
        
        public override void OnCharacterPreview(Character character)
        {
            if (_characterContainer == null)
            {
                _characterContainer = Instantiate(_characterContainerPrefab);
                _characterContainer.transform.localEulerAngles = Vector3.zero;
                // With no parent, the local position is the world position, which places the
                // container far off along x.
                _characterContainer.transform.localPosition = new Vector3(10000, 0f);
            }       
                
            _characterContainer.ShowCharacter(character);
        }

        public void OnStartPressed()
        {
            _characterContainer.OnStartPressed();
        }

        private void OnEnable()
        {
            if (_characterContainer) _characterContainer.gameObject.SetActive(true);
        }

        private void OnDisable()
        {
            if (_characterContainer) _characterContainer.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (_characterContainer != null) Destroy(_characterContainer.gameObject);
        }
    }
}
