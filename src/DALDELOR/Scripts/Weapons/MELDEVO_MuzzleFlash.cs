/*
 * Plays a muzzle flash made of quad layers, each growing and fading out over its own duration.
 * Play enables the component and draws the first state at once; LateUpdate then redraws every
 * frame until the longest layer ends and turns itself off. OnDisable hides all quads. Brightness
 * comes from each material's _Glow and is scaled through a shared property block, so the materials
 * themselves are not changed.
 */
using System;
using UnityEngine;

namespace DALDELOR.Scripts.Weapons
{
    /// <summary>
    /// Вспышка выстрела: квады слоями, у каждого свои размер и скорость угасания.
    /// </summary>
    public class MELDEVO_MuzzleFlash : MonoBehaviour
    {
        public Layer[] layers;

        [Tooltip("случайный разброс размера на каждый выстрел")]
        [Range(0f, 1f)]
        public float sizeJitter = 0.15f;

        private static readonly int GlowId = Shader.PropertyToID("_Glow");
        private static readonly int RotationId = Shader.PropertyToID("_Rotation");
        private MaterialPropertyBlock _block;
        private float _startTime;
        private float _duration;

        private void Awake()
        {
            _block = new MaterialPropertyBlock();
            // Starts off and hidden, so nothing draws or updates until Play.
            enabled = false;
            Hide();
        }

        private void OnDisable() => Hide();

        /// <summary>
        /// Запускает вспышку заново.
        /// </summary>
        public void Play()
        {
            // Calling Play while a flash is running restarts it from time zero with new random
            // values.
            _startTime = Time.time;
            _duration = 0f;
            foreach (var layer in layers)
            {
                if (layer.renderer == null)
                    continue;
                // Base brightness is read from the shared material on each Play; Apply scales that
                // value, never the material.
                layer.glow = layer.renderer.sharedMaterial.GetFloat(GlowId);
                layer.rotation = UnityEngine.Random.Range(
                    -layer.randomRotation, layer.randomRotation) * Mathf.Deg2Rad;
                layer.jitter = 1f + UnityEngine.Random.Range(-sizeJitter, sizeJitter);
                layer.renderer.enabled = true;
                // The component runs until the longest-lived layer has ended.
                _duration = Mathf.Max(_duration, layer.duration);
            }
            // Сразу применяем начальное состояние, чтобы в кадре выстрела квады уже были в нужном размере.
            enabled = true;
            Apply(0f);
        }

        private void LateUpdate()
        {
            var elapsed = Time.time - _startTime;
            // Turning itself off also calls OnDisable, which hides any quads still shown.
            if (elapsed >= _duration)
            {
                enabled = false;
                return;
            }
            Apply(elapsed);
        }

        private void Apply(float elapsed)
        {
            foreach (var layer in layers)
            {
                if (layer.renderer == null)
                    continue;
                // A layer with zero duration counts as already finished and is hidden on the first
                // Apply.
                float t = layer.duration > 0f ? elapsed / layer.duration : 1f;
                if (t >= 1f)
                {
                    layer.renderer.enabled = false;
                    continue;
                }
                float life = 1f - t;
                // Brightness falls as remaining life to fadePower. With fadePower 2, halfway
                // through gives 0.5² = 0.25.
                float fade = Mathf.Pow(life, layer.fadePower);
                // Growth eases from 1 to grow by 1 − life². Halfway gives 0.75 of the way, so grow
                // 1.5 gives 1.375.
                float growth = Mathf.Lerp(1f, layer.grow, 1f - life * life);
                var size = layer.size * (layer.jitter * growth);
                layer.renderer.transform.localScale =
                    new Vector3(size.x, size.y, Mathf.Max(size.x, size.y));
                _block.SetFloat(GlowId, layer.glow * fade);
                _block.SetFloat(RotationId, layer.rotation);
                layer.renderer.SetPropertyBlock(_block);
            }
        }

        private void Hide()
        {
            if (layers == null)
                return;
            foreach (var layer in layers)
                if (layer.renderer != null)
                    layer.renderer.enabled = false;
        }

        [Serializable]
        public class Layer
        {
            public Renderer renderer;

            [Tooltip("размер квада в момент выстрела x ширина y высота в метрах")]
            public Vector2 size = new Vector2(0.1f, 0.1f);

            [Tooltip("во сколько раз квад вырастает пока гаснет")]
            public float grow = 1.5f;

            [Tooltip("сколько секунд горит слой")]
            public float duration = 0.06f;

            [Tooltip("чем больше тем резче гаснет яркость")]
            public float fadePower = 2f;

            [Tooltip("случайный поворот на каждый выстрел в градусах в обе стороны")]
            public float randomRotation;

            [NonSerialized] public float glow;
            [NonSerialized] public float rotation;
            [NonSerialized] public float jitter;
        }
    }
}
