// Stand-in for UnityEngine.ParticleSystem (Unity engine): keeps its module settings and whether it plays (a non-looping system ends after its duration and longest lifetime); no particle is ever simulated, so there are none to count, read or collide.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
        Shape = 2
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemCullingMode
    {
        Automatic = 0,
        PauseAndCatchup = 1,
        Pause = 2,
        AlwaysSimulate = 3
    }

    public enum ParticleSystemCollisionType
    {
        Planes = 0,
        World = 1
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        Edge = 12,
        Rectangle = 18
    }

    public enum ParticleSystemInheritVelocityMode
    {
        Initial = 0,
        Current = 1
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection => default;
        public Vector3 normal => default;
    }

    public static class ParticlePhysicsExtensions
    {
        // No particles are simulated, so none collide.
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go,
            List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents?.Clear();
            return 0;
        }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode _mode;
            private float _constantMin;
            private float _constantMax;
            private float _curveMultiplier;
            private AnimationCurve _curve;

            public MinMaxCurve(float constant)
            {
                this = default;
                _mode = ParticleSystemCurveMode.Constant;
                _constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                this = default;
                _mode = ParticleSystemCurveMode.TwoConstants;
                _constantMin = min;
                _constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                this = default;
                _mode = ParticleSystemCurveMode.Curve;
                _curveMultiplier = multiplier;
                _curve = curve;
            }

            public ParticleSystemCurveMode mode
            {
                get => _mode;
                set => _mode = value;
            }

            public float constant
            {
                get => _constantMax;
                set => _constantMax = value;
            }

            public float constantMin
            {
                get => _constantMin;
                set => _constantMin = value;
            }

            public float constantMax
            {
                get => _constantMax;
                set => _constantMax = value;
            }

            public float curveMultiplier
            {
                get => _curveMultiplier;
                set => _curveMultiplier = value;
            }

            public float Evaluate(float time, float lerpFactor = 1f)
            {
                switch (_mode)
                {
                    case ParticleSystemCurveMode.Constant:
                        return _constantMax;
                    case ParticleSystemCurveMode.TwoConstants:
                        return Mathf.Lerp(_constantMin, _constantMax, lerpFactor);
                    // TwoCurves has no second curve here, so it evaluates like Curve: the one
                    // curve times the multiplier. Unity lerps between two curves by lerpFactor.
                    default:
                        return _curve != null ? _curve.Evaluate(time) * _curveMultiplier : 0f;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // One colour, two colours to pick between, or a gradient.
        public struct MinMaxGradient
        {
            private Color _colorMin;
            private Color _colorMax;
            private Gradient _gradient;

            public MinMaxGradient(Color color)
            {
                this = default;
                _colorMin = color;
                _colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                this = default;
                _colorMin = min;
                _colorMax = max;
            }

            public Color color
            {
                get => _colorMax;
                set => _colorMax = value;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            /// <summary>
            /// The gradient is stored, but no property reads it back, and color then gives the
            /// default colour. Unity also exposes gradient and mode.
            /// </summary>
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { _gradient = gradient };
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        // Module settings, kept per system: the module structs below read and write them.
        private sealed class Settings
        {
            public float Duration = 5f;
            public bool Loop = true;
            public MinMaxCurve StartDelay = 0f;
            public MinMaxCurve StartLifetime = 5f;
            public MinMaxCurve StartSpeed = 5f;
            public MinMaxCurve StartSize = 1f;
            public MinMaxCurve StartSizeX = 1f;
            public MinMaxCurve StartRotation = 0f;
            public MinMaxGradient StartColor = new MinMaxGradient(Color.white);
            public MinMaxCurve GravityModifier = 0f;
            public ParticleSystemSimulationSpace SimulationSpace = ParticleSystemSimulationSpace.Local;
            public Transform CustomSimulationSpace;
            public ParticleSystemScalingMode ScalingMode = ParticleSystemScalingMode.Local;
            public int MaxParticles = 1000;
            public bool PlayOnAwake = true;
            public ParticleSystemCullingMode CullingMode = ParticleSystemCullingMode.Automatic;

            public bool EmissionEnabled = true;
            public MinMaxCurve RateOverTime = 10f;
            public MinMaxCurve RateOverDistance = 0f;

            public ParticleSystemShapeType ShapeType = ParticleSystemShapeType.Cone;
            public float ShapeRadius = 1f;

            public bool CollisionEnabled;
            public ParticleSystemCollisionType CollisionType = ParticleSystemCollisionType.Planes;

            public bool VelocityEnabled;
            public MinMaxCurve VelocityX = 0f;
            public MinMaxCurve VelocityY = 0f;
            public MinMaxCurve VelocityZ = 0f;
            public MinMaxCurve SpeedModifier = 1f;

            public bool InheritEnabled;
            public ParticleSystemInheritVelocityMode InheritMode = ParticleSystemInheritVelocityMode.Initial;
            public MinMaxCurve InheritCurve = 0f;

            public bool SizeEnabled;
            public MinMaxCurve Size = 1f;

            public bool ColorEnabled;
            public MinMaxGradient ColorGradient = new MinMaxGradient(UnityEngine.Color.white);
        }

        public struct MainModule
        {
            private readonly Settings _s;
            internal MainModule(ParticleSystem system) => _s = system._settings;

            public float duration { get => _s.Duration; set => _s.Duration = value; }
            public bool loop { get => _s.Loop; set => _s.Loop = value; }
            public MinMaxCurve startDelay { get => _s.StartDelay; set => _s.StartDelay = value; }
            public MinMaxCurve startLifetime { get => _s.StartLifetime; set => _s.StartLifetime = value; }
            public MinMaxCurve startSpeed { get => _s.StartSpeed; set => _s.StartSpeed = value; }
            /// <summary>
            /// Reads and writes the constant whatever the curve's mode. In Unity the multiplier
            /// also scales a curve, which here is left as it was.
            /// </summary>
            public float startSpeedMultiplier
            {
                get => _s.StartSpeed.constant;
                set => _s.StartSpeed.constant = value;
            }
            public MinMaxCurve startSize { get => _s.StartSize; set => _s.StartSize = value; }
            /// <summary>
            /// Same constant-only mapping as startSpeedMultiplier.
            /// </summary>
            public float startSizeXMultiplier
            {
                get => _s.StartSizeX.constant;
                set => _s.StartSizeX.constant = value;
            }
            public MinMaxCurve startRotation { get => _s.StartRotation; set => _s.StartRotation = value; }
            public MinMaxGradient startColor { get => _s.StartColor; set => _s.StartColor = value; }
            public MinMaxCurve gravityModifier { get => _s.GravityModifier; set => _s.GravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace
            {
                get => _s.SimulationSpace;
                set => _s.SimulationSpace = value;
            }
            public Transform customSimulationSpace
            {
                get => _s.CustomSimulationSpace;
                set => _s.CustomSimulationSpace = value;
            }
            public ParticleSystemScalingMode scalingMode { get => _s.ScalingMode; set => _s.ScalingMode = value; }
            public int maxParticles { get => _s.MaxParticles; set => _s.MaxParticles = value; }
            public bool playOnAwake { get => _s.PlayOnAwake; set => _s.PlayOnAwake = value; }
            public ParticleSystemCullingMode cullingMode { get => _s.CullingMode; set => _s.CullingMode = value; }
        }

        public struct EmissionModule
        {
            private readonly Settings _s;
            internal EmissionModule(ParticleSystem system) => _s = system._settings;

            public bool enabled { get => _s.EmissionEnabled; set => _s.EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => _s.RateOverTime; set => _s.RateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => _s.RateOverDistance; set => _s.RateOverDistance = value; }
        }

        public struct ShapeModule
        {
            private readonly Settings _s;
            internal ShapeModule(ParticleSystem system) => _s = system._settings;

            public ParticleSystemShapeType shapeType { get => _s.ShapeType; set => _s.ShapeType = value; }
            public float radius { get => _s.ShapeRadius; set => _s.ShapeRadius = value; }
        }

        public struct CollisionModule
        {
            private readonly Settings _s;
            internal CollisionModule(ParticleSystem system) => _s = system._settings;

            public bool enabled { get => _s.CollisionEnabled; set => _s.CollisionEnabled = value; }
            public ParticleSystemCollisionType type { get => _s.CollisionType; set => _s.CollisionType = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly Settings _s;
            internal VelocityOverLifetimeModule(ParticleSystem system) => _s = system._settings;

            public bool enabled { get => _s.VelocityEnabled; set => _s.VelocityEnabled = value; }
            public MinMaxCurve x { get => _s.VelocityX; set => _s.VelocityX = value; }
            public MinMaxCurve y { get => _s.VelocityY; set => _s.VelocityY = value; }
            public MinMaxCurve z { get => _s.VelocityZ; set => _s.VelocityZ = value; }
            public MinMaxCurve speedModifier { get => _s.SpeedModifier; set => _s.SpeedModifier = value; }
        }

        public struct InheritVelocityModule
        {
            private readonly Settings _s;
            internal InheritVelocityModule(ParticleSystem system) => _s = system._settings;

            public bool enabled { get => _s.InheritEnabled; set => _s.InheritEnabled = value; }
            public ParticleSystemInheritVelocityMode mode { get => _s.InheritMode; set => _s.InheritMode = value; }
            public MinMaxCurve curve { get => _s.InheritCurve; set => _s.InheritCurve = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly Settings _s;
            internal SizeOverLifetimeModule(ParticleSystem system) => _s = system._settings;

            public bool enabled { get => _s.SizeEnabled; set => _s.SizeEnabled = value; }
            public MinMaxCurve size { get => _s.Size; set => _s.Size = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly Settings _s;
            internal ColorOverLifetimeModule(ParticleSystem system) => _s = system._settings;

            public bool enabled { get => _s.ColorEnabled; set => _s.ColorEnabled = value; }
            public MinMaxGradient color { get => _s.ColorGradient; set => _s.ColorGradient = value; }
        }

        private readonly Settings _settings = new Settings();
        private bool _playing;
        private bool _emitting;
        private bool _paused;
        private float _startTime;
        private float _pausedAt;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public InheritVelocityModule inheritVelocity => new InheritVelocityModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        private float Elapsed => (_paused ? _pausedAt : Time.time) - _startTime;

        // A looping system plays until stopped; a non-looping one for its duration plus its longest lifetime.
        private bool Running =>
            _playing && (_settings.Loop ||
                         Elapsed < _settings.Duration + _settings.StartDelay.constantMax +
                         _settings.StartLifetime.constantMax);

        /// <summary>
        /// With the defaults (duration 5, no delay, lifetime 5), a non-looping system plays for 10
        /// s of Time.time after Play and emits for the first 5. Unity instead ends play when its
        /// last particle dies, not at a fixed time. Only constantMax of the delay and lifetime is
        /// read, so for a curve mode it is 0 and adds nothing.
        /// </summary>
        public bool isPlaying => Running && !_paused;
        public bool isEmitting => _emitting && isPlaying &&
                                  (_settings.Loop || Elapsed < _settings.Duration + _settings.StartDelay.constantMax);
        public int particleCount => 0;

        public float time
        {
            get
            {
                if (!_playing && !_paused)
                    return 0f;
                var elapsed = Math.Max(0f, Elapsed);
                if (_settings.Duration <= 0f)
                    return 0f;
                return _settings.Loop ? elapsed % _settings.Duration : Math.Min(elapsed, _settings.Duration);
            }
            set => _startTime = (_paused ? _pausedAt : Time.time) - value;
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var system in Systems(withChildren))
            {
                if (system._paused)
                {
                    system._startTime += Time.time - system._pausedAt;
                    system._paused = false;
                }
                else if (!system.Running)
                {
                    system._startTime = Time.time;
                }
                system._playing = true;
                system._emitting = true;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // No particles are alive, so stopping emission also ends the play.
            foreach (var system in Systems(withChildren))
            {
                // stopBehavior is not read, so StopEmitting and StopEmittingAndClear act alike and
                // isPlaying turns false at once. In Unity, StopEmitting leaves it true while
                // particles still live.
                system._playing = false;
                system._emitting = false;
                system._paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                if (!system._paused && system.Running)
                {
                    system._paused = true;
                    system._pausedAt = Time.time;
                }
            }
        }

        public void Clear(bool withChildren = true)
        {
        }

        // No particles are simulated here: emitting makes none.
        public void Emit(int count)
        {
        }

        public void Emit(EmitParams emitParams, int count)
        {
        }

        public int GetParticles(Particle[] particles) => 0;

        public void SetParticles(Particle[] particles, int size)
        {
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren)
                return new[] { this };
            var systems = GetComponentsInChildren<ParticleSystem>(true);
            return systems != null && systems.Length > 0 ? systems : new[] { this };
        }
    }
}
