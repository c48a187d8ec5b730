/*
 * Hides its GameObject on enable unless the injected global game mode matches the mode set in the
 * inspector.
 */
namespace Survival.UI
{
    using UnityEngine;
    using Zenject;

    public class GameModeDependent : MonoBehaviour
    {
        [Inject] private IGameGlobal _gameGlobal;

        [SerializeField] private GameMode _showOn;

        private void OnEnable()
        {
            // Before injection the object is left as it is.
            if (_gameGlobal == null)
                return;
            if (_gameGlobal.Mode.Value != _showOn)
                gameObject.SetActive(false);
        }
    }
}
