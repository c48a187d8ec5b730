/*
 * Binds the injectables under the menu canvas and, after resolution, tells the state machine that
 * the main menu loaded, but only when its current state is a loading state.
 */
using Installers.Base;
using StateMachine;
using StateMachine.States;
using UnityEngine;
using Zenject;

namespace Installers
{
    public class MainMenuInstaller : BaseMonoInstaller
    {
        [UnityEngine.SerializeField] private GameObject canvas;
        
        [Inject] private IGameStateMachine _gameStateMachine;
        
        public override void InstallBindings()
        {
            BindInjectables(canvas);
        }
        
        public void OnPostResolve()
        {
            _gameStateMachine.CurrentAs<LoadingState>()?.OnMainMenuLoaded();
        }
    }
}
