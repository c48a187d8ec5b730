/*
 * Moves a focus cursor between the NavigationTarget children of a window using gamepad direction
 * keys, and scrolls the enclosing ScrollRect so the focused item stays in view. Each frame, Update
 * reads one edge-triggered direction, picks the next target by screen geometry and focuses it.
 * FocusTarget records which transform to keep visible, and LateUpdate eases the scroll content
 * toward it. A change of input source re-runs UpdateTargetsList, which clears focus for
 * non-gamepad input and otherwise keeps or re-picks the current target. Nothing moves while the
 * game is in its play state or the loading screen is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controls;
using Extensions;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using State = StateMachine.States;

namespace UI.Navigation
{
    public class WindowNavigation : MonoBehaviour, IWindowNavigation
    {
        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public IReadOnlyReactiveProperty<NavigationTarget> CurrentTarget => _currentTarget;
        
        /// <summary>
        /// Re-queried on every enumeration. GetComponentsInChildren without an argument skips
        /// inactive objects, and targets whose IsEnabled is false are dropped.
        /// </summary>
        private IEnumerable<NavigationTarget> EnabledTargets =>
            GetComponentsInChildren<NavigationTarget>().Where(t => t.IsEnabled);

        [Inject] private ICursorUI _cursorUI;
        [Inject] private IInput _input;
        [Inject] private IGameInputMapper _gameInputMapper;
        [Inject] private StateMachine.IGameStateMachine _gameStateMachine;
        [Inject] private ILoadingScreen _loadingScreen;

        [SerializeField] private ReactiveProperty<NavigationTarget> _currentTarget = new();
        [SerializeField] private NavigationTarget[] _enabledNavigationTargets;
        private UI.Base.BaseWindow _window;
        private CompositeDisposable _disposables;
        private ScrollRect _scrollRect;

        /// <summary>
        /// Weight of the perpendicular gap in FindNextTargetInDirection scoring, for candidates
        /// that do not line up with the current target.
        /// </summary>
        private const float OffAxisPenalty = 3f;
        /// <summary>
        /// Four-corner buffer shared by GetWorldRect and GetTargetScrollRectDelta. Each call
        /// overwrites it, so values must be copied out before the next call.
        /// </summary>
        private Vector3[] _corners = new Vector3[4];
        /// <summary>
        /// FocusTarget sets _targetTransform and _scrollRectTransform together, and both are null
        /// when there is nothing to scroll to. When _layoutRectTransform is set, it is moved
        /// instead of the scroll content.
        /// </summary>
        private RectTransform _targetTransform;
        private RectTransform _scrollRectTransform;
        private RectTransform _layoutRectTransform;

        [Inject]
        private void Construct()
        {
            _window = this.GetComponentInParent<UI.Base.BaseWindow>();
        }

        private void OnEnable()
        {
            // A new set is made on each enable because OnDisable disposes the previous one, and a
            // disposed CompositeDisposable cannot be reused.
            _disposables = new();

            _input.InputSource
                .Subscribe(_ => UpdateTargetsList())
                .AddTo(_disposables);
        }
        private void OnDisable()
        {
            _disposables?.Dispose();
            _disposables = null;
        }

        public void UpdateTargetsList()
        {
            if (_input.InputSource.Value != GameInputSource.Gamepad)
            {
                FocusTarget(null);
                return;
            }

            // A current target that has been disabled or removed is replaced by the first enabled
            // one. A still-valid target is only shown on the cursor again.
            if (_currentTarget.Value == null || !EnabledTargets.Contains(_currentTarget.Value))
                FocusFirstEnabledTarget();
            else
                _cursorUI.FocusTarget(_currentTarget.Value);
        }

        public void FocusFirstTargetIn(Transform root)
        {
            // Ignored targets are skipped here. With non-gamepad input the target stays null, and
            // the fallback clears focus.
            var target = _input.InputSource.Value == GameInputSource.Gamepad
                ? EnabledTargets.FirstOrDefault(t => !t.IgnoreThisTarget && t.transform.IsChildOf(root))
                : null;
            
            if (target != null)
                FocusTarget(target);
            else
                UpdateTargetsList();
        }

        public void OnTargetAwaked(NavigationTarget target)
        {
            if (target.IsEnabled) UpdateTargetsList();
        }

        private bool IsBlocked => _gameStateMachine.CurrentState.Value is State.PlayState || _loadingScreen.IsOpened;
        
        private void Update()
        {
            if (IsBlocked)
                return;
            
            if (_input.IsGamepad)
                _cursorUI.UpdateInput();

            var direction = GetNavigationDirection();
            // With no direction pressed this frame, nothing else happens. The scroll sound plays
            // for any press, even when no new target is found below.
            if (direction.sqrMagnitude.Equals(0))
                return;
            
            Sfx.UI_Scroll.PlayOneShot();
            
            // The first press with no focus only focuses the first enabled target instead of
            // moving.
            if (_currentTarget.Value == null)
            {
                FocusFirstEnabledTarget();
                return;
            }

            var newTarget = FindNextTargetInDirection(EnabledTargets, direction);
            if (newTarget != null)
                FocusTarget(newTarget);
        }

        private void LateUpdate()
        {
            if (IsBlocked)
                return;

            var delta = GetTargetScrollRectDelta();
            // Deltas of one unit or less are ignored. Otherwise 20% of the remaining offset is
            // applied per frame, so an offset of 50 moves by 10, then 8, then 6.4, and so on.
            if (delta.sqrMagnitude > 1)
            {
                // Without a layout group, the scroll rect's first child is moved as its content.
                var child = _scrollRectTransform.GetChild(0).GetComponent<RectTransform>();
                RectTransform controlledTransform = _layoutRectTransform ? _layoutRectTransform : child;
                controlledTransform.anchoredPosition -= delta * 0.2f;
            }
        }

        private Vector2 GetTargetScrollRectDelta()
        {
            if (!_targetTransform || !_scrollRectTransform)
                return Vector2.zero;

            // World corners come in the order bottom-left, bottom-right, top-right, top-left. So a
            // and b are the bottom-left corners, and c and d the top-right corners, of the target
            // and the viewport.
            _targetTransform.GetWorldCorners(_corners);
            var a = _corners[0];
            var c = _corners[2];

            _scrollRectTransform.GetWorldCorners(_corners);
            var b = _corners[0];
            var d = _corners[2];

            var result = Vector2.zero;
            // Each axis records how far the target sticks out past a viewport edge. With the
            // target bottom at y = -30 and the viewport bottom at 0, result.y becomes 30 and the
            // flip below makes it -30. LateUpdate then subtracts -30 * 0.2, raising the content by
            // 6 and bringing the target up.
            if (a.x < b.x)
                result.x = a.x - b.x;
            if (a.y < b.y)
                result.y = b.y - a.y;

            if (c.x > d.x)
                result.x += c.x - d.x;
            if (c.y > d.y)
                result.y -= c.y - d.y;

            result.y *= -1f;
            return result;
        }


        private NavigationTarget FindNextTargetInDirection(
            IEnumerable<NavigationTarget> targets,
            Vector2 vecDirection)
        {
            NavigationTarget bestOverlap = null;
            float bestOverlapScore = float.MaxValue;
            NavigationTarget bestOffAxis = null;
            float bestOffAxisScore = float.MaxValue;

            var current = _currentTarget.Value;
            var currentGroup = current.Group;

            var direction = vecDirection.ToDirection();
            // A CustomNavigationDirections component on the current target overrides the geometric
            // search when it defines a target for this direction.
            if (current != null && current.TryGetComponent(out CustomNavigationDirections customs) &&
                customs.TryGetCustomTarget(direction, out var obj) && obj.TryGetComponent(out NavigationTarget custom))
                return custom;


            var currentRect = GetWorldRect(current.Transform);
            // Direction keys give axis-aligned unit vectors, so a non-zero x means left or right.
            bool isHorizontal = vecDirection.x != 0f;

            foreach (var target in targets)
            {
                if (target == current || target.IgnoreThisTarget)
                    continue;

                // Because the direction is a unit vector, the dot product below is the distance
                // between centres along the movement axis.
                var candidateRect = GetWorldRect(target.Transform);

                // Dot product shows how much candidate is in the direction we're moving
                var candidateDot = Vector2.Dot(
                    candidateRect.center - currentRect.center,
                    vecDirection
                );

                // Skip if candidate is behind us
                if (candidateDot <= 0f) continue;

                // Compute overlap as interval intersection on the perpendicular axis
                float overlap;
                if (isHorizontal)
                {
                    // Left/Right movement → measure vertical overlap
                    overlap = Mathf.Min(candidateRect.yMax, currentRect.yMax) -
                              Mathf.Max(candidateRect.yMin, currentRect.yMin);
                }
                else
                {
                    // Up/Down movement → measure horizontal overlap
                    overlap = Mathf.Min(candidateRect.xMax, currentRect.xMax) -
                              Mathf.Max(candidateRect.xMin, currentRect.xMin);
                }

                // Any candidate that overlaps on the perpendicular axis beats every
                // non-overlapping one. Among overlapping candidates, the nearest along the axis
                // wins.
                if (overlap > 0f)
                {
                    // Prefer the closest candidate that has actual overlap
                    if (candidateDot < bestOverlapScore)
                    {
                        bestOverlapScore = candidateDot;
                        bestOverlap = target;
                    }
                }
                else
                {
                    // No overlap → prefer smaller gap AND smaller absolute perpendicular distance
                    float score = candidateDot - overlap * OffAxisPenalty;
                    // Overlap is zero or negative here, so the score is the axial distance plus
                    // three times the gap. A candidate 100 away with a gap of 20 scores 160, and
                    // loses to one 140 away with no gap, which scores 140.
                    if (score < bestOffAxisScore)
                    {
                        bestOffAxisScore = score;
                        bestOffAxis = target;
                    }
                }
            }

            var result = bestOverlap != null ? bestOverlap : bestOffAxis;
            // Moving into a different non-null group lands on that group's first enabled target
            // rather than the geometrically nearest one.
            if (result != null && result.Group != currentGroup && result.Group != null)
                result = result.Group.FirstEnabledTarget; // force selection of the first target in the group when moving across group boundaries

            return result;
        }

        private Vector2 GetNavigationDirection()
        {
            // Navigation is suppressed while input mapping is active or has just stopped.
            if (_gameInputMapper.IsMappingOrJustStopped)
                return Vector2.zero;
            
            if (!_input.IsGamepad)
                return Vector2.zero;
            
            var horLocked = _cursorUI.IsLockedHorizontally;
            var verLocked = _cursorUI.IsLockedVertically;
            // Only one direction is returned per frame, checked in the order left, right, up,
            // down. An axis locked by the cursor is ignored.
            if (!horLocked && _input.GetKeyDown(GameKey.Left))
                return Vector2.left;
            if (!horLocked && _input.GetKeyDown(GameKey.Right))
                return Vector2.right;
            if (!verLocked && _input.GetKeyDown(GameKey.Up))
                return Vector2.up;
            if (!verLocked && _input.GetKeyDown(GameKey.Down))
                return Vector2.down;
            return Vector2.zero;
        }

        private void FocusFirstEnabledTarget()
        {
            FocusTarget(EnabledTargets.FirstOrDefault());
        }

        private Rect GetWorldRect(RectTransform rectTransform)
        {
            rectTransform.GetWorldCorners(_corners);
            // World-space rect built from the bottom-left corner and the diagonal to the top-right
            // corner.
            return new Rect(_corners[0], _corners[2] - _corners[0]);
        }

        private void FocusTarget(NavigationTarget target)
        {
            _currentTarget.Value = target;
            _cursorUI.FocusTarget(target);
            // Layout tracking is recomputed on every focus change. Focusing null also clears the
            // scroll tracking in the else branch.
            _layoutRectTransform = null;
            
            if (target != null && target.TryGetComponentInParent(out ScrollRect scrollRect))
            {
                var current = target.transform;
                _layoutRectTransform = target.TryGetComponentInParent(out LayoutGroup layoutGroup) ? layoutGroup.GetComponent<RectTransform>() : null;
                // Walks up until the parent holds a LayoutGroup, so current becomes the layout's
                // direct child that contains the target. Reaching the ScrollRect first means no
                // layout sits between them, and scrolling is not tracked.
                while (current.parent != null && !current.parent.TryGetComponent(out LayoutGroup _))
                {
                    current = current.parent;
                    if (current.gameObject == scrollRect.gameObject)
                    {
                        _targetTransform = null;
                        _scrollRectTransform = null;
                        return;
                    }
                }
                _targetTransform = current.GetComponent<RectTransform>();
                _scrollRectTransform = scrollRect.GetComponent<RectTransform>();
                GetTargetScrollRectDelta();
            }
            else
            {
                _targetTransform = null;
                _scrollRectTransform = null;
            }
        }
    }
}
