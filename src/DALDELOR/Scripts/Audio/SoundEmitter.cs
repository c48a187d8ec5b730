/*
 * Plays one FMOD Studio event from this GameObject, started by Start, OnEnable or a trigger entry
 * and stopped by disabling or a trigger exit, or through Play and Stop. Play only records a
 * pending request; StartInstance runs at once when playback is allowed, otherwise Update starts it
 * later. Looping events set _active, which lets Update's watchdog restart them if they stop.
 * One-shots are released right after starting. While enabled, the emitter listens to
 * GameSounds.AllStopped.
 */
using System;
using UnityEngine;

namespace DALDELOR.Scripts.Audio
{
    public class SoundEmitter : MonoBehaviour
    {
        /// <summary>
        /// Start and Enable both play from Start; Enable also plays again on each later OnEnable.
        /// </summary>
        public enum PlayTrigger { None, Start, Enable, TriggerEnter }
        public enum StopTrigger { None, Disable, TriggerExit }
        [Serializable] public struct Param { public string Name; public float Value; }

        [FMODUnity.EventRef, SerializeField] private string eventPath = "";
        [SerializeField] private PlayTrigger playOn = PlayTrigger.Start;
        [SerializeField] private StopTrigger stopOn;
        /// <summary>
        /// Once set, _hasTriggered is never cleared, so with triggerOnce even Play after Stop does
        /// nothing.
        /// </summary>
        [SerializeField] private bool triggerOnce;
        [SerializeField] private bool allowFadeout = true;
        [SerializeField] private bool restartIfKilled = true;
        /// <summary>
        /// An empty tag lets any collider through MatchesTag.
        /// </summary>
        [SerializeField] private string collisionTag = "";
        [SerializeField] private Param[] parameters = Array.Empty<Param>();

        /// <summary>
        /// For one-shots the handle is cleared right after starting, so this is normally invalid.
        /// </summary>
        public FMOD.Studio.EventInstance EventInstance => _instance;
        public string EventPath => eventPath;

        [SerializeField, Header("Attenuation")] private bool overrideAttenuation;
        [SerializeField] private float minDistance = 1f;
        [SerializeField] private float maxDistance = 30f;

        private FMOD.Studio.EventInstance _instance;
        /// <summary>
        /// Read from the first description found and never refreshed afterwards.
        /// </summary>
        private bool _isOneshot, _is3D, _descriptionLoaded;
        /// <summary>
        /// _started blocks OnEnable from playing before Start, since Unity runs the first OnEnable
        /// before Start. _pending means a requested start has not run yet, and _active means a
        /// looping instance is being watched.
        /// </summary>
        private bool _hasTriggered, _started, _pending, _active;
        private float _nextWatchdogTime;

        /// <summary>
        /// False until the FMOD runtime is initialized; with no GameSounds instance, playback
        /// counts as allowed.
        /// </summary>
        private static bool IsPlayingAllowed =>
            FMODUnity.RuntimeManager.IsInitialized && (GameSounds.Instance?.IsPlayingAllowed ?? true);
        private const float WATCHDOG_INTERVAL = 0.5f;

        private void Start()
        {
            _started = true;
            if (playOn is PlayTrigger.Start or PlayTrigger.Enable) Play();
        }

        private void OnEnable()
        {
            // The subscription happens only if GameSounds exists at enable time, and it is undone
            // in OnDisable.
            if (GameSounds.Instance != null) GameSounds.Instance.AllStopped += OnAllStopped;
            if (_started && playOn == PlayTrigger.Enable) Play();
        }

        private void OnDisable()
        {
            if (GameSounds.Instance != null) GameSounds.Instance.AllStopped -= OnAllStopped;
            if (stopOn == StopTrigger.Disable) Stop();
        }

        /// <summary>
        /// Looping events may fade out. For one-shots the handle was usually cleared already, so
        /// this normally does nothing.
        /// </summary>
        private void OnDestroy() => StopInstance(!_isOneshot);

        private void OnTriggerEnter(Collider other)
        {
            if (playOn == PlayTrigger.TriggerEnter && MatchesTag(other)) Play();
        }

        private void OnTriggerExit(Collider other)
        {
            if (stopOn == StopTrigger.TriggerExit && MatchesTag(other)) Stop();
        }

        // Watchdogs dying FMOD instances and starts events queued while suspended.
        private void Update()
        {
            // Nothing to do unless a start is queued or a looping instance is watched with
            // restartIfKilled.
            if (!_pending && !(_active && restartIfKilled)) return;
            if (!IsPlayingAllowed) return;
            if (_pending) { StartInstance(); return; }
            // Unscaled time keeps the watchdog working at timeScale 0. A start at t=10 is first
            // checked at t=10.5.
            if (Time.unscaledTime < _nextWatchdogTime) return;
            _nextWatchdogTime = Time.unscaledTime + WATCHDOG_INTERVAL;
            if (!IsPlaying()) StartInstance();
        }

        // --- Public API ---

        public void Play()
        {
            if (string.IsNullOrEmpty(eventPath) || (triggerOnce && _hasTriggered)) return;
            _hasTriggered = true;
            // Stays set while the emitter is disabled or playback is blocked, so Update starts it
            // later.
            _pending = true;
            if (isActiveAndEnabled && IsPlayingAllowed) StartInstance();
        }

        public void Stop()
        {
            _pending = false;
            _active = false;
            StopInstance(true);
        }

        public bool IsPlaying()
        {
            if (!_instance.isValid()) return false;
            _instance.getPlaybackState(out var state);
            // STARTING, SUSTAINING and STOPPING all count as playing.
            return state != FMOD.Studio.PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string paramName, float value, bool ignoreSeekSpeed = false)
        {
            var index = Array.FindIndex(parameters, p => p.Name == paramName);
            // An unknown name is appended, so every later instance also gets that value.
            if (index < 0) { index = parameters.Length; Array.Resize(ref parameters, index + 1); parameters[index].Name = paramName; }
            parameters[index].Value = value;
            if (_instance.isValid()) _instance.setParameterByName(paramName, value, ignoreSeekSpeed);
        }

        // --- Playback ---

        private void StartInstance()
        {
            // Cleared before the lookup, so a missing event is not retried every frame.
            _pending = false;
            if (!TryLoadDescription(out var description)) return;

            // One-shots only release the previous handle; looping events stop the old instance immediately.
            if (_isOneshot) ReleaseInstance(); else StopInstance(fade: false);

            // On failure _active keeps its old value, so a looping emitter that was active is
            // retried by the watchdog.
            if (description.createInstance(out _instance) != FMOD.RESULT.OK)
            {
                Debug.LogWarning("[SoundEmitter] cannot create " + eventPath, this);
                return;
            }
            // Attaching before start gives the instance a position from its first update.
            if (_is3D) Attach();
            foreach (var p in parameters) _instance.setParameterByName(p.Name, p.Value, false);
            if (_is3D && overrideAttenuation)
            {
                _instance.setProperty(FMOD.Studio.EVENT_PROPERTY.MINIMUM_DISTANCE, minDistance);
                _instance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, maxDistance);
            }
            _instance.start();
            _active = !_isOneshot;
            _nextWatchdogTime = Time.unscaledTime + WATCHDOG_INTERVAL;
            // A released instance keeps playing until it finishes; afterwards IsPlaying returns
            // false.
            if (_isOneshot) ReleaseInstance();
        }

        // Looks up the event description and caches whether the event is a one-shot and 3D.
        private bool TryLoadDescription(out FMOD.Studio.EventDescription description)
        {
            description = FMODUnity.RuntimeManager.GetEventDescription(eventPath);
            if (!description.isValid())
            {
                Debug.LogWarning("[SoundEmitter] event not found " + eventPath, this);
                return false;
            }
            if (!_descriptionLoaded)
            {
                description.isOneshot(out _isOneshot);
                description.is3D(out _is3D);
                _descriptionLoaded = true;
            }
            return true;
        }

        private void Attach()
        {
            // Passing the Rigidbody lets the attached attributes track its motion as well as its
            // transform.
            if (TryGetComponent<Rigidbody>(out var rb))
            {
                _instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject, rb));
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(_instance, transform, rb);
            }
            else
            {
                _instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(_instance, transform, false);
            }
        }

        private void StopInstance(bool fade)
        {
            if (!_instance.isValid()) return;
            // A fade needs both the caller's request and allowFadeout.
            _instance.stop(fade && allowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
            ReleaseInstance();
        }

        private void ReleaseInstance()
        {
            if (!_instance.isValid()) return;
            FMODUnity.RuntimeManager.DetachInstanceFromGameObject(_instance);
            _instance.release();
            // Clearing the handle makes isValid false, which IsPlaying and the guard clauses
            // depend on.
            _instance.clearHandle();
        }

        // Masters were silenced: keep sounds the public API believes active queued instead of losing them.
        private void OnAllStopped()
        {
            // When playback is allowed, this becomes a full Stop that also clears _active.
            if (!IsPlayingAllowed) { _pending |= _active; return; }
            Stop();
        }

        /// <summary>
        /// Also matches when the tag is on the collider's attached Rigidbody, such as a child
        /// collider of a tagged body.
        /// </summary>
        private bool MatchesTag(Collider other) =>
            string.IsNullOrEmpty(collisionTag) || other.CompareTag(collisionTag) ||
            (other.attachedRigidbody && other.attachedRigidbody.CompareTag(collisionTag));
    }
}
