// Stand-in for CameraShake.CameraShaker (CameraShake library): keeps the registered shakes and
// advances them every frame (Update), summing their displacement into CurrentDisplacement. The sum
// is written to cameraTransform's local position and rotation only when a cameraTransform has been
// assigned; nothing else is moved. The game's copy adds PPRHD_RemoveShake.
using System.Collections.Generic;
using UnityEngine;

namespace CameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;
        public static CameraShakePresets Presets;

        public Transform cameraTransform;

        private readonly List<ICameraShake> _activeShakes = new List<ICameraShake>();

        public Displacement CurrentDisplacement { get; private set; }

        public static void Shake(ICameraShake shake)
        {
            if (Instance == null)
            {
                Debug.LogWarning("CameraShaker: no instance in the scene, the shake is dropped.");
                return;
            }
            Instance.RegisterShake(shake);
        }

        public void RegisterShake(ICameraShake shake)
        {
            var origin = cameraTransform != null ? cameraTransform : transform;
            shake.Initialize(origin.position, origin.rotation);
            _activeShakes.Add(shake);
        }

        public void PPRHD_RemoveShake(ICameraShake shake)
        {
            _activeShakes.Remove(shake);
        }

        private void Awake()
        {
            Instance = this;
            Presets = new CameraShakePresets(this);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            var origin = cameraTransform != null ? cameraTransform : transform;
            var sum = Displacement.Zero;
            for (var i = _activeShakes.Count - 1; i >= 0; i--)
            {
                var shake = _activeShakes[i];
                shake.Update(Time.deltaTime, origin.position, origin.rotation);
                if (shake.IsFinished)
                {
                    _activeShakes.RemoveAt(i);
                }
                else
                {
                    sum += shake.CurrentDisplacement;
                }
            }
            CurrentDisplacement = sum;
            if (cameraTransform != null)
            {
                cameraTransform.localPosition = sum.position;
                cameraTransform.localRotation = Quaternion.Euler(sum.eulerAngles);
            }
        }
    }

    public class CameraShakePresets
    {
        private readonly CameraShaker _shaker;

        public CameraShakePresets(CameraShaker shaker)
        {
            _shaker = shaker;
        }

        // A short noise burst in the screen plane (position x/y, rotation around z).
        public void Explosion2D(float positionStrength = 8f, float rotationStrength = 10f, float duration = 0.5f)
        {
            var pars = new PerlinShake.Params
            {
                strength = new Displacement(new Vector3(1f, 1f) * positionStrength, new Vector3(0f, 0f, 1f) * rotationStrength),
                noiseModes = new[] { new PerlinShake.NoiseMode(8f, 1f), new PerlinShake.NoiseMode(20f, 0.3f) },
                envelope = new Envelope.EnvelopeParams { decay = duration > 0f ? 1f / duration : 0f },
            };
            _shaker.RegisterShake(new PerlinShake(pars));
        }

        // A short noise burst on all six axes.
        public void Explosion3D(float strength = 8f, float duration = 0.7f)
        {
            var pars = new PerlinShake.Params
            {
                strength = new Displacement(Vector3.zero, new Vector3(1f, 1f, 0.5f)) * strength,
                noiseModes = new[] { new PerlinShake.NoiseMode(6f, 1f), new PerlinShake.NoiseMode(20f, 0.2f) },
                envelope = new Envelope.EnvelopeParams { decay = duration > 0f ? 1f / duration : 0f },
            };
            _shaker.RegisterShake(new PerlinShake(pars));
        }
    }
}
