/*
 * Contract for the state machine that GameState objects register with. It keeps registered states
 * in a reactive collection and switches between them by type or instance, passing an argument
 * array. It exposes the current state and the pause flag as reactive properties and remembers the
 * previous state's type. It also controls time scale, with pause, debug and slow-motion overrides.
 */
using System;
using Cysharp.Threading.Tasks;
using UniRx;

namespace StateMachine
{
    public interface IGameStateMachine
    {
        bool IsLoading { get; }
        bool IsPrewarmingShaders { get; }
        bool IsExiting { get; }
        /// <summary>
        /// A default interface member, so implementers only supply IsPausedRx and this reads its
        /// current value.
        /// </summary>
        bool IsPaused => IsPausedRx.Value;
        bool IsPlaying { get; }
        IReadOnlyReactiveProperty<GameState> CurrentState { get; }
        IReadOnlyReactiveProperty<bool> IsPausedRx { get; }
        Type PreviousStateType { get; }
        IReadOnlyReactiveCollection<GameState> AvailableStates { get; }

        IReadOnlyReactiveProperty<StateMachine.States.LevelInitializationSubState>
            InitializationSubState { get; }
        void SetInitializationSubState(StateMachine.States.LevelInitializationSubState subState);

        T Run<T>(params object[] args) where T : GameState;
        GameState Run(Type state, params object[] args);
        T Run<T>(T state, params object[] args) where T : GameState;
        T Get<T>() where T : GameState;
        UniTask<T> GetAsync<T>() where T : GameState;
        T CurrentAs<T>() where T : GameState;

        bool IsIn<T>();
        bool WasIn<T>();
        void AddState<T>(T state) where T : GameState;
        void RemoveState<T>(T state) where T : GameState;
        void RestorePreviousState();

        /// <param name="overridePause">Если true — пишем timeScale даже когда
        /// активен пауз-стейт (меню/диалог).</param>
        void ChangeTimeScale(float timeScale, bool overridePause = false);
        void SetDebugTimeScale(float? timeScale);

        /// <summary>Transient slow-mo signal from gameplay (e.g. arrow-aim bullet-
        /// time). Null clears it.</summary>
        void SetSlowMoOverride(float? timeScale);
        /// <summary>
        /// Reports whether a slow-motion value set through SetSlowMoOverride is currently active.
        /// </summary>
        bool HasSlowMoOverride { get; }
    }
}
