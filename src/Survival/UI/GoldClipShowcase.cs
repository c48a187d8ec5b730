/*
 * Shows a gold clip reward in the UI and reports the amount through Landed once the show ends.
 * Play starts a phase machine: Hidden, then Appear (scale-in), Hold (glow and twinkles), then Fly
 * (an arc toward the world point from Target), then back to Hidden. Update drives the phases only
 * while the component is enabled. It is enabled for a show and disabled once the flyer is hidden
 * and the counter burst has finished. A Play call during Appear or Hold adds to the shown sum. A
 * call during Fly lands the current clip first. An inactive object or an OnDisable mid-show hands
 * the amount to Landed at once instead of dropping it.
 */
using System;
using FMODUnity;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Survival.UI
{
    /// <summary>
    /// _flyer, _flyerGroup and _glow must be assigned, because initialization and the update path
    /// use them without null checks. _burst, _amount and both particle systems may be left empty.
    /// </summary>
    public class GoldClipShowcase : MonoBehaviour
    {
        [Tooltip("Скрепка со свечением, её место в префабе это место показа.")]
        [SerializeField] private RectTransform _flyer;
        /// <summary>
        /// Its alpha fades the flyer out during Fly only when Target gives no point.
        /// </summary>
        [SerializeField] private CanvasGroup _flyerGroup;
        [Tooltip("Свечение за скрепкой, его цвет берётся из Image.")]
        [SerializeField] private Image _glow;
        /// <summary>
        /// Optional; it shows the pending sum as "+N" and fades during flight.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _amount;
        [Tooltip("Вспышка у счётчика при прилёте.")]
        [SerializeField] private Image _burst;

        [Header("Время")]
        [SerializeField] private float _appearDuration = 0.2f;
        [SerializeField] private float _holdDuration = 0.5f;
        [SerializeField] private float _flyDuration = 0.35f;
        [SerializeField] private float _burstDuration = 0.3f;

        [Header("Движение")]
        [Tooltip("Насколько скрепка перерастает свой размер при появлении.")]
        [SerializeField] private float _appearOvershoot = 2f;
        [Tooltip("Насколько полёт выгибается дугой вверх.")]
        [SerializeField] private float _flyArc = 120f;
        /// <summary>
        /// Reached at arrival, interpolated with t = x*x rather than linear flight time.
        /// </summary>
        [SerializeField] private float _flyEndScale = 0.25f;
        [Tooltip("Подскок когда во время показа подобрали ещё одну.")]
        [SerializeField] private float _restackPunch = 0.25f;
        [SerializeField] private float _restackPunchDuration = 0.2f;

        [Header("Наклон")]
        [Tooltip("Случайный наклон при появлении в градусах, мин и макс, сторона тоже случайная.")]
        [SerializeField] private Vector2 _appearTilt = new Vector2(12f, 25f);
        [Tooltip("За сколько секунд наклон выправляется.")]
        [SerializeField] private float _tiltSettleDuration = 0.4f;
        [Tooltip("Насколько скрепка проскакивает ровное положение перед тем как встать, 0 без перелёта.")]
        [SerializeField] private float _tiltOvershoot = 2f;

        [Header("Свечение")]
        [Tooltip("Градусы в секунду.")]
        [SerializeField] private float _glowSpin = 40f;
        /// <summary>
        /// Glow scale swings between 1 - _glowPulse and 1 + _glowPulse.
        /// </summary>
        [SerializeField] private float _glowPulse = 0.08f;
        [Tooltip("Пульсов в секунду.")]
        [SerializeField] private float _glowPulseRate = 2.5f;
        [SerializeField] private float _burstStartScale = 0.3f;
        [SerializeField] private float _burstEndScale = 1f;

        [Header("Звук")]
        [Tooltip("Играет когда скрепка появляется, на каждую подобранную вместе с обычным звуком подбора.")]
        [EventRef][SerializeField] private string _appearSound = "event:/SFX/UI/SecretDiscovered";
        [Tooltip("Играет когда скрепка залетела в счётчик.")]
        [EventRef][SerializeField] private string _landSound = "event:/SFX/UI/MarkerComplete";

        [Header("Частицы")]
        [Tooltip("Золотые блики.")]
        [SerializeField] private UIParticles _sparks;
        [Tooltip("Блики разлетаются при появлении.")]
        [SerializeField] private UIParticleBurst _appearSparks = new UIParticleBurst
        {
            Count = 34,
            Radius = new Vector2(0f, 30f),
            Speed = new Vector2(500f, 1300f),
            Lifetime = new Vector2(0.5f, 0.9f),
            Size = new Vector2(50f, 110f),
            Spin = new Vector2(-200f, 200f),
            Gravity = 500f,
            Drag = 3f,
            ColorA = SparkColorA,
            ColorB = SparkColorB,
        };
        [Tooltip("Мини скрепки как конфетти.")]
        [SerializeField] private UIParticles _clips;
        [Tooltip("Мини скрепки подлетают при появлении и падают.")]
        [SerializeField] private UIParticleBurst _appearClips = new UIParticleBurst
        {
            Count = 7,
            Radius = new Vector2(0f, 20f),
            Speed = new Vector2(300f, 700f),
            BaseVelocity = new Vector2(0f, 300f),
            Lifetime = new Vector2(0.8f, 1.1f),
            Size = new Vector2(34f, 52f),
            Spin = new Vector2(-540f, 540f),
            Gravity = 1100f,
            Drag = 1.5f,
        };
        /// <summary>
        /// Count is ignored because Twinkle always passes an explicit count.
        /// </summary>
        [Tooltip("Мерцание вокруг пока скрепка висит, Count не используется.")]
        [SerializeField] private UIParticleBurst _twinkle = new UIParticleBurst
        {
            Radius = new Vector2(100f, 240f),
            Speed = new Vector2(0f, 30f),
            Lifetime = new Vector2(0.25f, 0.45f),
            Size = new Vector2(40f, 90f),
            Spin = new Vector2(-90f, 90f),
            Gravity = -40f,
            Drag = 0f,
            ColorA = SparkColorA,
            ColorB = SparkColorB,
        };
        [Tooltip("Бликов в секунду пока скрепка висит.")]
        [SerializeField] private float _twinkleRate = 16f;
        [Tooltip("Шлейф за летящей скрепкой, Count не используется.")]
        [SerializeField] private UIParticleBurst _trail = new UIParticleBurst
        {
            Radius = new Vector2(0f, 12f),
            Speed = new Vector2(20f, 90f),
            Lifetime = new Vector2(0.3f, 0.5f),
            Size = new Vector2(36f, 70f),
            Spin = new Vector2(-120f, 120f),
            Gravity = 150f,
            Drag = 2f,
            ColorA = SparkColorA,
            ColorB = SparkColorB,
        };
        [Tooltip("Через сколько точек пути рождается блик шлейфа.")]
        [SerializeField] private float _trailSpacing = 18f;
        [Tooltip("Искры у счётчика при прилёте.")]
        [SerializeField] private UIParticleBurst _landSparks = new UIParticleBurst
        {
            Count = 18,
            Radius = new Vector2(0f, 8f),
            Speed = new Vector2(200f, 600f),
            Lifetime = new Vector2(0.3f, 0.55f),
            Size = new Vector2(30f, 64f),
            Spin = new Vector2(-200f, 200f),
            Gravity = 300f,
            Drag = 3f,
            ColorA = SparkColorA,
            ColorB = SparkColorB,
        };
        [SerializeField] private UIParticleBurst _landClips = new UIParticleBurst
        {
            Count = 4,
            Radius = Vector2.zero,
            Speed = new Vector2(120f, 280f),
            BaseVelocity = new Vector2(0f, 180f),
            Lifetime = new Vector2(0.5f, 0.75f),
            Size = new Vector2(20f, 30f),
            Spin = new Vector2(-540f, 540f),
            Gravity = 900f,
            Drag = 1.5f,
        };

        [Header("Предпросмотр")]
        [Tooltip("Где в предпросмотре стоит счётчик, от левого верхнего угла. Нужно только кнопке в редакторе, в игре цель даёт худ.")]
        [SerializeField] private Vector2 _previewCounterOffset = new Vector2(60f, -70f);

        /// <summary>
        /// Static, so both colors exist before the instance field initializers that copy them into
        /// the bursts.
        /// </summary>
        private static readonly Color SparkColorA = new Color(1f, 0.7f, 0.1f, 1f);
        private static readonly Color SparkColorB = new Color(1f, 0.92f, 0.45f, 1f);

        /// <summary>
        /// Caps the frame step, so a 0.5 s hitch advances the animation by only 0.1 s.
        /// </summary>
        private const float MaxStep = 0.1f;

        private enum Phase
        {
            Hidden,
            Appear,
            Hold,
            Fly,
        }

        /// <summary>
        /// Receives the sum of all Play amounts merged into one show.
        /// </summary>
        public event Action<int> Landed;

        /// <summary>
        /// Returns the counter's world position, or null when there is none. It is queried every
        /// Fly frame and again at landing.
        /// </summary>
        public Func<Vector3?> Target { get; set; }

        private bool _initialized;
        private Phase _phase;
        private int _pending;
        private float _phaseTime;
        private float _visibleTime; // от момента показа, по нему крутится свечение
        /// <summary>
        /// float.MaxValue means no punch is running; adding dt keeps it far past the duration.
        /// </summary>
        private float _punchTime = float.MaxValue;
        private Vector3 _home;
        private Color _glowColor;
        private Color _burstColor;
        private float _twinkleCarry;
        private Vector2 _trailLast;
        private float _trailCarry;
        private float _tilt;
        private float _tiltTime = float.MaxValue;
        private readonly System.Random _random = new System.Random();
        /// <summary>
        /// Whether the counter burst is running is read from its GameObject's active flag, not from
        /// a separate field.
        /// </summary>
        private bool IsBurstPlaying => _burst != null && _burst.gameObject.activeSelf;
        private float _burstTime = float.MaxValue;

        private void Awake() => EnsureInitialized();

        /// <summary>
        /// Called from both Awake and Play, because Unity skips Awake on an object that has never
        /// been active and Play can arrive first.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_initialized)
                return;

            _initialized = true;
            // The prefab position is captured once, so every show starts from the same place even
            // after a flight moved the flyer.
            _home = _flyer.localPosition;
            // The inspector colors are kept as bases, so later alpha changes multiply the original
            // rather than compound.
            _glowColor = _glow.color;
            if (_burst != null)
                _burstColor = _burst.color;

            _flyer.gameObject.SetActive(false);
            if (_burst != null)
                _burst.gameObject.SetActive(false);

            enabled = false; // включается на время показа
        }

        public void Play(int amount)
        {
            // Zero or negative amounts do nothing and never raise Landed.
            if (amount <= 0)
                return;

            EnsureInitialized();
            if (!gameObject.activeInHierarchy)
            {
                // Неактивный объект не анимирует, сумма отдаётся сразу.
                Landed?.Invoke(amount);
                return;
            }

            // Sound and appear particles fire on every call, including calls merged into a running
            // show.
            PlaySound(_appearSound);

            Vector3 appear = _flyer.parent.TransformPoint(_home);
            EmitAt(_sparks, _appearSparks, appear);
            EmitAt(_clips, _appearClips, appear);
            // A new random tilt is picked on each call; UpdateTilt then settles from it.
            StartTilt();

            switch (_phase)
            {
                case Phase.Appear:
                case Phase.Hold:
                    // Скрепка ещё на месте: сумма копится, подскок, пауза в Hold начинается заново.
                    _pending += amount;
                    RefreshAmount();
                    if (_phase == Phase.Hold)
                        _phaseTime = 0f;
                    _punchTime = 0f;
                    return;
                case Phase.Fly:
                    // Летящая скрепка долетает сразу, новая стартует с нуля.
                    Land();
                    break;
            }

            // Reached from Hidden, or after Land has finished a clip that was still flying.
            _pending = amount;
            RefreshAmount();
            _flyer.localPosition = _home;
            // Starts at zero because OutBack(0, k) is 1 - (k + 1) + k = 0, so the Appear curve
            // continues smoothly.
            _flyer.localScale = Vector3.zero;
            // Applied now because UpdateTilt first runs on the next Update.
            _flyer.localRotation = Quaternion.Euler(0f, 0f, _tilt);
            _flyerGroup.alpha = 1f;
            _flyer.gameObject.SetActive(true);
            _phase = Phase.Appear;
            _phaseTime = 0f;
            _visibleTime = 0f;
            _punchTime = float.MaxValue;
            _twinkleCarry = 0f;
            enabled = true;
        }

        private void Update()
        {
            // Unscaled time keeps the show running while Time.timeScale is 0.
            float dt = Mathf.Min(Time.unscaledDeltaTime, MaxStep);
            if (_phase != Phase.Hidden)
                UpdateFlyer(dt);

            // Runs outside the phase check so a landing burst finishes after the flyer is hidden.
            UpdateBurst(dt);

            // Update stops only when both the flyer and the burst are done.
            if (_phase == Phase.Hidden && !IsBurstPlaying)
                enabled = false;
        }

        private void UpdateFlyer(float dt)
        {
            _phaseTime += dt;
            _visibleTime += dt;
            _punchTime += dt;

            UpdateTilt(dt);

            _glow.rectTransform.localRotation = Quaternion.Euler(0f, 0f, _glowSpin * _visibleTime);
            // One full sine cycle every 1 / _glowPulseRate seconds of visible time.
            float pulse = _glowPulse * Mathf.Sin(_visibleTime * _glowPulseRate * 2f * Mathf.PI);
            // Подскок затухает от 1 до 0 за `_restackPunchDuration`.
            float restack = _punchTime < _restackPunchDuration
                ? 1f + _restackPunch * (1f - _punchTime / _restackPunchDuration)
                : 1f;

            switch (_phase)
            {
                case Phase.Appear:
                {
                    // At t = 1 the scale is exactly 1 (times the punch), so Hold begins without a
                    // jump.
                    float t = Mathf.Clamp01(_phaseTime / _appearDuration);
                    _flyer.localScale = Vector3.one * (OutBack(t, _appearOvershoot) * restack);
                    SetGlow(t, pulse);
                    Twinkle(dt);
                    if (t >= 1f)
                        StartPhase(Phase.Hold);
                    break;
                }
                case Phase.Hold:
                    _flyer.localScale = Vector3.one * restack;
                    SetGlow(1f, pulse);
                    Twinkle(dt);
                    // A merged Play resets _phaseTime, so each extra pickup restarts the full
                    // hold.
                    if (_phaseTime >= _holdDuration)
                    {
                        StartPhase(Phase.Fly);
                        // The trail measures distance from where the flyer stood when Fly began.
                        _trailLast = _flyer.localPosition;
                        _trailCarry = 0f;
                    }
                    break;
                case Phase.Fly:
                    float x = Mathf.Clamp01(_phaseTime / _flyDuration);
                    // Without a target the clip fades in place over _flyDuration, and Land plays
                    // no burst or sound.
                    Vector3? target = Target?.Invoke();
                    if (target != null)
                    {
                        // The target is converted into the flyer's parent space, where _home and
                        // the arc are defined.
                        FlyTo(_flyer.parent.InverseTransformPoint(target.Value), x, pulse);
                        Trail();
                    }
                    else
                        _flyerGroup.alpha = 1f - x;

                    if (x >= 1f)
                        Land();
                    break;
            }
        }

        private void FlyTo(Vector3 to, float x, float pulse)
        {
            to.z = _home.z;
            // At x = 0.5, t is 0.25, so the flyer is a quarter of the way along but at the top of
            // its arc.
            float t = x * x; //  разгоняется к концу
            Vector3 delta = to - _home;
            // Перпендикуляр к пути, всегда смотрит вверх, по нему выгибается дуга.
            Vector3 side = new Vector3(-delta.y, delta.x, 0f).normalized;
            if (side.y < 0f)
                side = -side;
            // sin(x*pi) is zero at both ends, so the flight starts at home and ends exactly on the
            // target.
            _flyer.localPosition = Vector3.LerpUnclamped(_home, to, t)
                + side * (Mathf.Sin(x * Mathf.PI) * _flyArc);
            _flyer.localScale = Vector3.one * Mathf.Lerp(1f, _flyEndScale, t);

            SetGlow(1f - t, pulse);
            if (_amount != null)
                _amount.alpha = 1f - Mathf.Clamp01(x * 3f);
        }

        private void Land()
        {
            // The sum is copied first because Hide clears _pending.
            int pending = _pending;
            Vector3? target = Target?.Invoke();
            if (target != null)
            {
                StartBurst(target.Value);
                PlaySound(_landSound);
                EmitAt(_sparks, _landSparks, target.Value);
                EmitAt(_clips, _landClips, target.Value);
            }
            // Hide runs before Landed, so a handler that calls Play sees Hidden and starts a fresh
            // show.
            Hide();
            Landed?.Invoke(pending);
        }

        private void Hide()
        {
            _pending = 0;
            _phase = Phase.Hidden;
            // The component stays enabled here; Update disables it once any burst is over.
            _flyer.gameObject.SetActive(false);
        }

        private void SetGlow(float alpha, float pulse)
        {
            Color color = _glowColor;
            color.a *= alpha;
            _glow.color = color;
            _glow.rectTransform.localScale = Vector3.one * (1f + pulse);
        }

        private void Twinkle(float dt)
        {
            // Дробный остаток переносится на следующий кадр.
            _twinkleCarry += _twinkleRate * dt;
            // At rate 16 and dt 0.1 the carry is 1.6, so one twinkle is emitted and 0.6 is kept.
            int count = (int)_twinkleCarry;
            if (count <= 0)
                return;

            _twinkleCarry -= count;
            // Twinkles shrink and grow with the flyer's current scale.
            EmitAt(_sparks, _twinkle, _flyer.position, count, _flyer.localScale.x);
        }

        private void Trail()
        {
            if (_trailSpacing <= 0f)
                return;

            Vector2 now = _flyer.localPosition;
            float travelled = Vector2.Distance(_trailLast, now);
            // Halfway between 1 and the flyer scale: at end scale 0.25 this gives 0.625.
            float trailScale = Mathf.Lerp(1f, _flyer.localScale.x, 0.5f);

            _trailCarry += travelled;
            while (_trailCarry >= _trailSpacing)
            {
                _trailCarry -= _trailSpacing;
                // Блики ложатся через равные `_trailSpacing` вдоль пути, независимо от длины кадра.
                float fraction = travelled > 0f ? 1f - _trailCarry / travelled : 1f;
                Vector2 at = Vector2.Lerp(_trailLast, now, fraction);
                EmitAt(_sparks, _trail, _flyer.parent.TransformPoint(at), 1, trailScale);
            }
            _trailLast = now;
        }

        private static void EmitAt(UIParticles particles, UIParticleBurst burst, Vector3 world,
                                   int count = -1, float scale = 1f)
        {
            if (particles == null || burst == null)
                return;

            // Emit works in the particle system's local space, so the world point is converted
            // into it.
            Vector2 local = particles.rectTransform.InverseTransformPoint(world);
            // A negative count means the burst's own Count is used.
            particles.Emit(burst, local, count < 0 ? burst.Count : count, scale);
        }

        private static void PlaySound(string path)
        {
            // Without a sound service instance, playback is silently skipped.
            IGameSounds sounds = GameSounds.Instance;
            if (sounds != null && !string.IsNullOrEmpty(path))
                sounds.PlayOneShot(path, Vector3.zero, false);
        }

        private void StartPhase(Phase phase)
        {
            _phase = phase;
            _phaseTime = 0f;
        }

        private void RefreshAmount()
        {
            if (_amount == null)
                return;

            _amount.text = "+" + _pending;
            _amount.alpha = 1f;
        }

        private void StartBurst(Vector3 worldPosition)
        {
            if (_burst == null)
                return;

            _burst.rectTransform.position = worldPosition;
            _burstTime = 0f;
            _burst.gameObject.SetActive(true);
            // The start scale and color are applied immediately, so the burst shows no stale
            // frame.
            UpdateBurst(0f);
        }

        private void UpdateBurst(float dt)
        {
            if (!IsBurstPlaying)
                return;

            _burstTime += dt;
            float t = Mathf.Clamp01(_burstTime / _burstDuration);
            // A cubic ease-out: at t = 0.5 the eased value is 0.875.
            float eased = 1f - (1f - t) * (1f - t) * (1f - t);
            _burst.rectTransform.localScale = Vector3.one * Mathf.Lerp(_burstStartScale, _burstEndScale, eased);
            _burst.rectTransform.localRotation = Quaternion.Euler(0f, 0f, _glowSpin * _burstTime);
            Color color = _burstColor;
            color.a *= 1f - t;
            _burst.color = color;

            // Deactivating the burst ends it; IsBurstPlaying then reads false.
            if (t >= 1f)
                _burst.gameObject.SetActive(false);
        }

        // Выглядит как перелёт через цель и возврат.
        private static float OutBack(float x, float overshoot)
        {
            // Gives 0 at x = 0 and 1 at x = 1. With an overshoot above zero it passes 1 before
            // settling.
            float shifted = overshoot + 1f;
            float offset = x - 1f;
            return 1f + shifted * offset * offset * offset + overshoot * offset * offset;
        }

        private void StartTilt()
        {
            // The tilt range works whichever order the two components are entered in.
            float min = Mathf.Min(_appearTilt.x, _appearTilt.y);
            float max = Mathf.Max(_appearTilt.x, _appearTilt.y);
            float side = _random.Next(2) == 0 ? -1f : 1f;
            // With 12 and 25 the magnitude lies between 12 and 25 degrees, and the sign is random.
            _tilt = side * (min + (float)_random.NextDouble() * (max - min));
            _tiltTime = 0f;
        }

        private void UpdateTilt(float dt)
        {
            _tiltTime += dt;
            float t = _tiltSettleDuration > 0f ? Mathf.Clamp01(_tiltTime / _tiltSettleDuration) : 1f;
            // The factor 1 - OutBack starts at 1, crosses 0, swings to the other side by the
            // overshoot, then ends upright. At t = 1 the rotation is exactly 0.
            _flyer.localRotation = Quaternion.Euler(0f, 0f, _tilt * (1f - OutBack(t, _tiltOvershoot)));
        }

        // Выключение посреди показа отдаёт накопленное сразу, чтобы сумма не потерялась.
        private void OnDisable()
        {
            // Update's own disable happens only in Hidden, so this branch runs only when the
            // object is switched off mid-show.
            if (_phase != Phase.Hidden)
            {
                int pending = _pending;
                Hide();
                Landed?.Invoke(pending);
            }
            if (_burst != null)
                _burst.gameObject.SetActive(false);
        }

        private void PreviewShow()
        {
            // Outside play mode this does nothing. In play mode it starts a show of 1 only for an
            // object in a valid scene.
            if (Application.isPlaying)
            {
                if (gameObject.scene.IsValid())
                    Play(1);
                return;
            }
        }

    }
}
