// Stand-in for FMOD.Studio (FMOD for Unity): handles over a registry of events, instances, buses and
// global parameters that keep what they are given. Nothing is heard. There are no banks, so every
// non-empty event path names an event with no content: it is 2D, not a one-shot, of length 0, and an
// instance that is started stays PLAYING until it is stopped (it has nothing to finish). Stopping
// with ALLOWFADEOUT stops at once. A released instance goes when it is (or is already) stopped.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING,
    }

    public enum EVENT_PROPERTY
    {
        CHANNELPRIORITY,
        SCHEDULE_DELAY,
        SCHEDULE_LOOKAHEAD,
        MINIMUM_DISTANCE,
        MAXIMUM_DISTANCE,
        COOLDOWN,
        MAX,
    }

    internal static class Registry
    {
        internal sealed class Description
        {
            public string Path;
        }

        internal sealed class Instance
        {
            public Description Description;
            public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
            public bool Paused;
            public bool Released;
            public float Volume = 1f;
            public int TimelinePosition;
            public ATTRIBUTES_3D Attributes;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
            public readonly Dictionary<EVENT_PROPERTY, float> Properties = new Dictionary<EVENT_PROPERTY, float>();
        }

        internal sealed class BusState
        {
            public string Path;
            public float Volume = 1f;
            public bool Mute;
        }

        private static long _nextHandle = 1;
        internal static readonly Dictionary<IntPtr, object> Objects = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<string, IntPtr> DescriptionsByPath = new Dictionary<string, IntPtr>();
        private static readonly Dictionary<string, IntPtr> BusesByPath = new Dictionary<string, IntPtr>();
        internal static readonly Dictionary<string, float> GlobalParameters = new Dictionary<string, float>();

        private static IntPtr Add(object value)
        {
            var handle = new IntPtr(_nextHandle++);
            Objects[handle] = value;
            return handle;
        }

        internal static T Get<T>(IntPtr handle) where T : class
        {
            return handle != IntPtr.Zero && Objects.TryGetValue(handle, out var value) ? value as T : null;
        }

        internal static IntPtr FindEvent(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return IntPtr.Zero;
            }
            if (!DescriptionsByPath.TryGetValue(path, out var handle))
            {
                handle = Add(new Description { Path = path });
                DescriptionsByPath[path] = handle;
            }
            return handle;
        }

        internal static IntPtr FindBus(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("bus:/", StringComparison.Ordinal))
            {
                return IntPtr.Zero;
            }
            if (!BusesByPath.TryGetValue(path, out var handle))
            {
                handle = Add(new BusState { Path = path });
                BusesByPath[path] = handle;
            }
            return handle;
        }

        internal static IntPtr CreateInstance(Description description)
        {
            return Add(new Instance { Description = description });
        }

        internal static void Remove(IntPtr handle)
        {
            Objects.Remove(handle);
        }

        internal static List<IntPtr> Instances()
        {
            var list = new List<IntPtr>();
            foreach (var pair in Objects)
            {
                if (pair.Value is Instance)
                {
                    list.Add(pair.Key);
                }
            }
            return list;
        }
    }

    public struct System
    {
        public IntPtr handle;

        public System(IntPtr ptr)
        {
            handle = ptr;
        }

        public bool isValid() => handle != IntPtr.Zero;

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (string.IsNullOrEmpty(name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            // Any non-empty name is stored; FMOD returns ERR_EVENT_NOTFOUND for a global parameter
            // that no loaded bank defines.
            Registry.GlobalParameters[name] = value;
            return RESULT.OK;
        }

        // A global parameter the game never set is unknown here (there are no banks to define it).
        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            value = 0f;
            finalvalue = 0f;
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (name == null || !Registry.GlobalParameters.TryGetValue(name, out value))
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            // The final value is just the set value here; in FMOD it is the set value combined
            // with seek speed, automation and modulation, and it is computed at the studio update.
            finalvalue = value;
            return RESULT.OK;
        }

        public RESULT getEvent(string path, out EventDescription _event)
        {
            // There is no check of the path's prefix, so even a "bus:/" path gets an event
            // description here, unlike FMOD, which finds only events from loaded banks.
            _event = new EventDescription(Registry.FindEvent(path));
            return _event.isValid() ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT getBus(string path, out Bus bus)
        {
            // Any path starting with "bus:/" names a bus here, while FMOD finds only buses defined
            // in loaded banks.
            bus = new Bus(Registry.FindBus(path));
            return bus.isValid() ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }
    }

    public struct EventDescription
    {
        public IntPtr handle;

        public EventDescription(IntPtr ptr)
        {
            handle = ptr;
        }

        private Registry.Description State => Registry.Get<Registry.Description>(handle);

        public bool isValid() => State != null;

        public RESULT getPath(out string path)
        {
            path = State?.Path;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            var state = State;
            instance = state != null ? new EventInstance(Registry.CreateInstance(state)) : default;
            return state != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT isOneshot(out bool oneshot)
        {
            oneshot = false;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT is3D(out bool is3D)
        {
            is3D = false;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

    }

    public struct EventInstance
    {
        public IntPtr handle;

        public EventInstance(IntPtr ptr)
        {
            handle = ptr;
        }

        private Registry.Instance State => Registry.Get<Registry.Instance>(handle);

        public bool isValid() => State != null;

        public void clearHandle()
        {
            handle = IntPtr.Zero;
        }

        public RESULT start()
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            // The state becomes PLAYING at once; in FMOD a started instance reports STARTING until
            // the next studio update has processed the start.
            state.State = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.State = PLAYBACK_STATE.STOPPED;
            if (state.Released)
            {
                Registry.Remove(handle);
            }
            return RESULT.OK;
        }

        public RESULT release()
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.Released = true;
            if (state.State == PLAYBACK_STATE.STOPPED)
            {
                Registry.Remove(handle);
            }
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var s = State;
            state = s?.State ?? PLAYBACK_STATE.STOPPED;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            s.Paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            var s = State;
            paused = s != null && s.Paused;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            s.Volume = volume;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (string.IsNullOrEmpty(name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            // As with global parameters, any non-empty name is stored; FMOD checks the name
            // against the event's own parameters and reports ERR_EVENT_NOTFOUND for others.
            s.Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            return getParameterByName(name, out value, out _);
        }

        // A parameter never set on this instance is unknown here (there are no banks to define it).
        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            value = 0f;
            finalvalue = 0f;
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (name == null || !s.Parameters.TryGetValue(name, out value))
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            // The final value equals the set value, with no seek speed, automation or modulation
            // applied as FMOD would.
            finalvalue = value;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            s.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT setTimelinePosition(int position)
        {
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            s.TimelinePosition = position;
            return RESULT.OK;
        }

        // The event has no content, so the position does not advance: it is where it was last set.
        public RESULT getTimelinePosition(out int position)
        {
            var s = State;
            position = s?.TimelinePosition ?? 0;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setProperty(EVENT_PROPERTY index, float value)
        {
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            s.Properties[index] = value;
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            var s = State;
            description = s != null ? new EventDescription(Registry.FindEvent(s.Description.Path)) : default;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct Bus
    {
        public IntPtr handle;

        public Bus(IntPtr ptr)
        {
            handle = ptr;
        }

        private Registry.BusState State => Registry.Get<Registry.BusState>(handle);

        public bool isValid() => State != null;

        public RESULT setVolume(float volume)
        {
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            s.Volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            return getVolume(out volume, out _);
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            var s = State;
            volume = s?.Volume ?? 0f;
            // The final volume here is the set volume, or 0 when muted; FMOD's final volume also
            // takes in automation and modulation and is computed at the studio update.
            finalvolume = s == null || s.Mute ? 0f : s.Volume;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setMute(bool mute)
        {
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            s.Mute = mute;
            return RESULT.OK;
        }

        public RESULT getMute(out bool mute)
        {
            var s = State;
            mute = s != null && s.Mute;
            return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        // Without banks there is no mixer routing: every event goes to the master bus only, so only
        // "bus:/Master" has events to stop.
        public RESULT stopAllEvents(STOP_MODE stopmode)
        {
            var s = State;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (s.Path == "bus:/Master")
            {
                foreach (var handle in Registry.Instances())
                {
                    new EventInstance(handle).stop(stopmode);
                }
            }
            return RESULT.OK;
        }
    }
}
