// Stand-in for CameraShake.Envelope and Attenuator (CameraShake library): the amplitude rises at
// `attack` per second to the target, holds it for `sustain` seconds, then falls at `decay` per
// second; the output is the raw amplitude raised to the power of the degree (Linear = 1). Strength
// falls off with distance beyond clippingDistance over falloffScale.
using System;
using UnityEngine;

namespace CameraShake
{
    public class Envelope : IAmplitudeController
    {
        [Serializable]
        public class EnvelopeParams
        {
            public float attack = 10f;
            public float sustain;
            public float decay = 1f;
            public Degree degree = Degree.Quadratic;

            public EnvelopeParams()
            {
            }

            public EnvelopeParams(EnvelopeParams other)
            {
                attack = other.attack;
                sustain = other.sustain;
                decay = other.decay;
                degree = other.degree;
            }
        }

        private enum Phase
        {
            Attack,
            Sustain,
            Decay,
            Finished,
        }

        private readonly EnvelopeParams _params;
        private float _amplitude;
        private float _target;
        private float _sustainLeft;
        private Phase _phase;

        public Envelope(EnvelopeParams envelopeParams, float initialTargetAmplitude, AmplitudeControl control)
        {
            _params = envelopeParams ?? new EnvelopeParams();
            _target = initialTargetAmplitude;
            _sustainLeft = _params.sustain;
            Control = control;
        }

        public enum AmplitudeControl
        {
            Automatic,
            Manual,
        }

        public AmplitudeControl Control { get; }

        public bool IsFinished => _phase == Phase.Finished;

        public float Value => Mathf.Pow(Mathf.Clamp01(_amplitude), (int)_params.degree + 1);

        public void SetTargetAmplitude(float value)
        {
            _target = value;
            if (_phase == Phase.Decay || _phase == Phase.Finished)
            {
                _phase = Phase.Attack;
            }
        }

        public void Finish()
        {
            _target = 0f;
            _phase = Phase.Decay;
        }

        public void FinishImmediately()
        {
            _amplitude = 0f;
            _target = 0f;
            _phase = Phase.Finished;
        }

        public void Update(float deltaTime)
        {
            switch (_phase)
            {
                case Phase.Attack:
                    _amplitude = _params.attack > 0f ? Mathf.MoveTowards(_amplitude, _target, _params.attack * deltaTime) : _target;
                    if (_amplitude >= _target)
                    {
                        _phase = Phase.Sustain;
                    }
                    break;
                case Phase.Sustain:
                    _amplitude = _target;
                    if (Control == AmplitudeControl.Automatic)
                    {
                        _sustainLeft -= deltaTime;
                        if (_sustainLeft <= 0f)
                        {
                            _phase = Phase.Decay;
                        }
                    }
                    break;
                case Phase.Decay:
                    _amplitude = _params.decay > 0f ? Mathf.MoveTowards(_amplitude, 0f, _params.decay * deltaTime) : 0f;
                    if (_amplitude <= 0f)
                    {
                        _phase = Phase.Finished;
                    }
                    break;
            }
        }
    }

    public static class Attenuator
    {
        [Serializable]
        public class StrengthAttenuationParams
        {
            public float clippingDistance = 10f;
            public float falloffScale = 50f;
            public Degree falloffDegree = Degree.Quadratic;
            public Vector3 axesMultiplier = new Vector3(1f, 1f, 0.4f);

            public StrengthAttenuationParams()
            {
            }

            public StrengthAttenuationParams(StrengthAttenuationParams other)
            {
                clippingDistance = other.clippingDistance;
                falloffScale = other.falloffScale;
                falloffDegree = other.falloffDegree;
                axesMultiplier = other.axesMultiplier;
            }
        }

        public static float Strength(StrengthAttenuationParams pars, Vector3 sourcePosition, Vector3 listenerPosition)
        {
            // This stub measures the plain distance and never reads axesMultiplier, whereas the
            // CameraShake library first scales the offset between source and camera by
            // axesMultiplier, axis by axis, and then takes its length.
            var distance = Vector3.Distance(sourcePosition, listenerPosition);
            if (pars == null || distance <= pars.clippingDistance)
            {
                return 1f;
            }
            if (pars.falloffScale <= 0f)
            {
                return 0f;
            }
            var t = Mathf.Clamp01(1f - (distance - pars.clippingDistance) / pars.falloffScale);
            return Mathf.Pow(t, (int)pars.falloffDegree + 1);
        }
    }
}
