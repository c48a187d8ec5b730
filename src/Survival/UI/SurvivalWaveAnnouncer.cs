/*
 * Shows a large animated caption for each survival wave event: wave start, final wave start, wave
 * cleared, last enemies and victory. Construct subscribes to the mode's WaveEvents. Each event
 * picks one SurvivalAnnounceSettings, localizes its token and plays a single DOTween sequence: the
 * text slams in, sound, shake, screen flash and slow motion fire at impact, the text holds, then
 * it scales up while fading out. A new announcement kills the previous sequence, and HideInstant
 * resets alpha and position both at start and when a sequence completes.
 */
using System;
using DG.Tweening;
using Febucci.UI;
using FMODUnity;
using Localization;
using DALDELOR.Scripts.ToolsEngine;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace Survival.UI
{
    [Serializable]
    public class SurvivalAnnounceSettings
    {
        /// <summary>
        /// Localization key. An empty Token makes the announcer skip the event entirely.
        /// </summary>
        public string Token;

        [Header("Effects")]
        public string Sound;
        public SurvivalAnnounceShake Shake;
        public bool Flash;
        public bool SlowMo;
        public Color Color = Color.white;

        [Header("Slam")]
        public float Scale = 1f;
        public float SlamFromScale = 3f;
        public float SlamDuration = 0.25f;
        public float HoldDuration = 1.2f;
        public float OutDuration = 0.3f;
        [Tooltip("Случайный наклон при влёте (градусы).")]
        public float SlamRotation = 8f;

        public Color FlashColor = new(1f, 1f, 1f, 0.3f);
        public float FlashSpeed = 2f;

        [Tooltip("С какой скорости времени начинается слоумо.")]
        public float SlowMoScale = 0.2f;
        [Tooltip("За сколько секунд время возвращается к 1.")]
        public float SlowMoRestore = 1f;
    }

    /// <summary>
    /// Крупные надписи о ходе волн: начало волны, финальная волна, волна зачищена, последние враги, победа.
    /// </summary>
    public class SurvivalWaveAnnouncer : BaseBehaviour
    {
        [Inject]
        private ISurvivalMode _survivalMode;

        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private RectTransform _content;
        [SerializeField] private TMP_Text _text;
        [Tooltip("Необязательно. Если есть, текст трясётся по буквам.")]
        [SerializeField] private TextAnimator_TMP _textAnimator;

        [Header("Impact")]
        [SerializeField] private float _impactPunch = 0.15f;
        [SerializeField] private float _impactShakeDistance = 15f;
        [SerializeField] private float _impactDuration = 0.3f;
        [SerializeField] private float _outScale = 1.4f;

        /// <summary>
        /// These initializers are only defaults, and values serialized on the component replace
        /// them.
        /// </summary>
        [Space]
        [SerializeField] private SurvivalAnnounceSettings _waveStarted = new()
        {
            Token = "survival_announce_wave",
            Sound = "event:/SFX/Level/LevelStatus/LevelStart",
            Shake = SurvivalAnnounceShake.Mid,
            Flash = true,
            FlashColor = new Color(1f, 0.2f, 0.2f, 0.25f),
        };

        [SerializeField] private SurvivalAnnounceSettings _finalWaveStarted = new()
        {
            Token = "survival_announce_final_wave",
            Color = new Color(1f, 0.25f, 0.2f),
            Scale = 1.2f,
            SlamFromScale = 4f,
            HoldDuration = 2f,
            SlamRotation = 12f,
            Sound = "event:/SFX/PROTOTYPE/Level/HordeSound",
            Shake = SurvivalAnnounceShake.Big,
            Flash = true,
            FlashColor = new Color(1f, 0.1f, 0.1f, 0.4f),
        };

        [SerializeField] private SurvivalAnnounceSettings _waveCleared = new()
        {
            Token = "survival_announce_wave_cleared",
            Color = new Color(1f, 0.85f, 0.1f),
            Scale = 0.9f,
            SlamFromScale = 2.5f,
            Sound = "event:/SFX/Level/LevelStatus/LevelCleared",
            Shake = SurvivalAnnounceShake.Small,
            Flash = true,
            FlashColor = new Color(1f, 1f, 1f, 0.3f),
            SlowMo = true,
            SlowMoScale = 0.2f,
            SlowMoRestore = 1f,
        };

        [SerializeField] private SurvivalAnnounceSettings _lastEnemies = new()
        {
            Token = "survival_announce_last_enemies",
            Color = new Color(1f, 0.5f, 0.1f),
            Scale = 0.6f,
            SlamFromScale = 1.8f,
            HoldDuration = 1f,
            SlamRotation = 4f,
            Sound = "event:/SFX/UI/MarkerAppear",
        };

        [SerializeField] private SurvivalAnnounceSettings _victory = new()
        {
            Token = "survival_wave_victory",
            Color = new Color(1f, 0.85f, 0.1f),
            Scale = 1.3f,
            SlamFromScale = 4f,
            HoldDuration = 2.5f,
            SlamRotation = 12f,
            Sound = "event:/SFX/Level/LevelStatus/LevelCleared",
            Shake = SurvivalAnnounceShake.Big,
            Flash = true,
            FlashColor = new Color(1f, 1f, 1f, 0.5f),
            SlowMo = true,
            SlowMoScale = 0.1f,
            SlowMoRestore = 1.5f,
        };

        private Sequence _sequence;
        /// <summary>
        /// Anchored position of _content, captured once in Construct. Every play and hide writes it
        /// back, undoing any offset left by a previous play.
        /// </summary>
        private Vector2 _contentPosition;

        protected override void Construct()
        {
            // Captured before HideInstant, which writes this value back.
            _contentPosition = _content != null ? _content.anchoredPosition : Vector2.zero;
            HideInstant();

            // The subscription is disposed with the component's lifetime disposables.
            _survivalMode.WaveEvents
                .Subscribe(OnWaveEvent)
                .AddTo(LifetimeDisposables);
        }

        protected override void OnDestroy()
        {
            // Stops a running sequence along with the component.
            _sequence?.Kill();
            base.OnDestroy();
        }

        private void OnWaveEvent(SurvivalWaveEvent e)
        {
            // Started events choose the final-wave settings when IsFinalWave is set. An unlisted
            // event type maps to null and is dropped below.
            SurvivalAnnounceSettings settings = e.Type switch
            {
                SurvivalWaveEventType.Started => e.IsFinalWave ? _finalWaveStarted : _waveStarted,
                SurvivalWaveEventType.Cleared => _waveCleared,
                SurvivalWaveEventType.LastEnemies => _lastEnemies,
                SurvivalWaveEventType.Victory => _victory,
                _ => null,
            };

            if (settings == null || string.IsNullOrEmpty(settings.Token))
            {
                return;
            }

            // Wave, TotalWaves and Count are passed as arguments for the localized string.
            Play(settings, LocalizationService.Localized(settings.Token, e.Wave, e.TotalWaves, e.Count));
        }

        private void Play(SurvivalAnnounceSettings s, string text)
        {
            // Without content, text or canvas group nothing can be shown, so the event is dropped.
            if (_content == null || _text == null || _canvasGroup == null)
            {
                return;
            }

            // A running announcement is cut off and replaced. The position is reset because the
            // cut-off sequence may have left it moved.
            _sequence?.Kill();
            SetText(text);
            _text.color = s.Color;
            _content.anchoredPosition = _contentPosition;

            // Unscaled update keeps the caption at full speed while the slow motion it triggers is
            // running. The link to gameObject ties the sequence to this object's lifetime.
            _sequence = DOTween.Sequence()
                .SetUpdate(true)
                .SetLink(gameObject);

            // Влёт хлопком с тряской, эффекты в момент удара.
            global::UI.TextSlam.Append(_sequence, _content, _canvasGroup,
                s.Scale, s.SlamFromScale, s.SlamDuration, s.SlamRotation,
                _impactPunch, _impactShakeDistance, _impactDuration,
                () => PlayImpactEffects(s));

            // The hold follows everything TextSlam appended. With the final-wave defaults it lasts
            // 2 seconds, followed by a 0.3-second exit.
            _sequence.AppendInterval(s.HoldDuration);

            // The exit grows the text to Scale * _outScale while the group fades, both over
            // OutDuration. For the final wave that is 1.2 * 1.4 = 1.68.
            _sequence.Append(_content.DOScale(s.Scale * _outScale, s.OutDuration).SetEase(Ease.InQuad));
            _sequence.Join(_canvasGroup.DOFade(0f, s.OutDuration));
            // On completion the group is hidden and the position restored, ready for the next
            // event.
            _sequence.OnComplete(HideInstant);
        }

        private void SetText(string text)
        {
            // When a text animator is assigned, it receives the text so its per-letter effects
            // apply. Otherwise the TMP text is set directly.
            if (_textAnimator != null)
            {
                _textAnimator.SetText(text);
                return;
            }

            _text.text = text;
        }

        private static void PlayImpactEffects(SurvivalAnnounceSettings s)
        {
            // Sound needs both a non-empty event path and an existing GameSounds instance.
            if (!string.IsNullOrEmpty(s.Sound) && GameSounds.Instance != null)
            {
                GameSounds.Instance.PlayOneShot(s.Sound);
            }

            PPRHD_player_feedback feedback = Singleton<PPRHD_player_feedback>.Instance;
            // Without the feedback singleton, shake, flash and slow motion are skipped, though the
            // sound above has already played.
            if (feedback == null)
            {
                return;
            }

            // Shake values other than Small, Mid and Big fall through and shake nothing.
            switch (s.Shake)
            {
                case SurvivalAnnounceShake.Small: feedback.ShakeSmall(); break;
                case SurvivalAnnounceShake.Mid: feedback.ShakeMid(1f); break;
                case SurvivalAnnounceShake.Big: feedback.ShakeBig(1f); break;
            }

            if (s.Flash)
            {
                feedback.flash_screen(s.FlashColor, s.FlashSpeed);
            }

            if (s.SlowMo)
            {
                // Slow motion starts at SlowMoScale and returns over SlowMoRestore seconds. For
                // victory that is 0.1 ramping back over 1.5 seconds.
                feedback.slowmo_ramp_to_normal(s.SlowMoScale, s.SlowMoRestore);
            }
        }

        private void HideInstant()
        {
            if (_canvasGroup != null)
            {
                // Zero alpha plus disabled raycasts and interaction keep the hidden caption from
                // catching clicks.
                _canvasGroup.alpha = 0f;
                _canvasGroup.blocksRaycasts = false;
                _canvasGroup.interactable = false;
            }

            if (_content != null)
            {
                _content.anchoredPosition = _contentPosition;
            }
        }
    }
}
