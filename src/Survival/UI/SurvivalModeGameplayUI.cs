/*
 * Drives the survival HUD: Open clears cached medal data, seeds the shown score and coins, and
 * subscribes to XP, map visibility, score and coin streams, all bound to this component by AddTo.
 * Update then refreshes the wave label, XP slider, clock and next-medal progress every frame.
 * Score and coin changes animate as DOTween count-ups on unscaled time, with a scale punch when
 * the value rises. Coin gains go first to a gold-clip showcase, and the counter holds back the
 * amount still in flight until the showcase reports a landing. The "shown" fields keep the last
 * rendered inputs, so a label is rebuilt only when they change.
 */
using System;
using DG.Tweening;
using Inventory;
using Items;
using UI.Base;
using Progress;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using UniRx;
using UnityEngine.UI;
using Localization;

namespace Survival.UI
{
    public class SurvivalModeGameplayUI : BaseWindow<SurvivalModeGameplayUI>
    {
        [Inject] private ISurvivalMode _survivalMode;
        [Inject] private IGameProfile _gameProfile;
        [Inject] private IMapManager _mapManager;

        [Tooltip("Прячется пока открыта карта, иначе налезает на её панель.")]
        [SerializeField] private GameObject _statsRoot;
        [SerializeField] private TextMeshProUGUI _level;
        [FormerlySerializedAs("_xp"), SerializeField] private TextMeshProUGUI _time;
        [SerializeField] private Slider _xpSlider;
        [SerializeField] private TextMeshProUGUI _waveText;
        [SerializeField] private TextMeshProUGUI _score;
        [SerializeField] private TextMeshProUGUI _goldCoins;
        [SerializeField] private TextMeshProUGUI _nextMedalScore;
        [SerializeField] private Image _nextMedalIcon;
        [SerializeField] private float _scoreCountDuration = 0.4f;
        [SerializeField] private float _scorePunchScale = 0.25f;
        [SerializeField] private float _scorePunchDuration = 0.3f;
        
        [Tooltip("Подобранная золотая скрепка показывается со свечением и улетает в счётчик.")]
        [SerializeField] private GoldClipShowcase _goldClipShowcasePrefab;

        /// <summary>
        /// Value the score label shows right now. A new count tween starts from here, so an
        /// interrupted count carries on from the visible number instead of jumping.
        /// </summary>
        private int _displayedScore;
        /// <summary>
        /// Read from the label on Open. Punches are scaled from it, and OnDestroy restores it.
        /// </summary>
        private Vector3 _scoreBaseScale = Vector3.one;
        private Tween _scoreCountTween;
        private Tween _scorePunchTween;
        private int _displayedCoins;
        private Vector3 _coinsBaseScale = Vector3.one;
        private Tween _coinsCountTween;
        private Tween _coinsPunchTween;
        /// <summary>
        /// Balance from the profile's survival-upgrades character inventory, shown in parentheses
        /// after the run's coins. It is null if any link of that chain is null.
        /// </summary>
        private IGameResource _vaultCoins;
        /// <summary>
        /// Last coin amount seen on the inventory stream. The next amount is compared with it to
        /// get the gain.
        /// </summary>
        private int _coinsActual;
        /// <summary>
        /// Coins gained whose showcase has not landed yet. The counter aims at _coinsActual minus
        /// this: with 120 actual and 20 in flight it shows 100.
        /// </summary>
        private int _coinsInFlight;
        private GoldClipShowcase _goldClipShowcase;
        /// <summary>
        /// Filled lazily by UpdateNextMedal and cleared on Open, so a reopened window reads them
        /// again from the mode.
        /// </summary>
        private float[] _medalThresholds;
        private Sprite[] _medalSprites;
        /// <summary>
        /// Starting at -1 makes the first check fail, so the first update always writes the label.
        /// </summary>
        private int _shownFinalScore = -1;
        private int _shownNextMedalScore = -1;
        private int _shownWave = -1;
        private int _shownWaveValue = -1;
        private SurvivalModeState _shownWaveState;

        public const string WaveFightToken = "survival_wave_fight";
        public const string WaveBreakToken = "survival_wave_break";
        public const string WaveFirstToken = "survival_wave_first";
        public const string WaveVictoryToken = "survival_wave_victory";
        /// <summary>
        /// Total shown in endless mode once the wave number passes the ramp count.
        /// </summary>
        private const string EndlessTotal = "∞";

        public override bool CanBeClosedByPressedBack => false;
        public override bool PausesGameplay => false;

        public override SurvivalModeGameplayUI Open(params object[] args)
        {
            _medalThresholds = null;
            _medalSprites = null;

            // Only Waves mode uses this label. It is skipped when it is the same object as the
            // clock, because Update rewrites the clock every frame.
            if (_waveText != null && _waveText != _time)
                _waveText.gameObject.SetActive(_survivalMode.Type == SurvivalModeType.Waves);

            // The level text is rebuilt on every XP amount change.
            _survivalMode.XpResource.AmountRx
                .Subscribe(HandleProgress)
                .AddTo(this);

            if (_statsRoot != null)
                _mapManager.IsMapOpened
                    .Subscribe(opened => _statsRoot.SetActive(!opened))
                    .AddTo(this);

            if (_score != null && _survivalMode.Stats != null)
            {
                var scoreRx = _survivalMode.Stats.Score;
                _scoreBaseScale = _score.transform.localScale;
                // The label is seeded straight from the current value, and Skip(1) drops the
                // property's replay of it. Opening therefore shows the score without a count-up.
                _displayedScore = scoreRx.Value;
                _score.text = _displayedScore.ToString();
                scoreRx.Skip(1).Subscribe(HandleScoreChanged).AddTo(this);
            }

            if (_goldCoins != null && Characters.Character.Current != null)
            {
                var coins = Characters.Character.Current.Inventory
                    .Get(PPRHD_ResourceType.gold_coins, true);
                if (coins != null)
                {
                    _coinsBaseScale = _goldCoins.transform.localScale;
                    // Actual, displayed and in-flight start out in agreement, so the first change
                    // animates from the real balance.
                    _coinsActual = coins.AmountInt;
                    _coinsInFlight = 0;
                    _displayedCoins = _coinsActual;
                    SetupGoldClipShowcase();
                    _vaultCoins = _gameProfile?.SurvivalUpgrades?.Character?.Inventory
                        .Get(PPRHD_ResourceType.gold_coins, true);
                    UpdateCoinsText();

                    // Amounts are floats, and FloorToInt drops fractions before the gain is
                    // computed.
                    coins.AmountRx
                        .Skip(1)
                        .Subscribe(amount => HandleCoinsChanged(Mathf.FloorToInt(amount)))
                        .AddTo(this);
                    // A vault change only re-renders the text and plays no animation.
                    _vaultCoins?.AmountRx.Skip(1)
                        .Subscribe(_ => UpdateCoinsText())
                        .AddTo(this);
                }
            }

            return base.Open(args);
        }

        private void HandleScoreChanged(int newScore)
        {
            if (_score == null)
                return;

            // Kill(false) stops the tween without completing it, so _displayedScore keeps the
            // number last shown. startScore copies it, so the tween's start stays fixed while the
            // setter keeps updating the field.
            _scoreCountTween?.Kill(false);
            int startScore = _displayedScore;
            // Counts with OutCubic easing over _scoreCountDuration. SetUpdate(true) runs it on
            // unscaled time, so it keeps counting while the time scale is 0.
            _scoreCountTween = DOTween.To(() => startScore, v =>
                {
                    _displayedScore = v;
                    _score.text = v.ToString();
                }, newScore, _scoreCountDuration)
                .SetEase(Ease.OutCubic)
                .SetUpdate(true);

            // A punch plays only when the target rises above the displayed number. The scale is
            // reset first, so a punch that cuts into another starts from the base scale and not
            // from a mid-punch size.
            if (newScore > startScore)
            {
                _scorePunchTween?.Kill(false);
                _score.transform.localScale = _scoreBaseScale;
                _scorePunchTween = _score.transform
                    .DOPunchScale(_scoreBaseScale * _scorePunchScale, _scorePunchDuration, 1, 0.5f)
                    .SetUpdate(true);
            }
        }

        private void SetupGoldClipShowcase()
        {
            // The showcase is made only once. Without a prefab it stays null, and every coin
            // change goes straight to ShowCoins.
            if (_goldClipShowcase != null || _goldClipShowcasePrefab == null)
                return;
            _goldClipShowcase = Instantiate(_goldClipShowcasePrefab, transform, false);
            // A callback rather than a fixed point, so the position is computed each time the
            // showcase asks for it.
            _goldClipShowcase.Target = GetGoldCoinsIconPosition;
            _goldClipShowcase.Landed += HandleGoldClipsLanded;
        }

        private Vector3? GetGoldCoinsIconPosition()
        {
            // Returns null when the label is missing or inactive, for example while the map hides
            // the stats.
            if (_goldCoins == null || !_goldCoins.gameObject.activeInHierarchy)
                return null;
            var target = _goldCoins.rectTransform;
            Vector3 anchor = target.rect.center;
            var info = _goldCoins.textInfo;
            // When the first rendered glyph is the inline sprite from UpdateCoinsText, the target
            // is the middle of its corners. Otherwise it is the rect centre, converted from local
            // to world space.
            if (info != null && info.characterCount > 0 && info.characterInfo[0].elementType == TMP_TextElementType.Sprite)
            {
                var icon = info.characterInfo[0];
                anchor = (icon.bottomLeft + icon.topRight) * 0.5f;
            }
            return target.TransformPoint(anchor);
        }

        private void HandleCoinsChanged(int newCoins)
        {
            // The gain is measured against the last actual amount, not the displayed one. Going
            // from 100 to 130 adds 30 to the in-flight count, and the counter stays at 100 until
            // the clips land. Losses, zero gains, or no showcase update the counter at once.
            int delta = newCoins - _coinsActual;
            _coinsActual = newCoins;

            if (delta > 0 && _goldClipShowcase != null)
            {
                _coinsInFlight += delta;
                _goldClipShowcase.Play(delta);
            }
            else
                ShowCoins();
        }

        private void HandleGoldClipsLanded(int amount)
        {
            // Clamped at 0, so a landing bigger than what is outstanding cannot push the held-back
            // amount negative.
            _coinsInFlight = Mathf.Max(0, _coinsInFlight - amount);
            ShowCoins();
        }

        private void ShowCoins()
        {
            if (_goldCoins == null)
                return;

            // With 130 actual and 10 in flight the counter heads for 120. It never goes below 0.
            int shown = Mathf.Max(0, _coinsActual - _coinsInFlight);

            _coinsCountTween?.Kill(false);
            int startCoins = _displayedCoins;
            _coinsCountTween = DOTween.To(() => startCoins, v =>
                {
                    _displayedCoins = v;
                    UpdateCoinsText();
                }, shown, _scoreCountDuration)
                .SetEase(Ease.OutCubic)
                .SetUpdate(true);

            // This uses the same duration and punch settings as the score counter.
            if (shown > startCoins)
            {
                _coinsPunchTween?.Kill(false);
                _goldCoins.transform.localScale = _coinsBaseScale;
                _coinsPunchTween = _goldCoins.transform
                    .DOPunchScale(_coinsBaseScale * _scorePunchScale, _scorePunchDuration, 1, 0.5f)
                    .SetUpdate(true);
            }
        }

        private void UpdateCoinsText()
        {
            if (_goldCoins == null)
                return;
            // The sprite tag draws the coin icon in front of the number. With a vault the text
            // reads like "45(300)".
            _goldCoins.text = (_vaultCoins != null)
                ? $"<sprite=6>{_displayedCoins}({_vaultCoins.AmountInt})"
                : $"<sprite=6>{_displayedCoins}";
        }

        /// <summary>
        /// Tweens are killed so they stop writing to labels, the base scales are restored, and the
        /// Landed handler is removed. The Rx subscriptions end through AddTo.
        /// </summary>
        private void OnDestroy()
        {
            _scoreCountTween?.Kill(false);
            _scorePunchTween?.Kill(false);
            if (_score != null)
                _score.transform.localScale = _scoreBaseScale;

            _coinsCountTween?.Kill(false);
            _coinsPunchTween?.Kill(false);
            if (_goldCoins != null)
                _goldCoins.transform.localScale = _coinsBaseScale;

            if (_goldClipShowcase != null)
                _goldClipShowcase.Landed -= HandleGoldClipsLanded;
        }

        /// <summary>
        /// The float argument is ignored. The level comes from ProgressInfo, after the localized
        /// short prefix.
        /// </summary>
        private void HandleProgress(float a)
        {
            var xp = _survivalMode.ProgressInfo;
            _level.text = $"{LocalizationService.Localized("lvl_short")}{xp.Level}";
        }

        private void Update()
        {
            if (!_survivalMode.IsEnabled)
                return;

            var state = _survivalMode.State.Value;

            if (_waveText != null && _waveText != _time && _survivalMode.Type == SurvivalModeType.Waves)
                UpdateWavesText(state);

            if (_xpSlider != null)
            {
                var xpInfo = _survivalMode.ProgressInfo;
                if (xpInfo.IsMaxLevel)
                {
                    _xpSlider.maxValue = 1f;
                    _xpSlider.value = 1f;
                }
                else
                {
                    // Max(1, …) keeps the slider range positive when NextLevelXp is 0. At max
                    // level the slider shows full.
                    _xpSlider.maxValue = Mathf.Max(1, xpInfo.NextLevelXp);
                    _xpSlider.value = Mathf.Clamp(xpInfo.CurrentXp, 0f, _xpSlider.maxValue);
                }
            }

            if (_time != null)
            {
                // CeilToInt rounds up, so 59.2 s shows 01:00 and 125 s shows 02:05. Minutes are
                // not wrapped: 3600 s shows 60:00.
                int time = Mathf.CeilToInt(_survivalMode.Stats.Time.Value);
                int minutes = time / 60;
                int seconds = time % 60;
                _time.text = $"{minutes:00}:{seconds:00}";
            }

            UpdateNextMedal();
        }

        private void UpdateWavesText(SurvivalModeState state)
        {
            int wave = _survivalMode.CurrentWave.Value;
            // The value is the enemies left during Fight, the break seconds rounded up during
            // Break, and 0 otherwise.
            int value = state switch
            {
                SurvivalModeState.Fight => _survivalMode.WaveEnemiesLeft,
                SurvivalModeState.Break => Mathf.CeilToInt(_survivalMode.BreakTimeLeft),
                _ => 0
            };

            // Nothing is localized or reformatted unless the state, the wave or the value changed
            // since the last frame.
            if (state == _shownWaveState && wave == _shownWave && value == _shownWaveValue)
                return;

            _shownWaveState = state;
            _shownWave = wave;
            _shownWaveValue = value;

            int total = _survivalMode.TotalWaves;
            // A total of 0 or less means endless. With a ramp of 10, the total argument is 10 at
            // wave 7 and "∞" at wave 11.
            bool endless = total <= 0;
            object totalToken = total;
            if (endless)
            {
                int endlessTotal = _survivalMode.EndlessRampWaves;
                totalToken = wave <= endlessTotal ? endlessTotal : EndlessTotal;
            }

            // A break before wave 1 (wave 0) uses the first-wave countdown. Later breaks show
            // nothing in endless mode. The Result state shows the victory text only when Result is
            // non-null and has Victory set.
            _waveText.text = state switch
            {
                SurvivalModeState.Fight => LocalizationService.Localized(WaveFightToken, wave, totalToken, value),
                SurvivalModeState.Break => wave == 0
                    ? LocalizationService.Localized(WaveFirstToken, value)
                    : (endless
                        ? string.Empty
                        : LocalizationService.Localized(WaveBreakToken, wave, total, value)),
                SurvivalModeState.Result => _survivalMode.Result is { Victory: true }
                    ? LocalizationService.Localized(WaveVictoryToken)
                    : string.Empty,
                _ => string.Empty
            };
        }

        private void UpdateNextMedal()
        {
            if (_nextMedalScore == null)
                return;

            var tiers = _survivalMode.Config != null ? _survivalMode.Config.FinalScoreTiers : null;
            if (tiers == null)
                return;

            // ??= caches both arrays on the first call after Open.
            float[] thresholds = _medalThresholds ??= _survivalMode.MedalThresholds;
            Sprite[] sprites = _medalSprites ??= tiers.Sprites;
            int score = Mathf.FloorToInt(_survivalMode.MedalValue);
            float nextThreshold = 0f;
            Sprite nextSprite = null;
            // Walks the thresholds in array order and stops at the first one the floored score has
            // not reached. With [100, 250, 500] and a score of 300, the target is 500 and the icon
            // takes sprites[1], the last tier passed. If the score passed them all, nextThreshold
            // stays 0.
            for (int i = 0; i < thresholds.Length; i++)
            {
                if (score < thresholds[i])
                {
                    nextThreshold = thresholds[i];
                    break;
                }
                nextSprite = sprites[i];
            }
            int nextScore = Mathf.RoundToInt(nextThreshold);

            // The label is rewritten only when the score or the target changes.
            if (score == _shownFinalScore && nextScore == _shownNextMedalScore)
                return;

            _shownFinalScore = score;
            _shownNextMedalScore = nextScore;
            // With no target left (0), only the score is shown.
            _nextMedalScore.text = nextScore > 0 ? $"{score}/{nextScore}" : score.ToString();
            if (_nextMedalIcon != null)
            {
                _nextMedalIcon.sprite = nextSprite;
                // The icon is hidden when no threshold has been reached yet.
                _nextMedalIcon.enabled = nextSprite != null;
            }
        }
    }
}
