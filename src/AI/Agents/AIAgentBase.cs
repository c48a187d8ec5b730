using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

namespace AI.Agents
{
    /// <summary>
    /// Hosts an agent's state machine: the states set up on the agent, the current state, and the
    /// switch between states. The agent is built in Awake, after injection, and starts in Start:
    /// a state that was run before Start (by a spawner, say) is kept, otherwise the default state
    /// runs.
    /// </summary>
    public abstract class AIAgentBase : MonoBehaviour
    {
        [SerializeField] private List<AIStateWrapper> _states = new List<AIStateWrapper>();

        [Inject] private DiContainer _diContainer;

        private readonly List<AIState> _agentStates = new List<AIState>();
        private readonly ReactiveProperty<AIState> _currentState = new ReactiveProperty<AIState>();

        public IReadOnlyReactiveProperty<AIState> CurrentState => _currentState;

        /// <summary>
        /// The state being switched to while the current one runs its OnExit; null otherwise.
        /// </summary>
        public AIState EnteringState { get; private set; }

        public bool IsStarted { get; private set; }

        protected IEnumerable<AIState> States => _agentStates;

        private void Awake()
        {
            Construct();
        }

        private void Start()
        {
            OnStart();
            IsStarted = true;
            if (_currentState.Value == null)
            {
                RunDefaultState();
            }
        }

        /// <summary>
        /// Each agent works on its own copies of the states set up on it.
        /// </summary>
        protected virtual void Construct()
        {
            foreach (AIStateWrapper wrapper in _states)
            {
                if (wrapper.State != null && wrapper.State != AIState.Null)
                {
                    AddState(wrapper.State.GetCopy());
                }
            }
        }

        protected virtual void OnStart()
        {
            foreach (AIState state in _agentStates.ToList())
            {
                state.OnAgentStart();
            }
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
            foreach (AIState state in _agentStates)
            {
                state.OnAgentDestroy();
            }
        }

        protected virtual void OnDied()
        {
            foreach (AIState state in _agentStates.ToList())
            {
                state.OnAgentDied();
            }
        }

        public void AddState(AIState state)
        {
            state.Construct(this as AIAgent);
            _diContainer?.Inject(state);
            _agentStates.Add(state);
        }

        public T GetState<T>(string tag = "") where T : AIState
        {
            return _agentStates.OfType<T>().FirstOrDefault(s => string.IsNullOrEmpty(tag) || s.Tag == tag);
        }

        public AIState GetState(PPRHD_AI_State type, string tag = "")
        {
            return _agentStates.FirstOrDefault(s => s.Type == type && (string.IsNullOrEmpty(tag) || s.Tag == tag));
        }

        /// <summary>
        /// The Idle state, or the first state when the agent has no Idle.
        /// </summary>
        public AIState RunDefaultState()
        {
            return RunState(GetState(PPRHD_AI_State.Idle) ?? _agentStates.FirstOrDefault());
        }

        public AIState RunState(PPRHD_AI_State type, string tag = "", params object[] args)
        {
            AIState state = GetState(type, tag);
            if (state == null)
            {
                Debug.LogWarning($"{name} has no {type} state{(string.IsNullOrEmpty(tag) ? "" : $" tagged {tag}")}");
                return null;
            }

            return RunState(state, args);
        }

        protected virtual AIState RunState(AIState state, params object[] args)
        {
            if (state == null)
            {
                return null;
            }

            EnteringState = state;
            _currentState.Value?.OnExit();
            EnteringState = null;
            state.ResetStateTime();
            _currentState.Value = state;
            state.OnEnter(args);
            return state;
        }

        /// <summary>
        /// The agent's state a spawner starts it in.
        /// </summary>
        public AIState CheckSpawnState(PPRHD_AI_Spawner.PPRHD_AI_SpawnState spawnState)
        {
            return CheckSpawnState(spawnState switch
            {
                PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Wander => PPRHD_AI_State.WanderAround,
                PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Patrol => PPRHD_AI_State.Patrol,
                PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Chase => PPRHD_AI_State.Chase,
                PPRHD_AI_Spawner.PPRHD_AI_SpawnState.Animation => PPRHD_AI_State.Animation,
                _ => PPRHD_AI_State.Idle
            });
        }

        /// <summary>
        /// The agent's state of that type; null when it lacks one.
        /// </summary>
        public AIState CheckSpawnState(PPRHD_AI_State type)
        {
            return GetState(type);
        }
    }
}
