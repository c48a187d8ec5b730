// Stand-in for UnityEngine.Video (Unity engine): nothing is decoded or shown, but a player plays its clip in time: from
// the frame after Play, `time` advances by the frame loop's unscaled time until the clip's length has passed, then
// playback stops and loopPointReached is raised (the next frame for a clip of length 0). Without a clip it doesn't play;
// a player that isn't active and enabled (its object hidden) stops, as the engine's does.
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
        // Stand-in setter (not Unity API): the start gives the clips it makes a length, as an imported clip has.
        public double length { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private readonly Dictionary<ushort, AudioSource> _targets = new Dictionary<ushort, AudioSource>();
        private readonly Dictionary<ushort, float> _directVolumes = new Dictionary<ushort, float>();

        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public double time { get; set; }
        public long frame => 0;
        public double length => clip != null ? clip.length : 0d;
        public bool isPlaying { get; private set; }

        private int _playFrame;

        public void Play()
        {
            if (isPlaying || clip == null)
            {
                return;
            }

            isPlaying = true;
            _playFrame = Time.frameCount;
            Engine.OnUpdate += Advance;
        }

        public void Pause() => Halt();

        public void Stop()
        {
            Halt();
            time = 0d;
        }

        private void Halt()
        {
            if (isPlaying)
            {
                isPlaying = false;
                Engine.OnUpdate -= Advance;
            }
        }

        private void Advance()
        {
            if (m_Destroyed)
            {
                Halt();
                return;
            }

            if (!isActiveAndEnabled)
            {
                Stop();
                return;
            }

            if (Time.frameCount == _playFrame)
            {
                return;
            }

            time += Time.unscaledDeltaTime;
            if (time < length)
            {
                return;
            }

            Halt();
            loopPointReached?.Invoke(this);
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => _targets[trackIndex] = source;

        public AudioSource GetTargetAudioSource(ushort trackIndex) =>
            _targets.TryGetValue(trackIndex, out var source) ? source : null;

        public void SetDirectAudioVolume(ushort trackIndex, float volume) => _directVolumes[trackIndex] = volume;
    }
}
