/*
 * Shows timed, localized subtitle lines for whatever is currently playing: a VideoPlayer, an
 * AudioSource or an FMOD event. Each Show overload loads a cue list from a Resources text asset
 * named after the clip or event, stores the playback source and activates the panel. Update then
 * polls that source's time every frame, picks the matching cue, and pushes its localized text,
 * portrait and background fade. When the source stops, the video reaches its end, or time passes
 * the last cue, Hide clears the sources and deactivates the object. Text stays blank while
 * suppressed, when the subtitles feature is unavailable, or when the player has turned subtitles
 * off.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using FMOD;
using FMOD.Studio;
using Localization;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Zenject;

namespace Video {
    /// <summary>
    /// One cue parsed from an SRT-style asset, with times in seconds from the start of playback.
    /// Only Token is used for display, through localization; Text keeps the raw line from the file.
    /// </summary>
    [Serializable]
    public class Subtitle {
        public double StartTime;
        public double EndTime;
        public string Text;
        public string Token;

        public Subtitle(double startTime, double endTime, string text, string token) {
            StartTime = startTime;
            EndTime = endTime;
            Text = text;
            Token = token;
        }
    }

    public class Subtitles : Singleton<Subtitles> {
        [Inject] private Features.IFeaturesAvailabilityService _featuresAvailabilityService;
        [Inject] private Options.IGameOptions _gameOptions;

        [SerializeField] private GameObject _bg;
        [SerializeField] private CanvasGroup _bgImage;
        [SerializeField] private float _bgFadeDuration = 0.2f;

        [SerializeField] private SubsPortrait _subPortrait;

        [SerializeField] private LayoutElement _textLayout;
        [SerializeField] private float _maxTextWidth = 1200f;

        [SerializeField] private List<Subtitle> _subtitles = new List<Subtitle>();
        /// <summary>
        /// Index into _subtitles of the cue on screen, or -1 when none. Show and Hide reset it to
        /// -1 so the first cue found after a show is always applied.
        /// </summary>
        private int _currentSubtitleIndex = -1;
        [SerializeField] private float _cinematicOffsetY = -50f;

        private VideoPlayer _videoPlayer;
        private AudioSource _audioSource;
        private EventInstance _fmodEvent;

        private TMPro.TextMeshProUGUI _text;
        private RectTransform _rect;
        private float _baseY;

        private Tween _bgFadeTween;
        private bool _bgVisible;
        private bool _isSuppressed;
        private Action _onSkip;

        /// <summary>
        /// Runs only while the panel is active. A negative time means no source is playing, so the
        /// panel hides itself. An AudioSource passed to Show must therefore already be playing by
        /// the next frame.
        /// </summary>
        private void Update() {
            var currentTime = GetCurrentTime();
            if (currentTime >= 0) {
                UpdateSubtitle(currentTime);
            } else {
                Hide();
            }
        }

        /// <summary>
        /// Sources are checked in a fixed order: a video with a clip wins over audio, and audio
        /// wins over FMOD. FMOD reports milliseconds, so 2500 becomes 2.5 seconds. Returns -1 when
        /// none of them is running.
        /// </summary>
        private double GetCurrentTime() {
            if (_videoPlayer != null && _videoPlayer.clip != null) {
                return _videoPlayer.time;
            }

            if (_audioSource != null && _audioSource.isPlaying) {
                return _audioSource.time;
            }

            if (_fmodEvent.isValid()
                && _fmodEvent.getPlaybackState(out var playbackState) == RESULT.OK
                && _fmodEvent.getTimelinePosition(out var playbackPositionMs) == RESULT.OK
                && playbackState != PLAYBACK_STATE.STOPPED) {
                return playbackPositionMs / 1000f;
            }

            return -1;
        }

        /// <summary>
        /// Loads cues by the clip name; a null source or a clip without cues hides the panel
        /// instead. A previously attached video is released so it cannot take precedence in
        /// GetCurrentTime.
        /// </summary>
        public void Show(AudioSource audioSource, bool showBg = false) {
            var clipName = audioSource?.clip?.name ?? string.Empty;
            if (audioSource == null || !TryGet(clipName, out _subtitles)) {
                Hide();
                return;
            }

            ReleaseVideo();
            _fmodEvent = default;
            _audioSource = audioSource;
            OnShown(showBg);
        }

        /// <summary>
        /// Shared tail of every Show overload. It forgets the previous cue, positions the panel,
        /// resets the background to transparent, and starts with empty text until Update finds a
        /// cue.
        /// </summary>
        private void OnShown(bool showBg, bool isCinematic = false) {
            _currentSubtitleIndex = -1;
            SetCinematicOffset(isCinematic);
            SetBgEnabled(showBg);
            SetText(string.Empty);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The first call captures the authored y position as the base. Later calls always land at
        /// the base or the base plus the offset and never drift. With the default offset, a base of
        /// 80 gives 30 for cinematics.
        /// </summary>
        private void SetCinematicOffset(bool isCinematic) {
            if (_rect == null) {
                _rect = (RectTransform)transform;
                _baseY = _rect.anchoredPosition.y;
            }

            var pos = _rect.anchoredPosition;
            pos.y = _baseY + (isCinematic ? _cinematicOffsetY : 0f);
            _rect.anchoredPosition = pos;
        }

        /// <summary>
        /// Unlike the other overloads, this leaves any audio source or FMOD event in place, but the
        /// video is read first in GetCurrentTime. The end-of-video event hides the panel.
        /// </summary>
        public void Show(VideoPlayer player, bool showBg = false, bool isCinematic = false) {
            var clipName = player?.clip?.name ?? string.Empty;
            if (player == null || !TryGet(clipName, out _subtitles)) {
                Hide();
                return;
            }

            _videoPlayer = player;
            _videoPlayer.loopPointReached += OnLoopPointReached;
            OnShown(showBg, isCinematic);
        }

        /// <summary>
        /// The FMOD event must stay valid and not stopped, or Update will hide the panel on the
        /// next frame.
        /// </summary>
        public void Show(EventInstance eventInstance) {
            if (TryGet(eventInstance, out _subtitles)) {
                ReleaseVideo();
                _audioSource = null;
                _fmodEvent = eventInstance;
                OnShown(false);
            } else {
                Hide();
            }
        }

        /// <summary>
        /// Loads the event's cues without touching the current state and reports whether any of
        /// their tokens has a portrait.
        /// </summary>
        public bool HasPortrait(EventInstance eventInstance) {
            if (_subPortrait == null || !TryGet(eventInstance, out var subs)) {
                return false;
            }
            foreach (var sub in subs) {
                if (_subPortrait.HasPortrait(sub.Token)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unhooks the video event before dropping the player, so a later end of that video does
        /// not call back into this panel.
        /// </summary>
        public void Hide() {
            if (_videoPlayer != null) {
                _videoPlayer.loopPointReached -= OnLoopPointReached;
                _videoPlayer = null;
            }

            _audioSource = null;
            _fmodEvent = default;
            _currentSubtitleIndex = -1;
            SetText(string.Empty);
            SetBgEnabled(false);
            gameObject.SetActive(false);
        }

        public void HidePortrait() {
            if (_subPortrait != null) {
                _subPortrait.ShowPortraitIfExist(string.Empty);
            }
        }

        /// <summary>
        /// Re-applying the current cue makes SetText blank or restore the text at once, instead of
        /// waiting for the next cue change. The skip hint follows the same flag.
        /// </summary>
        public void SetSuppressed(bool suppressed) {
            if (_isSuppressed == suppressed) return;
            _isSuppressed = suppressed;
            if (suppressed) HidePortrait();
            if (gameObject.activeSelf) {
                ApplyCurrentSubtitle();
            }
            RefreshSkipHint();
        }

        public void ShowSkipHint(Action onSkip) {
            _onSkip = onSkip;
            RefreshSkipHint();
        }

        public void HideSkipHint() {
            _onSkip = null;
            RefreshSkipHint();
        }

        /// <summary>
        /// The hint shows only when a skip callback is set and subtitles are not suppressed.
        /// </summary>
        private void RefreshSkipHint() {
            if (_subPortrait == null) {
                return;
            }
            if (_onSkip != null && !_isSuppressed) {
                _subPortrait.ShowSkipHint(_onSkip);
            } else {
                _subPortrait.HideSkipHint();
            }
        }

        private void OnLoopPointReached(VideoPlayer source) {
            Hide();
        }

        private void ReleaseVideo() {
            if (_videoPlayer != null) {
                _videoPlayer.loopPointReached -= OnLoopPointReached;
                _videoPlayer = null;
            }
        }

        /// <summary>
        /// Acts only when the cue index changes. When the last cue ends, its portrait is
        /// force-hidden through its token, since no following cue will replace it.
        /// </summary>
        private void UpdateSubtitle(double currentTime) {
            var previousSubtitleIndex = _currentSubtitleIndex;
            var newSubtitleIndex = GetCurrentSubtitleIndex(currentTime);
            if (previousSubtitleIndex == newSubtitleIndex) {
                return;
            }

            _currentSubtitleIndex = newSubtitleIndex;
            if (previousSubtitleIndex >= 0
                && previousSubtitleIndex == _subtitles.Count - 1
                && _subPortrait != null) {
                _subPortrait.TryForceHide(_subtitles[previousSubtitleIndex].Token);
            }
            ApplyCurrentSubtitle();
        }

        /// <summary>
        /// An out-of-range index clears the text. The shown text comes from localizing the cue's
        /// token, not from its raw Text.
        /// </summary>
        private void ApplyCurrentSubtitle() {
            if (_currentSubtitleIndex < 0 || _currentSubtitleIndex >= _subtitles.Count) {
                SetText(string.Empty);
                return;
            }

            var subtitle = _subtitles[_currentSubtitleIndex];
            SetText(LocalizationService.Localized(subtitle.Token));
            if (_subPortrait != null && !_isSuppressed) {
                _subPortrait.ShowPortraitIfExist(subtitle.Token);
            }
        }

        /// <summary>
        /// The text component is found lazily, including inactive children. Suppression, an
        /// unavailable subtitles feature or the player option being off each force empty text.
        /// Empty text disables the component and fades the background out; non-empty text resizes
        /// it and fades the background in.
        /// </summary>
        private void SetText(string text) {
            if (_text is null) {
                _text = GetComponentInChildren<TMPro.TextMeshProUGUI>(includeInactive: true);
            }

            if (_isSuppressed
                || !_featuresAvailabilityService.IsAvailable(Features.FeatureType.Subtitles)
                || !_gameOptions.ShowSubtitles) {
                text = string.Empty;
            }

            _text.text = text;
            _text.enabled = !text.IsNullOrEmpty();

            if (_text.enabled) {
                FitTextSize(text);
            }

            FadeBg(_text.enabled);
        }

        // Fit preferredWidth to the longest wrapped line (bounded by _maxTextWidth), so
        // the bg (which fits to this layout) wraps tightly instead of spanning the canvas.
        private void FitTextSize(string text) {
            if (_textLayout == null) {
                return;
            }
            // TMP's preferred values measure to a box width (excluding the component's
            // own horizontal margin), so give it the inner width or it over-wraps
            // relative to the glyph area.
            var availableWidth = _maxTextWidth - _text.margin.x - _text.margin.z;
            var preferred = _text.GetPreferredValues(text, availableWidth, 0f);
            // Rounds the width up, adds one pixel and caps it at the maximum. For example, a
            // maximum of 1200 with margins of 20 on each side measures at 1160, and a preferred
            // width of 843.2 becomes 845.
            _textLayout.preferredWidth = Mathf.Min(Mathf.Ceil(preferred.x) + 1f, _maxTextWidth);
            _textLayout.preferredHeight = preferred.y;
        }

        /// <summary>
        /// Resets the background to fully transparent and marks it hidden, so the next non-empty
        /// text fades it in from zero. The object itself is only switched on or off here.
        /// </summary>
        private void SetBgEnabled(bool enabled) {
            KillBgFade();
            _bgVisible = false;
            var group = ResolveBgGroup();
            if (group != null) {
                group.alpha = 0f;
            }
            if (_bg != null) {
                _bg.SetActive(enabled);
            }
        }

        /// <summary>
        /// Skips when the background is off or already heading to the requested state, so repeated
        /// calls with the same value do not restart the fade. SetUpdate(true) makes the tween
        /// ignore Unity's time scale, so it still runs while the game is paused.
        /// </summary>
        private void FadeBg(bool visible) {
            if (_bg == null || !_bg.activeSelf || visible == _bgVisible) {
                return;
            }

            _bgVisible = visible;

            var group = ResolveBgGroup();
            if (group == null) {
                return;
            }

            KillBgFade();
            _bgFadeTween = group.DOFade(visible ? 1f : 0f, _bgFadeDuration).SetUpdate(true);
        }

        /// <summary>
        /// Falls back to a CanvasGroup on _bg when none is assigned and caches it. It can still
        /// return null, which callers check.
        /// </summary>
        private CanvasGroup ResolveBgGroup() {
            if (_bgImage == null && _bg != null) {
                _bgImage = _bg.GetComponent<CanvasGroup>();
            }
            return _bgImage;
        }

        private void KillBgFade() {
            _bgFadeTween?.Kill();
            _bgFadeTween = null;
        }

        /// <summary>
        /// Stops a running fade when the panel is disabled, so the tween does not keep writing
        /// alpha on an inactive object.
        /// </summary>
        protected override void OnDisable() {
            KillBgFade();
            base.OnDisable();
        }

        /// <summary>
        /// Linear scan that relies on cues being sorted by start time, with inclusive bounds. With
        /// cues at 1–3 s and 4–6 s, time 3 returns 0. Time 3.5 stops at the second cue and returns
        /// -1 for the gap. Time 7 runs past the end, hides the panel and returns -1.
        /// </summary>
        private int GetCurrentSubtitleIndex(double currentTime) {
            var i = 0;
            for (; i < _subtitles.Count; i++) {
                var subtitle = _subtitles[i];
                if (currentTime < subtitle.StartTime) {
                    break;
                }
                if (!(currentTime > subtitle.EndTime)) {
                    return i;
                }
            }

            if (i >= _subtitles.Count) {
                Hide();
            }
            return -1;
        }

        /// <summary>
        /// Turns the event into a resource name through its description path. Any failed FMOD call
        /// yields an empty list, so the out value is never null.
        /// </summary>
        private static bool TryGet(EventInstance eventInstance, out List<Subtitle> subtitles) {
            if (eventInstance.isValid()
                && eventInstance.getDescription(out var eventDescription) == RESULT.OK
                && eventDescription.isValid()
                && eventDescription.getPath(out var path) == RESULT.OK) {
                GameSoundsContainer.GetEventNameAndTypeSubs(path, out var eventName, out _);
                return TryGet(eventName, out subtitles);
            }

            subtitles = new List<Subtitle>();
            return false;
        }

        /// <summary>
        /// Tries up to four names for a TextAsset with the _subs suffix and stops at the first hit.
        /// For Audiologs_Intro the candidates are Audiologs_Intro_subs, Intro_subs,
        /// AudiologsIntro_subs and Intro_subs. With no hit, the list is empty and the result is
        /// false.
        /// </summary>
        private static bool TryGet(string fileName, out List<Subtitle> subtitles) {
            var originalFileName = fileName;

            bool Load(out TextAsset a) => (a = Resources.Load<TextAsset>(fileName + "_subs")) != null;

            // Audiologs resource names are inconsistent: full path, short key, or underscore variants.
            if (!Load(out var asset)) {
                fileName = GetLastPart(fileName);
                if (!Load(out asset)) {
                    fileName = originalFileName.Replace("Audiologs_", "Audiologs");
                    if (!Load(out asset)) {
                        fileName = fileName.Replace("Audiologs", "");
                        Load(out asset);
                    }
                }
            }

            subtitles = ParseSubtitles(asset);
            return subtitles.Count > 0;
        }

        /// <summary>
        /// Returns the text after the last underscore, or the whole value when there is none; null
        /// and empty pass through unchanged.
        /// </summary>
        private static string GetLastPart(string value) {
            if (string.IsNullOrEmpty(value)) {
                return value;
            }

            var lastSeparatorIndex = value.LastIndexOf('_');
            return lastSeparatorIndex < 0 ? value : value.Substring(lastSeparatorIndex + 1);
        }

        /// <summary>
        /// Reads SRT-style cues: every line containing the arrow is a timing line, and only the
        /// line right after it becomes the cue text. Tokens are the asset-based prefix plus a
        /// number counted from 1 in file order, such as prefix_1 and prefix_2.
        /// </summary>
        private static List<Subtitle> ParseSubtitles(TextAsset asset) {
            var subtitles = new List<Subtitle>();
            if (asset == null) {
                return subtitles;
            }

            var tokenPrefix = asset.name.Replace("Audiologs_", "Audiologs_").Replace("Audiologs", "Audiologs");
            var lines = asset.text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            for (var i = 0; i < lines.Length; i++) {
                if (!lines[i].Contains("-->")) {
                    continue;
                }
                var times = lines[i].Split(new[] { " --> " }, StringSplitOptions.None);
                // Commas become dots so an SRT time such as 00:00:01,500 parses as 1.5 seconds.
                var startTime = TimeSpan.Parse(times[0].Replace(',', '.'));
                var endTime = TimeSpan.Parse(times[1].Replace(',', '.'));
                var text = lines[i + 1];
                var token = $"{tokenPrefix}_{subtitles.Count + 1}";

                subtitles.Add(new Subtitle(startTime.TotalSeconds, endTime.TotalSeconds, text, token));
            }

            return subtitles;
        }
    }
}
