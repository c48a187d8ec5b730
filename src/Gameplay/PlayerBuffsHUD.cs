/*
 * Shows a HUD card and an edge glow for each active buff. Ensure instantiates the prefab once
 * under the gameplay UI. LateUpdate then polls PlayerBuffs.Current for every configured buff and
 * clones a card and glow from hidden templates the first time a buff becomes active. Entries are
 * kept for reuse: each fades in on Show, fades out once its buff ends, and is deactivated by Hide,
 * with blink and pulse factors multiplied into its alpha.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay
{
    /// <summary>
    /// Иконки активных бафов и свечение цвета бафа по краям экрана. Префаб Resources/UI/PlayerBuffsHUD
    /// создаётся в геймплейном UI из PlayerBuffs.Start. Иконки и свечение плавно появляются и гаснут,
    /// в последние WarnTime секунд бафа мигают, свечение медленно пульсирует. Повторный подбор
    /// действующего бафа пружинит его иконку.
    /// </summary>
    public class PlayerBuffsHUD : MonoBehaviour
    {
        private const string ResourcePath = "UI/PlayerBuffsHUD";

        private static GameObject _prefab;
        /// <summary>
        /// Set after the first load attempt so a missing prefab is not searched for again on each
        /// call.
        /// </summary>
        private static bool _prefabLoaded;

        public static PlayerBuffsHUD Instance { get; private set; }

        /// <summary>
        /// Добавить HUD в контейнер геймплейного UI, если ещё нет. Зовётся из PlayerBuffs.Start.
        /// </summary>
        public static void Ensure()
        {
            if (Instance != null)
                return;

            var ui = PPRHD_UI.Instance;
            if (ui == null || ui.GameplayUI == null)
                return;

            if (!_prefabLoaded)
            {
                _prefab = Resources.Load<GameObject>(ResourcePath);
                _prefabLoaded = true;
            }

            if (_prefab == null)
            {
                Debug.LogWarning("no UI/PlayerBuffsHUD prefab for the buff hud");
                return;
            }

            var parent = ui.GameplayUI.transform;
            var instance = Instantiate(_prefab, parent, false);
            instance.name = _prefab.name;

            // сразу за оверлеем статус-эффектов, если он в том же контейнере
            var overlay = PPRHD_UI_StatusEffectOverlay.Instance;
            // Later siblings draw on top in UGUI, so the HUD renders just above the overlay.
            if (overlay != null && overlay.transform.parent == parent)
                instance.transform.SetSiblingIndex(overlay.transform.GetSiblingIndex() + 1);
        }

        [SerializeField] private PlayerBuffView _viewTemplate;
        [SerializeField] private Image _glowTemplate;

        [Tooltip("Сколько секунд иконка и свечение появляются и гаснут.")]
        [SerializeField] private float _fadeTime = 0.25f;
        [Tooltip("Миганий в секунду в последние секунды бафа.")]
        [SerializeField] private float _warnBlinkRate = 3f;
        [Tooltip("Насколько гаснет при мигании, 0 — не гаснет, 1 — до нуля.")]
        [Range(0f, 1f)]
        [SerializeField] private float _warnBlinkDepth = 0.75f;
        [Tooltip("Медленная пульсация свечения, раз в секунду.")]
        [SerializeField] private float _glowPulseRate = 0.5f;
        [Range(0f, 1f)]
        [SerializeField] private float _glowPulseDepth = 0.3f;

        /// <summary>
        /// Keyed by buff type; entries are never removed, only shown and hidden.
        /// </summary>
        private readonly Dictionary<PlayerBuffType, Entry> _entries = new Dictionary<PlayerBuffType, Entry>();

        /// <summary>
        /// Shown tells whether the card is active, Visibility is the 0 to 1 fade level multiplied
        /// into alpha, and LastRemaining is the previous frame's remaining time.
        /// </summary>
        private class Entry
        {
            public PlayerBuffView View;
            public Image Glow;
            public bool Shown;
            public float Visibility;
            public float LastRemaining;
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // шаблоны спрятаны в префабе, клоны делаются на показ бафа
            if (_viewTemplate != null)
                _viewTemplate.gameObject.SetActive(false);
            if (_glowTemplate != null)
                _glowTemplate.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Runs after the buff timers ticked in Update this frame, and uses unscaled time so fades
        /// and blinks keep moving while the game is paused.
        /// </summary>
        private void LateUpdate()
        {
            var config = PlayerBuffsConfig.Instance;
            if (config == null)
                return;

            var buffs = PlayerBuffs.Current;
            var delta = Time.unscaledDeltaTime;
            var time = Time.unscaledTime;
            // Pulse factor swings between 1 and 1 minus depth: with depth 0.3 and rate 0.5 it goes
            // from 1 to 0.7 and back every two seconds.
            var glowPulse = 1f - _glowPulseDepth * (0.5f + 0.5f * Mathf.Sin(time * _glowPulseRate * Mathf.PI * 2f));

            foreach (var buff in config.Buffs)
            {
                // Without a PlayerBuffs every buff reads as inactive, so visible cards fade out.
                var remaining = buffs != null ? buffs.Remaining(buff.Type) : 0f;
                var active = remaining > 0f;

                if (!_entries.TryGetValue(buff.Type, out var entry))
                {
                    // No entry is made for a buff that has never been active.
                    if (!active)
                        continue;

                    entry = Create(buff);
                    if (entry == null)
                        continue;
                }

                // Timers only decrease between frames, so a jump of more than half a second, such
                // as 3.2 to 30, means the buff was picked up again and its card punches.
                if (active && !entry.Shown)
                    Show(entry, buff);
                else if (active && remaining > entry.LastRemaining + 0.5f)
                    entry.View.Punch();

                entry.LastRemaining = remaining;

                if (!entry.Shown)
                    continue;

                // Fade step per frame is delta over fade time: with 0.25 s at 60 fps it is about
                // 0.067, so a full fade takes about 15 frames.
                entry.Visibility = Mathf.MoveTowards(entry.Visibility, active ? 1f : 0f, delta / Mathf.Max(0.01f, _fadeTime));

                if (!active && entry.Visibility <= 0f)
                {
                    Hide(entry);
                    continue;
                }

                var blink = 1f;
                // Blink is 1 when the cosine is 1 and drops to 1 minus depth halfway between:
                // depth 0.75 dims to 0.25, and rate 3 gives three dips a second.
                if (active && remaining < config.WarnTime)
                    blink = 1f - _warnBlinkDepth * (0.5f - 0.5f * Mathf.Cos(time * _warnBlinkRate * Mathf.PI * 2f));

                var duration = buffs != null ? buffs.Duration(buff.Type) : buff.Duration;
                entry.View.Refresh(Mathf.Max(0f, remaining), duration, entry.Visibility * blink);

                if (entry.Glow != null)
                {
                    var color = buff.Color;
                    // Example: GlowAlpha 0.1, full visibility, no blink and pulse 0.7 give alpha
                    // 0.07.
                    color.a = config.GlowAlpha * entry.Visibility * blink * glowPulse;
                    entry.Glow.color = color;
                }
            }
        }

        private Entry Create(PlayerBuffsConfig.Buff buff)
        {
            if (_viewTemplate == null)
                return null;

            // Clones go under the template's parent so they share its layout; cloned from inactive
            // templates, they stay hidden until Show.
            var entry = new Entry
            {
                View = Instantiate(_viewTemplate, _viewTemplate.transform.parent, false),
                Glow = _glowTemplate != null ? Instantiate(_glowTemplate, _glowTemplate.transform.parent, false) : null
            };

            entry.View.Setup(buff);
            if (entry.Glow != null)
                entry.Glow.name = "Glow_" + buff.Type;

            _entries[buff.Type] = entry;
            return entry;
        }

        private void Show(Entry entry, PlayerBuffsConfig.Buff buff)
        {
            entry.Shown = true;
            // Starts at zero so the card fades in from transparent.
            entry.Visibility = 0f;
            entry.View.Setup(buff);
            // Moves the newly shown card to the end of its parent's order.
            entry.View.transform.SetAsLastSibling();
            entry.View.gameObject.SetActive(true);
            entry.View.Punch();

            if (entry.Glow != null)
                entry.Glow.gameObject.SetActive(true);
        }

        private void Hide(Entry entry)
        {
            entry.Shown = false;
            entry.View.gameObject.SetActive(false);

            if (entry.Glow != null)
                entry.Glow.gameObject.SetActive(false);
        }
    }
}
