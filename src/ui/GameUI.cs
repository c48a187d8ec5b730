/*
 * Keeps an ordered list of open windows, with the last one as the current window, and keeps the
 * game state machine in step with windows that name a StateToRun. Opening a window may record the
 * state to return to, adds the window, tells the previous top window it is overlapped, and runs
 * the window's state. Closing removes the window, promotes the last remaining one, and, when the
 * current state belonged to windows, runs the state of the latest remaining state-driving window
 * or falls back to the recorded base state. Null entries are purged before each decision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StateMachine;
using StateMachine.States;
using UI.Base;
using UniRx;

namespace UI
{
    public class GameUI : IGameUI, IDisposable
    {
		[Zenject.Inject]
		private IGameStateMachine _gameStateMachine;

        private readonly ReactiveCollection<BaseWindow> _openedWindows = new ReactiveCollection<BaseWindow>();
        public IReadOnlyReactiveCollection<BaseWindow> OpenedWindows => _openedWindows;

        private readonly ReactiveProperty<BaseWindow> _currentWindow = new ReactiveProperty<BaseWindow>();
        public IReadOnlyReactiveProperty<BaseWindow> CurrentWindow => _currentWindow;
        
        // The gameplay state to fall back on once the last state-driving window is closed.
        private Type _baseStateType;

        public void OnWindowOpened(BaseWindow window)
        {
            RemoveDestroyedWindows();

            // Records the base state only when a state window opens over a state no open window
            // drives. For example, from gameplay state G, opening A with state S records G; then
            // opening B with state T over S keeps G, because A drives S.
            if (window.StateToRun != null && !IsStateDrivenByOpenedWindows(CurrentStateType))
                _baseStateType = CurrentStateType;

            _openedWindows.Add(window);

            var previousWindow = _currentWindow.Value;
            _currentWindow.Value = window;

            if (previousWindow != null)
                previousWindow.OnOverlapStarted();

            // Not run when the machine is already in that state or sits in an INonGameplayState.
            if (window.StateToRun != null && window.StateToRun != CurrentStateType && !_gameStateMachine.IsIn<INonGameplayState>())
                _gameStateMachine.Run(window.StateToRun);
        }

        public void OnWindowClosed(BaseWindow window)
        {
            var previousWindow = _currentWindow.Value;
            _openedWindows.Remove(window);
            // The closed window is removed before purging, so LastOrDefault below sees only live
            // windows.
            RemoveDestroyedWindows();

            var newWindow = _openedWindows.LastOrDefault();
            _currentWindow.Value = newWindow;

            // Only a window that actually became the top again is told its overlap ended.
            if (previousWindow != newWindow && newWindow != null)
                newWindow.OnOverlapEnded();

            var currentStateType = CurrentStateType;
            // Leaves states that no window owns untouched: closing a window with no state while in
            // plain gameplay returns here.
            if (currentStateType == null || (currentStateType != window.StateToRun && !IsStateDrivenByOpenedWindows(currentStateType)))
                return;

            // The most recently opened remaining window with a state wins, e.g. [A(S), B(no
            // state)] restores S; with none left, the base state is used.
            var restoredStateType = _openedWindows.LastOrDefault(w => w.StateToRun != null)?.StateToRun ?? _baseStateType;

            if (restoredStateType != null && restoredStateType != currentStateType)
                _gameStateMachine.Run(restoredStateType);
        }

        private Type CurrentStateType => _gameStateMachine.CurrentState.Value?.GetType();

        private bool IsStateDrivenByOpenedWindows(Type stateType)
        {
            return stateType != null && _openedWindows.Any(w => w.StateToRun == stateType);
        }

        private void RemoveDestroyedWindows()
        {
            // Walks backwards so RemoveAt does not shift unvisited entries.
            for (var i = _openedWindows.Count - 1; i >= 0; i--)
            {
                if (_openedWindows[i] == null)
                    _openedWindows.RemoveAt(i);
            }
        }

        public void Dispose()
        {
            _openedWindows?.Dispose();
            _currentWindow?.Dispose();
        }
    }
}
