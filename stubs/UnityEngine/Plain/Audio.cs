// Stand-in for UnityEngine.AudioSource and AudioClip (Unity engine): the source keeps its clip and settings; no sound is
// heard, but a played clip takes its time: `time` follows the frame loop's unscaled time from Play, and the source is
// playing until the clip's length has passed (while it loops, until stopped).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // Stand-in setter (not Unity API): the start gives the clips it makes a length, as an imported clip has.
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool _playing;
        private float _position;
        private double _since;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public float time
        {
            get
            {
                if (!_playing || clip == null)
                {
                    return _position;
                }

                float played = _position + (float)(Time.s_UnscaledTime - _since);
                return loop && clip.length > 0f ? played % clip.length : Mathf.Min(played, clip.length);
            }
            set
            {
                _position = value;
                _since = Time.s_UnscaledTime;
            }
        }

        public bool isPlaying => _playing && clip != null && (loop || _position + (Time.s_UnscaledTime - _since) < clip.length);

        public void Play()
        {
            _playing = clip != null;
            time = 0f;
        }

        public void Pause()
        {
            float at = time;
            _playing = false;
            time = at;
        }

        public void Stop()
        {
            _playing = false;
            time = 0f;
        }
    }
}
