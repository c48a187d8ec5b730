/*
 * Window where the player picks a difficulty. Open stores the callbacks, puts the default into a
 * reactive property, subscribes the info panel to it and clones a hidden template button for each
 * available difficulty. Clicks and the Up/Down keys only change that property, which refreshes the
 * name, description and icon and, in survival mode, an animated rewards line. The select button
 * closes the window and reports the chosen value; any other close reports a cancel, and both
 * callbacks are cleared first, so at most one fires.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Configs;
using Controls;
using DG.Tweening;
using Extensions;
using Localization;
using TMPro;
using UI.Base;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Difficulties.UI
{
    public class DifficultyPopup : BaseWindow<DifficultyPopup>
    {
        [Inject] private IDifficultiesService _difficultiesService;
        [Inject] private IInput               _input;
        [Inject(Optional = true)] private Survival.SurvivalModeConfig _survivalConfig;

        /// <summary>
        /// Localization key, filled with the formatted score multiplier and gold drop rate strings.
        /// </summary>
        public const string SurvivalRewardsToken = "survival_difficulty_rewards";

        // currently selected difficulty
        private readonly ReactiveProperty<DifficultyType> _currentDifficulty = new();
        /// <summary>
        /// Set by Open; rewards text is shown only when this is Survival.
        /// </summary>
        private GameMode              _gameMode;

        [SerializeField] private Button          _selectButton;
        [SerializeField] private TextMeshProUGUI _difficultyName;
        [SerializeField] private TextMeshProUGUI _difficultyDescription;
        [SerializeField] private Image           _difficultyIcon;

        [Header("Survival rewards")]
        [SerializeField] private TextMeshProUGUI _survivalRewards;

        [SerializeField] private float _rewardsPunch = 0.25f;
        [SerializeField] private float _rewardsPunchDuration = 0.35f;

        [SerializeField] private Color _rewardsFlashColor = Color.red;
        [SerializeField] private float _rewardsFlashDuration = 0.8f;

        private IDisposable           _difficultySubscription;
        /// <summary>
        /// Found once among the children, including inactive ones, and deactivated; later opens
        /// reuse it.
        /// </summary>
        private DifficultyPopupButton _buttonPrefab;

        private System.Collections.Generic.List<DifficultyPopupButton> _buttons;

        private Action                _onCancel;
        private Action<DifficultyType> _onSelected;

        protected override void Construct()
        {
            base.Construct();

            // Added once at construction, since the same window instance is reopened.
            _selectButton.onClick.AddListener(OnSelectPressed);
        }

        public DifficultyPopup Open(Action<DifficultyType> onSelected, GameMode gameMode = GameMode.Campaign, DifficultyType defaultDifficulty = DifficultyType.Normal, Action onCancel = null)
        {
            Open();

            _onCancel   = onCancel;
            _onSelected = onSelected;
            _gameMode   = gameMode;

            // The old subscription is disposed so reopening does not leave two handlers. Because a
            // ReactiveProperty emits its current value on subscribe, the panel shows the default
            // right away.
            _difficultySubscription?.Dispose();
            _currentDifficulty.Value = defaultDifficulty;
            _difficultySubscription  = _currentDifficulty.Subscribe(HandleCurrentDifficulty);

            if (_buttonPrefab == null)
            {
                _buttonPrefab = GetComponentInChildren<DifficultyPopupButton>(true).Deactivate();
            }

            // Buttons follow the ascending order of AvailableDifficulties and all share the same
            // property. If the default is not among them, no button is highlighted.
            _buttons = _difficultiesService.AvailableDifficulties.Select(d => _buttonPrefab.Copy().Setup(d, _currentDifficulty, PreviewDifficulty)).ToList();

            return this;
        }

        private void OnSelectPressed()
        {
            // Ignores clicks that arrive after the window has closed.
            if (!IsOpened) return;

            // Clears _onCancel before Close so that Close reports no cancel, and invokes the
            // selection callback only after the window is closed.
            var onSelected = _onSelected;
            _onSelected = null;
            _onCancel   = null;
            Close();

            onSelected?.Invoke(_currentDifficulty.Value);
        }

        protected override void OnUpdate()
        {
            if (_input.GetKeyDown(GameKey.Up))
                SwitchDifficulty(-1);

            if (_input.GetKeyDown(GameKey.Down))
                SwitchDifficulty(1);
        }

        private void SwitchDifficulty(int delta)
        {
            // Wraps around. With 3 buttons and the current one at index 0, Up gives (0-1+3)%3 = 2.
            // If the current value has no button, FindIndex returns -1, so Down gives index 0.
            int index = (_buttons.FindIndex(b => b.Difficulty == _currentDifficulty.Value) + delta + _buttons.Count) % _buttons.Count;
            PreviewDifficulty(_buttons[index].Difficulty);
        }

        private void PreviewDifficulty(DifficultyType difficulty) => _currentDifficulty.Value = difficulty;

        private void HandleCurrentDifficulty(DifficultyType difficulty)
        {
            _difficultyName.text        = difficulty.Localized();
            _difficultyDescription.text = difficulty.LocalizedDescription();
            Difficulty config = _difficultiesService.GetConfig(difficulty);
            _difficultyIcon.sprite = config.Sprite;

            ShowSurvivalRewards(difficulty, config);
        }

        private void ShowSurvivalRewards(DifficultyType difficulty, Difficulty config)
        {
            if (_survivalRewards == null) return;

            // The rewards line is hidden outside survival and when the difficulty has no config.
            bool isSurvival = (_gameMode == GameMode.Survival) && (config != null);
            _survivalRewards.gameObject.SetActive(isSurvival);
            if (!isSurvival) return;

            // The score multiplier is floored at 0 and the gold rate at 0.01, then formatted with
            // up to two decimals: 2 gives "2", 1.5 gives "1.5" and 0.333 gives "0.33".
            string droprateString = FormatMultiplier(Mathf.Max(0f, config.SurvivalScoreMultiplier));
            string goldString     = FormatMultiplier(Mathf.Max(0.01f, config.SurvivalGoldDropRate));

            // The color to fade to comes from the survival config for this difficulty, or white
            // when that optional config is not injected.
            Color flashColor = _survivalConfig != null
                                   ? _survivalConfig.GetRewardsTextColor(difficulty)
                                   : Color.white;

            _survivalRewards.text = SurvivalRewardsToken.Localized(droprateString, goldString);

            // Rapid switching would otherwise stack tweens: the scale punch is completed so the
            // scale returns to rest, while the color tween is only killed because the color is
            // reset just below.
            StopRewardsTweens();

            // SetUpdate(true) runs the tween on unscaled time, so it still plays while the game is
            // paused. SetLink kills it when this object is destroyed.
            _survivalRewards.transform.DOPunchScale(Vector3.one * _rewardsPunch, _rewardsPunchDuration, 6, 0.5f)
                            .SetUpdate(true)
                            .SetLink(gameObject);

            // Starts at the flash color and eases to the difficulty's color.
            _survivalRewards.color = _rewardsFlashColor;
            _survivalRewards.DOColor(flashColor, _rewardsFlashDuration)
                            .SetEase(Ease.InQuad)
                            .SetUpdate(true)
                            .SetLink(gameObject);
        }

        private void StopRewardsTweens()
        {
            if (_survivalRewards == null) return;
            _survivalRewards.transform.DOKill(complete: true);
            _survivalRewards.DOKill(complete: false);
        }

        /// <summary>
        /// Invariant culture keeps the decimal separator a period in every locale.
        /// </summary>
        private static string FormatMultiplier(float value) => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

        public override void Close()
        {
            var onCancel = _onCancel;
            _onCancel = null;
            // The subscription is disposed before the buttons are destroyed, so the panel stops
            // reacting to selection changes. The template is not in _buttons and survives.
            _difficultySubscription?.Dispose();
            _difficultySubscription = null;

            StopRewardsTweens();

            if (_buttons != null)
            {
                foreach (DifficultyPopupButton button in _buttons)
                {
                    Destroy(button.gameObject);
                }
            }

            _buttons = null;

            base.Close();

            // After a selection, _onCancel is already null, so nothing fires. While the window is
            // being destroyed, the cancel callback is skipped.
            if (!IsDestroying) onCancel?.Invoke();
        }
    }
}
