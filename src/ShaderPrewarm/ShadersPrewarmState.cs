/*
 * Game state that opens the loading screen, runs the shader prewarm after a delay, and then sends
 * the game to the main menu. The serialized camera and VFX prefab are passed to RunPrewarm, whose
 * completion callback triggers the main menu.
 */
using StateMachine;
using StateMachine.States;

using UI;

using UnityEngine;

using UnityTimer;

using Zenject;

namespace ShaderPrewarm
{
    public class ShadersPrewarmState : GameState, INonGameplayState
    {
        [Inject] private IShadersPrewarmService _shadersPrewarmService;
        [Inject] private IGameGlobal _gameGlobal;
        [Inject] private ILoadingScreen _loadingScreen;

        [SerializeField] private Camera _camera;
        [SerializeField] private float _prewarmDelay = 1;
        [SerializeField] private GameObject _allVfxPrefab;
        
        public override void OnEnter(params object[] args)
        {
            base.OnEnter(args);
            _loadingScreen.Open();
            
            // _prewarmDelay is in seconds and defaults to 1.
            Timer.Register(_prewarmDelay, () =>
            {
                _shadersPrewarmService.RunPrewarm(_camera, _allVfxPrefab, OnPrewarmFinished);
            });
        }

        private void OnPrewarmFinished()
        {
            _gameGlobal.GoToMainMenu();
        }
    }
}
