/*
 * Keeps one current GameState chosen from a reactive set of registered state instances, and
 * publishes the current state, the pause flag and the level-initialization sub-state as reactive
 * properties for observers. Every transition goes through RunState, which records the previous
 * type and a history list, derives the pause flag and sets Time.timeScale through ChangeTimeScale,
 * and only then calls OnExit on the old state and OnEnter on the new one. States are looked up by
 * type, so a query for a base type or an interface returns the first registered instance that
 * matches. Time scale requests pass through optional slow-motion and debug overrides, and are
 * blocked while a pausing state is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters;
using Cysharp.Threading.Tasks;
using Extensions;
using ShaderPrewarm;
using UniRx;
using UnityEngine;
using Zenject;

namespace StateMachine
{
	public class GameStateMachine : IGameStateMachine
	{
		private readonly ReactiveProperty<GameState> _currentState = new ReactiveProperty<GameState>();
		private readonly ReactiveProperty<bool> _isPaused = new ReactiveProperty<bool>();
		private readonly ReactiveCollection<GameState> _availableStates = new ReactiveCollection<GameState>();

		private readonly ReactiveProperty<States.LevelInitializationSubState> _initializationSubState =
			new ReactiveProperty<States.LevelInitializationSubState>();

		/// <summary>
		/// Holds each state passed to RunState, including null when the current state is cleared;
		/// RestorePreviousState removes entries from its end and nothing else trims it.
		/// </summary>
		private readonly List<GameState> _statesHistory = new List<GameState>();
		/// <summary>
		/// Appended to a state's name while it is current and stripped on exit, so the running
		/// state can be told apart by name.
		/// </summary>
		private const string RUNNING_SUFFIX = "(running)";

		/// <summary>
		/// When set, replaces any positive time scale; it is applied after the slow-mo override, so
		/// it wins when both are set.
		/// </summary>
		private float? _debugTimeScale;
		/// <summary>
		/// Cleared whenever a state implementing INonGameplayState is entered.
		/// </summary>
		private float? _slowMoOverride;

		public bool HasSlowMoOverride => _slowMoOverride.HasValue;
		public bool IsExiting { get; private set; }
		public bool IsPlaying => _currentState.Value is States.IPlayState;

		public bool IsLoading
		{
			get
			{
				GameState currentState = _currentState.Value;
				return currentState is States.LoadingState || currentState is States.LevelInitializationState ||
				       IsPrewarmingShaders;
			}
		}

		/// <summary>
		/// Reads a static flag of the prewarm service, so loading also covers prewarming that runs
		/// outside the two loading states.
		/// </summary>
		public bool IsPrewarmingShaders => IShadersPrewarmService.IsRunning;
		public IReadOnlyReactiveProperty<GameState> CurrentState => _currentState;
		public IReadOnlyReactiveProperty<bool> IsPausedRx => _isPaused;
		public Type PreviousStateType { get; private set; }
		public IReadOnlyReactiveCollection<GameState> AvailableStates => _availableStates;

		public IReadOnlyReactiveProperty<States.LevelInitializationSubState> InitializationSubState =>
			_initializationSubState;

		public T Get<T>() where T : GameState
		{
			if (TryGetState(out T state) == false)
			{
				return null;
			}

			return state;
		}

		/// <summary>
		/// Polls once per player-loop frame until a matching state is registered; there is no
		/// timeout or cancellation, so it never completes if none is added.
		/// </summary>
		public async UniTask<T> GetAsync<T>() where T : GameState
		{
			while (true)
			{
				if (TryGetState(out T state))
				{
					return state;
				}

				await UniTask.Yield();
			}
		}

		public T CurrentAs<T>() where T : GameState
		{
			return _currentState.Value as T;
		}

		public void SetInitializationSubState(States.LevelInitializationSubState subState)
		{
			Debug.Log($"Set initialization sub state to {subState}");
			_initializationSubState.Value = subState;
		}

		public GameState Run(Type state, params object[] args)
		{
			if (TryGetState(state, out GameState availableState))
			{
				return RunState(availableState, args);
			}

			Debug.LogError($"Cannot run {state} because it's not registered");
			return null;
		}

		/// <summary>
		/// Returns the found instance even when RunState refused it, for example because it is
		/// already running; null only when no registered state matches T.
		/// </summary>
		public T Run<T>(params object[] args) where T : GameState
		{
			if (TryGetState(out T availableState))
			{
				RunState(availableState, args);
				return availableState;
			}

			return null;
		}

		private GameState RunState(GameState state, params object[] args)
		{
			// A null state passes this check, which lets RemoveState clear the current state.
			if (state != null && !_availableStates.Contains(state))
			{
				Debug.LogError($"Cannot run {state} because it's not registered");
				return state;
			}

			GameState previousState = _currentState.Value;

			// Re-entering the current state is refused without calling OnExit or OnEnter.
			if (previousState == state)
			{
				Debug.LogError($"Cannot run {state} because it's already running");
				return state;
			}

			PreviousStateType = previousState?.GetType();
			// The new state is published before the old state's OnExit runs, so CurrentState
			// subscribers see it while the old one has not yet exited.
			_currentState.Value = state;
			_statesHistory.Add(state);
			// Pausing states are those implementing IPauseState plus DeadState and VictoryState;
			// ChangeTimeScale uses the same rule to block changes.
			bool isPaused = state is States.IPauseState or States.DeadState or States.VictoryState;
			_isPaused.Value = isPaused;
			if (state is States.INonGameplayState)
			{
				_slowMoOverride = null;
			}

			// overridePause is needed because the pause rule would otherwise block setting 0 on
			// entering a pausing state or restoring 1 on leaving it; slow-mo and debug overrides
			// still replace the 1.
			ChangeTimeScale(isPaused ? 0 : 1, true);

			if (previousState is not null)
			{
				previousState.name = previousState.name.Replace(RUNNING_SUFFIX, string.Empty);
				previousState.OnExit();
			}

			// OnEnter runs last, so a state may start another transition from inside it, nesting a
			// RunState call.
			if (state is not null)
			{
				state.name = state.name + RUNNING_SUFFIX;
				state.OnEnter(args);
			}

			return state;
		}

		private bool TryGetState<T>(out T state) where T : GameState
		{
			bool isFound = TryGetState(typeof(T), out GameState result);
			state = isFound ? (T) result : default;
			return state != null;
		}

		private bool TryGetState(Type type, out GameState state)
		{
			// IsInstanceOfType also matches subclasses and implemented interfaces, so registration
			// order decides which instance wins when several match.
			state = _availableStates.FirstOrDefault(type.IsInstanceOfType);
			return state != null;
		}

		public void AddState<T>(T state) where T : GameState
		{
			// Skipped when a registered state is already an instance of the new state's runtime
			// type, so a second instance of one type is ignored.
			if (TryGetState(state.GetType(), out _) == false)
			{
				_availableStates.Add(state);
			}
		}

		public void RemoveState<T>(T state) where T : GameState
		{
			// Only the registered instance itself is removed; a different instance of the same type
			// leaves the registration untouched.
			if (TryGetState(state.GetType(), out GameState stateToRemove) == false || stateToRemove != state)
			{
				return;
			}

			// Clearing first lets the state get its OnExit before it leaves the registry.
			if (_currentState.Value == stateToRemove)
			{
				RunState(null);
			}

			_availableStates.Remove(stateToRemove);
		}

		/// <summary>
		/// Example: history A, B, C with C current; C and B are removed, leaving A, then
		/// RunState(B) appends B again, giving A, B.
		/// </summary>
		public void RestorePreviousState()
		{
			if (_statesHistory.Count < 2)
			{
				return;
			}

			_statesHistory.RemoveAt(_statesHistory.Count - 1);
			GameState previousState = _statesHistory[_statesHistory.Count - 1];
			_statesHistory.RemoveAt(_statesHistory.Count - 1);
			RunState(previousState);
		}

		public T Run<T>(T state, params object[] args) where T : GameState
		{
			if (_availableStates.Contains(state))
			{
				RunState(state, args);
			}
			else
			{
				Debug.LogError($"Cannot run {state} because it's not registered");
			}

			return state;
		}

		public void ChangeTimeScale(float timeScale, bool overridePause = false)
		{
			// Only positive requests are overridden, so 0 still pauses. Example: slow-mo 0.3 with
			// a request of 1 gives 0.3; adding a debug scale of 2 gives 2.
			if (_slowMoOverride != null && timeScale > 0)
			{
				timeScale = _slowMoOverride.Value;
			}

			if (_debugTimeScale != null && timeScale > 0)
			{
				timeScale = _debugTimeScale.Value;
			}

			if (Time.timeScale.EqualsTo(timeScale, 0.0000001F))
			{
				return;
			}

			GameState currentState = _currentState.Value;
			bool isPaused = currentState is States.IPauseState or States.DeadState or States.VictoryState;

			// Outside RunState, callers cannot change time while a pausing state is current unless
			// they pass overridePause.
			if (isPaused && overridePause == false)
			{
				return;
			}

			Time.timeScale = timeScale;
		}

		/// <summary>
		/// Clearing with null requests 1, which still becomes the slow-mo value if one is set;
		/// while paused nothing changes now and the stored value applies on the next RunState.
		/// </summary>
		public void SetDebugTimeScale(float? timeScale)
		{
			_debugTimeScale = timeScale;
			ChangeTimeScale(timeScale ?? 1.0f);
		}

		public void SetSlowMoOverride(float? timeScale)
		{
			_slowMoOverride = timeScale;
			ChangeTimeScale(timeScale ?? 1.0f);
		}

		public bool IsIn<T>()
		{
			return _currentState.Value is T;
		}

		public bool WasIn<T>()
		{
			// PreviousStateType is null when the previous state was null, and IsAssignableFrom
			// then returns false.
			return typeof(T).IsAssignableFrom(PreviousStateType);
		}
	}
}
