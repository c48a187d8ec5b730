/*
 * Drives the end-of-level results screen for both campaign levels and survival runs: one of two
 * Init methods fills the mode state, InitStats resets every animated element, and StartShow
 * launches ShowAsync as a single cancellable sequence. ShowAsync slams in the headers, counts up a
 * fixed set of score rows built from a pooled template entry, then plays any unshown survival
 * medals, newly unlocked characters or the perfect badge behind a sliding curtain, and finally
 * fades in the mode's button root. A shared LevelEndCountControl lets Update speed up or skip the
 * counting while skip input is accepted. The public button handlers at the end confirm and route
 * navigation through the injected global services.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using Characters;
using Controls;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FMOD.Studio;
using Progress;
using Saves;
using TMPro;
using UI;
using UI.Base;
using UI.Dialogs;
using UI.MainMenu;
using UI.Skills;
using Difficulties;
using Extensions;
using Localization;
using StateMachine.States;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Survival;
using UnityEngine.EventSystems;
using Zenject;
using Debug = UnityEngine.Debug;

// ReSharper disable once CheckNamespace

public class PPRHD_UI_LevelEndScreen : BaseWindow<PPRHD_UI_LevelEndScreen>
{
    [Inject] private IInput _input;
    [Inject] private ILevelProgress _levelProgress;
    [Inject] private DialogPopup _dialogPopup;
    [Inject] private IGameGlobal _gameGlobal;
    [Inject] private IGameProfile _gameProfile;
    [Inject] private IDifficultiesService _difficultiesService;
    [Inject] private CreditsPopup _creditsPopup;

    /// <summary>
    /// Optional binding, so this can stay null in scenes without a skill tree; OpenSkillTree checks
    /// for that before using it.
    /// </summary>
    [InjectOptional] private SkillTree _skillTree;

    public PPRHD_FriendScoresList FriendScoresList;

    public TextMeshProUGUI LevelName;

    [Header("Header")] public TextMeshProUGUI LevelClearedText;

    public GameObject _perfect;

    public GameObject _perfectBg;

    public UIShtorkaPerfect _perfectShtorka;

    public Button _perfectContinueButton;

    [Tooltip("Delay after _perfect appears before the continue button shows up.")]
    public float _perfectContinueButtonDelay = 2.2f;

    [Tooltip("Fade-in duration for the continue button's CanvasGroup.")]
    public float _perfectContinueButtonFadeDuration = 0.3f;

    public Ease _perfectContinueButtonFadeEase = Ease.OutQuad;

    /// <summary>
    /// Found on the button or added to it the first time EnsurePerfectContinueButtonCg runs, then
    /// reused for every later show.
    /// </summary>
    private CanvasGroup _perfectContinueButtonCg;

    [Header("Survival Medal Roots")]
    public GameObject _bronzeRoot;
    public GameObject _silverRoot;
    public GameObject _goldRoot;
    public GameObject _platinumRoot;

    [Header("Character Unlock Roots")]
    public List<CharacterUnlockRoot> _characterUnlockRoots = new List<CharacterUnlockRoot>();

    [Serializable]
    public class CharacterUnlockRoot
    {
        public CharacterType type;
        public GameObject root;
    }

    [Header("Header")] public GameObject header1;

    public GameObject header2;

    [Header("Score Blood Splatter")] public RectTransform _bloodContainer;

    public RectTransform _bloodEntry;

    /// <summary>
    /// One sprite is picked at random for each splatter; when the array is null or empty the clone
    /// keeps the template's own sprite.
    /// </summary>
    public Sprite[] _bloodSprites;

    public bool _bloodRandomFlipX = true;

    [Range(0f, 1f)]
    [Tooltip("Random scale variation magnitude (fraction). Sign is random, so final scale = 1 ± Random(min..max).")]
    public float _bloodScaleVariationMin = 0.1f;

    /// <summary>
    /// SpawnBloodAt takes the smaller and the larger of the two values, so they still work if they
    /// are set the wrong way round in the inspector.
    /// </summary>
    [Range(0f, 1f)] public float _bloodScaleVariationMax = 0.3f;

    /// <summary>
    /// Clones made by SpawnBloodAt, all destroyed by ResetBlood; _bloodEntry itself is only the
    /// hidden template and is never added here.
    /// </summary>
    private readonly List<RectTransform> _spawnedBlood = new List<RectTransform>();

    /// <summary>
    /// Localization keys turned into text through Localized(); CoinsLabelKey holds a TextMeshPro
    /// sprite tag rather than a plain word.
    /// </summary>
    string TimeLabelKey = "time";
    string ScoreLabelKey = "score";
    string FinalScoreLabelKey = "final_score";
    string WavesLabelKey = "survival_waves";
    string WavesVictoryHeaderKey = "survival_waves_victory_header";
    string SecretsLabelKey = "secrets";
    string DifficultyLabelKey = "difficulty_campaign";
    string LoreLabelKey = "ui_lore";
    string CoinsLabelKey = "<sprite=6>";

    // Animation Settings — all pacing of the screen is configured here
    [Header("Animation Settings (right-click → Copy/Paste to share between prefabs)")]
    public LevelEndScreenAnimationSettings animSettings = new LevelEndScreenAnimationSettings();

    // Entry pool. EntryTemplate is the first entry; the rest are spawned
    // on demand and copy the template's star state.
    [Header("Score Entries")] public PPRHD_YouWin_ScoreEntry EntryTemplate;
    /// <summary>
    /// After ResetEntries index 0 is always EntryTemplate and higher indices are clones; the
    /// screen's row order comes only from the index each Play*Entry method asks for.
    /// </summary>
    private readonly List<PPRHD_YouWin_ScoreEntry> _entries = new List<PPRHD_YouWin_ScoreEntry>();
    /// <summary>
    /// Shared by every entry through SetCountControl; Update feeds skip presses into it, while
    /// CountDelay and the header waits read its Skip flag and Speed.
    /// </summary>
    private readonly LevelEndCountControl _countControl = new LevelEndCountControl();

    /// <summary>
    /// Resting anchored position of each header, stored the first time GetHeaderHome sees that
    /// header; every later move treats it as home, so the first read has to happen while the header
    /// sits at its layout position, which InitStats ensures through ResetHeaders.
    /// </summary>
    private readonly Dictionary<GameObject, Vector2> _headerPositions =
        new Dictionary<GameObject, Vector2>();

    [Header("Buttons Root")] public Transform buttonsRoot;

    [Tooltip("Отдельный корень кнопок для Survival-режима (Restart / Survival Menu).")]
    public Transform survivalButtonsRoot;

    public GameObject DemoFinalPanel1;

    public GameObject DemoFinalTitle1;

    public GameObject DemoFinalPanel2;

    public TextMeshProUGUI ContinueText;

    [SerializeField] private LevelStats _levelStats;
    private LevelRank _levelRank;
    public bool demoFinal = false;

    // Whether the player had already earned the perfect badge before this run;
    // set through InitScreen.
    [SerializeField] private bool _wasPerfectBefore;

    [SerializeField] private bool _survivalMode;
    [SerializeField] private SurvivalModeResult _survivalCurrent;
    [SerializeField] private SurvivalModeResult _survivalBest;
    [SerializeField] private SurvivalFinalScoreTierThresholds _survivalFinalScoreTiers;
    [SerializeField] private SurvivalModeType _survivalType;
    /// <summary>
    /// Values that MedalValue is compared with, indexed by the medal tier's enum value;
    /// InitForSurvival falls back to the tier thresholds when none are passed.
    /// </summary>
    private float[] _survivalMedalThresholds;

    /// <summary>
    /// True only for a survival run of the Waves type; it changes the header key, the time row and
    /// the last stat row.
    /// </summary>
    private bool IsSurvivalWaves => _survivalMode && _survivalType == SurvivalModeType.Waves;

    public LevelEndFinalImagePanel FinalImagePanel;
    public List<GameObject> ElementsToShowUp;

    /// <summary>
    /// Owned by StartShow; cancelling it ends the running ShowAsync together with every wait and
    /// curtain await beneath it.
    /// </summary>
    CancellationTokenSource _showCts;

    /// <summary>
    /// FMOD loop started once the buttons appear; a default value means no loop is playing, which
    /// is what StopButtonsLoop restores.
    /// </summary>
    private FMOD.Studio.EventInstance _buttonsLoopInstance;
    /// <summary>
    /// True only while headers and stat rows are playing; Update then turns Continue and Back
    /// presses into skip presses.
    /// </summary>
    private bool _acceptSkipInput;

    /// <summary>
    /// Cached groups filled lazily by the Ensure methods so the components are looked up or added
    /// only once.
    /// </summary>
    CanvasGroup _perfectCanvasGroup;
    CanvasGroup _buttonsCanvasGroup;
    CanvasGroup _survivalButtonsCanvasGroup;

    /// <summary>
    /// The screen ignores the back action for closing and doesn't pause gameplay; StateToRun names
    /// the state associated with this window.
    /// </summary>
    public override bool CanBeClosedByPressedBack => false;
    public override bool PausesGameplay => false;
    public override Type StateToRun => typeof(VictoryState);

    /// <summary>
    /// Rebuilds stats from random values with a fresh rank, resets the screen and restarts the
    /// show; the show still follows whichever mode the last Init call set.
    /// </summary>
    private void Debug_ReplayAnimation()
    {
        _levelStats = BuildRandomDebugStats();
        _levelRank = new LevelRank(_levelStats);
        InitStats();
        StartShow();
    }

    /// <summary>
    /// Builds a JSON string and parses it with JsonUtility, which fills LevelStats by its
    /// serialized field names, so the random values reach fields that may not have public setters.
    /// </summary>
    private static LevelStats BuildRandomDebugStats()
    {
        // 25% chance that every stat is forced into its "good" range at once.

        bool extremeRange = UnityEngine.Random.value < 0.25f;
        // Without extremeRange each stat rolls independently, giving it a 50% chance of landing in
        // the good range.
        bool timeHigh = extremeRange || UnityEngine.Random.value < 0.5f;
        bool scoreHigh = extremeRange || UnityEngine.Random.value < 0.5f;
        bool secretsHigh = extremeRange || UnityEngine.Random.value < 0.5f;
        bool killsHigh = extremeRange || UnityEngine.Random.value < 0.5f;

        // Time is a fraction or a multiple of the 60 s maximum.
        const float timeMaxDuration = 60f;
        float[] timeLow = { 0.05f, 0.1f, 0.25f, 0.5f, 0.75f, 0.9f, 1.0f };
        float[] timeHigh10 = { 1.05f, 1.25f, 1.5f, 1.75f, 2.0f, 3.0f };
        // When timeHigh is set the multiplier is at most 1, so the time stays within the 60 s max;
        // otherwise it is 1.05 to 3 times the max, for example 1.5 gives 90 s.
        float simTime = timeMaxDuration *
                        (timeHigh ? timeLow[UnityEngine.Random.Range(0, timeLow.Length)] : timeHigh10[UnityEngine.Random.Range(0, timeHigh10.Length)]);

        int score;
        int scoreMax;
        // The integer Random.Range excludes its upper bound, so scores run from 10000 to 200000.
        // In the high case scoreMax never exceeds score, for example score 50000 gives scoreMax
        // between 10000 and 50000; in the low case scoreMax is always above score.
        if (scoreHigh)
        {
            score = UnityEngine.Random.Range(10000, 200001);
            scoreMax = UnityEngine.Random.Range(10000, score + 1);
        }
        else
        {
            score = UnityEngine.Random.Range(10000, 200000);
            scoreMax = UnityEngine.Random.Range(score + 1, 200001);
        }

        // The high cases fill secrets and lore exactly to the maxima of 3 and 2 written into the
        // JSON below.
        int secretsCollected = secretsHigh ? 3 : UnityEngine.Random.Range(0, 3);
        int loreCollectedOnLevel = killsHigh ? 2 : UnityEngine.Random.Range(0, 2);

        var culture = CultureInfo.InvariantCulture;
        var sb = new StringBuilder();
        sb.Append("{\"_levelName\":\"debug\",");
        // The invariant culture keeps a dot as the decimal separator, so the JSON parses under any
        // system locale.
        sb.Append("\"_time\":").Append(simTime.ToString(culture)).Append(',');

        sb.Append("\"_secretsCollected\":[");
        for (var i = 0; i < secretsCollected; i++)
        {
            if (i > 0) sb.Append(',');
            // Only the number of ids in these arrays depends on the random rolls; each id just
            // needs to differ from the others.
            sb.Append("\"s").Append(i).Append("\"");
        }

        sb.Append("],\"_killsCount\":0,\"_stars\":0,");

        sb.Append("\"_score\":").Append(score).Append(',');
        sb.Append("\"_finishedWithTheseCharacters\":[],\"_perfect\":false,\"_isFinishedOnHardcore\":false,");

        sb.Append("\"_loreCollected\":[");
        for (var i = 0; i < loreCollectedOnLevel; i++)
        {
            if (i > 0) sb.Append(',');
            sb.Append("\"l").Append(i).Append("\"");
        }

        sb.Append("],\"_killsMax\":0,");
        sb.Append("\"_secretsMax\":").Append(3).Append(',');
        sb.Append("\"_timeMax\":").Append(60f.ToString(culture)).Append(',');
        sb.Append("\"_scoreMax\":").Append(scoreMax).Append(',');
        sb.Append("\"_loreMax\":").Append(2);
        sb.Append('}');

        return UnityEngine.JsonUtility.FromJson<LevelStats>(sb.ToString());
    }


    /// <summary>
    /// Campaign entry point: clears every survival field so a screen reused after a survival run
    /// keeps no survival rows, medal thresholds or button root, then stores the stats and runs the
    /// shared init.
    /// </summary>
    public void InitScreen(LevelStats levelStats, LevelRank levelRank,
        bool demoFinal = false, bool wasPerfectBefore = false)
    {
        _survivalMode = false;
        _survivalCurrent = null;
        _survivalBest = null;
        _survivalFinalScoreTiers = null;
        _survivalType = SurvivalModeType.Classic;
        _survivalMedalThresholds = null;
        _levelStats = levelStats;
        _levelRank = levelRank;
        _wasPerfectBefore = wasPerfectBefore;
        this.demoFinal = demoFinal;
        InitScreen();
    }

    /// <summary>
    /// Stored best record for this level, or null when there is no profile or no record; it reads
    /// _levelStats, so it is only valid in campaign mode.
    /// </summary>
    private LevelStats BestStats => _gameProfile?.GetLevelStats(_levelStats.LevelName);

    /// <summary>
    /// Earned when this run's rank says so or when the stored best time is above zero and within
    /// TimeMax; a stored time of 0 counts as no time at all.
    /// </summary>
    private bool TimeEarned
    {
        get
        {
            if (_levelRank.TimeGood) return true;
            var best = BestStats;
            return best != null && best.Time > 0 && best.Time <= _levelStats.TimeMax;
        }
    }

    /// <summary>
    /// Earned when this run's rank says so or when the stored best score reaches ScoreMax.
    /// </summary>
    private bool ScoreEarned
    {
        get
        {
            if (_levelRank.ScoreGood) return true;
            var best = BestStats;
            return best != null && best.Score >= _levelStats.ScoreMax;
        }
    }

    /// <summary>
    /// Earned when this run's rank says so or when the stored best collected every secret.
    /// </summary>
    private bool SecretsEarned
    {
        get
        {
            if (_levelRank.SecretsGood) return true;
            var best = BestStats;
            return best != null && best.SecretsCollected >= _levelStats.SecretsMax;
        }
    }

    /// <summary>
    /// Survival entry point: a null tier set becomes a default instance and null medal thresholds
    /// fall back to that set's thresholds, so later lookups don't need null checks; campaign stats
    /// are cleared and demoFinal is forced off so the credits path can't run.
    /// </summary>
    public void InitForSurvival(SurvivalModeResult current, SurvivalModeResult best,
        SurvivalFinalScoreTierThresholds finalScoreTiers, SurvivalModeType type = SurvivalModeType.Classic,
        float[] medalThresholds = null)
    {
        _survivalMode = true;
        _survivalCurrent = current;
        _survivalBest = best;
        _survivalFinalScoreTiers = finalScoreTiers ?? new SurvivalFinalScoreTierThresholds();
        _survivalType = type;
        _survivalMedalThresholds = medalThresholds ?? _survivalFinalScoreTiers.Thresholds;
        _levelStats = null;
        _levelRank = null;
        demoFinal = false;
        InitScreen();
    }

    /// <summary>
    /// Shared init: the stats reset has to come before any show. In the demo final, the credits
    /// popup opens first and the show starts only when it closes.
    /// </summary>
    private void InitScreen()
    {
        InitStats();
        InitFriendScores();

        if (demoFinal)
        {
            _creditsPopup.Open();
            _creditsPopup.SetOnClosed(() => StartShow(), true);
            return;
        }

        StartShow();
    }

    /// <summary>
    /// Public way to replay the show without re-initialising the stats.
    /// </summary>
    public void ShowLevelEndScreen()
    {
        StartShow();
    }

    /// <summary>
    /// Stopping the loop first keeps the buttons' sound from continuing into the reset screen; the
    /// new token is created before ShowAsync starts, so only the newest run can still act.
    /// </summary>
    private void StartShow()
    {
        // Always cancel the previous ShowAsync so that two runs never animate
        // the same entries and buttons at the same time.
        StopButtonsLoop();
        _showCts?.Cancel();
        _showCts?.Dispose();
        _showCts = new CancellationTokenSource();
        ShowAsync(_showCts.Token).Forget();
    }

    /// <summary>
    /// StopButtonsLoop runs before the new instance is created, so at most one loop instance is
    /// held at a time; nothing plays when the setting is empty or the sound service is missing.
    /// </summary>
    private void StartButtonsLoop()
    {
        var loopSfx = animSettings.buttons?.loopSfx;
        if (string.IsNullOrEmpty(loopSfx)) return;
        if (GameSounds.Instance == null) return;
        StopButtonsLoop();
        _buttonsLoopInstance = GameSounds.Instance.CreateInstance(loopSfx);
        if (_buttonsLoopInstance.isValid())
            _buttonsLoopInstance.start();
    }

    /// <summary>
    /// Stops with fade-out, releases the instance and resets the handle, so isValid is false
    /// afterwards and a second call does nothing.
    /// </summary>
    private void StopButtonsLoop()
    {
        if (!_buttonsLoopInstance.isValid()) return;
        _buttonsLoopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        _buttonsLoopInstance.release();
        _buttonsLoopInstance = default;
    }

    /// <summary>
    /// A campaign call without stats returns before touching any UI. In survival, the header reads
    /// the Waves victory key only for a won Waves run and the generic survival header otherwise;
    /// campaign always shows the cleared text.
    /// </summary>
    private void InitStats()
    {
        if (!_survivalMode && _levelStats == null) return;

        LevelName.SetText(_survivalMode
            ? "endless_survival_nexus".Localized()
            : _levelStats.LevelName.Localized());
        // The level name is hidden here and shown again as the first step of ShowAsync.
        LevelName.SetActive(false);

        if (LevelClearedText != null)
        {
            var key = _survivalMode
                ? IsSurvivalWaves && _survivalCurrent != null && _survivalCurrent.Victory
                    ? WavesVictoryHeaderKey
                    : "survival_level_end_header_1"
                : "level_cleared";
            LevelClearedText.SetText(key.Localized());
        }

        ContinueText.SetText("press_continue".Localized());
        ContinueText.gameObject.SetActive(false);

        ResetHeaders();
        ResetButtons();
        ResetEntries();
        ResetBlood();
        ResetPerfect();
    }

    /// <summary>
    /// Lazily gets or adds the CanvasGroup on _perfect, so the perfect badge can always fade even
    /// if the prefab has no group; returns null without a badge.
    /// </summary>
    CanvasGroup EnsurePerfectCanvasGroup()
    {
        if (_perfect == null) return null;
        if (_perfectCanvasGroup == null)
        {
            _perfectCanvasGroup = _perfect.GetComponent<CanvasGroup>();
            if (_perfectCanvasGroup == null)
                _perfectCanvasGroup = _perfect.AddComponent<CanvasGroup>();
        }

        return _perfectCanvasGroup;
    }

    /// <summary>
    /// Puts every curtain-sequence root back to a hidden, full-alpha, unscaled state and strips
    /// every listener from the continue button so clicks left from an earlier show can't complete a
    /// new wait.
    /// </summary>
    void ResetPerfect()
    {
        ResetContentRoot(_perfect);
        ResetContentRoot(_bronzeRoot);
        ResetContentRoot(_silverRoot);
        ResetContentRoot(_goldRoot);
        ResetContentRoot(_platinumRoot);

        if (_characterUnlockRoots != null)
        {
            foreach (var entry in _characterUnlockRoots)
            {
                if (entry != null)
                    ResetContentRoot(entry.root);
            }
        }

        if (_perfectBg != null) _perfectBg.SetActive(false);

        if (_perfectContinueButton != null)
        {
            _perfectContinueButton.onClick.RemoveAllListeners();
            var cg = EnsurePerfectContinueButtonCg();
            if (cg != null)
            {
                cg.DOKill();
                cg.alpha = 0f;
                cg.interactable = false;
                cg.blocksRaycasts = false;
            }

            _perfectContinueButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Kills running tweens first so a tween still in flight can't overwrite the reset values on
    /// its next frame.
    /// </summary>
    private static void ResetContentRoot(GameObject content)
    {
        if (content == null) return;
        content.transform.DOKill();
        var cg = content.GetComponent<CanvasGroup>();
        if (cg != null)
        {
            cg.DOKill();
            cg.alpha = 1f;
        }

        content.transform.localScale = Vector3.one;
        content.SetActive(false);
    }

    /// <summary>
    /// Same lazy get-or-add pattern as EnsurePerfectCanvasGroup, for the continue button.
    /// </summary>
    CanvasGroup EnsurePerfectContinueButtonCg()
    {
        if (_perfectContinueButton == null) return null;
        if (_perfectContinueButtonCg == null)
        {
            _perfectContinueButtonCg = _perfectContinueButton.GetComponent<CanvasGroup>();
            if (_perfectContinueButtonCg == null)
                _perfectContinueButtonCg = _perfectContinueButton.gameObject.AddComponent<CanvasGroup>();
        }

        return _perfectContinueButtonCg;
    }

    /// <summary>
    /// Curtain in, badge appear, then either a click followed by curtain out or, when the button or
    /// the curtain is missing, a plain unscaled delay; with a zero postDelay the method returns
    /// straight after the badge appears.
    /// </summary>
    async UniTask PlayPerfectAsync(CancellationToken ct)
    {
        if (_perfect == null) return;

        await SlideShtorkaInAsync(ct);

        if (_perfectBg != null) _perfectBg.SetActive(true);
        await AnimateContentAppearAsync(_perfect, ct);

        if (_perfectContinueButton != null && _perfectShtorka != null)
        {
            await WaitForContinueClickAsync(ct);
            await SlideShtorkaOutAsync(ct);
        }
        else if (animSettings.perfect.postDelay > 0f)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(animSettings.perfect.postDelay),
                DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, ct);
        }
    }

    /// <summary>
    /// Shows the medals one after another under a single curtain; each root is hidden again before
    /// the next one appears, and null roots are skipped.
    /// </summary>
    async UniTask PlayMedalsSequenceAsync(List<(SurvivalMedalTier tier, GameObject root)> medals, CancellationToken ct)
    {
        if (medals == null || medals.Count == 0) return;

        await SlideShtorkaInAsync(ct);
        if (_perfectBg != null) _perfectBg.SetActive(true);

        for (var i = 0; i < medals.Count; i++)
        {
            var (tier, root) = medals[i];
            if (root == null) continue;

            await AnimateContentAppearAsync(root, ct, GetMedalSfx(tier));

            // Marked and saved right after the medal appears and before the click, so a show
            // cancelled afterwards won't offer this medal again.
            if (_gameProfile?.SurvivalUpgrades != null)
            {
                _gameProfile.SurvivalUpgrades.MarkMedalAchieved(tier, _survivalType);
                _gameProfile.Save();
            }

            if (_perfectContinueButton != null)
                await WaitForContinueClickAsync(ct);
            else if (animSettings.perfect.postDelay > 0f)
                await UniTask.Delay(TimeSpan.FromSeconds(animSettings.perfect.postDelay),
                    DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, ct);

            root.SetActive(false);
        }

        if (_perfectShtorka != null) await SlideShtorkaOutAsync(ct);
    }

    /// <summary>
    /// Same flow as the medals sequence, with the character sound for every root and nothing saved
    /// to the profile here.
    /// </summary>
    async UniTask PlayCharactersUnlockSequenceAsync(List<GameObject> roots, CancellationToken ct)
    {
        if (roots == null || roots.Count == 0) return;

        await SlideShtorkaInAsync(ct);
        if (_perfectBg != null) _perfectBg.SetActive(true);

        for (var i = 0; i < roots.Count; i++)
        {
            var root = roots[i];
            if (root == null) continue;

            await AnimateContentAppearAsync(root, ct, animSettings.medalsAndCharactersSounds.characterSfx);

            if (_perfectContinueButton != null)
                await WaitForContinueClickAsync(ct);
            else if (animSettings.perfect.postDelay > 0f)
                await UniTask.Delay(TimeSpan.FromSeconds(animSettings.perfect.postDelay),
                    DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, ct);

            root.SetActive(false);
        }

        if (_perfectShtorka != null) await SlideShtorkaOutAsync(ct);
    }

    /// <summary>
    /// Turns the profile's list of newly unlocked character types into roots; types without a
    /// mapping or with a null root are dropped, so the result can be shorter than the list.
    /// </summary>
    List<GameObject> GetNewlyUnlockedCharacterRoots()
    {
        var result = new List<GameObject>();
        if (_gameProfile == null || _characterUnlockRoots == null) return result;

        var unlocked = _gameProfile.ConsumeNewlyUnlockedCharacters();

        if (unlocked == null) return result;

        foreach (var type in unlocked)
        {
            var mapping = _characterUnlockRoots.Find(e => e != null && e.type == type);
            if (mapping != null && mapping.root != null)
                result.Add(mapping.root);
        }

        return result;
    }

    /// <summary>
    /// Scales up from startScale and fades from 0 over the same duration, using unscaled time so
    /// the animation also runs while the game's time scale is zero; sfxOverride wins over the
    /// default sound when it is not empty.
    /// </summary>
    async UniTask AnimateContentAppearAsync(GameObject content, CancellationToken ct, string sfxOverride = null)
    {
        if (content == null) return;

        var a = animSettings.perfect;
        // Only the badge gets a CanvasGroup added on demand; other roots fade only if they already
        // carry one, otherwise they just scale.
        CanvasGroup cg = content == _perfect
            ? EnsurePerfectCanvasGroup()
            : content.GetComponent<CanvasGroup>();

        // Kill any running tweens before restarting the appear animation.
        content.transform.DOKill();
        if (cg != null) cg.DOKill();

        content.transform.localScale = Vector3.one * a.startScale;
        if (cg != null) cg.alpha = 0f;
        content.SetActive(true);
        var sfx = !string.IsNullOrEmpty(sfxOverride) ? sfxOverride : a.sfx;
        if (!string.IsNullOrEmpty(sfx) && GameSounds.Instance != null)
            GameSounds.Instance.PlayOneShot(sfx);

        content.transform.DOScale(Vector3.one, a.duration)
            .SetEase(a.scaleEase)
            .SetUpdate(true);
        if (cg != null)
            cg.DOFade(1f, a.duration)
                .SetEase(a.fadeEase)
                .SetUpdate(true);

        // The wait matches the tween duration, and the snap to final values afterwards makes sure
        // the content ends fully visible even if the tweens fall a frame behind.
        await UniTask.Delay(TimeSpan.FromSeconds(a.duration),
            DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, ct);

        content.transform.localScale = Vector3.one;
        if (cg != null) cg.alpha = 1f;
    }

    /// <summary>
    /// Subscribes before calling SlideIn so an arrival raised synchronously inside SlideIn is still
    /// caught; on cancellation the handler is removed and the task is cancelled so the await
    /// throws.
    /// </summary>
    async UniTask SlideShtorkaInAsync(CancellationToken ct)
    {
        if (_perfectShtorka == null) return;

        var tcs = new UniTaskCompletionSource();
        void OnArrived()
        {
            _perfectShtorka.OnArrived -= OnArrived;
            tcs.TrySetResult();
        }

        _perfectShtorka.OnArrived += OnArrived;
        _perfectShtorka.SlideIn();

        using (ct.Register(() =>
        {
            _perfectShtorka.OnArrived -= OnArrived;
            tcs.TrySetCanceled();
        }))
        {
            await tcs.Task;
        }
    }

    /// <summary>
    /// Mirror of SlideShtorkaInAsync for the hide event.
    /// </summary>
    async UniTask SlideShtorkaOutAsync(CancellationToken ct)
    {
        if (_perfectShtorka == null) return;

        var hideTcs = new UniTaskCompletionSource();
        void OnHidden()
        {
            _perfectShtorka.OnHidden -= OnHidden;
            hideTcs.TrySetResult();
        }

        _perfectShtorka.OnHidden += OnHidden;
        _perfectShtorka.SlideOut();

        using (ct.Register(() =>
        {
            _perfectShtorka.OnHidden -= OnHidden;
            hideTcs.TrySetCanceled();
        }))
        {
            await hideTcs.Task;
        }
    }

    /// <summary>
    /// Hides the button for the configured delay, then fades it in and completes on the first
    /// click; the finally block removes the listener and hides the button again even when the wait
    /// is cancelled.
    /// </summary>
    async UniTask WaitForContinueClickAsync(CancellationToken ct)
    {
        if (_perfectContinueButton == null) return;

        var bcg = EnsurePerfectContinueButtonCg();
        if (bcg != null)
        {
            bcg.DOKill();
            bcg.alpha = 0f;
            bcg.interactable = false;
            bcg.blocksRaycasts = false;
        }

        _perfectContinueButton.gameObject.SetActive(false);

        if (_perfectContinueButtonDelay > 0f)
            await UniTask.Delay(TimeSpan.FromSeconds(_perfectContinueButtonDelay),
                DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, ct);

        // The listener is added only after the delay, so clicks made before the button is shown
        // can't complete this wait.
        var clickTcs = new UniTaskCompletionSource();
        UnityAction onClick = () => clickTcs.TrySetResult();
        _perfectContinueButton.onClick.AddListener(onClick);

        _perfectContinueButton.gameObject.SetActive(true);
        if (bcg != null)
        {
            bcg.alpha = 0f;
            if (_perfectContinueButtonFadeDuration > 0f)
            {
                // The button becomes clickable only when the fade finishes, so it can't be pressed
                // while still see-through; a zero duration makes it visible and clickable at once.
                bcg.DOFade(1f, _perfectContinueButtonFadeDuration)
                    .SetEase(_perfectContinueButtonFadeEase)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        bcg.interactable = true;
                        bcg.blocksRaycasts = true;
                    });
            }
            else
            {
                bcg.alpha = 1f;
                bcg.interactable = true;
                bcg.blocksRaycasts = true;
            }
        }

        try
        {
            using (ct.Register(() => clickTcs.TrySetCanceled()))
            {
                await clickTcs.Task;
            }
        }
        finally
        {
            _perfectContinueButton.onClick.RemoveListener(onClick);
            if (bcg != null)
            {
                bcg.DOKill();
                bcg.alpha = 0f;
                bcg.interactable = false;
                bcg.blocksRaycasts = false;
            }

            _perfectContinueButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the spawned clones but leaves the template itself, only hiding it.
    /// </summary>
    void ResetBlood()
    {
        for (var i = 0; i < _spawnedBlood.Count; i++)
        {
            if (_spawnedBlood[i] != null) Destroy(_spawnedBlood[i].gameObject);
        }

        _spawnedBlood.Clear();
        if (_bloodEntry != null) _bloodEntry.gameObject.SetActive(false);
    }

    /// <summary>
    /// Places a clone over the given transform's screen position; for an overlay canvas the camera
    /// must be null for the point conversion, which is why it is chosen from the render mode. If
    /// the conversion fails, the clone keeps the template's position.
    /// </summary>
    void SpawnBloodAt(Transform source)
    {
        if (_bloodEntry == null || _bloodContainer == null || source == null) return;

        var blood = Instantiate(_bloodEntry, _bloodContainer);
        blood.gameObject.SetActive(true);

        var canvas = _bloodContainer.GetComponentInParent<Canvas>();
        var cam = (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            ? canvas.worldCamera
            : null;

        var screenPoint = RectTransformUtility.WorldToScreenPoint(cam, source.position);
        Vector2 localPoint;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _bloodContainer, screenPoint, cam, out localPoint))
        {
            blood.anchoredPosition = localPoint;
        }

        blood.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f));

        if (_bloodSprites != null && _bloodSprites.Length > 0)
        {
            var img = blood.GetComponent<Image>();
            if (img != null)
                img.sprite = _bloodSprites[UnityEngine.Random.Range(0, _bloodSprites.Length)];
        }

        // Example: min 0.1 and max 0.3 roll 0.2 with a negative sign, giving 0.8, so a scale of 1
        // becomes 0.8, or -0.8 on x when flipped. Taking absolute values first keeps a flipped
        // template from flipping twice.
        var scale = blood.localScale;
        var minV = Mathf.Min(_bloodScaleVariationMin, _bloodScaleVariationMax);
        var maxV = Mathf.Max(_bloodScaleVariationMin, _bloodScaleVariationMax);
        var variation = UnityEngine.Random.Range(minV, maxV);
        var sign = UnityEngine.Random.value < 0.5f ? -1f : 1f;
        var multiplier = 1f + sign * variation;
        scale.x = Mathf.Abs(scale.x) * multiplier;
        scale.y = Mathf.Abs(scale.y) * multiplier;
        if (_bloodRandomFlipX && UnityEngine.Random.value < 0.5f) scale.x = -scale.x;
        blood.localScale = scale;

        _spawnedBlood.Add(blood);
    }

    void ResetHeaders()
    {
        ResetHeader(header1);
        ResetHeader(header2);
    }

    void ResetHeader(GameObject header)
    {
        SetHeaderHome(header, false);
    }

    /// <summary>
    /// Kills the header's tweens, then snaps it to its cached home with identity scale and rotation
    /// and full alpha; every header animation ends here.
    /// </summary>
    void SetHeaderHome(GameObject header, bool active)
    {
        if (header == null || !(header.transform is RectTransform rt))
            return;

        rt.DOKill();
        rt.anchoredPosition = GetHeaderHome(header, rt);
        rt.localScale = Vector3.one;
        rt.localRotation = Quaternion.identity;
        if (header.TryGetComponent(out CanvasGroup cg))
            cg.alpha = 1f;
        header.SetActive(active);
    }

    /// <summary>
    /// Caches on first call, so this must first run before any offset or tween moves the header.
    /// </summary>
    Vector2 GetHeaderHome(GameObject header, RectTransform rt)
    {
        if (!_headerPositions.TryGetValue(header, out var home))
        {
            home = rt.anchoredPosition;
            _headerPositions[header] = home;
        }

        return home;
    }

    /// <summary>
    /// True for every campaign level and for a won Waves run; only then does the name header play
    /// the cleared sound.
    /// </summary>
    bool IsClearedHeader => !_survivalMode || (IsSurvivalWaves && _survivalCurrent != null && _survivalCurrent.Victory);

    /// <summary>
    /// Both headers start shifted so their combined block sits centered in the parent, slam in
    /// header2 first and then header1, hold, and slide back to their homes. Skipping jumps over
    /// every remaining animation but still ends with both headers at home and visible.
    /// </summary>
    async UniTask PlayHeadersAsync(CancellationToken ct)
    {
        if (header1 == null && header2 == null) return;

        var h = animSettings.headers;
        string nameSfx = IsClearedHeader ? h.clearedSfx : null;
        // Tracks whether header2's impact callback has run, so the cleared sound still plays once
        // at the end when a skip prevented the impact.
        var nameSfxPending = header2 != null;

        void PlayNameSfx()
        {
            nameSfxPending = false;
            PlayHeaderSfx(nameSfx);
        }

        // The same offset is applied to both headers so they keep their spacing while centered.
        Vector2 centerOffset = GetHeadersCenterOffset();
        PlaceHeader(header1, centerOffset);
        PlaceHeader(header2, centerOffset);

        // Header2's impact callback plays the cleared sound, which is null for other survival
        // results; PlayHeaderSfx ignores that.
        if (!_countControl.Skip) await PlayHeaderAsync(header2, h, PlayNameSfx, ct);

        if (header1 != null && header2 != null && !_countControl.Skip)
            await CountDelay(h.interval, ct);

        if (!_countControl.Skip) await PlayHeaderAsync(header1, h, () => PlayHeaderSfx(h.sfx), ct);
        // Runs even when skipping; CountDelay itself returns at once once Skip is set.
        await CountDelay(h.centerHold, ct);

        if (!_countControl.Skip)
            await WaitHeaderTweensAsync(
                MoveHeaderHome(header1, h),
                MoveHeaderHome(header2, h),
                ct);

        SetHeaderHome(header1, true);
        SetHeaderHome(header2, true);

        if (nameSfxPending) PlayNameSfx();
    }

    static void PlayHeaderSfx(string sfx)
    {
        if (!string.IsNullOrEmpty(sfx) && GameSounds.Instance != null)
            GameSounds.Instance.PlayOneShot(sfx);
    }

    static bool IsTweenActive(Tween t) => t != null && t.IsActive();

    /// <summary>
    /// Polls once per frame until both tweens end or the player skips, applying the current count
    /// speed to their timeScale each frame so a speed change takes effect mid-tween. Null tweens
    /// count as finished.
    /// </summary>
    async UniTask WaitHeaderTweensAsync(Tween a, Tween b, CancellationToken ct)
    {
        while (!_countControl.Skip && (IsTweenActive(a) || IsTweenActive(b)))
        {
            if (IsTweenActive(a)) a.timeScale = _countControl.Speed;
            if (IsTweenActive(b)) b.timeScale = _countControl.Speed;
            await UniTask.Yield(PlayerLoopTiming.Update, ct);
        }
    }

    /// <summary>
    /// Returns the vertical shift that centers the headers' combined vertical extent in their
    /// shared parent. Headers whose parent differs from the first one's are ignored.
    /// </summary>
    Vector2 GetHeadersCenterOffset()
    {
        RectTransform parent = null;
        var hasBounds = false;
        float top = 0f;
        float bottom = 0f;

        void Encapsulate(GameObject header)
        {
            if (header == null || !(header.transform is RectTransform rt))
                return;

            if (!(rt.parent is RectTransform rowParent))
                return;

            if (parent == null) parent = rowParent;
            if (rowParent != parent) return;

            var parentRect = parent.rect;
            // Converts the anchors and pivot into the header's resting center in the parent's rect
            // space. Example: parent yMin -100 and height 200, anchorY 1 and home y -20 give a
            // center of 80; with a rect from -15 to 15 the block spans 65 to 95, so the offset is
            // 0 - 80 = -80.
            var anchorY = Mathf.Lerp(rt.anchorMin.y, rt.anchorMax.y, rt.pivot.y);
            var baseCenterY = parentRect.yMin + parentRect.height * anchorY;
            var home = GetHeaderHome(header, rt);
            var centerY = baseCenterY + home.y;
            var headerTop = centerY + rt.rect.yMax;
            var headerBottom = centerY + rt.rect.yMin;

            top = hasBounds ? Mathf.Max(top, headerTop) : headerTop;
            bottom = hasBounds ? Mathf.Min(bottom, headerBottom) : headerBottom;
            hasBounds = true;
        }

        Encapsulate(header1);
        Encapsulate(header2);

        // With no usable header there is nothing to center and the headers keep their homes.
        if (!hasBounds) return Vector2.zero;

        var parentCenterY = parent.rect.center.y;
        var blockCenterY = (top + bottom) * 0.5f;
        return new Vector2(0f, parentCenterY - blockCenterY);
    }

    void PlaceHeader(GameObject header, Vector2 offset)
    {
        if (header == null || !(header.transform is RectTransform rt)) return;
        rt.anchoredPosition = GetHeaderHome(header, rt) + offset;
    }

    /// <summary>
    /// Returns null when there is no header, which WaitHeaderTweensAsync treats as already
    /// finished; the link ends the tween if the header is destroyed.
    /// </summary>
    Tween MoveHeaderHome(GameObject header, HeaderAppearSettings h)
    {
        if (header == null || !(header.transform is RectTransform rt)) return null;

        return rt.DOAnchorPos(GetHeaderHome(header, rt), h.moveDuration)
            .SetEase(h.moveEase)
            .SetUpdate(true)
            .SetLink(header);
    }

    /// <summary>
    /// A CanvasGroup is added when missing so the slam can fade the header; the sequence runs in
    /// unscaled time, is linked to the header, and the method returns once it ends or the player
    /// skips.
    /// </summary>
    async UniTask PlayHeaderAsync(GameObject header, HeaderAppearSettings h, TweenCallback onImpact,
        CancellationToken ct)
    {
        if (header == null || !(header.transform is RectTransform rt)) return;

        rt.DOKill();
        if (!header.TryGetComponent(out CanvasGroup cg))
            cg = header.AddComponent<CanvasGroup>();

        header.SetActive(true);
        var impactSequence = DOTween.Sequence()
            .SetUpdate(true)
            .SetTarget(rt)
            .SetLink(header);
        TextSlam.Append(
            impactSequence,
            rt,
            cg,
            1f,
            h.startScale,
            h.duration,
            h.rotation,
            h.punch,
            h.shakeDistance,
            h.impactDuration,
            onImpact);

        await WaitHeaderTweensAsync(impactSequence, null, ct);
    }

    /// <summary>
    /// Survival uses its own root when one is assigned and otherwise falls back to the campaign
    /// buttons.
    /// </summary>
    Transform ActiveButtonsRoot => (_survivalMode && survivalButtonsRoot != null)
        ? survivalButtonsRoot
        : buttonsRoot;

    /// <summary>
    /// Caches through the ref argument so each root has its own cached group, adding the component
    /// only when the root has none.
    /// </summary>
    CanvasGroup EnsureCanvasGroup(Transform root, ref CanvasGroup cached)
    {
        if (root == null) return null;
        if (cached == null)
        {
            cached = root.GetComponent<CanvasGroup>();
            if (cached == null) cached = root.gameObject.AddComponent<CanvasGroup>();
        }

        return cached;
    }

    /// <summary>
    /// Picks the cached group that matches the root ActiveButtonsRoot returned.
    /// </summary>
    CanvasGroup EnsureButtonsCanvasGroup()
    {
        if (ActiveButtonsRoot == survivalButtonsRoot)
            return EnsureCanvasGroup(survivalButtonsRoot, ref _survivalButtonsCanvasGroup);

        return EnsureCanvasGroup(buttonsRoot, ref _buttonsCanvasGroup);
    }

    /// <summary>
    /// Leaves the root hidden, transparent and non-interactive until PlayButtonsAsync shows it.
    /// </summary>
    void ResetButtonsRoot(Transform root, ref CanvasGroup cached)
    {
        if (root == null) return;

        var cg = EnsureCanvasGroup(root, ref cached);
        if (cg == null) return;

        cg.DOKill();
        cg.alpha = 0f;
        cg.interactable = false;
        cg.blocksRaycasts = false;
        root.gameObject.SetActive(false);
    }

    /// <summary>
    /// Both roots are hidden, so switching modes never leaves the other mode's buttons visible.
    /// </summary>
    void ResetButtons()
    {
        ResetButtonsRoot(buttonsRoot, ref _buttonsCanvasGroup);
        ResetButtonsRoot(survivalButtonsRoot, ref _survivalButtonsCanvasGroup);
    }

    /// <summary>
    /// The buttons stay non-interactive for the whole fade and accept input only once alpha reaches
    /// 1; a zero fade duration shows them at once.
    /// </summary>
    async UniTask PlayButtonsAsync(CancellationToken ct)
    {
        var activeRoot = ActiveButtonsRoot;
        var cg = EnsureButtonsCanvasGroup();
        if (cg == null || activeRoot == null) return;

        var b = animSettings.buttons;

        cg.DOKill();
        cg.alpha = 0f;
        activeRoot.gameObject.SetActive(true);

        // The buttons' appear SFX starts together with the fade-in.
        if (!string.IsNullOrEmpty(b.sfx) && GameSounds.Instance != null)
            GameSounds.Instance.PlayOneShot(b.sfx);

        if (b.fadeDuration > 0f)
        {
            cg.DOFade(1f, b.fadeDuration)
                .SetEase(b.fadeEase)
                .SetUpdate(true);

            await UniTask.Delay(TimeSpan.FromSeconds(b.fadeDuration),
                DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, ct);
        }

        cg.alpha = 1f;
        cg.interactable = true;
        cg.blocksRaycasts = true;
    }

    /// <summary>
    /// Only stores the level name and hides the list; the list is refreshed near the end of a
    /// campaign show.
    /// </summary>
    void InitFriendScores()
    {
        if (FriendScoresList == null) return;

        FriendScoresList.levelName = _levelProgress.LevelName;
        FriendScoresList.gameObject.SetActive(false);
    }

    /// <summary>
    /// Index 0 is the template itself and must survive, so destruction starts at 1; the template is
    /// then hidden again and becomes the only pooled entry.
    /// </summary>
    void ResetEntries()
    {
        for (var i = 1; i < _entries.Count; i++)
        {
            if (_entries[i] != null) Destroy(_entries[i].gameObject);
        }

        _entries.Clear();
        if (EntryTemplate != null)
        {
            EntryTemplate.PrepareHidden();
            _entries.Add(EntryTemplate);
        }
    }

    /// <summary>
    /// Grows the pool by cloning the template until the index exists, so asking for index 4 on a
    /// fresh pool makes four clones. Settings and the shared count control are applied again on
    /// every call, so entries reused from an earlier show pick up the current values.
    /// </summary>
    PPRHD_YouWin_ScoreEntry GetOrSpawnEntry(int index)
    {
        while (_entries.Count <= index)
        {
            var copy = EntryTemplate.Copy();
            copy.CopyStarInitialFrom(EntryTemplate);
            copy.PrepareHidden();
            _entries.Add(copy);
        }

        var e = _entries[index];
        e.ApplySettings(animSettings.entry);
        e.SetCountControl(_countControl);
        return e;
    }

    string FormatTimeCustom(float time, bool timeNoSize, bool timeNoMillisec)
    {
        return PPRHD_static_tools.FormatTime(time, timeNoSize, timeNoMillisec);
    }

    /// <summary>
    /// Plays the whole screen in a fixed order: headers, stat rows, curtain sequences, then buttons
    /// and the friends list. Cancellation by a newer StartShow ends it quietly through the catch
    /// below.
    /// </summary>
    async UniTaskVoid ShowAsync(CancellationToken ct)
    {
        // The finally block makes sure skip input is turned off even when
        // the show is cancelled midway.

        try
        {
            var p = animSettings.pacing;

            // Clears the skip and speed state from the previous run before skip input is turned
            // back on.
            _countControl.Reset();
            _acceptSkipInput = true;

            LevelName.SetActive(true);

            await PlayHeadersAsync(ct);
            await CountDelay(p.beforeFirstEntry, ct);

            // Survival rows use indices 0 to 3 in the order coins, time, score, then waves or
            // final score; campaign rows use 0 to 4. Without a template or without stats, no rows
            // are played and the show moves straight on.
            if (_survivalMode)
            {
                if (EntryTemplate != null && _survivalCurrent != null)
                {
                    await PlaySurvivalCoinsEntry(ct);
                    await CountDelay(p.betweenEntries, ct);

                    await PlaySurvivalTimeEntry(ct);
                    await CountDelay(p.betweenEntries, ct);

                    await PlaySurvivalScoreEntry(ct);
                    await CountDelay(p.betweenEntries, ct);

                    if (IsSurvivalWaves)
                        await PlaySurvivalWavesEntry(ct);
                    else
                        await PlaySurvivalFinalScoreEntry(ct);
                }
            }
            else if (EntryTemplate != null && _levelStats != null && _levelRank != null)
            {
                await PlayTimeEntry(ct);
                await CountDelay(p.betweenEntries, ct);

                await PlayScoreEntry(ct);
                await CountDelay(p.betweenEntries, ct);

                await PlaySecretsEntry(ct);
                await CountDelay(p.betweenEntries, ct);

                await PlayDifficultyEntry(ct);
                await CountDelay(p.betweenEntries, ct);

                await PlayLoreEntry(ct);
            }
            await CountDelay(p.beforeButtons, ct);

            // Skip input ends before the curtain sequences, so Continue presses there no longer
            // change the count control.
            _acceptSkipInput = false;

            if (_survivalMode)
            {
                // Survival shows medals first and then character unlocks; campaign shows unlocks
                // first and then the perfect badge.
                var medals = GetUnshownAchievedSurvivalMedals();
                if (medals.Count > 0)
                    await PlayMedalsSequenceAsync(medals, ct);

                var charRoots = GetNewlyUnlockedCharacterRoots();
                if (charRoots.Count > 0)
                    await PlayCharactersUnlockSequenceAsync(charRoots, ct);
            }
            else
            {
                var charRoots = GetNewlyUnlockedCharacterRoots();
                if (charRoots.Count > 0)
                    await PlayCharactersUnlockSequenceAsync(charRoots, ct);

                // The perfect badge is shown when all three objectives are earned
                // and the player didn't have it before this run.
                if (_levelRank != null && !_wasPerfectBefore && TimeEarned && ScoreEarned && SecretsEarned)
                    await PlayPerfectAsync(ct);
            }

            // Plays a fixed sound event just before the buttons fade in.
            if (GameSounds.Instance != null)
                GameSounds.Instance.PlayOneShot("event:/SFX/UI/SentenceAppear");
            
            await PlayButtonsAsync(ct);
            StartButtonsLoop();
            // Unlike CountDelay, this wait ignores skip and speed.
            await UniTask.Delay(TimeSpan.FromSeconds(p.afterButtons),
                DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, ct);
            if (!_survivalMode && FriendScoresList != null)
                FriendScoresList.Refresh().Forget();

            return;
        }
        catch (OperationCanceledException)
        {
            // Expected when StartShow cancels the previous CTS via _showCts.Cancel()
            return;
        }
        finally
        {
            _acceptSkipInput = false;
        }
    }

    /// <summary>
    /// Waits the given number of unscaled seconds, scaled by the current count speed,
    /// and returns early as soon as the player skips.
    /// </summary>
    private async UniTask CountDelay(float seconds, CancellationToken ct)
    {
        // Example: 1 second at Speed 2 adds twice the frame's unscaled delta each frame, so it
        // ends after about half a second of real time.
        if (seconds <= 0f) return;

        var elapsed = 0f;
        while (elapsed < seconds)
        {
            if (_countControl.Skip) return;
            ct.ThrowIfCancellationRequested();
            // The elapsed time grows only after the skip and cancellation checks, so a skip
            // pressed during the wait ends it on the next frame.
            elapsed += UnityEngine.Time.unscaledDeltaTime * _countControl.Speed;
            await UniTask.Yield(PlayerLoopTiming.Update, ct);
        }
    }

    /// <summary>
    /// Both the previous best and the record flag come from the profile for this survival type; the
    /// coins row reuses the secrets count speed.
    /// </summary>
    UniTask PlaySurvivalCoinsEntry(CancellationToken ct)
    {
        var entry = GetOrSpawnEntry(0);

        var current = _survivalCurrent.Stats.Coins.Value;
        var previousBest = _gameProfile.GetSurvivalPreviousBestStats(_survivalType);
        var newRecord = _gameProfile.GetLastSurvivalRecordFlags(_survivalType).Coins;

        return PlaySurvivalCompareEntry(entry, CoinsLabelKey.Localized(), current,
            previousBest.Coins,
            previousBest.HasAny,
            newRecord,
            animSettings.speedMultipliers.secrets,
            ct);
    }

    /// <summary>
    /// Scores above the threshold count at the scoreAbove speed and the rest at scoreBelow, for
    /// example a threshold of 10000 puts a score of 12000 on scoreAbove. The final true argument is
    /// passed on as allowOvershootFastFill.
    /// </summary>
    UniTask PlaySurvivalScoreEntry(CancellationToken ct)
    {
        var entry = GetOrSpawnEntry(2);

        var current = _survivalCurrent.Stats.Score.Value;
        var previousBest = _gameProfile.GetSurvivalPreviousBestStats(_survivalType);
        var newRecord = _gameProfile.GetLastSurvivalRecordFlags(_survivalType).Score;
        var scoreMult = animSettings.speedMultipliers.scoreThreshold;
        var scoreSpeed = current > scoreMult ? animSettings.speedMultipliers.scoreAbove : animSettings.speedMultipliers.scoreBelow;

        return PlaySurvivalCompareEntry(entry, ScoreLabelKey.Localized(), current,
            previousBest.Score,
            previousBest.HasAny,
            newRecord,
            scoreSpeed,
            ct,
            true);
    }

    /// <summary>
    /// Without a previous best, the current value doubles as the best; record rows are tinted
    /// yellow and the rest white.
    /// </summary>
    UniTask PlaySurvivalCompareEntry(PPRHD_YouWin_ScoreEntry entry,
        string label,
        float current,
        float previousBest,
        bool hadPreviousBest,
        bool newRecord,
        float speedMult,
        CancellationToken ct,
        bool allowOvershootFastFill = false)
    {
        var best = hadPreviousBest ? previousBest : current;
        return entry.PlayAsync(
            label,
            current,
            best,
            false,
            v => $"{Mathf.FloorToInt(v)}",
            newRecord,
            ct,
            allowOvershootFastFill,
            speedMult,
            newRecord ? Color.yellow : Color.white,
            null,
            true,
            hadPreviousBest);
    }

    /// <summary>
    /// Maps each medal tier to its configured sound; an unknown tier returns null, so the default
    /// appear sound plays instead.
    /// </summary>
    string GetMedalSfx(SurvivalMedalTier tier)
    {
        var s = animSettings.medalsAndCharactersSounds;
        switch (tier)
        {
            case SurvivalMedalTier.Bronze: return s.bronzeSfx;
            case SurvivalMedalTier.Silver: return s.silverSfx;
            case SurvivalMedalTier.Gold: return s.goldSfx;
            case SurvivalMedalTier.Platinum: return s.platinumSfx;
            default: return null;
        }
    }

    /// <summary>
    /// Returns, from bronze to platinum, every tier whose threshold MedalValue reaches, whose root
    /// exists, and which the profile doesn't already list as achieved for this survival type.
    /// Example: thresholds of 10, 20, 30 and 40 with a value of 25 offer bronze and silver.
    /// </summary>
    List<(SurvivalMedalTier tier, GameObject root)> GetUnshownAchievedSurvivalMedals()
    {
        var result = new List<(SurvivalMedalTier, GameObject)>();
        if (_survivalCurrent == null) return result;

        var thresholds = _survivalMedalThresholds ??
                         (_survivalFinalScoreTiers ?? new SurvivalFinalScoreTierThresholds()).Thresholds;
        var value = _survivalCurrent.MedalValue;
        var upgrades = _gameProfile?.SurvivalUpgrades;

        void Try(SurvivalMedalTier tier, GameObject root)
        {
            if (value < thresholds[(int)tier] || root == null)
                return;
            if (upgrades != null && upgrades.IsMedalAchieved(tier, _survivalType))
                return;
            result.Add((tier, root));
        }

        Try(SurvivalMedalTier.Bronze, _bronzeRoot);
        Try(SurvivalMedalTier.Silver, _silverRoot);
        Try(SurvivalMedalTier.Gold, _goldRoot);
        Try(SurvivalMedalTier.Platinum, _platinumRoot);

        return result;
    }

    UniTask PlaySurvivalTimeEntry(CancellationToken ct)
    {
        var entry = GetOrSpawnEntry(1);

        var current = _survivalCurrent.Stats.Time.Value;
        var previousBest = _gameProfile.GetSurvivalPreviousBestStats(_survivalType);
        // In waves mode the time row doesn't compare against a previous best
        // and never shows a new record.
        var hadPreviousBest = previousBest.HasAny && !IsSurvivalWaves;
        // Without a previous best, or in waves mode, the current time is used as the best value.
        var newRecord = _gameProfile.GetLastSurvivalRecordFlags(_survivalType).Time && !IsSurvivalWaves;
        var best = hadPreviousBest ? previousBest.Time : current;

        return entry.PlayAsync(TimeLabelKey.Localized(), current, best, false,
            v => PPRHD_static_tools.FormatTime(v, true, true),
            newRecord,
            ct,
            false,
            animSettings.speedMultipliers.time,
            newRecord ? Color.yellow : Color.white,
            null,
            true,
            hadPreviousBest,
            false,
            false,
            animSettings.speedMultipliers.timeMaxDuration);
    }

    /// <summary>
    /// Reaching the tier thresholds changes the sprite and colour while the value counts; the speed
    /// is chosen the same way as on the score row.
    /// </summary>
    UniTask PlaySurvivalFinalScoreEntry(CancellationToken ct)
    {
        var entry = GetOrSpawnEntry(3);
        var current = _survivalCurrent.Stats.FinalScore;
        var finalScoreTiers = _survivalFinalScoreTiers ?? new SurvivalFinalScoreTierThresholds();
        var scoreMult = animSettings.speedMultipliers.scoreThreshold;
        var scoreSpeed = current > scoreMult ? animSettings.speedMultipliers.scoreAbove : animSettings.speedMultipliers.scoreBelow;

        // The value counts up through the tier thresholds, switching the tier
        // sprite and colour as each threshold is passed.
        return entry.PlayTieredAsync(
            FinalScoreLabelKey.Localized(),
            current,
            finalScoreTiers.Thresholds,
            finalScoreTiers.Sprites,
            v => Mathf.FloorToInt(v).ToString(),
            ct,
            scoreSpeed,
            Color.white,
            finalScoreTiers.Colors);
    }

    /// <summary>
    /// Uses the medal thresholds in place of the final score tiers, so the waves row's tiers line
    /// up with the medals given for waves.
    /// </summary>
    UniTask PlaySurvivalWavesEntry(CancellationToken ct)
    {
        var entry = GetOrSpawnEntry(3);
        var current = _survivalCurrent.Stats.Waves.Value;
        var finalScoreTiers = _survivalFinalScoreTiers ?? new SurvivalFinalScoreTierThresholds();

        return entry.PlayTieredAsync(
            WavesLabelKey.Localized(),
            current,
            _survivalMedalThresholds,
            finalScoreTiers.Sprites,
            v => Mathf.FloorToInt(v).ToString(),
            ct,
            animSettings.speedMultipliers.secrets,
            Color.white,
            finalScoreTiers.Colors);
    }

    // ------- Entry plays -------

    UniTask PlayTimeEntry(CancellationToken ct)
    {
        // Campaign rows compare the run with the level maxima, not with a stored best; a star
        // appearing on a row spawns a blood splatter at that star.
        var entry = GetOrSpawnEntry(0);
        var current = _levelStats.Time;
        var max = _levelStats.TimeMax;

        // Yellow and the star come from this run's rank.
        var yellow = _levelRank.TimeGood;
        // The formatter shows the counting value against the fixed maximum, so every frame reads
        // as current / max.
        return entry.PlayAsync(TimeLabelKey.Localized(), current, max, true,
            v => FormatTimeCustom(v, true, true) + " / " + FormatTimeCustom(max, true, true),
            yellow,
            ct,
            false,
            animSettings.speedMultipliers.time,
            yellow ? Color.yellow : Color.white,
            onStarAppeared: () =>
            {
                if (entry.Star != null) SpawnBloodAt(entry.Star.transform);
            },
            maxCountUpDuration: animSettings.speedMultipliers.timeMaxDuration);
    }

    UniTask PlayScoreEntry(CancellationToken ct)
    {
        var entry = GetOrSpawnEntry(1);
        var current = _levelStats.Score;
        var max = _levelStats.ScoreMax;
        var scoreMult = animSettings.speedMultipliers.scoreThreshold;
        // Same threshold rule as in survival, and the score row allows overshoot fast fill.
        var scoreSpeed = current > scoreMult ? animSettings.speedMultipliers.scoreAbove : animSettings.speedMultipliers.scoreBelow;

        var yellow = _levelRank.ScoreGood;
        return entry.PlayAsync(ScoreLabelKey.Localized(), current, max, false,
            v => $"{Mathf.FloorToInt(v)} / {max}",
            yellow,
            ct,
            true,
            scoreSpeed,
            yellow ? Color.yellow : Color.white,
            onStarAppeared: () =>
            {
                if (entry.Star != null) SpawnBloodAt(entry.Star.transform);
            });
    }

    UniTask PlaySecretsEntry(CancellationToken ct)
    {
        var entry = GetOrSpawnEntry(2);
        var current = _levelStats.SecretsCollected;
        var max = _levelStats.SecretsMax;

        var yellow = _levelRank.SecretsGood;
        return entry.PlayAsync(SecretsLabelKey.Localized(), current, max, false,
            v => $"{Mathf.FloorToInt(v)} / {max}",
            yellow,
            ct,
            false,
            animSettings.speedMultipliers.secrets,
            yellow ? Color.yellow : Color.white,
            onStarAppeared: () =>
            {
                if (entry.Star != null) SpawnBloodAt(entry.Star.transform);
            });
    }

    UniTask PlayDifficultyEntry(CancellationToken ct)
    {
        var entry = GetOrSpawnEntry(3);
        var difficulty = _difficultiesService.CurrentDifficulty;
        if (difficulty == DifficultyType.Hardcore && !_levelStats.IsPlayedMostlyOnHardcore())
        {
            // Don't claim hardcore if the level wasn't mostly played on it
            difficulty = DifficultyType.Normal;
        }

        var difficultyName = difficulty.Localized();
        // With zero current and max nothing counts; the formatter always returns the difficulty
        // name, shown in red for hardcore and white otherwise.
        return entry.PlayAsync(DifficultyLabelKey.Localized(), 0f, 0f, false,
            _ => difficultyName,
            false,
            ct,
            false,
            1f,
            difficulty == DifficultyType.Hardcore ? Color.red : Color.white,
            null,
            false,
            false,
            false,
            true);
    }

    UniTask PlayLoreEntry(CancellationToken ct)
    {
        var entry = GetOrSpawnEntry(4);
        var current = _levelStats.LoreCollectedOnLevel;
        var max = _levelStats.LoreMax;
        // With a zero max the row is never green, even though 0 / 0 would otherwise meet the
        // condition.
        var earned = current >= max && max > 0;

        return entry.PlayAsync(LoreLabelKey.Localized(), current, max, false,
            v => $"{Mathf.FloorToInt(v)} / {max}",
            false,
            ct,
            false,
            animSettings.speedMultipliers.lore,
            earned ? Color.green : Color.white,
            null,
            false,
            false,
            false,
            true);
    }


    // ------- Input: space/escape → skip -------

    void Update()
    {
        // Returning after a skip press keeps the same Continue press from also opening the final
        // images below.
        if (_acceptSkipInput)
        {
            if (_input.GetKeyDown(GameKey.Continue) || _input.GetKeyDown(GameKey.Back))
            {
                _countControl.Press();
                return;
            }
        }

        if (_survivalMode)
            return;

        // Campaign only: Continue opens the final image panel once ContinueText is visible and the
        // panel's own continue text isn't active yet.
        if (_input.GetKeyDown(GameKey.Continue) && !FinalImagePanel.continueText.activeSelf &&
            ContinueText.gameObject.activeSelf)
        {
            FinalImagePanel.gameObject.SetActive(true);
            FinalImagePanel.ShowFinalImages(PPRHD_info_player_start.Instance.levelNumber);
        }
    }

    /// <summary>
    /// Cancelling the token stops any running show before it touches destroyed objects, and
    /// stopping the loop releases its FMOD instance.
    /// </summary>
    void OnDestroy()
    {
        _showCts?.Cancel();
        _showCts?.Dispose();
        _showCts = null;
        StopButtonsLoop();
    }

    // ------- Buttons / navigation -------

    public void Restart()
    {
        Debug.Log((int)_difficultiesService.CurrentDifficulty);

        void RestartLevel()
        {
            _gameGlobal.LoadLevel(_levelProgress.LevelName,
                (int)_difficultiesService.CurrentDifficulty);
        }

        // Survival restarts at once without confirmation; campaign asks first, then reloads the
        // level by name at the current difficulty.
        if (_survivalMode)
        {
            _gameGlobal.RestartLevel();
            return;
        }

        _dialogPopup.OpenAreYouSure(RestartLevel);
    }

    public void MainMenu()
    {
        // Leaving for the main menu always asks for confirmation first.
        _dialogPopup.OpenAreYouSure(() => { _gameGlobal.GoToMainMenu(); });
    }

    /// <summary>
    /// Once the campaign has just been completed, the next-level button leads to the main menu
    /// instead of continuing.
    /// </summary>
    public void NextLevel()
    {
        //If just finished the campaign, then just show main menu
        if (_gameProfile.Flags.IsJustFinished()) {
            _gameGlobal.GoToMainMenu();
            return;
        }
        
        _gameGlobal.Continue();
    }

    public void SurvivalMenu()
    {
        // Static flags that the main menu reads on its next load, so it opens the survival start
        // screen for the same survival type.
        PPRHD_MainMenu.OpenSurvivalStartOnNextLoad = true;
        PPRHD_MainMenu.SurvivalTypeOnNextLoad = _survivalType;
        _gameGlobal.GoToMainMenu();
    }

    public void OpenSkillTree()
    {
        if (_skillTree == null)
        {
            Debug.LogWarning("PPRHD_UI_LevelEndScreen: SkillTree is not bound in this scene.");
            return;
        }

        // The skill tree is told the mode before opening, so it shows the survival or campaign
        // view.
        _skillTree.SetSurvivalMode(_survivalMode);
        _skillTree.Open();
    }
}
