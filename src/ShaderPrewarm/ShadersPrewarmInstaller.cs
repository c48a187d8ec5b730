/*
 * Zenject installer that binds nothing; when OnPostResolve is called it starts ShadersPrewarmState
 * on the injected state machine.
 */
using StateMachine;
using Zenject;

namespace ShaderPrewarm
{
    public class ShadersPrewarmInstaller : MonoInstaller
    {
        [Inject] private IGameStateMachine _gameStateMachine;
   
        public override void InstallBindings()
        {
        }

        public void OnPostResolve()
        {
            _gameStateMachine.Run<ShadersPrewarmState>();
        }
    }
}
