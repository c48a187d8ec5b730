/*
 * Picks the single usable object the player is looking at and exposes it as the reactive
 * CurrentUsable. Trigger callbacks keep a set of usables overlapping this collider, and Update
 * moves the collider one unit ahead of the camera each frame. Update then drops destroyed or
 * inactive entries, skips hidden or obstructed ones, and chooses the one closest to the camera
 * forward, under 90 degrees. A pencil sharpener, once selected, stays selected briefly while the
 * player keeps moving. UseApply closes an open reading screen first; otherwise it triggers the
 * current usable, either directly or after a hand animation.
 */
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using StateMachine;
using System.Collections.Generic;
using System.Text;
using UniRx;
using UnityEngine;
using Zenject;

public class PPRHD_UseCollider : Singleton<PPRHD_UseCollider>
{
    /// <summary>
    /// Usables at or beyond 90 degrees from the camera forward, beside or behind the view, are
    /// never selected.
    /// </summary>
    private const float MAX_ANGLE = 90;

    [Inject] private PPRHD_player_camera _playerCamera;
    [Inject] private IGameStateMachine _gameStateMachine;
    [Inject] private PPRHD_UI_Reading _readingScreen;
    [Inject] private PPRHD_player_locomotion_rb _player;

    [SerializeField] private LayerMask _obstacleMask;

    [SerializeField] private bool _debugLogs = true;
    private readonly StringBuilder _debugSb = new();
    /// <summary>
    /// Remembers the previous selection so that a log line is written only when the selection
    /// changes.
    /// </summary>
    private PPRHD_Usable _debugLastUsable;

    private readonly ReactiveCollection<PPRHD_Usable> _usables = new();

    private readonly ReactiveProperty<PPRHD_Usable> _currentUsable = new();

    /// <summary>
    /// Grace-period state used by HoldSharper to keep a sharpener selected for a short time after
    /// it leaves the best candidate.
    /// </summary>
    private PPRHD_PencilSharper _heldSharper;
    private float _sharperHoldUntil;
    private bool _isHoldingSharper;

    [SerializeField] private float _sharperHoldTime = 0.25f;
    [SerializeField] private float _sharperHoldMinSpeed = 1f;
    [SerializeField] private float _useHandReferenceDistance = 1.2f;
    [SerializeField] private float _useHandMinScale = 1f;
    [SerializeField] private float _useHandMaxScale = 1.5f;
    [SerializeField] private bool _useHandDistanceScale = false;

    public IReadOnlyReactiveProperty<PPRHD_Usable> CurrentUsable => _currentUsable;

    public bool IsHolding(PPRHD_PencilSharper sharper) => _isHoldingSharper && _heldSharper == sharper;

    private void OnTriggerStay(Collider other)
    {
        if (other.TryGetComponent<PPRHD_Usable>(out var usable) || other.TryGetComponentInParent<PPRHD_Usable>(out usable))
        {
            // Only usables that show a use button are added. One filtered out here can still be
            // added by a later OnTriggerStay once its flag turns true.
            if (usable.ShowUseButton)
                _usables.AddIfNotContains(usable);
            return;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.TryGetComponent<PPRHD_Usable>(out var usable) || other.TryGetComponentInParent<PPRHD_Usable>(out usable))
        {
            _usables.RemoveIfContains(usable);
            return;
        }
    }

    private void Update()
    {
        var camPosition = _playerCamera.transform.position;
        var camForward = _playerCamera.transform.forward;

        // Keeps the trigger volume one unit in front of the camera, so the candidate set follows
        // the view.
        transform.position = _playerCamera.transform.position + _playerCamera.transform.forward;

        var usable = (PPRHD_Usable)null;
        var minAngle = float.MaxValue;

        // Removal waits until after the loop, because the collection can't be changed while it is
        // being enumerated.
        var removeList = new List<PPRHD_Usable>();
        _isHoldingSharper = false;

        if (_debugLogs)
            _debugSb.Clear();

        foreach (var item in _usables)
        {
            var mb = item as MonoBehaviour;
            // Catches destroyed objects (Unity null) as well as inactive ones; both are removed
            // from the candidate set.
            if (mb == null || mb == null || !mb.gameObject.activeInHierarchy)
            {
                removeList.Add(item);
                continue;
            }

            if (!item.ShowUseButton)
            {
                if (_debugLogs)
                    _debugSb.Append($"\n  {mb.name}: hidden ShowUseButton false");
                continue;
            }

            var targetPos = mb.transform.position;
            var dir = targetPos - camPosition;

            // Obstructed candidates are skipped but stay in the set, so they can be chosen again
            // once the view clears.
            if (_playerCamera.HasObstaclesBetween(mb, _obstacleMask))
            {
                if (_debugLogs)
                    _debugSb.Append($"\n  {mb.name}: BLOCKED angle {Vector3.Angle(camForward, dir.normalized):F1} {DebugObstacleInfo(camPosition, mb)}");
                continue;
            }

            var angle = Vector3.Angle(camForward, dir.normalized);

            if (_debugLogs)
                _debugSb.Append($"\n  {mb.name}: ok angle {angle:F1} pos {targetPos:F2}");

            // Example: with candidates at 20 and 35 degrees, the 20-degree one is selected; a lone
            // candidate at 95 degrees leaves the selection null.
            if (angle < MAX_ANGLE && angle < minAngle)
            {
                minAngle = angle;
                usable = item;
            }
        }

        foreach (var item in removeList)
            _usables.RemoveIfContains(item);

        // Runs after the angle selection, so a recently held sharpener can replace a null result.
        usable = HoldSharper(usable);

        if (_debugLogs && _debugLastUsable != usable)
        {
            Debug.Log($"[UseCollider] f{Time.frameCount} {DebugName(_debugLastUsable)} -> {DebugName(usable)} cam {camPosition:F3} fwd {camForward:F3} candidates {_usables.Count}{_debugSb}");
            _debugLastUsable = usable;
        }

        _currentUsable.Value = usable;
    }

    private PPRHD_Usable HoldSharper(PPRHD_Usable currentUsable)
    {
        // A selected sharpener restarts the window each frame; with the 0.25 s default, it can be
        // held until 0.25 s after the last frame it was actually chosen.
        if (currentUsable is PPRHD_PencilSharper sharper)
        {
            _heldSharper = sharper;
            _sharperHoldUntil = Time.time + _sharperHoldTime;
            return currentUsable;
        }

        // The held sharpener fills an empty selection only while the window is open, the player is
        // moving, and the sharpener is active and can sharpen. Any non-null candidate always wins
        // over it.
        if (currentUsable == null && _heldSharper && Time.time < _sharperHoldUntil && IsPlayerMoving() && _heldSharper.gameObject.activeInHierarchy && _heldSharper.CanSharpen)
        {
            _isHoldingSharper = true;
            return _heldSharper;
        }

        // Any other outcome ends the hold, so a later empty selection can't bring back the old
        // sharpener.
        _heldSharper = null;
        return currentUsable;
    }

    private bool IsPlayerMoving()
    {
        // Ignores vertical velocity and compares squared lengths: with the default minimum of 1, a
        // horizontal speed of 0.8 gives 0.64 < 1 and does not count as moving.
        var velocity = _player.rb.linearVelocity;
        velocity.y = 0f;
        return velocity.sqrMagnitude >= _sharperHoldMinSpeed * _sharperHoldMinSpeed;
    }

    private static string DebugName(PPRHD_Usable usable)
    {
        return usable is MonoBehaviour mb && mb != null ? mb.name : "null";
    }

    private string DebugObstacleInfo(Vector3 from, MonoBehaviour target)
    {
        // Repeats the obstacle test as a raycast toward the target collider's bounds centre, or
        // toward its transform when it has no collider, to name the blocker. When the raycast hits
        // nothing, it reports "no hit on recheck".
        if (!target.TryGetComponent<Collider>(out var targetCollider))
            target.TryGetComponentInChildren(out targetCollider);

        var targetPoint = targetCollider ? targetCollider.bounds.center : target.transform.position;
        var dir = targetPoint - from;

        if (!Physics.Raycast(from, dir, out var hit, dir.magnitude, _obstacleMask))
            return "no hit on recheck";

        return $"by {hit.collider.name} layer {LayerMask.LayerToName(hit.collider.gameObject.layer)} hit dist {hit.distance:F3} of {dir.magnitude:F3} target col {(targetCollider ? targetCollider.name : "none")}";
    }

    public void UseApply()
    {
        // An open reading screen uses the press to close itself, so nothing else is used on that
        // press.
        if (_readingScreen.IsOpened)
        {
            _readingScreen.Close();
            return;
        }

        var usable = _currentUsable.Value;
        // The selection was set in the last Update, so it is checked again for being hidden,
        // destroyed or deactivated since then.
        if (usable == null || !usable.ShowUseButton) return;
        if (usable is MonoBehaviour mb && (mb == null || !mb.gameObject.activeInHierarchy)) return;

        // Use-type usables other than sharpeners and doors play the hands' Use animation and
        // dispatch from its callback. If PlayHandsOnEquipped returns false, the dispatch below
        // runs at once.
        var usesHandAnim = usable.UsableType == PPRHD_UsableType.Use && usable is not PPRHD_PencilSharper && usable is not PPRHD_Door;
        if (usesHandAnim && PPRHD_FPWeaponModel.PlayHandsOnEquipped("Use", () => UseLater(usable), _useHandDistanceScale ? () => UseHandScale(usable) : null))
            return;

        usable.OnUsePressed?.Dispatch();
    }

    /// <summary>
    /// Scale grows as the target gets closer: reference distance divided by the distance to the
    /// nearest collider point, then clamped. With defaults 1.2, 1 and 1.5, a distance of 0.6 gives
    /// 2, clamped to 1.5, and a distance of 2 gives 0.6, clamped to 1. The 0.05 floor avoids
    /// dividing by zero.
    /// </summary>
    private float UseHandScale(PPRHD_Usable usable)
    {
        if (usable is not MonoBehaviour mb || mb == null)
            return 1f;

        if (!mb.TryGetComponent<Collider>(out var targetCollider))
            mb.TryGetComponentInChildren(out targetCollider);

        var camPosition = _playerCamera.transform.position;
        var targetPoint = targetCollider ? targetCollider.bounds.ClosestPoint(camPosition) : mb.transform.position;
        var distance = Mathf.Max(Vector3.Distance(camPosition, targetPoint), 0.05f);
        return Mathf.Clamp(_useHandReferenceDistance / distance, _useHandMinScale, _useHandMaxScale);
    }

    private static void UseLater(PPRHD_Usable usable)
    {
        // Checks again because the object may have been destroyed or deactivated while the
        // animation played.
        if (usable is MonoBehaviour mb && (mb == null || !mb.gameObject.activeInHierarchy))
            return;

        usable.OnUsePressed?.Dispatch();
    }
}
