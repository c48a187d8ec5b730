/*
 * Base MonoBehaviour for a game state. On construction it registers itself with the injected state
 * machine, and on destroy it unregisters. Subclasses override OnEnter and OnExit and switch states
 * through RunState.
 */
using System.Threading;
using Zenject;
using UnityEngine;

namespace StateMachine
{
    public class GameState : BaseBehaviour
    {
        [Inject] private IGameStateMachine _gameStateMachine;

        protected CancellationTokenSource DestroyCancellationToken { get; } = new();

        protected override void Construct()
        {
            base.Construct();
            // This needs a parent, because transform.parent is dereferenced. When that parent is
            // itself nested, it is moved to the scene root and made the first root object.
            if (transform.parent.parent != null)
            {
                transform.parent.SetParent(null);
                transform.parent.SetAsFirstSibling();
            }

            _gameStateMachine.AddState(this);
        }

        private void OnDestroy()
        {
            // Cancels first, so subclass async work tied to this source stops before the state
            // leaves the machine.
            DestroyCancellationToken?.Cancel();
            _gameStateMachine.RemoveState(this);
        }

        protected T RunState<T>(params object[] args) where T : GameState => _gameStateMachine.Run<T>(args);

        protected T GetState<T>(params object[] args) where T : GameState =>
            _gameStateMachine.Get<T>();

        public virtual void OnEnter(params object[] args)
        {
        }

        public virtual void OnExit()
        {
        }
    }
}
