/*
 * Plays a chain-movement sound from a chain segment. Any segment plays it when it collides with a
 * PPRHD_Player-layer object. Only the TopSegment also plays it from motion, and only on frames
 * where a random chance passes. On those frames the segment's speed sets a minimum interval
 * between sounds, and a sound plays only if the segment has moved or turned enough since the last
 * one.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using Zenject;

public class PPRHD_ChainSounds : MonoBehaviour {
    private string sound = "event:/SFX/Materials/ChainMove";
    private float positionThreshold = 0.05f;
    private float rotationThreshold = 5f;

    private float minInterval = 0.25f;
    private float maxInterval = 2f;
    private float lowAmplitude = 0.2f;
    private float highAmplitude = 3f;
    private float amplitudeSmoothing = 5f;

    [Header("Top Segment")]
    [SerializeField] private bool TopSegment;

    [Inject] private IGameSounds _sounds;

    private Vector3 _lastPosition;
    private Quaternion _lastRotation;

    private Vector3 _prevPosition;
    private Quaternion _prevRotation;

    private float _lastPlayTime;
    private float _smoothedAmplitude;

    private void Start() {
        _lastPosition = transform.position;
        _lastRotation = transform.rotation;

        _prevPosition = transform.position;
        _prevRotation = transform.rotation;
    }

    private void Update() {
        if (!TopSegment) {
            return;
        }

        // The prev values are updated only on frames that pass this check. Speed below is
        // therefore the displacement since the last passing frame, divided by a single frame's dt.
        if (!RandomUtil.GetChance(0.001f)) {
            return;
        }

        var dt = Time.deltaTime;
        if (dt <= 0f) {
            return;
        }

        var speed = (transform.position - _prevPosition).magnitude / dt;
        var angularSpeed = Quaternion.Angle(transform.rotation, _prevRotation) / dt;

        _prevPosition = transform.position;
        _prevRotation = transform.rotation;

        // Angular speed is divided by 30, so 30°/s counts the same as 1 unit/s.
        var rawAmplitude = speed + angularSpeed / 30f;

        _smoothedAmplitude = Mathf.Lerp(_smoothedAmplitude, rawAmplitude, dt * amplitudeSmoothing);

        var t = Mathf.InverseLerp(lowAmplitude, highAmplitude, _smoothedAmplitude);

        // An amplitude at or below 0.2 gives a 2 s interval, and at or above 3 gives 0.25 s. For
        // example, 1.6 gives t = 0.5 and 1.125 s.
        var interval = Mathf.Lerp(maxInterval, minInterval, t);

        if (Time.time - _lastPlayTime < interval) {
            return;
        }

        var dist = (transform.position - _lastPosition).magnitude;
        var angle = Quaternion.Angle(transform.rotation, _lastRotation);

        // Needs 0.05 units or 5° of change since the last sound, not since the last frame.
        var playSound = dist >= positionThreshold || angle >= rotationThreshold;

        if (playSound) {
            _sounds.PlayOneShot(sound, transform.position);

            _lastPlayTime = Time.time;
            _lastPosition = transform.position;
            _lastRotation = transform.rotation;
        }
    }

    private void OnCollisionEnter(Collision other) {
        if (other.gameObject.layer == LayerMask.NameToLayer("PPRHD_Player")) {
            _sounds.PlayOneShot(sound, transform.position);
        }
    }
}
