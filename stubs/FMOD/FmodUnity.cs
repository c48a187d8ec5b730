// Stand-in for FMODUnity (FMOD for Unity integration): RuntimeManager over the FMOD.Studio stand-in
// registry, attribute markers, RuntimeUtils conversions and the StudioEventEmitter component. The
// stand-in studio system is always up (IsInitialized is true); it plays nothing.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : PropertyAttribute
    {
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: \"" + path + "\"")
        {
        }
    }

    public class BusNotFoundException : Exception
    {
        public BusNotFoundException(string path) : base("[FMOD] Bus not found: \"" + path + "\"")
        {
        }
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec)
        {
            return new VECTOR { x = vec.x, y = vec.y, z = vec.z };
        }

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            return new ATTRIBUTES_3D
            {
                position = pos.ToFMODVector(),
                forward = Vector3.forward.ToFMODVector(),
                up = Vector3.up.ToFMODVector(),
            };
        }

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
        {
            return new ATTRIBUTES_3D
            {
                position = transform.position.ToFMODVector(),
                forward = transform.forward.ToFMODVector(),
                up = transform.up.ToFMODVector(),
            };
        }

        public static ATTRIBUTES_3D To3DAttributes(this GameObject go)
        {
            return go.transform.To3DAttributes();
        }

        public static ATTRIBUTES_3D To3DAttributes(Transform transform, Rigidbody rigidbody = null)
        {
            var attributes = transform.To3DAttributes();
            if (rigidbody)
            {
                attributes.velocity = rigidbody.linearVelocity.ToFMODVector();
            }
            return attributes;
        }

        public static ATTRIBUTES_3D To3DAttributes(GameObject go, Rigidbody rigidbody = null)
        {
            return To3DAttributes(go.transform, rigidbody);
        }
    }

    public static class RuntimeManager
    {
        private sealed class Attached
        {
            public EventInstance Instance;
            public Transform Transform;
            public Rigidbody Rigidbody;
        }

        private static readonly List<Attached> AttachedInstances = new List<Attached>();

        public static bool IsInitialized => true;

        public static bool IsMuted { get; private set; }

        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System(new IntPtr(1));

        public static void MuteAllEvents(bool muted)
        {
            // Only records the flag; FMOD for Unity also mutes the master bus, so Bus.getMute on
            // the master bus stays false here.
            IsMuted = muted;
        }

        public static EventDescription GetEventDescription(string path)
        {
            StudioSystem.getEvent(path, out var description);
            if (!description.isValid())
            {
                throw new EventNotFoundException(path);
            }
            return description;
        }

        public static EventInstance CreateInstance(string path)
        {
            GetEventDescription(path).createInstance(out var instance);
            return instance;
        }

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            try
            {
                var instance = CreateInstance(path);
                instance.set3DAttributes(position.To3DAttributes());
                instance.start();
                instance.release();
            }
            catch (EventNotFoundException)
            {
                UnityEngine.Debug.LogWarning("[FMOD] Event not found: " + path);
            }
        }

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            try
            {
                var instance = CreateInstance(path);
                AttachInstanceToGameObject(instance, gameObject.transform, gameObject.GetComponent<Rigidbody>());
                instance.start();
                instance.release();
            }
            catch (EventNotFoundException)
            {
                UnityEngine.Debug.LogWarning("[FMOD] Event not found: " + path);
            }
        }

        public static Bus GetBus(string path)
        {
            StudioSystem.getBus(path, out var bus);
            if (!bus.isValid())
            {
                throw new BusNotFoundException(path);
            }
            return bus;
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, bool nonRigidbodyVelocity = false)
        {
            // The nonRigidbodyVelocity argument is ignored, so velocity stays zero; FMOD for Unity
            // derives velocity from the transform's movement when it is true.
            Attach(instance, transform, null);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            Attach(instance, transform, rigidBody);
        }

        public static void DetachInstanceFromGameObject(EventInstance instance)
        {
            AttachedInstances.RemoveAll(a => a.Instance.handle == instance.handle);
        }

        private static void Attach(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            var entry = AttachedInstances.Find(a => a.Instance.handle == instance.handle);
            if (entry == null)
            {
                entry = new Attached { Instance = instance };
                AttachedInstances.Add(entry);
            }
            entry.Transform = transform;
            entry.Rigidbody = rigidBody;
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform, rigidBody));
            Engine.OnLateUpdate -= UpdateAttached;
            Engine.OnLateUpdate += UpdateAttached;
        }

        // Attached instances follow their transform each frame until the instance stops or goes
        // away, or the transform is destroyed.
        private static void UpdateAttached()
        {
            for (var i = AttachedInstances.Count - 1; i >= 0; i--)
            {
                var entry = AttachedInstances[i];
                if (entry.Transform == null || entry.Instance.getPlaybackState(out var state) != RESULT.OK || state == PLAYBACK_STATE.STOPPED)
                {
                    AttachedInstances.RemoveAt(i);
                    continue;
                }
                entry.Instance.set3DAttributes(RuntimeUtils.To3DAttributes(entry.Transform, entry.Rigidbody));
            }
            if (AttachedInstances.Count == 0)
            {
                Engine.OnLateUpdate -= UpdateAttached;
            }
        }
    }

    // Plays its event when Play is called (no automatic play/stop triggers in the stand-in).
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef]
        public string Event = "";

        private EventDescription _eventDescription;
        private EventInstance _instance;

        public bool IsActive { get; private set; }

        public EventDescription EventDescription
        {
            get
            {
                if (!_eventDescription.isValid() && !string.IsNullOrEmpty(Event))
                {
                    RuntimeManager.StudioSystem.getEvent(Event, out _eventDescription);
                }
                return _eventDescription;
            }
        }

        public void Play()
        {
            if (string.IsNullOrEmpty(Event))
            {
                return;
            }
            if (!EventDescription.isValid())
            {
                return;
            }
            if (!_instance.isValid())
            {
                EventDescription.createInstance(out _instance);
            }
            // Attaches every event, although all events are 2D here; FMOD for Unity's emitter
            // attaches only events that are 3D.
            RuntimeManager.AttachInstanceToGameObject(_instance, transform, GetComponent<Rigidbody>());
            _instance.start();
            IsActive = true;
        }

        public void Stop()
        {
            IsActive = false;
            if (_instance.isValid())
            {
                _instance.stop(STOP_MODE.ALLOWFADEOUT);
                _instance.release();
                _instance.clearHandle();
            }
        }

        public bool IsPlaying()
        {
            if (!_instance.isValid())
            {
                return false;
            }
            _instance.getPlaybackState(out var state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        protected virtual void OnDestroy()
        {
            Stop();
        }
    }
}
