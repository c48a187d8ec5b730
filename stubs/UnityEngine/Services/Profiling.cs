// Stand-in for Unity.Profiling (Unity engine): no profiler runs, so markers measure nothing and recorders have no samples.
using System;
using System.Collections.Generic;
using Unity.Profiling.LowLevel;
using Unity.Profiling.LowLevel.Unsafe;

namespace Unity.Profiling
{
    public struct ProfilerMarker
    {
        public ProfilerMarker(string name)
        {
        }

        public void End()
        {
        }

        public AutoScope Auto() => default;

        public struct AutoScope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    public struct ProfilerCategory
    {
        public string Name { get; }
    }

    [Flags]
    public enum ProfilerRecorderOptions
    {
        StartImmediately = 1,
        Default = 24
    }

    public struct ProfilerRecorderSample
    {
        public long Value { get; }
        public long Count { get; }
    }

    public struct ProfilerRecorder : IDisposable
    {
        public ProfilerRecorder(ProfilerRecorderHandle statHandle, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default)
        {
        }

        /// <summary>
        /// Always false in this stub, so callers that check it read nothing; in Unity a recorder
        /// made for an existing counter is valid.
        /// </summary>
        public bool Valid => false;
        public int Count => 0;
        public long LastValue => 0;
        public double LastValueAsDouble => 0;

        public ProfilerRecorderSample GetSample(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "The recorder holds no samples.");
        }

        public void Dispose()
        {
        }
    }
}

namespace Unity.Profiling.LowLevel
{
    public enum ProfilerMarkerDataType : byte
    {
        Double = 7
    }
}

namespace Unity.Profiling.LowLevel.Unsafe
{
    public struct ProfilerRecorderHandle
    {
        // No profiler counters exist in this player.
        public static void GetAvailable(List<ProfilerRecorderHandle> outRecorderHandleList)
        {
            // Only empties the list; Unity fills it with a handle for every available counter.
            outRecorderHandleList.Clear();
        }

        public static ProfilerRecorderDescription GetDescription(ProfilerRecorderHandle handle)
        {
            throw new ArgumentException("The profiler recorder handle is invalid.", nameof(handle));
        }
    }

    public struct ProfilerRecorderDescription
    {
        public string Name { get; }
        public Unity.Profiling.ProfilerCategory Category { get; }
        public ProfilerMarkerDataType DataType { get; }
    }
}

namespace UnityEngine.Profiling
{
    internal static class NamespaceAnchor
    {
    }
}
