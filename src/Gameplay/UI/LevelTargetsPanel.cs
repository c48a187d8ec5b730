/*
 * Keeps on-screen markers, map markers and text hints in step with the level's current targets,
 * and puts timed markers on any object. Each change in the target count reruns
 * HandleCurrentMarkers. That method starts TryHideHint to animate out stale hints, removes stale
 * markers and map markers, then creates the missing ones for available targets. Hidden markers and
 * hints go into pool lists and are reused before a prefab is copied. LateUpdate drives the
 * per-frame update of both kinds of marker, and ShowTargets/HideTargets fade the containers in and
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Gameplay.UI
{
    public class LevelTargetsPanel : BaseBehaviour, ILevelTargetsPanel, Installers.Base.IBindable
    {
        [Inject] private LevelStates _levelStates;
        [Inject] private PPRHD_player_camera _playerCamera;
        [Inject] private IMapManager _mapManager;
        [Inject] private IPlayer _player;

        [SerializeField] private GameObject _markersContainer;
        [SerializeField] private GameObject _hintsContainer;
        [SerializeField] private CanvasGroup _statsContainer;
        [SerializeField] private GameObject[] _disableInSurvival;
        [SerializeField] private bool _showTargetMarkers = false;
        [SerializeField] private float _disappearDuration = 2f;

        /// <summary>
        /// Template children found and deactivated in Construct; new markers and hints are copies
        /// of them when the pool yields nothing.
        /// </summary>
        private LevelTargetMarker _markerPrefab;
        private LevelTargetHint _hintPrefab;
        private CanvasGroup _markersCanvas;
        private RectTransform _hintsContainerRect;

        /// <summary>
        /// _markers are the level-target markers shown now, _mapTargets are the targets that
        /// already have a map marker, so none is added twice, and _markersPool holds hidden markers
        /// that level targets and temporary markers share.
        /// </summary>
        private readonly List<LevelTargetMarker> _markers = new();
        private readonly List<LevelStateTarget> _mapTargets = new();
        private readonly List<LevelTargetMarker> _markersPool = new();

        private readonly List<TemporaryMarker> _temporaryMarkers = new();
        private readonly List<LevelTargetHint> _hints = new();
        private readonly List<LevelTargetHint> _hintsPool = new();

        private IReadOnlyReactiveCollection<LevelStateTarget> Targets => _levelStates.StateTargets;

        /// <summary>
        /// Hides markers at once before subscribing, so the panel starts empty.
        /// ObserveCountChanged(true) fires once at once with the current count, so targets that
        /// already exist get markers straight away. Only count changes trigger a rebuild; a change
        /// that keeps the count the same does not rerun HandleCurrentMarkers here.
        /// </summary>
        protected override void Construct()
        {
            _markersCanvas = _markersContainer.GetComponent<CanvasGroup>();
            _markerPrefab = GetComponentInChildren<LevelTargetMarker>().Deactivate();
            _hintPrefab = GetComponentInChildren<LevelTargetHint>().Deactivate();
            _hintsContainerRect = _hintsContainer.transform as RectTransform;

            HideTargets(ILevelTargetsPanel.HideType.Immediately);
            Targets
                .ObserveCountChanged(true)
                .Subscribe(_ => HandleCurrentMarkers())
                .AddTo(this);
            _statsContainer.alpha = 0f;

            // Отключаем показ меток при открытой карте
            _mapManager.IsMapOpened
                .Subscribe(isOpened => _markersContainer.SetActive(!isOpened))
                .AddTo(this);

            // В режиме выживания отключаем лишние панели
            if (Survival.SurvivalMode.Instance != null && Survival.SurvivalMode.Instance.IsEnabled && _disableInSurvival != null)
            {
                // Null entries in the inspector array are skipped.
                foreach (var obj in _disableInSurvival)
                {
                    if (obj != null)
                        obj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Level markers only refresh themselves. Temporary markers also update their own target
        /// against the player, because those targets live outside the level's target list.
        /// </summary>
        private void LateUpdate()
        {
            foreach (var marker in _markers)
            {
                marker.OnLateUpdate();
            }

            // Walks backwards because RemoveTemporaryMarker takes entries out of this list. A
            // destroyed object compares equal to null in Unity, so its marker is dropped.
            for (int i = _temporaryMarkers.Count - 1; i >= 0; i--)
            {
                var temp = _temporaryMarkers[i];
                if (temp.Target.Object == null)
                {
                    RemoveTemporaryMarker(temp);
                    continue;
                }

                temp.Target.Update(_player);
                temp.Marker.OnLateUpdate();
            }
        }

        /// <summary>
        /// TryHideHint returns at its first await, so stale hints after the first leave _hints only
        /// as earlier animations end. This does not disturb the additions below, which only look at
        /// available current targets, and those never own a stale hint.
        /// </summary>
        private void HandleCurrentMarkers()
        {
            TryHideHint();
            // Backwards loops let entries be removed at index i without skipping the next one.
            for (int i = _markers.Count - 1; i >= 0; i--)
            {
                var marker = _markers[i];
                if (!Targets.Contains(marker.Target) || !marker.Target.IsAvailable)
                {
                    marker.Hide().RemoveFrom(_markers).AddTo(_markersPool);
                }
            }

            for (int i = _mapTargets.Count - 1; i >= 0; i--)
            {
                var mapTarget = _mapTargets[i];
                if (!Targets.Contains(mapTarget) || !mapTarget.IsAvailable)
                {
                    _mapManager.RemoveMapMarker(mapTarget.Object);
                    _mapTargets.RemoveAt(i);
                }
            }

            foreach (var target in Targets.Where(t => t.IsAvailable))
            {
                // Only targets with an object and no sub-targets get map and screen markers; a
                // hint can come from any available target.
                if (target.Object != null && !target.HasSubTargets)
                {
                    if (!_mapTargets.Contains(target))
                    {
                        _mapManager.AddMapMarker(target.Object, Vector3.zero, MapManager.MarkerType.Target);
                        _mapTargets.Add(target);
                    }

                    // _showTargetMarkers is false by default, so screen markers for level targets
                    // stay off unless they are enabled in the inspector.
                    if (_showTargetMarkers && _markers.All(m => m.Target != target))
                    {
                        // Reuses a pooled marker if PeekLast returns one, otherwise copies the
                        // template.
                        var marker = _markersPool.PeekLast() ?? _markerPrefab.Copy();
                        marker.Setup(target, _playerCamera);
                        marker.AddTo(_markers);
                    }
                }

                if (!target.Hint.IsNullOrEmpty() && _hints.All(h => h.Target != target))
                {
                    var hint = _hintsPool.PeekLast() ?? _hintPrefab.Copy();
                    // Activate is needed because the template and pooled hints are inactive.
                    hint.Activate().Setup(target).AddTo(_hints);
                    // Forces the layout to update now, so the new hint is placed in this frame and
                    // not on the next layout pass.
                    RebuildHintsLayout();
                }
            }
        }

        private void RebuildHintsLayout()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_hintsContainerRect);
        }

        /// <summary>
        /// This is async void, so nothing awaits it; exceptions are logged here, or they would be
        /// lost. Several runs can overlap, because each HandleCurrentMarkers starts one. A hint
        /// leaves _hints before its closing animation and enters the pool only after it, so it
        /// cannot be reused while it is still animating.
        /// </summary>
        private async void TryHideHint()
        {
            try
            {
                for (int i = 0; i < _hints.Count; i++)
                {
                    var hint = _hints[i];
                    if (!Targets.Contains(hint.Target) || !hint.Target.IsAvailable)
                    {
                        await hint.RemoveFrom(_hints).PlayCompleteAnimation();
                        hint.Deactivate().AddTo(_hintsPool);
                        RebuildHintsLayout();
                        // The removed hint shifted the next one into index i, so i is checked
                        // again.
                        i--;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ShowTargets()
        {
            PPRHD_Music.Instance.PlaySound("event:/SFX/UI/MarkerAppear");
            // Killing the fades stops HideTargets' OnComplete from deactivating the container
            // after it has been shown.
            _markersCanvas.DOKill();
            _markersCanvas.alpha = 1f;
            _statsContainer.DOKill();
            _statsContainer.alpha = 1f;

            // Turning the container off first when it is already on makes SetActive(true) run
            // OnEnable again on its children.
            if (_markersContainer.activeSelf)
                _markersContainer.SetActive(false);

            _markersContainer.SetActive(true);
        }

        /// <summary>
        /// Показывает метку на произвольном игровом объекте на заданное время, с заданной иконкой.
        /// При повторном вызове с тем же объектом таймер сбрасывается.
        /// </summary>
        public void ShowTemporaryMarker(GameObject target, float duration,
            LevelStateTarget.Type icon = LevelStateTarget.Type.Other)
        {
            // Makes the marker container visible but leaves the stats container as it is.
            if (target == null) return;

            _markersCanvas.DOKill();
            _markersCanvas.alpha = 1f;
            _markersContainer.SetActive(true);

            // A repeat call for the same object only restarts the timer; the icon from the first
            // call stays.
            var existing = _temporaryMarkers.FirstOrDefault(t => t.Target.Object == target);
            if (existing != null)
            {
                RestartTemporaryTimer(existing, duration);
                return;
            }

            // This target is not in Targets, so HandleCurrentMarkers never touches it; LateUpdate
            // updates it instead.
            var levelTarget = new LevelStateTarget(-1, target, isSubTarget: false, isDynamicallyCreated: true);
            levelTarget.Enable();

            // The marker is not added to _markers, so LateUpdate's first loop skips it and only
            // the temporary loop drives it.
            var marker = (_markersPool.PeekLast() ?? _markerPrefab.Copy())
                .Setup(levelTarget, _playerCamera, icon);

            var temp = new TemporaryMarker
            {
                Marker = marker,
                Target = levelTarget
            };
            // Passing float.PositiveInfinity as duration keeps the marker until
            // HideTemporaryMarker is called or the object is destroyed.
            RestartTemporaryTimer(temp, duration);
            _temporaryMarkers.Add(temp);
        }

        /// <summary>
        /// Удаляет временную метку с указанного объекта, если она была установлена.
        /// </summary>
        public void HideTemporaryMarker(GameObject target)
        {
            var temp = _temporaryMarkers.FirstOrDefault(t => t.Target.Object == target);
            if (temp != null)
                RemoveTemporaryMarker(temp);
        }

        /// <summary>
        /// Disposes any running timer first, so an earlier duration cannot remove the marker after
        /// a restart. AddTo(this) ends the timer when this component is destroyed.
        /// </summary>
        private void RestartTemporaryTimer(TemporaryMarker temp, float duration)
        {
            temp.Timer?.Dispose();
            temp.Timer = null;

            if (float.IsPositiveInfinity(duration))
                return;

            temp.Timer = Observable
                .Timer(TimeSpan.FromSeconds(duration))
                .Subscribe(_ => RemoveTemporaryMarker(temp))
                .AddTo(this);
        }

        /// <summary>
        /// Can be reached from the timer, HideTemporaryMarker and the destroyed-object check in
        /// LateUpdate. The Remove guard makes a second call do nothing after the timer is disposed.
        /// </summary>
        private void RemoveTemporaryMarker(TemporaryMarker temp)
        {
            temp.Timer?.Dispose();
            if (!_temporaryMarkers.Remove(temp))
                return;

            temp.Target.Disable(changeAvailability: true);
            // The hidden marker goes into the shared pool and may come back as a level-target
            // marker.
            temp.Marker.Hide().AddTo(_markersPool);
        }

        /// <summary>
        /// Immediately only deactivates the container and leaves the alpha values unchanged; the
        /// show methods set alpha back to 1 anyway. FadeQuick fades over 0.1 seconds, and Fade over
        /// _disappearDuration (2 seconds by default).
        /// </summary>
        public void HideTargets(ILevelTargetsPanel.HideType hideType = ILevelTargetsPanel.HideType.Fade)
        {
            _markersCanvas.DOKill();
            _statsContainer.DOKill();
            if (hideType == ILevelTargetsPanel.HideType.Immediately)
            {
                _markersContainer.SetActive(false);
                return;
            }

            var duration = hideType == ILevelTargetsPanel.HideType.FadeQuick ? 0.1f : _disappearDuration;
            _markersCanvas
                .DOFade(0f, duration)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    _markersContainer.SetActive(false);
                });

            // Only the markers container is deactivated when this fade ends; the stats container
            // stays active at alpha 0.
            _statsContainer
                .DOFade(0f, duration)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    _markersContainer.SetActive(false);
                });
        }

        /// <summary>
        /// Timer is null while the marker has no time limit.
        /// </summary>
        private class TemporaryMarker
        {
            public LevelTargetMarker Marker;
            public LevelStateTarget Target;
            public IDisposable Timer;
        }
    }
}
