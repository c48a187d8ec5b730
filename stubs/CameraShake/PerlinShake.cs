// Stand-in for CameraShake.PerlinShake (CameraShake library): a continuous noise shake. Each of the
// six axes sums the noise modes (Perlin noise around 0, weighted by amplitude), scaled by strength,
// the envelope and the attenuation by distance from the source. The game's copy names the second
// constructor argument "duration"; it is the envelope's target amplitude.
using System;
using UnityEngine;

namespace CameraShake
{
    public class PerlinShake : ICameraShake
    {
        [Serializable]
        public struct NoiseMode
        {
            public float freq;
            public float amplitude;

            public NoiseMode(float freq, float amplitude)
            {
                this.freq = freq;
                this.amplitude = amplitude;
            }
        }

        [Serializable]
        public class Params
        {
            public Displacement strength = new Displacement(Vector3.zero, new Vector3(2f, 2f, 0.8f));
            public NoiseMode[] noiseModes = { new NoiseMode(6f, 1f) };
            public Envelope.EnvelopeParams envelope = new Envelope.EnvelopeParams();
            public Attenuator.StrengthAttenuationParams attenuation = new Attenuator.StrengthAttenuationParams();

            public Params()
            {
            }

            public Params(Params other)
            {
                strength = other.strength;
                noiseModes = other.noiseModes != null ? (NoiseMode[])other.noiseModes.Clone() : new NoiseMode[0];
                envelope = new Envelope.EnvelopeParams(other.envelope ?? new Envelope.EnvelopeParams());
                attenuation = new Attenuator.StrengthAttenuationParams(other.attenuation ?? new Attenuator.StrengthAttenuationParams());
            }
        }

        private readonly Params _params;
        private readonly Envelope _envelope;
        private readonly Vector3? _sourcePosition;
        private readonly Vector2[] _seeds = new Vector2[6];
        private float _time;
        private float _attenuation = 1f;
        private float _norm = 1f;

        public PerlinShake(Params shakeParams, float duration = 1f, Vector3? position = null, bool manualStrengthControl = false)
        {
            _params = shakeParams ?? new Params();
            _sourcePosition = position;
            _envelope = new Envelope(_params.envelope, duration, manualStrengthControl ? Envelope.AmplitudeControl.Manual : Envelope.AmplitudeControl.Automatic);
        }

        public Displacement CurrentDisplacement { get; private set; }

        public bool IsFinished { get; private set; }

        public void Initialize(Vector3 cameraPosition, Quaternion cameraRotation)
        {
            for (var i = 0; i < _seeds.Length; i++)
            {
                _seeds[i] = new Vector2(UnityEngine.Random.Range(0f, 1000f), UnityEngine.Random.Range(0f, 1000f));
            }
            _norm = 0f;
            foreach (var mode in _params.noiseModes ?? new NoiseMode[0])
            {
                _norm += Mathf.Abs(mode.amplitude);
            }
            if (_norm <= 0f)
            {
                _norm = 1f;
            }
            _attenuation = _sourcePosition.HasValue ? Attenuator.Strength(_params.attenuation, _sourcePosition.Value, cameraPosition) : 1f;
        }

        public void Update(float deltaTime, Vector3 cameraPosition, Quaternion cameraRotation)
        {
            if (IsFinished)
            {
                return;
            }
            _time += deltaTime;
            _envelope.Update(deltaTime);
            var noise = new Displacement(
                new Vector3(Noise(0), Noise(1), Noise(2)),
                new Vector3(Noise(3), Noise(4), Noise(5)));
            CurrentDisplacement = Displacement.Scale(noise, _params.strength) * (_envelope.Value * _attenuation);
            if (_envelope.IsFinished)
            {
                IsFinished = true;
                CurrentDisplacement = Displacement.Zero;
            }
        }

        private float Noise(int axis)
        {
            var sum = 0f;
            foreach (var mode in _params.noiseModes ?? new NoiseMode[0])
            {
                var n = Mathf.PerlinNoise(_seeds[axis].x + _time * mode.freq, _seeds[axis].y);
                sum += mode.amplitude * (n * 2f - 1f);
            }
            return sum / _norm;
        }
    }
}
