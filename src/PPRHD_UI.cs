/*
 * Drives the in-game HUD as a scene singleton: the combo panel, the score counter, the use and
 * grab prompts, the low-health pulse, the speedometer, and the pause and lore-map keys. It also
 * opens the win, game-over and survival result screens. Construct and Start wire UniRx
 * subscriptions to options, the combo score, the current usable and the heal ability, and each
 * subscription is disposed along with this component. Update polls the combo meter, the grab
 * detector, the inventory and player health every frame and writes their values to the HUD. The
 * psycho-mode methods share a start coroutine, an end coroutine, a pending-end flag and one FMOD
 * instance, so a start, stop or instant stop cancels or hands over the work of the previous call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Controls;
using Controls.UI;
using Lore.UI;
using Progress;
using Survival;
using Survival.UI;
using DG.Tweening;
using Extensions;
using FMODUnity;
using Sigtrap.Relays;
using DALDELOR.Scripts.ToolsEngine;
using Localization;
using StateMachine;
using StateMachine.States;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityTimer;
using Zenject;
using STOP_MODE = FMOD.Studio.STOP_MODE;

public class PPRHD_UI : Singleton<PPRHD_UI>
{
    [Inject] private IGameStateMachine _gameStateMachine;
    [Inject] private Options.DevOptions _devOptions;
    [Inject] private Controls.IInput _input;
    [Inject] private ISurvivalMode _survivalMode;
    [Inject] private IGameProfile _gameProfile;
    [Inject] private PPRHD_UI_PauseGameWindow _pauseScreen;
    [Inject] private PPRHD_UI_LevelEndScreen _levelEndScreen;
    [Inject] private PPRHD_UI_GameOverScreen _gameOverScreen;
    [Inject] private SurvivalModeResultPopup _survivalModeResultPopup;
    [Inject] private PPRHD_player_ability_manager _abilityManager;
    [Inject] private PPRHD_UseCollider _useCollider;
    [Inject] private UI.CinematicUI _cinematicUI;
    [Inject] private UI.GameplayUI _gameplayUI;
    [Inject] private LoreMap _loreMap;

    [Header("Main")] 
    public CanvasGroup GameplayUI;
    public MELDEVO_UI_MessageText Messenger;
    public MELDEVO_UI_MessageText_Story MessengerSecretFound;
    public MELDEVO_UI_MessageText_Story MessengerStory;
    public ScrollingLog PickupLog;
    public TextMeshProUGUI StoryTriggerText;
    public RectTransform BloodContainer;
    public MELDEVO_UI_Flash Flash;
    public CanvasGroup Flash_Pulse_LowHealth;
    [FormerlySerializedAs("PencilMode")] public GameObject PencilModeContainer;
    public Image PencilModeCurrentModeImage;

    /// <summary>
    /// Mirrors the ShowComboMeter option; the combo face sounds in Update play only while it is
    /// true.
    /// </summary>
    private bool _comboMeterVisible = true;
    /// <summary>
    /// Once set by HideHealthPulse, Update stops recomputing the low-health pulse, and nothing in
    /// this class sets it back.
    /// </summary>
    private bool hideHealthPulse;
    private PPRHD_Player_Health playerHealth;

    public GameObject BloodCounter;
    public PPRHD_ResourceBarDots pencilBar;
    public bool WinScreenReached;
    public CanvasGroup FadeShtorkaGameplay;
    
    [Header("Usables")]
    public CanvasGroup UseButton;
    public TextMeshProUGUI UseButtonText;
    public GameKeyView UseButtonKey;
    public CanvasGroup GrabButton;
    
    [Header("PsychoMode")]
    public Animator PsycoModeFlashAnimator;
    public Image PsycoModeFlashImage;
    /// <summary>
    /// Dispatched when a psycho sequence finishes: at the end of the end sequence, right after the
    /// start sprites of a single run, or on an instant stop.
    /// </summary>
    public Relay OnPsycoModeEndedRelay = new();
    public List<Sprite> DefaulPsychoImages = new();
    /// <summary>
    /// Created once in Construct and reused by every psycho run through start and stop, so
    /// overlapping runs share one sound.
    /// </summary>
    private FMOD.Studio.EventInstance _psychoModeSoundInstance;
    private Coroutine _psychoModeCoroutine;
    private Coroutine _psychoModeEndCoroutine;
    /// <summary>
    /// True from StopPsychoMode until the end coroutine restores movement and weapons. It lets a
    /// start that cancels that coroutine know the player may still be locked.
    /// </summary>
    private bool _psychoEndPending;
    public RebindSaveLoad RebindSaveLoad;

    [Header("COMBO")]
    public CanvasGroup wholeComboPanel;
    public TextMeshProUGUI ComboMeter;
    public Slider ComboTimer;
    public TextMeshProUGUI ScoreGetting;
    public TextMeshProUGUI GlobalScore;
    public TextMeshProUGUI FreshnessMp;
    public TextMeshProUGUI AirbornMp;
    public RectTransform ComboUiPanel;
    public CanvasGroup ComboUiPanelCanvasGroup;
    public ScrollingLog Log;
    public Gradient ComboGradient;
    /// <summary>
    /// Last combo rank seen by Update; a change triggers the panel punch.
    /// </summary>
    private float previousValue;

    private Coroutine punchCoroutine;
    private Coroutine flickerCoroutine;
    private bool _comboPanelIsShowing;
    public TextMeshProUGUI airComboMp;
    public List<GameObject> facesCombo = new List<GameObject>();

    [Header("DamageIndicator")]
    public DamageIndicatorManager DamageIndicatorManager;
    
    public enum PPRHD_GameUI_State
    {
        WinScreen = 20, CinematicMode = 40
    }
    
    [Header("Cutscenes")]    
    [Header("Mana")]
    public TextMeshProUGUI manaCounter;
    private Color _manaCounterDefaulColor;
    
    [Header("BossHealth")]
    public BossHealth bossHealth;
    
    [Header("JumpMarker")]
    public GameObject jumpMarker;
    
    [Header("ADD")]
    public CanvasGroup Speed;
    public TextMeshProUGUI SpeedText;
    public GameObject WeaponSelection;

    private Timer psychoTimer;
    [Inject] private Options.IGameOptions _options;
    
    public void SetPlayerSpeed(float speed)
    {
        SpeedText.text = speed.ToString("F1");
    }
    public void ShowHideSpeedometer(bool show)
    {
        Speed.alpha = show ? 1 : 0;
    }
    public void ShowHideWeaponSelection(bool show)
    {
        WeaponSelection.SetActive(show);
    }
    
    protected override void Construct()
    {
        base.Construct();
        // The GlyphHelper is injected here through the container before anything else uses it, and
        // its text is left empty.
        DiContainer.LazyInject(StoryTriggerText.GetComponent<GlyphHelper>()).SetText(LocalizationService.Localized("tutorial_flashlight")).SetText(string.Empty);
        ComboUiPanelCanvasGroup = ComboUiPanel.GetComponent<CanvasGroup>();
        PencilModeContainer.gameObject.SetActive(false);
        manaCounter.gameObject.SetActive(false);
        
        // One FMOD instance is created here; the psycho coroutines only start and stop it and
        // never create another.
        _psychoModeSoundInstance = GameSounds.Instance.CreateInstance("event:/SFX/PROTOTYPE/Level/PsychoMode");

        // Every new combo session score is animated by AnimateScore; AddTo disposes the
        // subscription with this component.
        DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_ComboMeter>.Instance.ComboSessionScore
            .Subscribe(AnimateScore)
            .AddTo(this);
        _options.ShowPlayerSpeed.Subscribe(ShowHideSpeedometer).AddTo(this);
        _options.EnableWeaponSelectionUI.Subscribe(ShowHideWeaponSelection).AddTo(this);
    }

    /// <summary>
    /// True from StartPsychoMode until a stop; TogglePsychoMode uses it to choose between starting
    /// and stopping.
    /// </summary>
    public bool IsPsychoRun => _isPsychoRun;

    /// <summary>
    /// Latest usable from the use collider, kept so Update can re-check it each frame even when no
    /// new value is emitted.
    /// </summary>
    private PPRHD_Usable _currentUsableCached;

    /// <summary>
    /// Value currently shown by the score tween. It is updated on every tween step, so a tween
    /// killed halfway makes the next one start from the partly counted number.
    /// </summary>
    private int _displayedScore;
    private Tween _scoreTween;
    private Tween _scaleTween;
    private bool _isPsychoRun;

    private void AnimateScore(int newScore)
    {
        // Both tweens are killed first so a new score never competes with a running animation on
        // the same text or transform.
        _scoreTween?.Kill();
        _scaleTween?.Kill();

        // сброс масштаба к нормальному перед анимацией
        ScoreGetting.transform.localScale = Vector3.one;

        var startScore = _displayedScore;
        var delta = Mathf.Abs(newScore - startScore);

// Punch легче и быстрее
        var punchAmount = delta * 0.01f;
        punchAmount = Mathf.Clamp(punchAmount, 0.15f, 0.6f);
        _scaleTween = ScoreGetting.transform.DOPunchScale(
            Vector3.one * punchAmount,
            0.25f, // быстрее
            6, // меньше вибраций
            0.8f // меньше эластичности для мелких чисел
        );

// Цифры ещё быстрее
        var duration = delta * 0.03f;
        duration = Mathf.Clamp(duration, 0.08f, 1.2f);

        _scoreTween = DOTween.To(
                () => startScore,
                x =>
                {
                    _displayedScore = x;
                    ScoreGetting.text = "+" + x.ToString();
                },
                newScore,
                duration
            )
            .SetEase(Ease.OutQuad);
    }


    // Use this for initialization
    void Start()
    {
        PsycoModeFlashAnimator.gameObject.SetActive(false);
        _gameplayUI.Open();
        // The health component is read from the player singleton, so the player must exist before
        // this Start runs.
        playerHealth = Singleton<PPRHD_player_locomotion_rb>.Instance.GetComponent<PPRHD_Player_Health>();
        _pauseScreen.SetUpWindow();
        StoryTriggerText.gameObject.SetActive(false);
        // Seeding from the current rank stops the first Update from punching the panel when
        // nothing has changed.
        previousValue = Singleton<PPRHD_ComboMeter>.Instance.CurrentRank;
        wholeComboPanel.alpha = 0;


        // The value is cached before it is handled, so Update's per-frame call and this callback
        // always work on the same usable.
        _useCollider.CurrentUsable
            .Subscribe(usable =>
            {
                _currentUsableCached = usable;
                HandleCurrentUsable(usable);
            })
            .AddTo(this);
        
        if (Log != null)
        {
            Log.gatePanel = wholeComboPanel.gameObject;
        }

        _options.ShowComboMeter
            .Subscribe(SetComboMeterVisible)
            .AddTo(this);

        // Looked up at runtime from the children, replacing whatever was assigned in the
        // inspector.
        DamageIndicatorManager = GetComponentInChildren<DamageIndicatorManager>();

        // The blood counter is shown only while the heal ability is unlocked, and it follows that
        // state whenever it changes.
        _abilityManager.Get(AbilityType.Heal).IsUnlockedRx
            .Subscribe(unlocked => BloodCounter.SetActive(unlocked))
            .AddTo(this);
    }
    public void FlashCrosshair()
    {
        Singleton<MELDEVO_UI_Crosshair>.Instance.ColorCrosshair(Color.black);
        // Random.Range with ints excludes the upper bound, so the tilt is a whole number from -3
        // to 2.
        Singleton<MELDEVO_UI_Crosshair>.Instance.RotateCrosshair(UnityEngine.Random.Range(-3, 3));

        // After 0.1 s the crosshair goes back to white and its rotation is reset.
        Timer.Register(0.1f, () =>
        {
            Singleton<MELDEVO_UI_Crosshair>.Instance.ColorCrosshair(Color.white);
            Singleton<MELDEVO_UI_Crosshair>.Instance.RotateCrosshair(true);
        });
    }

    private void HandleCurrentUsable(PPRHD_Usable usable)
    {
        // Without these references the method logs an error and changes nothing, not even the
        // button alpha.
        if (UseButton == null || UseButtonText == null || UseButtonKey == null)
        {
            Debug.LogError("Required UI components are not assigned in PPRHD_UI");
            return;
        }

        // The MonoBehaviour check uses Unity's overloaded null, so a destroyed or inactive usable
        // hides the prompt even while it is still cached.
        if (usable == null ||
            !usable.ShowUseButton ||
            usable is MonoBehaviour mb && (mb == null || !mb.gameObject.activeInHierarchy))
        {
            UseButton.alpha = 0;
            return;
        }

        UseButton.alpha = 1;

        switch (usable.UsableType)
        {
            case PPRHD_UsableType.Use:
                // The text and key change only for a non-empty label and a button that is not
                // already used up; otherwise the button stays visible with the text it had before.
                if (usable.UsableText != "" &&
                    (usable is not MELDEVO_button { UseOnce: true, Used: true }))
                {
                    UseButtonText.SetText(LocalizationService.Localized(usable.UsableText));
                    UseButtonKey.Key = GameKey.Use;
                }
                break;

            case PPRHD_UsableType.Draw:
                UseButtonText.SetText(LocalizationService.Localized(usable.UsableText));
                UseButtonKey.Key = GameKey.Use;
                break;

            case PPRHD_UsableType.Destroy:
                UseButtonText.SetText(LocalizationService.Localized(usable.UsableText));
                UseButtonKey.Key = GameKey.Use;
                break;

            case PPRHD_UsableType.Erase:
                UseButtonText.SetText(LocalizationService.Localized(usable.UsableText));
                // Erase is the only type bound to a different key from the others.
                UseButtonKey.Key = GameKey.Erase;
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Run every frame so the prompt reacts when the cached usable is disabled or destroyed
        // without the collider emitting a new value.
        HandleCurrentUsable(_currentUsableCached);
        
        if (jumpMarker)
        {
            // The jump marker is turned off every frame; anything that shows it has to turn it on
            // again each frame.
            jumpMarker.SetActive(false);
        }
        
        UpdateInput();

        if (!hideHealthPulse)
        {
            ChangePulseFlashOpacity();
        }
            
        if (Singleton<PPRHD_ComboMeter>.Instance.ShowComboMeter)
        {
            var currentRank = Singleton<PPRHD_ComboMeter>.Instance.CurrentRank;
            
            // Only the face whose index equals the current rank stays active. Rank 2 with four
            // faces activates index 2 and deactivates 0, 1 and 3.
            for (int i = 0; i < facesCombo.Count; i++)
            {
                if (i == currentRank)
                {
                    if (facesCombo[i].activeSelf == false)
                    {
                        facesCombo[i].SetActive(true);
                        // The face sound plays only when that face turns on, not on every frame it
                        // stays on, and only while the combo meter option is enabled.
                        if (_comboMeterVisible && facesCombo[i].TryGetComponent<StudioEventEmitter>(out var emitter))
                            emitter.Play();
                    }

                }
                else
                {
                    facesCombo[i].SetActive(false);
                }

            }

            
            // The showing flag ensures the fade-in tween is started only once per appearance.
            if (!_comboPanelIsShowing)
            {
                _comboPanelIsShowing = true;
                wholeComboPanel.DOFade(1, 1);
            }
            
            wholeComboPanel.alpha = 1;
        }
        else
        {
            // When the combo meter stops showing, the log is cleared only if the panel object is
            // active, which means the ShowComboMeter option is on.
            if (wholeComboPanel.gameObject.activeSelf)
            {
                if (_comboPanelIsShowing)
                {
                    _comboPanelIsShowing = false;
                    wholeComboPanel.DOFade(0, 1);
                }

                Log.ClearLog(); 
            }
            
            for (int i = 0; i < facesCombo.Count; i++)
            {
                facesCombo[i].SetActive(false);
            }
        }
        
        var combopointssystem = Singleton<PPRHD_ComboMeter>.Instance;
        ComboTimer.value = combopointssystem.CurrentAmountOfPoints;
        FreshnessMp.text = "x" + combopointssystem.GetFreshnessMultiplierUI().ToString("F1");
        // Gradient colours are read from the meter's raw values, while the displayed multipliers
        // come from separate getters.
        FreshnessMp.color = ComboGradient.Evaluate(combopointssystem.Freshness1Val);

        AirbornMp.text = "x" +  combopointssystem.GetAirborneMultiplier().ToString("F1");
        AirbornMp.color = ComboGradient.Evaluate(combopointssystem.Airborn1Val);

        if (Singleton<PPRHD_GrabIt>.Instance.IsGrabbableDetected)
        {
            GrabButton.gameObject.SetActive(true);
        }
        else
        {
            GrabButton.gameObject.SetActive(false);
        }
        
        // A rank change restarts the punch. The running punch is stopped and its scale reset
        // first, so the next one does not capture a half-scaled panel as its original size.
        if (Singleton<PPRHD_ComboMeter>.Instance.CurrentRank != previousValue)
        {
            previousValue = Singleton<PPRHD_ComboMeter>.Instance.CurrentRank;
            if (punchCoroutine != null)
            {
                StopCoroutine(punchCoroutine);
                ComboUiPanel.localScale = Vector3.one;
            }

            punchCoroutine = StartCoroutine(PunchScale());
        }

        if (_survivalMode.IsEnabled)
        {
            // Survival runs hide the coin total instead of showing it.
            GlobalScore.Deactivate();
        }
        else
        {
            GlobalScore.text = Singleton<PPRHD_player_inventory>.Instance.Get(PPRHD_ResourceType.coins).AmountInt.ToString();
        }
    }
    
    private void UpdateInput()
    {
        void PlaySfx() => Sfx.UI_Select.PlayOneShot();
    
        if (_input.GetKeyDown(GameKey.HideUI))
        {
            HideGameplayUI();
        }

        // Keyboards pause with Back and gamepads with Pause; only the key for the active device
        // counts.
        var keyboardPause = !_input.IsGamepad && _input.GetKeyDown(GameKey.Back);
        var gamepadPause = _input.IsGamepad && _input.GetKeyDown(GameKey.Pause);

        // Pause opens only during a play state while time is running, so screens that freeze time
        // or other states cannot open it.
        var canPause = _gameStateMachine.CurrentState.Value is IPlayState && Time.timeScale > 0;

        if (_input.GetKeyDown(GameKey.LoreMap))
        {
            // The lore map key closes the map if it is the current window. Otherwise it tries to
            // open it during play or over the pause screen.
            if (_loreMap.IsCurrentWindow)
            {
                _loreMap.Close();
            }
            else if (_gameStateMachine.CurrentState.Value is IPlayState || _pauseScreen.IsCurrentWindow)
            {
                _loreMap.TryOpen();
            }
        }

        if (canPause)
        {
            if (!_pauseScreen.IsOpened && (gamepadPause || keyboardPause))
            {
                PlaySfx();
                _pauseScreen.Open();
            }
        }
        else
        {
            // When pausing is not allowed, as when time is frozen by the pause screen, only the
            // gamepad Pause key closes the pause screen from here.
            if (_pauseScreen.IsCurrentWindow && gamepadPause)
            {
                PlaySfx();
                _pauseScreen.Close();
            }
        }
    }
    
    private void SetComboMeterVisible(bool visible)
    {
        _comboMeterVisible = visible;
        // Running fades are killed so they cannot overwrite the alpha set here. The panel counts
        // as showing only if the option is on and the meter itself wants to show.
        wholeComboPanel.DOKill();
        _comboPanelIsShowing = visible && Singleton<PPRHD_ComboMeter>.Instance.ShowComboMeter;
        wholeComboPanel.alpha = _comboPanelIsShowing ? 1 : 0;

        if (!visible && Log != null)
        {
            Log.ClearLog();
        }

        wholeComboPanel.gameObject.SetActive(visible);
    }
    
    public void SetMaxComboPoints(float maxComboPoints)
    {
        ComboTimer.maxValue = maxComboPoints;
    }
    public void SetMinComboPoints(float minComboPoints)
    {
        ComboTimer.minValue = minComboPoints;
    }
    /// <summary>
    /// Scales the combo panel up to 120% over 0.1 s and back over another 0.1 s, one step per
    /// frame, then snaps to the original scale.
    /// </summary>
    System.Collections.IEnumerator PunchScale()
    {
        var originalScale = ComboUiPanel.localScale;
        var punchScale = originalScale * 1.2f; // Scale up to 120%
        var duration = 0.2f; // Duration of the punch effect
        var elapsedTime = 0f;

        while (elapsedTime < duration / 2)
        {
            ComboUiPanel.localScale =
                Vector3.Lerp(originalScale, punchScale, elapsedTime / (duration / 2));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        elapsedTime = 0f;

        while (elapsedTime < duration / 2)
        {
            ComboUiPanel.localScale =
                Vector3.Lerp(punchScale, originalScale, elapsedTime / (duration / 2));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        ComboUiPanel.localScale = originalScale;
        ComboUiPanelCanvasGroup.alpha = 1;
    }

    /// <summary>
    /// Toggles the panel alpha every 0.05 s for the given duration. A duration of 0.2 gives four
    /// toggles, and the panel is left fully visible.
    /// </summary>
    IEnumerator FlickerEffect(float duration)
    {
        var flickerRate = 0.05f; // Time between flickers
        var elapsedTime = 0f;
        var isVisible = true;

        while (elapsedTime < duration)
        {
            ComboUiPanelCanvasGroup.alpha = isVisible ? 1 : 0;
            isVisible = !isVisible;

            elapsedTime += flickerRate;
            yield return new WaitForSeconds(flickerRate);
        }

        ComboUiPanelCanvasGroup.alpha = 1; // Ensure visible 
    }

    public void HideGameplayUI()
    {
        // Works as a toggle: only an alpha of exactly 0 turns the UI back on, and any other value
        // hides it.
        if (GameplayUI.alpha == 0)
        {
            GameplayUI.alpha = 1;
        }
        else
        {
            GameplayUI.alpha = 0;
        }
    }

    public void HideHealthPulse()
    {
        hideHealthPulse = true;
        Flash_Pulse_LowHealth.alpha = 0;
    }

    public void ShowScreen_YouWin()
    {
        PPRHD_Music.Instance.Stop();
        _levelEndScreen.Open(true);
        // Marks the run as finished so other code can read that an end screen was reached.
        WinScreenReached = true;
    }

    public void ShowScreen_YouDead()
    {
        PPRHD_Music.Instance.Stop();

        // Every tape player in the scene is force-stopped so no tape keeps playing under the end
        // screen.
        var tapes = FindObjectsOfType<TapePlayer>();
        
        foreach (var tape in tapes)
        {
            tape.ForceStopAudioTape();    
        }

        // A death in survival mode counts as the end of the run and shows the level end screen
        // filled with the last and best survival results; any other death opens the game-over
        // screen.
        if (_survivalMode.IsEnabled)
        {
            _gameProfile.Save();                     // ← first!
            _levelEndScreen.Open(true);
            
            var mType = _survivalMode.Type;
            var cfg   = _survivalMode.Config;

            // A missing survival config passes null score tiers and medal thresholds instead of
            // failing.
            _levelEndScreen.InitForSurvival(
                _gameProfile.GetLastSurvivalResult(mType),
                _gameProfile.GetBestSurvivalResult(mType),
                cfg != null ? cfg.FinalScoreTiers : null,
                mType,
                cfg != null ? cfg.GetMedalThresholds(mType) : null);
            WinScreenReached = true;
        }
        else
        {
            _gameOverScreen.Open(true);
        }

    }

    private void ChangePulseFlashOpacity()
    {
        // The pulse reaches full strength at 35% of max health and goes away a little above it.
        // With max 100, health 7 gives 1.2 - 0.2 = 1; health 35 gives 0.2; health 42 gives 0. Lerp
        // clamps values above 1 and below 0.
        var currentHealthPoints = Singleton<PPRHD_player_locomotion_rb>.Instance.Health.HealthAmount;
        var fullPixelsPoint = Singleton<PPRHD_player_locomotion_rb>.Instance.Health.HealthAmountMax * 0.35f;
        var changedVOlumeValue = 1.2f - currentHealthPoints / fullPixelsPoint;
        var valueToSet = Mathf.Lerp(0f, 1f, changedVOlumeValue);
        Flash_Pulse_LowHealth.alpha = valueToSet;
    }

    public void SetTint(Color color)
    {
        Flash.Tint(color);
    }

    public void ShowStoryTriggerBoxText(string text, bool show = true)
    {
        if (show)
        {
            GameSounds.Instance.PlayOneShot("event:/SFX/UI/TextAppear");
            StoryTriggerText.gameObject.SetActive(true);
            // The text is localized and set through GlyphHelper, not assigned to the TextMeshPro
            // text directly.
            StoryTriggerText.GetComponent<GlyphHelper>().SetText(LocalizationService.Localized(text));
        }
        else
        {
            // Hiding checks for a destroyed text object; showing assumes it still exists.
            if (StoryTriggerText)
            {
                StoryTriggerText.gameObject.SetActive(false);
            }
        }
    }
    
    public void StartPsychoMode(float timeBetweenStartEnd, List<Sprite> imagesStart,
        List<Sprite> imagesEnd = null, bool fast = false, bool single = false, bool blockMovement = true,
        bool fromHealAbility = false, Action onStartSpritesFinished = null,
        bool realtimeStartSprites = false)
    {
        // A call from outside the heal ability stops any running heal first, so psycho mode takes
        // over the screen and controls.
        if (!fromHealAbility)
        {
            (PPRHD_player_ability_manager.Instance?.Get(AbilityType.Heal) as PPRHD_heal_ability)
                ?.StopForPsychoTakeover();
        }
        // The start coroutine is replaced here, and a pending end coroutine is stopped.
        // Each start sprite lasts 0.25 s when fast and 0.5 s otherwise, so four normal sprites
        // take 2 s.
        TryStopCoroutine(_psychoModeCoroutine);
        TryStopCoroutine(_psychoModeEndCoroutine);
        // The stopped end run no longer hands movement and weapons back; a run that won't lock
        // them (single or non-blocking) gets them back here.
        if (_psychoEndPending && (single || !blockMovement))
        {
            _input.WASDEnabled = true;
            Singleton<PPRHD_player_weapon_manager>.Instance.ShowWeaponAndUnlockWeaponUse(true);
        }
        _psychoEndPending = false;

        // The flag is set before the coroutine starts, so a TogglePsychoMode in the same frame
        // already sees a running sequence.
        _isPsychoRun = true;
        _psychoModeCoroutine =
            StartCoroutine(PsychoModeCoroutine(timeBetweenStartEnd, imagesStart, imagesEnd, fast, single, blockMovement,
                onStartSpritesFinished, realtimeStartSprites));
    }

    public void StopPsychoMode(List<Sprite> images, bool fast = true, bool fromHealAbility = false)
    {
        if (!fromHealAbility)
        {
            (PPRHD_player_ability_manager.Instance?.Get(AbilityType.Heal) as PPRHD_heal_ability)
                ?.StopForPsychoTakeover();
        }
        _isPsychoRun = false;
        TryStopCoroutine(_psychoModeEndCoroutine);
        _psychoEndPending = true;
        _psychoModeEndCoroutine = StartCoroutine(StopPsychoModeCoroutine(images, fast));
    }

    public void TogglePsychoMode(float timeBetweenStartEnd = -1, List<Sprite> imagesStart = null, List<Sprite> imagesEnd = null, bool fast = false,
        bool single = false)
    {
        // Each list is a copy of the defaults, so changes made by the sequence never touch
        // DefaulPsychoImages.
        imagesStart ??= new List<Sprite>(DefaulPsychoImages);
        imagesEnd ??= new List<Sprite>(DefaulPsychoImages);

        if (_isPsychoRun)
        {
            // While a run is active, the toggle ends it with the fast end flashes using the start
            // list.
            StopPsychoMode(imagesStart);
        }
        else
        {
            StartPsychoMode(timeBetweenStartEnd, imagesStart, imagesEnd, fast, single);
        }
    }

    /// <summary>
    /// Cuts both coroutines and restores volume, sound and the flash at once. Unlike the end
    /// coroutine, it does not touch WASD input, the weapon lock or the pending flag.
    /// </summary>
    public void StopPsychoModeInstant(bool fromHealAbility = false)
    {
        if (!fromHealAbility)
        {
            (PPRHD_player_ability_manager.Instance?.Get(AbilityType.Heal) as PPRHD_heal_ability)
                ?.StopForPsychoTakeover();
        }
        TryStopCoroutine(_psychoModeCoroutine);
        TryStopCoroutine(_psychoModeEndCoroutine);
        _isPsychoRun = false;
        PPRHD_VolumeController.Instance.SetNormalMode();
        _psychoModeSoundInstance.stop(STOP_MODE.IMMEDIATE);
        PsycoModeFlashAnimator.gameObject.SetActive(false);
        OnPsycoModeEndedRelay?.Dispatch();
    }
    
    private void TryStopCoroutine(Coroutine coroutine)
    {
        if (coroutine != null)
            StopCoroutine(coroutine);
    }

    private IEnumerator PsychoModeCoroutine(float timeBetweenStartEnd, List<Sprite> imagesStart, List<Sprite> imagesEnd, bool fast, bool single, bool blockMovement = true, Action onStartSpritesFinished = null, bool realtimeStartSprites = false)
    {
        // The flash image is reset to half-transparent white before the first sprite so no colour
        // left from an earlier run remains.
        PsycoModeFlashImage.color = new Color(1, 1, 1, 0.5f);
        
        _psychoModeSoundInstance.start();
        
        // Movement and weapons are locked only for a full blocking run; a single flash leaves the
        // player in control.
        if (!single && blockMovement)
        {
            _input.WASDEnabled = false;
            Singleton<PPRHD_player_locomotion_rb>.Instance.Stop();
            Singleton<PPRHD_player_locomotion_rb>.Instance.ManualStopDash();
            Singleton<PPRHD_player_weapon_manager>.Instance.HideWeaponAndLockWeaponUse(false);
        }
        
        PPRHD_VolumeController.Instance.SetPsycoMode();
        PsycoModeFlashAnimator.gameObject.SetActive(true);
        if (imagesStart != null)
        {
            foreach (var startImage in imagesStart)
            {
                Sfx.RealityGlitch_RealityGlitchShort.PlayOneShot();
                PsycoModeFlashImage.sprite = startImage;
                var time = fast ? 0.25f : .5f;
                PsycoModeFlashAnimator.Play(fast ? "PsychoModeFlashSmall" : "PsycoModeFlash");
                // A realtime wait lets the start flashes advance even when Time.timeScale is 0.
                // Three normal sprites take 1.5 s either way.
                yield return realtimeStartSprites
                    ? new WaitForSecondsRealtime(time)
                    : (object)new WaitForSeconds(time);
            }
        }
        onStartSpritesFinished?.Invoke();
        
        PsycoModeFlashAnimator.gameObject.SetActive(false);

        // A single run finishes right after its start sprites: it dispatches the end relay,
        // restores the volume and stops the sound without any end flashes.
        if (single)
        {
            OnPsycoModeEndedRelay?.Dispatch();
            PPRHD_VolumeController.Instance.SetNormalMode();
            _psychoModeSoundInstance.stop(STOP_MODE.IMMEDIATE);
            PsycoModeFlashAnimator.gameObject.SetActive(false);
            _isPsychoRun = false;
            TryStopCoroutine(_psychoModeCoroutine);
        }
        
        // A duration of -1, the TogglePsychoMode default, means no automatic end; the run lasts
        // until a stop method is called. With 5, the end sequence starts 5 s after the last start
        // sprite.
        if (timeBetweenStartEnd != -1)
        {
            yield return new WaitForSeconds(timeBetweenStartEnd);
            // Stopped while waiting: StopPsychoMode already runs the end.
            if (!_isPsychoRun) yield break;
            // The sound is allowed to fade out here, and the end coroutine then stops it outright
            // after its sprites.
            _psychoModeSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
            StopPsychoMode(imagesEnd, fast);
        }
    }

    private IEnumerator StopPsychoModeCoroutine(List<Sprite> imagesEnd, bool fast)
    {
        PsycoModeFlashAnimator.gameObject.SetActive(true);
        if (imagesEnd != null)
        {
            foreach (var startImage in imagesEnd)
            {
                Sfx.RealityGlitch_RealityGlitchShort.PlayOneShot();
                PsycoModeFlashImage.sprite = startImage;
                var time = fast ? 0.25f : .5f;
                PsycoModeFlashAnimator.Play(fast ? "PsychoModeFlashSmall" : "PsycoModeFlash");
                yield return new WaitForSeconds(time);
            }
        }
        
        // The restore happens only after every end sprite has shown, so the player stays locked
        // during the end flashes.
        PPRHD_VolumeController.Instance.SetNormalMode();
        _psychoModeSoundInstance.stop(STOP_MODE.IMMEDIATE);
        PsycoModeFlashAnimator.gameObject.SetActive(false);
        _input.WASDEnabled = true;
        Singleton<PPRHD_player_weapon_manager>.Instance.ShowWeaponAndUnlockWeaponUse(true);
        _psychoEndPending = false;
        // The relay is dispatched last, after input, weapons and the pending flag are already
        // restored.
        OnPsycoModeEndedRelay?.Dispatch();
    }

    public void UnlockSpaceBarToContGame()
    {
        // Sets a flag on the game singleton that allows the next-level input.
        Singleton<PPRHD_Game>.Instance.enableNextLevelInput = true;
    }

    public void FadeOutGameplay()
    {
        FadeShtorkaGameplay.alpha = 1000;

        // SetUpdate(true) makes the 3 s linear fade ignore Time.timeScale, so it still runs while
        // the game is paused.
        FadeShtorkaGameplay.DOFade(0, 3).SetUpdate(true).SetEase(Ease.Linear);
    }
}
