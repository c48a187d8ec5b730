/*
 * Draws a pool of simple 2D particles as quads inside a UI canvas. Emit fills slots from a burst
 * description and switches the component on. Update advances the particles on unscaled time and
 * switches the component off again once none are alive. Each step marks the vertices dirty, so
 * OnPopulateMesh rebuilds one rotated, tinted quad per particle with its size and alpha shaped
 * over its life.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;
using Random = System.Random;

namespace UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public class UIParticles : MaskableGraphic
    {
        [Tooltip("Спрайт частицы, если пусто берётся текстура целиком.")]
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Texture _texture;
        [Tooltip("Больше частиц одновременно не будет, лишние не рождаются.")]
        [SerializeField] private int _capacity = 128;
        [Tooltip("Размер по жизни частицы от 0 до 1.")]
        [SerializeField] private AnimationCurve _sizeOverLife = new AnimationCurve(
            new Keyframe(0f, 0f, 0f, 12f),
            new Keyframe(0.12f, 1f),
            new Keyframe(0.55f, 0.85f),
            new Keyframe(1f, 0f));
        [Tooltip("Прозрачность по жизни частицы от 0 до 1.")]
        [SerializeField] private AnimationCurve _alphaOverLife = new AnimationCurve(
            new Keyframe(0f, 1f),
            new Keyframe(0.6f, 1f),
            new Keyframe(1f, 0f));

        private struct Particle
        {
            public Vector2 Position, Velocity;
            public float Age, Life, Size, Rotation, Spin, Gravity, Drag;
            public Color Color;
        }

        private const float MaxStep = 0.1f;

        private readonly Random _random = new Random();
        private Particle[] _particles;
        private int _count;

        public int AliveCount => _count;

        public override Texture mainTexture =>
            _sprite != null ? _sprite.texture : _texture != null ? _texture : s_WhiteTexture;

        public void Emit(UIParticleBurst burst, Vector2 position, int count, float scale = 1f)
        {
            if (burst == null || count <= 0)
                return;
            // A changed _capacity reallocates the pool and drops every particle that was alive.
            if (_particles == null || _particles.Length != _capacity)
            {
                _particles = new Particle[Mathf.Max(1, _capacity)];
                _count = 0;
            }

            // Once the pool is full, the rest of the requested count is silently not spawned.
            for (int i = 0; i < count && _count < _particles.Length; i++)
            {
                float angle = Range(0f, Mathf.PI * 2f);
                var direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                _particles[_count++] = new Particle
                {
                    Position = position + direction * (Range(burst.Radius) * scale),
                    Velocity = (direction * Range(burst.Speed) + burst.BaseVelocity) * scale,
                    Life = Mathf.Max(0.01f, Range(burst.Lifetime)),
                    Size = Range(burst.Size) * scale,
                    Rotation = Range(0f, 360f),
                    Spin = Range(burst.Spin),
                    Gravity = burst.Gravity * scale,
                    Drag = burst.Drag,
                    Color = Color.Lerp(burst.ColorA, burst.ColorB, (float)_random.NextDouble())
                };
            }

            // Update turns the component off when it is empty, so it is turned back on here to
            // resume simulation.
            if (!enabled)
                enabled = true;
            SetVerticesDirty();

        }

        public void Emit(UIParticleBurst burst, Vector2 position, float scale = 1f)
        {
            if (burst != null)
                Emit(burst, position, burst.Count, scale);
        }

        public void Clear()
        {
            _count = 0;
            SetVerticesDirty();
        }

        private void Update()
        {
            if (!Application.isPlaying)
                return;
            if (_count == 0)
            {
                enabled = false;
                return;
            }

            // The step is capped at 0.1 s, so a long frame cannot throw particles far in one jump.
            // Unscaled time keeps them moving while the time scale is zero.
            Simulate(Mathf.Min(Time.unscaledDeltaTime, MaxStep));
        }

        public void Simulate(float dt)
        {
            // Runs backwards because a dead particle is replaced by the last live one. That
            // particle sits at a higher index and has already been stepped this frame, so none is
            // skipped or stepped twice.
            for (int i = _count - 1; i >= 0; i--)
            {
                ref Particle p = ref _particles[i];
                p.Age += dt;
                if (p.Age >= p.Life)
                {
                    _particles[i] = _particles[--_count];
                    continue;
                }

                // Drag acts as implicit damping: with Drag 2 and dt 0.1, velocity is multiplied by
                // 1 / 1.2 ≈ 0.83, and it never flips sign however large dt is.
                p.Velocity *= 1f / (1f + p.Drag * dt);
                p.Velocity.y -= p.Gravity * dt;
                p.Position += p.Velocity * dt;
                p.Rotation += p.Spin * dt;
            }

            SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            // Disabling the component discards every live particle.
            _count = 0;
            base.OnDisable();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (_count == 0)
                return;

            Vector4 uv = _sprite != null ? DataUtility.GetOuterUV(_sprite) : new Vector4(0f, 0f, 1f, 1f);
            // The quad is widened by the sprite's aspect ratio: a 64×32 sprite gives 2, so with
            // half = 10 the quad is 40 wide and 20 tall.
            float spriteAspect = _sprite != null && _sprite.rect.height > 0f
                ? _sprite.rect.width / _sprite.rect.height
                : 1f;
            Color tint = color;

            for (int i = 0; i < _count; i++)
            {
                Particle p = _particles[i];
                float life = p.Age / p.Life;
                float half = p.Size * 0.5f * _sizeOverLife.Evaluate(life);
                // Particles whose size curve reaches zero are not drawn at all.
                if (half <= 0f)
                    continue;

                // The per-particle colour is multiplied by the Graphic colour, and its alpha is
                // then shaped by the alpha curve.
                var particleColor = p.Color * tint;
                particleColor.a *= _alphaOverLife.Evaluate(life);
                var color32 = (Color32)particleColor;
                float angle = p.Rotation * Mathf.Deg2Rad;
                var horizontal = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (half * spriteAspect);
                var vertical = new Vector2(-Mathf.Sin(angle), Mathf.Cos(angle)) * half;

                int start = vh.currentVertCount;
                // The corners go bottom-left, top-left, top-right, bottom-right in the particle's
                // rotated frame, each mapped to the matching edge of the sprite's outer UV
                // rectangle.
                vh.AddVert(p.Position - horizontal - vertical, color32, new Vector4(uv.x, uv.y));
                vh.AddVert(p.Position - horizontal + vertical, color32, new Vector4(uv.x, uv.w));
                vh.AddVert(p.Position + horizontal + vertical, color32, new Vector4(uv.z, uv.w));
                vh.AddVert(p.Position + horizontal - vertical, color32, new Vector4(uv.z, uv.y));
                vh.AddTriangle(start, start + 1, start + 2);
                vh.AddTriangle(start + 2, start + 3, start);
            }
        }

        private float Range(Vector2 range) => Range(range.x, range.y);
        /// <summary>
        /// Uniform draw from min to max; the Vector2 overload reads x as min and y as max.
        /// </summary>
        private float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);
    }
}
