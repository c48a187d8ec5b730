/*
 * Runs the survival start popup: it opens on a chosen or derived mode and switches modes by tab
 * clicks or the previous/next tab keys. For the selected mode it shows the last and best results,
 * the goal and the leaderboard, and it passes on the start and cancel callbacks. Open resets the
 * starting flag, any running swap animation, the tabs, the highlight, the stats and the preview,
 * then opens the base window and points the leaderboard at the mode. A mode change goes through
 * SelectMode, which stores the type in the profile and plays a DOTween sequence: the stat blocks
 * slide out, the stats and leaderboard refresh while hidden, the blocks slide back in and the
 * values get a punch. Once OnDifficultySelected sets _isStarting, mode changes, closing by back
 * and the cancel callback are all blocked until the next Open.
 */
using System;
using Characters;
using Characters.UI;
using Characters.UI.Widgets;
using Controls;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Progress;
using TMPro;
using UI;
using UI.Base;
using UI.Skills;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;
using Zenject;

namespace Survival.UI
{
    public class SurvivalModeStartPopup : BaseWindow<SurvivalModeStartPopup>
    {
        [Inject] private IGameProfile _gameProfile;
        [Inject] private ICharactersService _charactersService;
        [Inject] private CharacterSelectionPopup _characterSelectionPopup;
        /// <summary>
        /// Optional binding, so this can be null in scenes without a skill tree;
        /// OpenSurvivalUpgradesScreen checks for that.
        /// </summary>
        [InjectOptional] private SkillTree _skillTree;
        [Inject] private IFadePanelWholeGame _fadePanelWholeGame;

        [Space, SerializeField] private PPRHD_FriendScoresList _friendScoresList;
        [SerializeField] private SurvivalModeResultView _lastResultView;
        [SerializeField] private SurvivalModeResultView _bestResultView;
        [SerializeField] private CharacterPreview _characterPreview;
        [SerializeField] private SurvivalModeGoal _goal;
        /// <summary>
        /// Hidden through a CanvasGroup by SetStartingButtonsVisible once the run starts, and shown
        /// again by Open.
        /// </summary>
        [SerializeField] private GameObject[] _hiddenWhileStarting;

        [SerializeField, Header("Mode tabs")] private SurvivalModeTab[] _modeTabs;
        /// <summary>
        /// Each block gets a CanvasGroup if it lacks one, and its position on first use is kept as
        /// its rest position.
        /// </summary>
        [SerializeField] private RectTransform[] _modeSwapBlocks;

        [SerializeField, Header("Random map")] private Toggle _randomMapToggle;

        public SurvivalModeType Type { get; private set; }
        /// <summary>
        /// Reads false when no toggle is assigned.
        /// </summary>
        public bool RandomMap => _randomMapToggle != null && _randomMapToggle.isOn;
        public override bool CanBeClosedByPressedBack => !_isStarting;
        protected override bool HidesWhenOverlapped => true;

        [SerializeField] private float _shakeRange = 5.0f;

        [SerializeField] private float _shakeK = 1.0f;

        /// <summary>
        /// Seconds between OnDifficultySelected and its onComplete callback.
        /// </summary>
        [SerializeField] private float _difficultySelectedDelay = 0.4f;

        [SerializeField] private float _modeFadeOutDuration = 0.12f;
        [SerializeField] private float _modeFadeInDuration = 0.25f;
        [SerializeField] private float _modeSlideDistance = 80f;
        /// <summary>
        /// Added to the scale by the punch, so 0.25 briefly pushes the values toward 1.25 times
        /// their size.
        /// </summary>
        [SerializeField] private float _modeValuePunch = 0.25f;
        [SerializeField] private float _modeValuePunchDuration = 0.35f;
        [SerializeField] private Color _modeUnitFlashColor = Color.red;
        [SerializeField] private float _modeUnitFlashDuration = 0.8f;

        private System.Action _onPressedStart;
        private System.Action _onCancel;

        /// <summary>
        /// Set by OnDifficultySelected and cleared only by Open.
        /// </summary>
        private bool _isStarting;

        private ModeSwapBlock[] _modeBlocks;
        /// <summary>
        /// The running swap sequence, killed before a new swap starts or when the popup is reset.
        /// </summary>
        private Sequence _modeFade;
        /// <summary>
        /// Current offset and alpha of the swap blocks, kept so an interrupted swap carries on from
        /// where the blocks are instead of jumping.
        /// </summary>
        private float _modeSwapOffset;
        private float _modeSwapAlpha = 1f;

        private TextMeshProUGUI[] _modeValueTexts;
        private TextMeshProUGUI[] _modeUnitTexts;
        /// <summary>
        /// Original unit colors, captured once, with the same indexes as _modeUnitTexts; the flash
        /// fades back to these.
        /// </summary>
        private Color[] _modeUnitColors;

        protected override void Construct()
        {
            base.Construct();

            if (_randomMapToggle != null)
            {
                // The toggle writes straight to the profile; Open restores it without notifying so
                // that write is not repeated.
                _randomMapToggle.onValueChanged.AddListener(on => _gameProfile.SurvivalRandomMap = on);
            }

            // With no tabs assigned there are no listeners, and the tab helpers below return
            // early.
            if (_modeTabs == null) return;

            HideDisabledModeTabs();

            foreach (var tab in _modeTabs)
            {
                var clicked = tab;
                tab.Button.onClick.AddListener(() => OnTabClicked(clicked));
            }
        }

        // Tabs of disabled modes are hidden and dropped from the switcher
        private void HideDisabledModeTabs()
        {
            // The row is taken before filtering, so it is still found when the first tab belongs
            // to a disabled mode.
            var row = _modeTabs.Length > 0 ? _modeTabs[0].transform.parent : null;

            foreach (var tab in _modeTabs)
            {
                tab.gameObject.SetActive(tab.Type.IsEnabled());
            }

            // From here on only enabled tabs remain, so key cycling and slide direction skip
            // disabled modes.
            _modeTabs = Array.FindAll(_modeTabs, t => t.Type.IsEnabled());

            // A single tab does not need a switcher at all
            if (_modeTabs.Length < 2 && row != null)
            {
                row.gameObject.SetActive(false);
            }
        }

        private void OnTabClicked(SurvivalModeTab tab)
        {
            // Clicking the tab that is already selected plays no sound and does nothing.
            if (_isStarting || tab.Type == Type) return;

            tab.PlayClickSound();
            SelectMode(tab.Type);
        }

        public SurvivalModeStartPopup Open(Action onPressedStart)
        {
            return Open(GetTypeOnOpen(), onPressedStart);
        }

        /// <summary>
        /// The highlight marks the mode being introduced, so while it is still shown and no run
        /// has been played we open straight on it. Kept separate from Open so parents that already
        /// hold a type do not have it overridden.
        /// </summary>
        public SurvivalModeType GetTypeOnOpen()
        {
            // Counts as no runs only when there is no last survival result and no last wave
            // record; a null record set counts as none.
            var noRuns = _gameProfile.LastSurvivalModeResult == null && _gameProfile.WaveSurvivalRecords?.Last == null;
            var highlighted = !NewMarks.IsNewMarkSeen(_gameProfile, WavesNewMark);
            return noRuns && highlighted ? SurvivalModeType.Waves : _gameProfile.SelectedSurvivalType;
        }

        public SurvivalModeStartPopup Open(SurvivalModeType type, Action onPressedStart, Action onCancel = null)
        {
            type = type.OrEnabled();

            Type = type;
            _gameProfile.SelectedSurvivalType = type;
            _onPressedStart = onPressedStart;
            _onCancel = onCancel;
            // Cleared because a previous showing may have ended with a started run.
            _isStarting = false;

            SetStartingButtonsVisible(true);
            // Kills any half-finished swap so its pending refresh and punch callbacks do not fire,
            // and puts the blocks back at rest.
            StopModeFade();

            if (_randomMapToggle != null)
            {
                _randomMapToggle.SetIsOnWithoutNotify(_gameProfile.SurvivalRandomMap);
            }

            // Instant, so the tabs snap to the selection on opening instead of animating.
            RefreshTabs(instant: true);
            RefreshNewModeHighlight();
            ShowModeStats();
            RefreshCharacterPreview();

            var popup = base.Open();
            RefreshLeaderboard();
            return popup;
        }

        protected override void OnUpdate()
        {
            if (_isStarting) return;

            // The previous / next tab keys cycle through the modes while the menu is open
            if (GameInput.GetKeyDown(GameKey.PrevTab))
            {
                SwitchMode(-1);
            }
            else if (GameInput.GetKeyDown(GameKey.NextTab))
            {
                SwitchMode(+1);
            }
        }

        public void SelectMode(SurvivalModeType type)
        {
            if (_isStarting || type == Type || !type.IsEnabled()) return;

            // Worked out before Type changes. Moving from tab 0 to tab 1 gives 1, so blocks leave
            // to the left and enter from the right. A type that has no tab gets index -1, which
            // gives -1 against any real tab.
            var direction = GetTabIndex(type) >= GetTabIndex(Type) ? 1 : -1;

            Type = type;
            _gameProfile.SelectedSurvivalType = type;

            RefreshTabs(instant: false);
            RefreshNewModeHighlight();
            SwapModeStats(direction);
        }

        private int GetTabIndex(SurvivalModeType type)
        {
            // Returns 0 when there are no tabs, and -1 when the type has no tab.
            return _modeTabs == null ? 0 : Array.FindIndex(_modeTabs, t => t.Type == type);
        }

        /// <summary>
        /// The highlight follows the mode being introduced and gives way once that mode is chosen
        /// or has actually been played, so it never lingers stale.
        /// </summary>
        private void RefreshNewModeHighlight()
        {
            if (_modeTabs == null) return;

            // The Waves mark counts as seen once Waves is selected or a wave run exists, and stays
            // seen after that.
            if (Type == SurvivalModeType.Waves || _gameProfile.WaveSurvivalRecords?.Last != null)
            {
                NewMarks.MarkNewSeen(_gameProfile, WavesNewMark);
            }

            var highlighted = !NewMarks.IsNewMarkSeen(_gameProfile, WavesNewMark);

            foreach (var tab in _modeTabs)
            {
                tab.SetHighlighted(highlighted && tab.Type == SurvivalModeType.Waves);
            }
        }

        private void SwitchMode(int delta)
        {
            if (_modeTabs == null || _modeTabs.Length < 2) return;

            var count = _modeTabs.Length;
            // The double modulo keeps the index non-negative: at index 0 with delta -1 and 3 tabs,
            // (-1 % 3 + 3) % 3 = 2, which wraps to the last tab.
            var index = ((GetTabIndex(Type) + delta) % count + count) % count;

            Sfx.UI_Select.PlayOneShot();
            SelectMode(_modeTabs[index].Type);
        }

        private void RefreshTabs(bool instant)
        {
            if (_modeTabs == null) return;

            foreach (var tab in _modeTabs)
            {
                tab.SetSelected(tab.Type == Type, instant);
            }
        }

        /// <summary>
        /// Shows the selected mode's previous run and record. The same views are reused by both
        /// modes and the right value is picked by the mode type.
        /// </summary>
        private void ShowModeStats()
        {
            var lastResult = _gameProfile.GetLastSurvivalResult(Type);
            _lastResultView.Show(lastResult, Type);

            var bestResult = _gameProfile.GetBestSurvivalResult(Type);
            // A best result with no character is treated as no result, so the view gets null and
            // the goal gets 0.
            var hasBestResult = bestResult != null && bestResult.Character != null;
            _bestResultView.Show(hasBestResult ? bestResult : null, Type);

            if (_goal != null)
            {
                var value = hasBestResult ? bestResult.MedalValue : 0f;
                _goal.Refresh(value, Type);
            }
        }

        private const string WavesNewMark = "survival_waves";

        /// <summary>
        /// Points the leaderboard at the board of the selected mode.
        /// </summary>
        private void RefreshLeaderboard()
        {
            if (_friendScoresList == null) return;

            _friendScoresList.levelName = SurvivalMode.GetLeaderboardName(Type);
            // Waves uses its own board mode; every other type uses the regular survival board.
            _friendScoresList.mode = Type == SurvivalModeType.Waves
                ? PPRHD_FriendScoresList.LeaderboardMode.SurvivalWaves
                : PPRHD_FriendScoresList.LeaderboardMode.Survival;
            // Fire-and-forget: the popup does not wait for the scores to load.
            _friendScoresList.Refresh().Forget();
        }

        /// <summary>
        /// Slides and fades the stat blocks out, refreshes them, then slides them back in from the
        /// side of the tab that was picked.
        /// </summary>
        private void SwapModeStats(int direction)
        {
            // Killed first so two sequences never fight over the shared offset and alpha.
            _modeFade?.Kill();

            var slide = direction * _modeSlideDistance;
            // Starting from the current values keeps an interrupted swap smooth. For example, a
            // swap killed halfway out at offset -40 and alpha 0.5 fades out from there.
            var startOffset = _modeSwapOffset;
            var startAlpha = _modeSwapAlpha;
            // Runs independently of Unity's time scale.
            _modeFade = DOTween.Sequence().SetUpdate(true);
            _modeFade.Append(DOVirtual.Float(0f, 1f, _modeFadeOutDuration, t =>
                {
                    // Exits toward -slide: with direction 1 and a distance of 80, the blocks move
                    // to -80 while fading to 0.
                    SetModeSwap(Mathf.Lerp(startOffset, -slide, t), Mathf.Lerp(startAlpha, 0f, t));
                })
                .SetEase(Ease.InQuad));
            // Runs when the blocks are fully hidden, so the new numbers are never seen swapping in
            // place.
            _modeFade.AppendCallback(() =>
            {
                ShowModeStats();
                RefreshLeaderboard();
            });
            _modeFade.Append(DOVirtual.Float(0f, 1f, _modeFadeInDuration, t =>
                {
                    // Enters from the opposite side, +slide, back to 0, with alpha rising from 0
                    // to 1.
                    SetModeSwap(Mathf.Lerp(slide, 0f, t), t);
                })
                .SetEase(Ease.OutCubic));

            // Values settle last so the new numbers land with a short beat
            _modeFade.InsertCallback(_modeFadeOutDuration + _modeFadeInDuration * 0.4f, PunchModeValues);
        }

        /// <summary>
        /// Applies the shared horizontal offset and alpha to every swap block, used by the slide,
        /// the cross-fade and the reset.
        /// </summary>
        private void SetModeSwap(float offset, float alpha)
        {
            _modeSwapOffset = offset;
            _modeSwapAlpha = alpha;

            foreach (var block in GetModeSwapBlocks())
            {
                // The offset is added to the rest position, so it never accumulates across calls.
                block.Rect.anchoredPosition = block.BasePosition + new Vector2(offset, 0f);
                block.Group.alpha = alpha;
            }
        }

        /// <summary>
        /// A short scale punch on the values plus a flash of color on the units, so the new
        /// numbers draw the eye right away.
        /// </summary>
        private void PunchModeValues()
        {
            CacheModeTexts();

            foreach (var text in _modeValueTexts)
            {
                var rect = text.transform;
                // Completing the previous punch snaps the scale back to its end value before the
                // new punch, so repeated swaps do not drift the size.
                rect.DOKill(complete: true);
                rect.DOPunchScale(Vector3.one * _modeValuePunch, _modeValuePunchDuration, vibrato: 6, elasticity: 0.5f)
                    .SetUpdate(true);
            }

            for (var i = 0; i < _modeUnitTexts.Length; i++)
            {
                var text = _modeUnitTexts[i];
                // Killed without completing, because the color is set directly on the next line
                // anyway.
                text.DOKill();
                text.color = _modeUnitFlashColor;
                // Fades from the flash color back to the color cached for this unit.
                text.DOColor(_modeUnitColors[i], _modeUnitFlashDuration)
                    .SetEase(Ease.InQuad)
                    .SetUpdate(true);
            }
        }

        /// <summary>
        /// Puts the popup back to rest, so a popup closed mid fade does not reopen with the blocks
        /// slid off to one side and a spent flash on a unit.
        /// </summary>
        private void StopModeFade()
        {
            _modeFade?.Kill();
            _modeFade = null;
            // Puts every block back at its rest position at full alpha.
            SetModeSwap(0f, 1f);

            CacheModeTexts();

            foreach (var text in _modeValueTexts)
            {
                // Completing the punches returns the values to their normal scale.
                text.transform.DOKill(complete: true);
            }

            for (var i = 0; i < _modeUnitTexts.Length; i++)
            {
                _modeUnitTexts[i].DOKill();
                // Restores the cached color in case a flash was cut off midway.
                _modeUnitTexts[i].color = _modeUnitColors[i];
            }
        }

        private ModeSwapBlock[] GetModeSwapBlocks()
        {
            // Built once and kept. The first call comes from Open through StopModeFade, while the
            // blocks are still at rest, so their rest positions are correct.
            if (_modeBlocks != null) return _modeBlocks;

            var blocks = new System.Collections.Generic.List<ModeSwapBlock>();

            if (_modeSwapBlocks != null)
            {
                foreach (var rect in _modeSwapBlocks)
                {
                    if (rect == null) continue;
                    if (!rect.TryGetComponent(out CanvasGroup group))
                    {
                        // A CanvasGroup is added when missing so the block's alpha can be driven.
                        group = rect.gameObject.AddComponent<CanvasGroup>();
                    }

                    blocks.Add(new ModeSwapBlock
                    {
                        Rect = rect,
                        Group = group,
                        BasePosition = rect.anchoredPosition,
                    });
                }
            }

            _modeBlocks = blocks.ToArray();
            return _modeBlocks;
        }

        /// <summary>
        /// Resolved once from the assigned views so the punch and flash reach the numbers without
        /// the panels having to change shape per mode.
        /// </summary>
        private void CacheModeTexts()
        {
            // Built once; texts assigned to the views later are not picked up.
            if (_modeValueTexts != null) return;

            var values = new System.Collections.Generic.List<TextMeshProUGUI>();
            var units = new System.Collections.Generic.List<TextMeshProUGUI>();

            foreach (var view in new[] { _lastResultView, _bestResultView })
            {
                if (view == null) continue;
                AddText(values, view.Value);
                AddText(units, view.Unit);
            }

            if (_goal != null)
            {
                AddText(values, _goal.CurrentValue);
                AddText(values, _goal.NextValue);
                AddText(units, _goal.Unit);
            }

            _modeValueTexts = values.ToArray();
            _modeUnitTexts = units.ToArray();
            // Colors are captured on the first cache, which happens in Open before any flash, so
            // they are the real resting colors.
            _modeUnitColors = Array.ConvertAll(_modeUnitTexts, t => t.color);

            void AddText(System.Collections.Generic.List<TextMeshProUGUI> list, TextMeshProUGUI text)
            {
                if (text != null) list.Add(text);
            }
        }

        public override void Close()
        {
            // Once the run has started the cancel callback is dropped, and clearing it lets it run
            // at most once.
            var onCancel = _isStarting ? null : _onCancel;
            _onCancel = null;

            // While the object is being destroyed it closes at once, with no fade and no cancel
            // callback.
            if (IsDestroying)
            {
                base.Close();
            }
            else
            {
                // The whole-game fade covers the close, and the cancel callback runs only after
                // the window has closed.
                _fadePanelWholeGame.FadeInOut(() =>
                {
                    base.Close();
                    onCancel?.Invoke();
                });
            }
        }

        public void OnPressedStart()
        {
            // Called without a null check, so Open must have been given a callback before the
            // start button is pressed.
            _onPressedStart();
        }

        public void OnDifficultySelected(Action onComplete)
        {
            // Set first, so mode switching, closing by back and the cancel callback are blocked
            // from this point on.
            _isStarting = true;
            SetStartingButtonsVisible(false);

            GameSounds.Instance.PlayOneShot("event:/SFX/UI/StartGame");

            if (_characterPreview != null)
            {
                _characterPreview.OnStartPressed();
            }

            // onComplete may be null; it runs after the delay through the timer.
            Timer.Register(_difficultySelectedDelay, () => onComplete?.Invoke());
        }

        /// <summary>
        /// Hides the pre-start buttons once the run begins. Uses a CanvasGroup rather than
        /// SetActive so the layout is unchanged.
        /// </summary>
        private void SetStartingButtonsVisible(bool visible)
        {
            if (_hiddenWhileStarting == null) return;

            foreach (var go in _hiddenWhileStarting)
            {
                if (go == null) continue;

                if (!go.TryGetComponent(out CanvasGroup canvasGroup))
                {
                    canvasGroup = go.AddComponent<CanvasGroup>();
                }

                // Alpha, interactability and raycasts all change together, so hidden buttons also
                // stop taking clicks.
                canvasGroup.alpha = visible ? 1f : 0f;
                canvasGroup.interactable = visible;
                canvasGroup.blocksRaycasts = visible;
            }
        }

        public void OpenSurvivalUpgradesScreen()
        {
            // The skill tree is an optional injection, so without it this only logs a warning.
            if (_skillTree == null)
            {
                Debug.LogWarning("SurvivalModeStartPopup: SkillTree is not bound in this scene. " +
                                 "Add the SkillTree prefab (or PPRHD_UI prefab) to Main_Menu so survival upgrades can be opened from here.");
                return;
            }

            _skillTree.SetSurvivalMode(true);
            _skillTree.Open();
        }

        public void OpenSkinsSelectionScreen()
        {
            if (_characterPreview != null)
            {
                // The preview is hidden while the skin popup is shown; the close callback shows it
                // again and refreshes it, since the skin may have changed.
                _characterPreview.gameObject.SetActive(false);
            }

            // Opens with an empty selection callback in Campaign mode, which matches the
            // campaign-only search in RefreshCharacterPreview.
            _characterSelectionPopup.OpenSkinSelection(_ => { }, GameMode.Campaign);
            _characterSelectionPopup.SetOnClosed(() =>
            {
                if (_characterPreview != null)
                {
                    _characterPreview.gameObject.SetActive(true);
                }

                RefreshCharacterPreview();
            }, true);
        }

        /// <summary>
        /// Previews the skin selected for survival mode among the available campaign characters,
        /// falling back to the current character.
        /// </summary>
        private void RefreshCharacterPreview()
        {
            if (_characterPreview == null) return;

            var skin = _gameProfile.SurvivalSkin;

            Character preview = null;
            // With no skin set the search is skipped and the current character is shown.
            if (skin != CharacterType.None)
            {
                foreach (var character in _charactersService.AvailableCharacters)
                {
                    // Takes the first available character whose type matches and that belongs to
                    // the campaign.
                    if (character.Type == skin && character.GameMode == GameMode.Campaign)
                    {
                        preview = character;
                        break;
                    }
                }
            }

            _characterPreview.OnCharacterPreview(preview ?? Character.Current);
        }

        private struct ModeSwapBlock
        {
            /// <summary>
            /// The block's CanvasGroup, and its anchored position when first cached, which
            /// SetModeSwap offsets from.
            /// </summary>
            public RectTransform Rect;
            public CanvasGroup Group;
            public Vector2 BasePosition;
        }
    }
}
