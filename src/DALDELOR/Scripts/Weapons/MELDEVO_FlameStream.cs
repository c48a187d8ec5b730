/*
 * Draws a flamethrower stream by emitting particles by hand into several layer systems, and adds
 * hit smoke and a light at the nozzle. A shooter calls QueueSpray once per frame per barrel;
 * LateUpdate then reads the final eye and muzzle positions, checks for a wall in front, and calls
 * Spray, SetLight and SetNearClip. Spray spreads each layer's emission rate over frames with a
 * per-barrel carry-over and can move a layer into the eye's space. Setup shapes gravity and drag
 * on every layer's system and does not depend on the per-frame path. EmitHitSmoke and SetLight can
 * also be called directly.
 */
using System;
using UnityEngine;

namespace DALDELOR.Scripts.Weapons
{
    /// <summary>
    /// Визуал огнемётной струи: слои частиц, которые выпускаются вручную от сопла,
    /// дым в точке попадания и свет на выстреле.
    /// </summary>
    /// <remarks>
    /// Параметры выпуска лежат в префабе, скрипт их не перетирает.
    /// </remarks>
    [DefaultExecutionOrder(10000)]
    public class MELDEVO_FlameStream : MonoBehaviour
    {
        /// <summary>
        /// Число стволов: у каждого свой счётчик выпуска. Индекс ствола — первый параметр
        /// Spray и QueueSpray.
        /// </summary>
        private const int Guns = 2;

        /// <summary>
        /// Число ключей кривой затухания скорости.
        /// </summary>
        private const int DragCurveKeys = 6;

        /// <summary>
        /// Turned on through AddSource and off through RemoveSource, always in pairs, tracked by
        /// _lightOn.
        /// </summary>
        [Tooltip("свет от струи")]
        public PPRHD_PlayerFireLight flameLight;

        /// <summary>
        /// Light state already sent to flameLight, so repeated SetLight calls with the same value
        /// do not add or remove extra sources.
        /// </summary>
        private bool _lightOn;

        /// <summary>
        /// Created on first use in SetNearClip and reused for every layer renderer.
        /// </summary>
        private MaterialPropertyBlock _nearClipBlock;

        /// <summary>
        /// Гравитация и сопротивление воздуха для всех слоёв.
        /// </summary>
        public void Setup(float gravity, float drag, float lifetime)
        {
            // Гравитация задаётся в м/с², а gravityModifier — множитель физической гравитации.
            float earth = Physics.gravity.magnitude;
            // Converts an absolute gravity into a multiplier of the physics gravity: for example
            // 4.905 with Physics.gravity of 9.81 gives 0.5. With zero physics gravity the modifier
            // is 0.
            float fraction = earth > 0f ? gravity / earth : 0f;
            for (int i = 0; i < layers.Length; i++)
            {
                var layer = layers[i];
                // Empty slots and layers without a system are skipped here, in SetNearClip and in
                // Spray.
                if (layer == null || !layer.system)
                    continue;

                var main = layer.system.main;
                main.gravityModifier = fraction;

                // Экспоненциальное затухание скорости за жизнь частицы слоя.
                float layerLifetime = lifetime * layer.lifetimeScale;
                // Six keys at t = 0, 0.2 … 1 of the particle's normalized age. Each holds
                // exp(-drag · layer lifetime · t): with drag 2 and a layer lifetime of 0.5 s, the
                // last key is exp(-1) ≈ 0.37 of the starting speed.
                var keys = new Keyframe[DragCurveKeys];
                for (int k = 0; k < DragCurveKeys; k++)
                {
                    float t = k / (float)(DragCurveKeys - 1);
                    keys[k] = new Keyframe(t, Mathf.Exp(-drag * layerLifetime * t));
                }
                var curve = new AnimationCurve(keys);
                // Weight 0 smooths each key's tangents so speed falls along a curve and not in
                // straight segments between keys.
                for (int k = 0; k < DragCurveKeys; k++)
                    curve.SmoothTangents(k, 0f);

                var velocity = layer.system.velocityOverLifetime;
                // The module is turned on only when drag is positive. The x, y and z components
                // are zeroed so it adds no velocity of its own and only scales speed through the
                // curve.
                velocity.enabled = drag > 0f;
                velocity.x = 0f;
                velocity.y = 0f;
                velocity.z = 0f;
                velocity.speedModifier = new ParticleSystem.MinMaxCurve(1f, curve);
            }
        }

        /// <summary>
        /// Выстрел откладывается до LateUpdate, чтобы положение глаза и сопла было уже окончательным.
        /// </summary>
        public void QueueSpray(int gun, Transform muzzle, Transform eye, float aimDistance,
            Vector3 inherited, float speed, float spread, float lifetime, int wallMask)
        {
            // Out-of-range barrel indices are clamped to 0 or 1, not rejected.
            gun = Mathf.Clamp(gun, 0, Guns - 1);
            // A second call for the same barrel in one frame replaces the first, so at most one
            // spray per barrel is sent in each LateUpdate.
            _queued[gun] = new QueuedSpray
            {
                Active = true,
                Muzzle = muzzle,
                Eye = eye,
                AimDistance = aimDistance,
                Inherited = inherited,
                Speed = speed,
                Spread = spread,
                Lifetime = lifetime,
                WallMask = wallMask,
            };
        }

        /// <summary>
        /// Выпускает отложенные выстрелы, ставит свет и ближнюю границу отрисовки.
        /// </summary>
        private void LateUpdate()
        {
            // DefaultExecutionOrder(10000) puts this LateUpdate after scripts with lower order, so
            // the transforms read here have already been moved this frame.
            float dt = Time.deltaTime;
            bool any = false;
            float nearClip = float.MaxValue;
            for (int i = 0; i < Guns; i++)
            {
                // Copies the struct, then clears the slot's flag. A request is used once even when
                // its transforms are gone and it is skipped.
                var queued = _queued[i];
                if (!queued.Active)
                    continue;
                _queued[i].Active = false;
                if (!queued.Muzzle || !queued.Eye)
                    continue;

                var eye = queued.Eye.position;
                var muzzle = queued.Muzzle.position;
                // Aims from the muzzle at a point AimDistance ahead of the eye, so the stream
                // meets the crosshair line at that distance and not along the muzzle's own
                // forward.
                var direction = (eye + queued.Eye.forward * queued.AimDistance - muzzle).normalized;
                var velocity = direction * queued.Speed + queued.Inherited;
                // The light follows only the first barrel that fires in the frame.
                if (!any)
                {
                    any = true;
                    SetLight(true, muzzle, direction);
                }

                // Видимая струя начинается на muzzleInset глубже в дуле. Если между глазом и
                // этой точкой стена, струя начинается у стены и стелется вдоль неё.
                bool wall = Physics.Linecast(eye, muzzle - direction * muzzleInset,
                    out var hit, queued.WallMask, QueryTriggerInteraction.Ignore);
                // On a wall hit, the start is moved 0.15 m out along the wall normal. The velocity
                // is flattened onto the wall plane and halved, so particles slide along the
                // surface and do not go into it.
                var near = wall ? hit.point + hit.normal * 0.15f : muzzle - direction * muzzleInset;
                if (wall)
                    velocity = Vector3.ProjectOnPlane(velocity, hit.normal) * 0.5f;
                // Depth of the start point along the eye's forward; the smallest over both barrels
                // is kept. Example: eye at the origin facing +Z, start at (0.3, -0.2, 0.5) gives
                // 0.5.
                nearClip = Mathf.Min(nearClip, Vector3.Dot(near - eye, queued.Eye.forward));
                Spray(i, near, velocity, queued.Spread, queued.Lifetime, dt, queued.Eye,
                    queued.Inherited);
            }

            // With no barrel firing this frame the light goes off, and the near-clip value on the
            // materials stays as last set.
            if (!any)
            {
                SetLight(false, Vector3.zero, Vector3.zero);
                return;
            }

            SetNearClip(nearClip);
        }

        /// <summary>
        /// Передаёт глубину начала струи в материалы слоёв, у которых есть _NearClip.
        /// </summary>
        private void SetNearClip(float depth)
        {
            // GetPropertyBlock before SetFloat keeps whatever else is already stored in the
            // renderer's block.
            _nearClipBlock ??= new MaterialPropertyBlock();
            for (int i = 0; i < layers.Length; i++)
            {
                var layer = layers[i];
                if (layer == null || !layer.system)
                    continue;
                // Checked once per layer: if the shared material lacks _NearClip at that moment,
                // NearClipRenderer stays null and the layer is not checked again.
                if (!layer.NearClipChecked)
                {
                    layer.NearClipChecked = true;
                    var renderer = layer.system.GetComponent<ParticleSystemRenderer>();
                    var material = renderer ? renderer.sharedMaterial : null;
                    layer.NearClipRenderer = material && material.HasProperty(NearClipId) ? renderer : null;
                }
                var target = layer.NearClipRenderer;
                if (target)
                {
                    target.GetPropertyBlock(_nearClipBlock);
                    _nearClipBlock.SetFloat(NearClipId, depth);
                    target.SetPropertyBlock(_nearClipBlock);
                }
            }
        }

        private static readonly int NearClipId = Shader.PropertyToID("_NearClip");

        /// <summary>
        /// Выпускает частицы всех слоёв для одного ствола за прошедший кадр.
        /// </summary>
        /// <param name="gun">Ствол, 0 или 1, каждый со своим счётчиком выпуска</param>
        /// <param name="position">Мировая позиция выброса.</param>
        /// <param name="velocity">Мировая скорость струи.</param>
        /// <param name="spread">Добавочный случайный разлёт скорости.</param>
        /// <param name="lifetime">Базовая жизнь частицы, каждый слой множит её на
        /// lifetimeScale.</param>
        /// <param name="deltaTime">Прошедшее время: набег счётчика и сдвиг выброса внутри кадра.</param>
        /// <param name="eye">Глаз для слоёв, летящих в пространстве камеры, null — только мир.</param>
        /// <param name="inherited">Унаследованная скорость стрелка.</param>
        public void Spray(int gun, Vector3 position, Vector3 velocity, float spread,
            float lifetime, float deltaTime, Transform eye = null, Vector3 inherited = default)
        {
            // Same clamp as QueueSpray, so a direct caller with a bad index shares barrel 0 or 1's
            // carry-over.
            gun = Mathf.Clamp(gun, 0, Guns - 1);
            // Позицию задаём сами, форма выпуска из префаба на неё не влияет.
            var burstParams = new ParticleSystem.EmitParams {applyShapeToPosition = false};
            for (int i = 0; i < layers.Length; i++)
            {
                var layer = layers[i];
                if (layer == null || !layer.system)
                    continue;

                // Recreates the carry-over array when it is missing or shorter than the barrel
                // count.
                if (layer.Debt == null || layer.Debt.Length < Guns)
                    layer.Debt = new float[Guns];
                // Emission owed accumulates as rate · deltaTime, and only whole particles are
                // emitted, with the fraction kept for next time. At rate 60 and 0.016 s frames:
                // 0.96 → none, then 1.92 → one particle, leaving 0.92.
                layer.Debt[gun] += layer.rate * deltaTime;
                int count = Mathf.FloorToInt(layer.Debt[gun]);
                if (count <= 0)
                    continue;
                layer.Debt[gun] -= count;

                // Eye-following needs both the layer flag and an eye. Without an eye the layer is
                // emitted in world space, whatever its simulation space was left at.
                bool follow = layer.followEye && eye;
                if (follow)
                    FollowEye(layer.system, eye);
                var layerPosition = position;
                // The shooter's velocity is taken out here and added back per particle only for
                // world layers. Eye-space layers already move with the eye, so it is dropped for
                // them.
                var layerVelocity = velocity - inherited;
                var layerInherited = inherited;
                if (follow)
                {
                    layerPosition = eye.InverseTransformPoint(position);
                    layerVelocity = eye.InverseTransformDirection(layerVelocity);
                    layerInherited = Vector3.zero;
                }

                // A cone is used if either angle or radius is set; the speed of the stream is kept
                // and only its direction is turned.
                bool cone = layer.coneAngle > 0f || layer.coneRadius > 0f;
                float length = layerVelocity.magnitude;
                // Near-zero velocity falls back to Vector3.forward as the cone axis to avoid
                // dividing by zero.
                var axis = length > 0.0001f ? layerVelocity / length : Vector3.forward;
                float life = lifetime * layer.lifetimeScale;
                float jitter = layer.velocityJitter + spread;
                var sizeCurve = layer.system.main.startSize;
                // Global and per-layer size scales multiply. Particles are emitted in world or eye
                // space, so the transform's scale does not apply.
                float sizeScale = this.sizeScale * layer.sizeScale;

                for (int k = 0; k < count; k++)
                {
                    var particleVelocity = layerVelocity;
                    var particlePosition = layerPosition;
                    if (cone)
                    {
                        var across = RandomAcross(axis);
                        // The square root of a uniform random number spreads start points evenly
                        // over the disc's area. The same ratio sets the tilt, so particles at the
                        // rim fly at the full cone angle. Example: coneAngle 20 and ratio 0.5 give
                        // 10° and half of coneRadius from the axis.
                        float ratio = Mathf.Sqrt(UnityEngine.Random.value);
                        float angle = layer.coneAngle * Mathf.Deg2Rad * ratio;
                        particleVelocity = (axis * Mathf.Cos(angle) + across * Mathf.Sin(angle)) * length;
                        particlePosition += across * (layer.coneRadius * ratio);
                    }

                    // Сдвиг по скорости на случайную долю кадра, чтобы выброс не шёл рывками.
                    particleVelocity += layerInherited + UnityEngine.Random.insideUnitSphere * jitter;
                    // The random fraction of deltaTime places particles as if they had been
                    // emitted at different moments within the frame.
                    burstParams.position = particlePosition + particleVelocity * (UnityEngine.Random.value * deltaTime);
                    burstParams.velocity = particleVelocity;
                    // lifetimeJitter 0.1 gives a lifetime between 0.9 and 1.1 of the layer's
                    // lifetime.
                    burstParams.startLifetime = life * (1f + UnityEngine.Random.Range(
                        -layer.lifetimeJitter, layer.lifetimeJitter));
                    burstParams.startSize = RollStartSize(sizeCurve) * sizeScale;
                    layer.system.Emit(burstParams, 1);
                }
            }
        }

        /// <summary>
        /// Клуб дыма в точке попадания струи.
        /// </summary>
        /// <param name="point">Точка попадания</param>
        /// <param name="direction">Направление струи</param>
        public void EmitHitSmoke(Vector3 point, Vector3 direction)
        {
            var hitSmoke = this.hitSmoke;
            // Does nothing without a system or with a count of zero or less.
            if (hitSmoke == null || !hitSmoke.system || hitSmoke.count <= 0)
                return;

            // Points from the hit back toward the shooter; pushing smoke this way keeps the
            // target's body from hiding it.
            var back = -direction.normalized;
            var burstParams = new ParticleSystem.EmitParams {applyShapeToPosition = false};
            for (int i = 0; i < hitSmoke.count; i++)
            {
                burstParams.position = point + back * hitSmoke.pushOut +
                                       UnityEngine.Random.insideUnitSphere * hitSmoke.positionJitter;
                // Each puff rises at a random speed between riseSpeed.x and riseSpeed.y, drifts
                // back at backSpeed and gets a random jitter.
                burstParams.velocity = Vector3.up * UnityEngine.Random.Range(
                    hitSmoke.riseSpeed.x, hitSmoke.riseSpeed.y) + back * hitSmoke.backSpeed +
                    UnityEngine.Random.insideUnitSphere * hitSmoke.velocityJitter;
                hitSmoke.system.Emit(burstParams, 1);
            }
        }

        /// <summary>
        /// Случайное направление перпендикулярно оси струи.
        /// </summary>
        private static Vector3 RandomAcross(Vector3 direction)
        {
            // Crossing with world up gives a perpendicular. When the direction is almost vertical
            // that cross product nearly vanishes, so world right is used instead.
            var across = Vector3.Cross(direction, Vector3.up);
            if (across.sqrMagnitude < 0.0001f)
                across = Vector3.Cross(direction, Vector3.right);
            // Spinning the perpendicular by a random 0–360° around the axis gives a random
            // direction on the circle around it, at unit length.
            return Quaternion.AngleAxis(UnityEngine.Random.value * 360f, direction)
                              * across.normalized;
        }

        /// <summary>
        /// Случайный начальный размер по Start Size системы.
        /// </summary>
        private static float RollStartSize(ParticleSystem.MinMaxCurve size)
        {
            // Follows the system's Start Size mode: a fixed value, a uniform pick between two
            // values, or, for curve modes, Evaluate at a random time and a random blend between
            // min and max.
            switch (size.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    return size.constant;
                case ParticleSystemCurveMode.TwoConstants:
                    return UnityEngine.Random.Range(size.constantMin, size.constantMax);
                default:
                    return size.Evaluate(UnityEngine.Random.value, UnityEngine.Random.value);
            }
        }

        /// <summary>
        /// Переводит систему слоя в пространство глаза.
        /// </summary>
        private static void FollowEye(ParticleSystem system, Transform eye)
        {
            var main = system.main;
            // Returns early when the system already uses this eye as its custom space, so the
            // setting is not written again every frame.
            if (main.simulationSpace == ParticleSystemSimulationSpace.Custom && main.customSimulationSpace == eye)
                return;
            main.simulationSpace = ParticleSystemSimulationSpace.Custom;
            main.customSimulationSpace = eye;
        }

        /// <summary>
        /// Включает свет струи перед соплом или снимает его.
        /// </summary>
        public void SetLight(bool on, Vector3 muzzle, Vector3 direction)
        {
            if (!flameLight)
                return;

            // While on, the light is moved every call to lightForward metres ahead of the muzzle
            // along the stream.
            if (on)
                flameLight.transform.position = muzzle + direction * lightForward;

            if (on == _lightOn)
                return;
            _lightOn = on;
            if (on)
                flameLight.AddSource();
            else
                flameLight.RemoveSource(false);
        }

        /// <summary>
        /// One pending request per barrel, filled by QueueSpray and cleared in LateUpdate.
        /// </summary>
        private readonly QueuedSpray[] _queued = new QueuedSpray[Guns];

        [Tooltip("общий множитель размера всех частиц струи, transform scale на неё не действует так как частицы выпускаются в мире")]
        public float sizeScale = 1f;

        [Tooltip("на сколько метров видимая струя начинается глубже в дуле, чтобы спрайт пушки перекрывал её начало, огненные комки и ракеты вылетают из сопла как раньше")]
        public float muzzleInset = 0.12f;

        [Tooltip("слои частиц струи: свечение, языки пламени, искры")]
        public Layer[] layers = Array.Empty<Layer>();

        [Tooltip("чёрный дым от врага, в которого попадает струя")]
        public HitSmoke hitSmoke = new HitSmoke();

        [Tooltip("на сколько метров свет вынесен вперёд от сопла")]
        public float lightForward = 2f;

        /// <summary>
        /// Слой струи — своя система частиц.
        /// </summary>
        [Serializable]
        public class Layer
        {
            public ParticleSystem system;

            [Tooltip("угол конуса разлёта в градусах вокруг направления струи, 0 = без конуса")]
            [Range(0f, 90f)]
            public float coneAngle;

            [Tooltip("радиус круга у сопла в метрах, из которого вылетают частицы, крайние летят по краю конуса")]
            public float coneRadius;

            [Tooltip("слой летит в пространстве камеры и не отрывается от сопла при стрейфе, для короткого вытянутого ядра струи")]
            public bool followEye;

            [Tooltip("сколько частиц в секунду вылетает из одного сопла")]
            public float rate = 60f;

            [Tooltip("разлёт скоростей частиц вокруг скорости струи м/с")]
            public float velocityJitter = 1.5f;

            [Tooltip("во сколько раз частица живёт дольше огненного комка")]
            public float lifetimeScale = 1f;

            [Tooltip("насколько жизнь частицы случайно отличается")]
            [Range(0f, 1f)]
            public float lifetimeJitter = 0.1f;

            [Tooltip("множитель размера частиц этого слоя поверх Start Size системы")]
            public float sizeScale = 1f;

            /// <summary>
            /// Set on the first SetNearClip pass for this layer; NearClipRenderer holds that pass's
            /// result.
            /// </summary>
            [NonSerialized]
            public bool NearClipChecked;

            /// <summary>Рендерер слоя с _NearClip, null — свойства нет.</summary>
            [NonSerialized]
            public ParticleSystemRenderer NearClipRenderer;

            /// <summary>Остаток выпуска, свой у каждого ствола.</summary>
            [NonSerialized]
            public float[] Debt = new float[Guns];
        }

        /// <summary>
        /// Дым в точке попадания струи.
        /// </summary>
        [Serializable]
        public class HitSmoke
        {
            public ParticleSystem system;

            [Tooltip("сколько частиц дыма в одном клубе")]
            public int count = 1;

            [Tooltip("скорость подъёма дыма м/с, от и до")]
            public Vector2 riseSpeed = new Vector2(0.8f, 1.6f);

            [Tooltip("скорость дыма от тела к стрелку м/с")]
            public float backSpeed = 0.5f;

            [Tooltip("случайный разлёт скорости дыма м/с")]
            public float velocityJitter = 0.4f;

            [Tooltip("на сколько метров дым вынесен из тела к стрелку, чтобы тело его не прятало")]
            public float pushOut = 0.15f;

            [Tooltip("случайный сдвиг места клуба в метрах")]
            public float positionJitter = 0.12f;
        }

        /// <summary>
        /// Everything LateUpdate needs to fire one barrel, kept until the transforms have their
        /// final positions for the frame.
        /// </summary>
        private struct QueuedSpray
        {
            public bool Active;

            public Transform Muzzle;
            public Transform Eye;
            public float AimDistance;
            public Vector3 Inherited;
            public float Speed;
            public float Spread;
            public float Lifetime;
            public int WallMask;
        }
    }
}
