/*
 * Drives weapon camera recoil. OnFire picks a random kick and starts a manually ticked DOTween
 * that animates _currentRecoil from zero up to that kick. The owner calls UpdateRecoil each frame
 * and applies CameraDeltaRotation, the change since the last tick, so the deltas add up to the
 * whole kick.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class RecoilController : MonoBehaviour {
    private const float MULTIPLE_RECOILS_K = 0.3f;

    public event Action Fired;

    public Vector2 CameraDeltaRotation { get; private set; }

    private Vector2 _currentRecoil;
    private Vector2 _targetRecoil;

    private Tween _recoilTween;

    public void OnFire(WeaponRecoilConfig weaponConfig, float scale = 1f) {
        Fired?.Invoke();

        if (weaponConfig == null) {
            return;
        }

        var recoil = new Vector2(weaponConfig.VerticalRange.RandomValue,
                                 weaponConfig.HorizontalRange.RandomValue) * scale;

        // If the previous kick is still unplayed and the new one points the same way, 30% of the
        // remainder is added. Example: target (2,0), current (1,0) and new (1,0) give (1.3,0).
        if (_targetRecoil.sqrMagnitude > 0) {
            var diff = _targetRecoil - _currentRecoil;
            var dot = Vector2.Dot(diff, recoil);

            if (dot > 0) {
                recoil += diff * MULTIPLE_RECOILS_K;
            }
        }

        // Restarts from zero, so the rest of the old kick is dropped except for what was carried
        // over.
        _currentRecoil = Vector2.zero;
        _targetRecoil = recoil;

        _recoilTween?.Kill();

        _recoilTween = DOTween.To(() => _currentRecoil, v => _currentRecoil = v, recoil, weaponConfig.Duration)
                              .SetEase(weaponConfig.Ease)
                              .SetUpdate(UpdateType.Manual);
    }

    public void UpdateRecoil() {
        if (_recoilTween == null || !_recoilTween.IsActive() || !_recoilTween.IsPlaying()) {
            if (_currentRecoil.sqrMagnitude > 0) {
                _currentRecoil = Vector2.zero;
            }

            if (_targetRecoil.sqrMagnitude > 0) {
                _targetRecoil = Vector2.zero;
            }

            if (CameraDeltaRotation.sqrMagnitude > 0) {
                CameraDeltaRotation = Vector2.zero;
            }

            return;
        }

        var current = _currentRecoil;
        // Ticked only here, because of UpdateType.Manual.
        _recoilTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);

        CameraDeltaRotation = _currentRecoil - current;
    }

    /// <summary>
    /// Kills the tween and zeroes all state, so the next UpdateRecoil reports no delta.
    /// </summary>
    public void Stop() {
        _recoilTween?.Kill();
        _recoilTween = null;
        _currentRecoil = Vector2.zero;
        _targetRecoil = Vector2.zero;
        CameraDeltaRotation = Vector2.zero;
    }
}
