/*
 * Drives a level through numbered states, each owning the LevelStateTargets whose StateId matches
 * it. A switch disposes the previous subscriptions, disables and clears the active targets, waits
 * for end of frame, and then fills StateTargets with the new state's targets and sub-targets that
 * pass UpdateAvailability. Update advances on its own once the state's targets are done, and ticks
 * each active target with the player. Save and Load round-trip the current index and per-target
 * data keyed by Guid, recreating runtime-added targets through level progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Extensions;
using Options;
using Saves;
using UniRx;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

namespace Gameplay
{
    public class LevelStates : MonoBehaviour, ILevelStates
    {
        [Inject] private IPlayer _player;
        [Inject] private ILevelProgress _levelProgress;
        [Inject] private DevOptions _devOptions;
        /// <summary>
        /// Starts at -1 so the first RunState, even for state 0, is never skipped by the same-state
        /// check.
        /// </summary>
        ReactiveProperty<int> _currentState = new(-1);

        /// <summary>
        /// All targets of every state, including ones added at runtime; state switches filter this
        /// list by StateId and Save persists it.
        /// </summary>
        [SerializeField] private List<LevelStateTarget> _targets;
        /// <summary>
        /// Only the current state's targets that passed availability when added; rebuilt on every
        /// switch.
        /// </summary>
        [SerializeField] ReactiveCollection<LevelStateTarget> _stateTargets = new();

        /// <summary>
        /// Holds the current state's sub-target subscriptions and doubles as a generation token for
        /// pending switches.
        /// </summary>
        CompositeDisposable _disposables = new();
        public static ILevelStates Instance { get; private set; }

        public IReadOnlyReactiveProperty<int> CurrentStateIndex => _currentState;
        
        /// <summary>
        /// Highest StateId, not a count: ids 0, 1 and 2 give 2; an empty list gives 0.
        /// </summary>
        public int TotalStates => !_targets.Any()
            ? 0
            : _targets.Select(t => t.StateId).Max();
        public IReadOnlyReactiveCollection<LevelStateTarget> StateTargets => _stateTargets;

        [Inject]
        private void Construct()
        {
            Instance = this;
            foreach (var target in _targets)
            {
                target.Enable();
            }
        }

        private void OnValidate()
        {
            foreach (var stateTarget in _targets)
            {
                var isDirty = stateTarget.OnValidate();
                if (isDirty)
                {
                    this.TrySetDirty();
                }
            }
        }

        private void Update()
        {
            // Needs at least one active target, with every non-dynamic one unavailable and
            // allowing auto switch; All is true on an empty sequence, so a state holding only
            // dynamic targets also advances.
            if (_stateTargets.Count > 0 && _stateTargets
                    .Where(t => !t.IsDynamicallyCreated)
                    .All(t => !t.IsAvailable && t.AllowAutoSwitchToNextState))
            {
                // The synchronous part of the switch clears StateTargets before returning, so the
                // loop below ticks nothing this frame.
                RunNextState();
            }

            foreach (var stateTarget in _stateTargets)
            {
                stateTarget.Update(_player);
            }
        }

        public void RunPreviousState()
        {
            // Indices are not clamped; a state with no matching targets leaves StateTargets empty.
            RunState(_currentState.Value - 1);
        }

        public void RunNextState()
        {
            RunState(_currentState.Value + 1);
        }

        [Serializable]
        public class Saved
        {
            public int CurrentStateIndex;
            public List<LevelStateTarget.Saved> Targets = new();
        }

        public void ShowOrCreateMarker(GameObject gameObject)
        {
            // An object already tracked is re-enabled rather than duplicated, but only within the
            // current state.
            var existingTarget = _stateTargets.FirstOrDefault(t => t.Object == gameObject);
            if (existingTarget != null)
            {
                if (existingTarget.StateId != _currentState.Value)
                {
                    Debug.LogError("Cannot show marker for target from other state");
                    return;
                }

                existingTarget.Enable();
                return;
            }

            // Load recreates unknown targets only through the level progress lookup, which yields
            // IdentifiedObject, so objects without it are refused.
            if (!gameObject.TryGetComponent<IdentifiedObject>(out var identifiedObject))
            {
                Debug.LogError("Marker for target without ToBeSaved or IdentifiedObject components WILL NOT BE SAVED");
                return;
            }

            // Added to StateTargets whatever UpdateAvailability returns, unlike TryAddTarget.
            var newTarget = new LevelStateTarget(_currentState.Value, gameObject, false, true);
            newTarget.UpdateAvailability();
            _stateTargets.Add(newTarget);
            // Also kept in _targets so Save persists it and a later return to this state finds it.
            _targets.Add(newTarget);
        }

        public void HideMarker(GameObject gameObject)
        {
            _stateTargets.FirstOrDefault(t => t.Object == gameObject)?.Disable(true);
        }

        public Saved Save()
        {
            // Targets without a Guid are dropped; dynamically created ones are kept only while
            // still available.
            return new Saved()
            {
                CurrentStateIndex = _currentState.Value,
                Targets = _targets
                    .Where(t => !t.Guid.IsNullOrEmpty() && (!t.IsDynamicallyCreated || t.IsAvailable))
                    .Select(t => t.Save())
                    .ToList()
            };
        }

        public void Load(Saved saved)
        {
            if (saved == null)
            {
                // Without a save, start at state 0, or at the dev-options state when
                // StartFromState is set.
                RunState(_devOptions.StartFromState ? _devOptions.LevelStateToRun : 0);
                return;
            }

            foreach (var savedTarget in saved.Targets)
            {
                // Unmatched Guids are recreated from the object level progress resolves, or
                // skipped when it resolves none.
                var target = _targets.Find(t => t.Guid == savedTarget.Guid);
                if (target == null)
                {
                    if (!_levelProgress.TryGetObject(savedTarget.Guid, out var identifiedObject))
                    {
                        continue;
                    }

                    target = new LevelStateTarget(savedTarget.StateId, identifiedObject.gameObject, false, true);
                    _targets.Add(target);
                }

                target.Load(savedTarget);
            }

            RunState(saved.CurrentStateIndex);
        }

        public void RunState(int state)
        {
            SwitchStateInternal(state).Forget();
        }

        private async UniTask SwitchStateInternal(int state)
        {
            if (_currentState.Value == state)
            {
                return;
            }

            _disposables?.Dispose();
            _disposables = new();
            // A switch started during the await replaces _disposables, so this local copy no
            // longer matches and this call stops.
            var disposables = _disposables;
            _currentState.Value = state;

            foreach (var markerInfo in _stateTargets)
            {
                markerInfo.Disable(false);
            }

            _stateTargets.Clear();

            // Example: RunState(2) then RunState(3) in one frame; both wait, the first finds a
            // different _disposables and returns, so only state 3 fills StateTargets.
            await UniTask.WaitForEndOfFrame(this);
            if (disposables != _disposables)
            {
                return;
            }

            foreach (var target in _targets.Where(o => o.StateId == state))
            {
                TryAddTarget(target);
                // Keeps StateTargets in step with sub-target additions and removals until the next
                // switch disposes these subscriptions.
                SubscribeSubTargets(target.SubTargets);
            }
        }

        private void SubscribeSubTargets(IReadOnlyReactiveCollection<LevelStateTarget> subTargets)
        {
            subTargets.SubscribeOnAdd(TryAddTarget).AddTo(_disposables);
            subTargets.SubscribeOnRemove(TryRemoveTarget).AddTo(_disposables);
            foreach (var subTarget in subTargets)
            {
                TryAddTarget(subTarget);
            }
        }

        private void TryRemoveTarget(LevelStateTarget target)
        {
            _stateTargets.Remove(target);
        }

        private void TryAddTarget(LevelStateTarget target)
        {
            // Targets whose UpdateAvailability returns false are ignored.
            var success = target.UpdateAvailability();
            if (success)
            {
                _stateTargets.Add(target);
            }
        }
    }
}
