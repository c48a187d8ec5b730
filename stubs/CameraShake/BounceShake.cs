// Stand-in for CameraShake.BounceShake (CameraShake library): a short kick that bounces back and
// forth numBounces times, each bounce lasting 1/freq seconds, with a linearly shrinking amplitude;
// each new direction is the previous one reversed and bent by `randomness`.
using System;
using UnityEngine;

namespace CameraShake
{
    public class BounceShake : ICameraShake
    {
        [Serializable]
        public class Params
        {
            public float positionStrength = 0.05f;
            public float rotationStrength = 0.1f;
            public Displacement axesMultiplier = new Displacement(new Vector3(1f, 1f, 0f), new Vector3(1f, 1f, 0.5f));
            public float freq = 25f;
            public int numBounces = 5;
            public float randomness = 0.5f;
            public Attenuator.StrengthAttenuationParams attenuation = new Attenuator.StrengthAttenuationParams();

            public Params()
            {
            }

            public Params(Params other)
            {
                positionStrength = other.positionStrength;
                rotationStrength = other.rotationStrength;
                axesMultiplier = other.axesMultiplier;
                freq = other.freq;
                numBounces = other.numBounces;
                randomness = other.randomness;
                attenuation = new Attenuator.StrengthAttenuationParams(other.attenuation ?? new Attenuator.StrengthAttenuationParams());
            }
        }

        private readonly Params _params;
        private readonly Vector3? _sourcePosition;
        private Displacement _direction;
        private Displacement _previous;
        private Displacement _target;
        private float _attenuation = 1f;
        private float _t;
        private int _bounce;

        public BounceShake(Params parameters, Vector3? sourcePosition = null)
            : this(parameters, Displacement.InsideUnitSpheres(), sourcePosition)
        {
        }

        public BounceShake(Params parameters, Displacement initialDirection, Vector3? sourcePosition = null)
        {
            _params = parameters ?? new Params();
            _sourcePosition = sourcePosition;
            _direction = initialDirection.Normalized;
        }

        public Displacement CurrentDisplacement { get; private set; }

        public bool IsFinished { get; private set; }

        public void Initialize(Vector3 cameraPosition, Quaternion cameraRotation)
        {
            _attenuation = _sourcePosition.HasValue ? Attenuator.Strength(_params.attenuation, _sourcePosition.Value, cameraPosition) : 1f;
            _previous = Displacement.Zero;
            _target = Target(0);
        }

        public void Update(float deltaTime, Vector3 cameraPosition, Quaternion cameraRotation)
        {
            if (IsFinished)
            {
                return;
            }
            if (_params.numBounces <= 0 || _params.freq <= 0f)
            {
                Finish();
                return;
            }
            _t += deltaTime * _params.freq;
            while (_t >= 1f && !IsFinished)
            {
                _t -= 1f;
                _bounce++;
                if (_bounce >= _params.numBounces)
                {
                    Finish();
                    return;
                }
                _previous = _target;
                var bent = -_direction + Displacement.InsideUnitSpheres() * _params.randomness;
                _direction = bent.Normalized;
                _target = Target(_bounce);
            }
            var eased = _t * _t * (3f - 2f * _t);
            CurrentDisplacement = Displacement.Lerp(_previous, _target, eased);
        }

        private Displacement Target(int bounce)
        {
            var decay = 1f - (float)bounce / _params.numBounces;
            if (bounce == _params.numBounces - 1)
            {
                decay = 0f;
            }
            var scaled = Displacement.Scale(_direction, _params.axesMultiplier).ScaledBy(_params.positionStrength, _params.rotationStrength);
            return scaled * (decay * _attenuation);
        }

        private void Finish()
        {
            IsFinished = true;
            CurrentDisplacement = Displacement.Zero;
        }
    }
}
