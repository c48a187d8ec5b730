// Stand-in for UnityEngine.Video (Unity engine): the player keeps its clip and settings but plays nothing, so it is never playing and never reaches its loop point.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    public sealed class VideoClip : Object
    {
        public double length => 0d;
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private readonly Dictionary<ushort, AudioSource> _targets = new Dictionary<ushort, AudioSource>();
        private readonly Dictionary<ushort, float> _directVolumes = new Dictionary<ushort, float>();

        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;

        public VideoClip clip { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public double time { get; set; }
        public long frame => 0;
        public double length => clip != null ? clip.length : 0d;
        public bool isPlaying => false;
        public bool isPrepared => false;

        // Nothing is decoded or shown here.
        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void Stop() => time = 0d;

        public void Prepare()
        {
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => _targets[trackIndex] = source;

        public AudioSource GetTargetAudioSource(ushort trackIndex) =>
            _targets.TryGetValue(trackIndex, out var source) ? source : null;

        public void SetDirectAudioVolume(ushort trackIndex, float volume) => _directVolumes[trackIndex] = volume;
    }
}
