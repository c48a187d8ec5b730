/*
 * Runs the main menu window. On construction it gathers localized "funny_text_" tokens into a
 * weighted list and a super-secret list, subscribes to the language and menu-music options, and
 * opens itself once the frame ends. Open restores normal time scale, closes the loading screen,
 * sets button visibility from the profile, starts the selected menu music and picks a tagline. It
 * can also jump straight into survival setup when the static fields request it. Button handlers
 * chain popups whose final callbacks write difficulty and character into the profile and pass a
 * game-global action to RunLoading, which runs it behind a fade.
 */
using System;
using System.Collections.Generic;
using Characters;
using Characters.UI;
using Cysharp.Threading.Tasks;
using Difficulties;
using Difficulties.UI;
using Extensions;
using FMOD.Studio;
using Features;
using Localization;
using Options;
using Progress;
using Saves.UI;
using StateMachine;
using Survival;
using Survival.UI;
using TMPro;
using UI;
using UI.Base;
using UI.Dialogs;
using UI.MainMenu;
using UniRx;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

public class PPRHD_MainMenu : BaseWindow<PPRHD_MainMenu>
{
    [Inject]
    private IGameGlobal _gameGlobal;

    [Inject]
    private IGameProfile _gameProfile;

    [Inject]
    private IGameProgress _gameProgress;

    [Inject]
    private ILoadingScreen _loadingScreen;

    [Inject]
    private IGameStateMachine _gameStateMachine;

    [Inject]
    private IFeaturesAvailabilityService _featuresAvailabilityService;

    [Inject]
    private IGameOptions _gameOptions;

    [Inject]
    private DialogPopup _dialogPopup;

    [Inject]
    private SavedGamesPopup _savedGames;
    
    [Inject]
    private SurvivalModeStartPopup _survivalModeStartPopup;

    [Inject]
    private LoadSaveDialog _loadSaveDialog;

    [Inject]
    private CharacterSelectionPopup _characterSelection;

    [Inject]
    private LevelsPopup _levelsPopup;

    [Inject]
    private CreditsPopup _creditsPopup;

    [Inject]
    private StatisticsPopup _statisticsPopup;

    [Inject]
    private DifficultyPopup _difficultyPopup;

    [Inject]
    private IGameSoundsContainer _soundsContainer;

    [SerializeField]
    private GameObject startGameBtn;

    [SerializeField]
    private GameObject continueBtn;

    [SerializeField]
    private GameObject loadGameBtn;

    [SerializeField]
    private GameObject newGameBtn;

    [SerializeField]
    private GameObject levelSelectBtn;

    [SerializeField]
    private GameObject survivalModeBtn;

    [SerializeField]
    private NewMark survivalNewMark;

    [SerializeField]
    private GameObject loreBtn;

    [SerializeField]
    private GameObject statisticsBtn;

    [SerializeField]
    public TextMeshProUGUI funnyText;

    [SerializeField]
    public List<FunnyText> funnyTextStrings;

    private EventInstance _mainMenuDroneInstanceEp1;
    private EventInstance _mainMenuDroneInstanceEp0;

    [Inject]
    private IFadePanelWholeGame _fadePanelWholeGame;

    /// <summary>
    /// Static, so a request set before a scene load is still present when a new menu instance
    /// opens; Open reads it, clears it and reopens survival setup with SurvivalTypeOnNextLoad.
    /// </summary>
    public static bool OpenSurvivalStartOnNextLoad;
    public static SurvivalModeType SurvivalTypeOnNextLoad;

    /// <summary>
    /// Key currently on screen, static so it outlives menu instances; RefillFunnyTextBag uses it to
    /// avoid repeating the last key, and RefreshFunnyText does nothing while it is null or empty.
    /// </summary>
    private static string _currentFunnyKey;
    /// <summary>
    /// Keys starting with funny_text_super_secret_ are kept out of funnyTextStrings, so
    /// UpdateFunnyText never picks them; they appear only through the bag, after its normal keys.
    /// </summary>
    private readonly List<string> _superSecretFunnyKeys = new List<string>();
    private const string NEW_GAME_RESET_TOKEN = "ask_start_new_game_reset";
    private const string NEW_GAME_FALLBACK_TOKEN = "ask_start_new_game";
    private const string NEW_GAME_SURE_TOKEN = "ask_are_u_sure_new_game";
    private const string NEW_GAME_SURE_FALLBACK_TOKEN = "ask_are_you_sure";
    /// <summary>
    /// Duration passed to AddHold on the second new-game confirmation.
    /// </summary>
    private const float NEW_GAME_SURE_HOLD_DURATION = 3f;
    private const string EXTERNAL_LINK_URL = "https://drive.google.com/drive/folders/FOLDER_ID_PLACEHOLDER?usp=sharing";
    private const string SURVIVAL_LOCKED_TOKEN = "survival_locked_no_levels";
    private const string SURVIVAL_LOCKED_FALLBACK = "You need to finish at least 1 level to open survival mode";

    public override bool CanBeClosedByPressedBack => false;

    protected override void Construct()
    {
        base.Construct();

        // OpenSelf awaits the end of the frame before calling Open, so the rest of Construct fills
        // the tagline lists and subscriptions first.
        OpenSelf();

        // The serialized list is replaced, so inspector entries are discarded and only tokens
        // found in localization are used.
        funnyTextStrings = new List<FunnyText>();
        _superSecretFunnyKeys.Clear();

        foreach (string key in LocalizationContainer.Instance.GetAllTokensWithPrefix("funny_text_"))
        {
            if (key.StartsWith("funny_text_super_secret_"))
            {
                _superSecretFunnyKeys.Add(key);
                continue;
            }

            // A plain key gets weight 1 and any other key containing "secret" gets 0.1, one tenth
            // of a plain key's weight.
            float chance = 1f;

            if (key.Contains("secret"))
            {
                chance = 0.1f;
            }

            funnyTextStrings.Add(new FunnyText(key, chance));
        }

        // A language change re-localizes the current key without picking a new one, and a
        // menu-music option change restarts the music; AddTo(this) ties both subscriptions to this
        // component.
        _gameOptions.Language.Subscribe(_ => RefreshFunnyText()).AddTo(this);
        _gameOptions.Ep0MainMenuMusic.Subscribe(StartMainMenuMusic).AddTo(this);
    }

    private async void OpenSelf()
    {
        await UniTask.WaitForEndOfFrame();

        Open();
    }

    public override PPRHD_MainMenu Open(params object[] args)
    {
        _gameStateMachine.ChangeTimeScale(1);

        // Read before the flag is cleared below, and used to choose the loading screen's close
        // argument, e.g. false when survival setup will follow.
        bool showMenuAfterLoad = OpenSurvivalStartOnNextLoad;
        
        _loadingScreen.Close(!showMenuAfterLoad);

        UpdateButtonsState();

        StartMainMenuMusic(_gameOptions.Ep0MainMenuMusic.Value);

        UpdateFunnyText();

        PPRHD_MainMenu result = base.Open(args);

        if (showMenuAfterLoad)
        {
            // Cleared before the survival flow opens so a later Open does not repeat it; fromLoad
            // true skips the FadeInOut wrapper used by the button path.
            OpenSurvivalStartOnNextLoad = false;
            
            OpenSurvivalStart(SurvivalTypeOnNextLoad, true);
        }

        return result;
    }

    public void UpdateFunnyText()
    {
        // A null result, such as when no tokens were found, leaves the current text unchanged.
        FunnyText text = funnyTextStrings.RandomItem();

        if (text == null)
        {
            return;
        }

        ShowFunnyText(text.text);
    }
    
    public void UpdateFunnyTextCustom()
    {
        // Draws the first key of the shuffled static bag, refilling it when empty; the second
        // check covers having no tokens at all, and ShowFunnyText removes the shown key so each
        // key appears once per bag.
        if (_funnyTextBag.Count == 0)
        {
            RefillFunnyTextBag();
        }

        if (_funnyTextBag.Count == 0)
        {
            return;
        }

        ShowFunnyText(_funnyTextBag[0]);
    }

    private void RefillFunnyTextBag()
    {
        // Bag order is all normal keys shuffled, then all super-secret keys shuffled, so a secret
        // key is reached only after every normal key has been shown or removed.
        List<string> normal = new List<string>();

        foreach (FunnyText text in funnyTextStrings)
        {
            normal.Add(text.text);
        }

        Shuffle(normal);

        // avoid back-to-back repeat across the boundary
        if (normal.Count > 1 && normal[0] == _currentFunnyKey)
        {
            (normal[0], normal[1]) = (normal[1], normal[0]);
        }

        List<string> secret = new List<string>(_superSecretFunnyKeys);
        Shuffle(secret);

        _funnyTextBag.AddRange(normal);
        _funnyTextBag.AddRange(secret);
    }

    private static void Shuffle(List<string> list)
    {
        // Fisher–Yates: walks from the end and swaps each slot with a random index in [0, i];
        // integer Random.Range excludes its max, hence i + 1. Lists of zero or one element stay
        // unchanged.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);

            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    private void ShowFunnyText(string key)
    {
        _currentFunnyKey = key;

        // Keeps the bag in step even when the key came from UpdateFunnyText; Remove does nothing
        // if the key is absent.
        _funnyTextBag.Remove(key);

        RefreshFunnyText();
    }

    private void RefreshFunnyText()
    {
        if (string.IsNullOrEmpty(_currentFunnyKey))
        {
            return;
        }

        // Localizes on every call, so the label follows the current language.
        funnyText.text = LocalizationService.Localized(_currentFunnyKey);
    }

    private void UpdateButtonsState()
    {
        // Continue shows only for a started game that is not just finished; start and new-game
        // buttons are mutually exclusive, and the load button is always hidden.
        bool started = _gameGlobal.IsStarted;
        bool gameFinished = _gameProfile.IsJustFinished();

        startGameBtn.SetActive(!started);
        continueBtn.SetActive(started && !gameFinished);
        newGameBtn.SetActive(started);
        loadGameBtn.SetActive(false);
        levelSelectBtn.SetActive(started);
        loreBtn.SetActive(started);

        if (statisticsBtn != null)
        {
            statisticsBtn.SetActive(started);
        }

        // Any recorded survival result marks the survival badge as seen; the badge is made
        // available only once a level has been finished.
        if (_gameProfile.LastSurvivalModeResult != null || _gameProfile.WaveSurvivalRecords?.Last != null)
        {
            NewMarks.MarkNewSeen(_gameProfile, "survival_mode");
        }

        if (survivalNewMark != null) survivalNewMark.SetAvailable(_gameProfile.AnyLevelFinished());
    }

    public void OnNewGamePressed()
    {
        // Runs before any dialog, so the reset happens even if the player later cancels.
        _gameProgress.ResetTransientPlayerState();

        DifficultyType difficulty = DifficultyType.Normal;

        // Local function that captures difficulty, so returning from character selection (its
        // third argument) reopens the difficulty popup with the last choice preselected.
        void SelectDifficulty()
        {
            _difficultyPopup.Open(selected =>
            {
                difficulty = selected;

                _characterSelection.Open(character =>
                {
                    // The profile is written only after both difficulty and character are
                    // confirmed.
                    _gameProfile.CurrentDifficulty = difficulty;
                    _gameProfile.CurrentCharacter = character;

                    RunLoading(_gameGlobal.NewGame);
                }, GameMode.Campaign, SelectDifficulty);
            }, GameMode.Campaign, difficulty);
        }

        // With a game in progress two confirmations are needed: a yes/no prompt, then an
        // alarm-styled dialog whose confirm must be held for NEW_GAME_SURE_HOLD_DURATION.
        if (_gameGlobal.IsStarted)
        {
            _dialogPopup.Open(TokenOrFallback(NEW_GAME_RESET_TOKEN, NEW_GAME_FALLBACK_TOKEN))
                        .AddYes(() =>
                         {
                             _dialogPopup.Open(TokenOrFallback(NEW_GAME_SURE_TOKEN, NEW_GAME_SURE_FALLBACK_TOKEN))
                                         .Alarm()
                                         .AddHold(SelectDifficulty, NEW_GAME_SURE_HOLD_DURATION)
                                         .AddNo();
                         })
                        .AddNo();

            return;
        }

        SelectDifficulty();
    }

    private static string TokenOrFallback(string token, string fallback)
    {
        // Returns the primary token when localization has it, else the fallback token; the token,
        // not its text, goes to the dialog.
        return LocalizationService.TryGetLocalized(token, out _) ? token : fallback;
    }

    public void OnContinuePressed()
    {
        RunLoading(_gameGlobal.Continue);
    }

    public void OnLoadLevelPressed(string levelName, int newGameDifficulty)
    {
        // With no last save, character selection opens directly and the level loads with the
        // passed difficulty; with a save, the load-save dialog leads to difficulty then character
        // selection.
        SavedGame save = _gameProfile.GetLastSave();
        bool tryContinue = false;
        DifficultyType? difficulty = null;

        void SelectDifficulty()
        {
            _difficultyPopup.Open(selected =>
            {
                difficulty = selected;

                SelectCharacter();
            }, GameMode.Campaign, difficulty ?? DifficultyType.Normal);
        }

        void SelectCharacter()
        {
            // The back action returns to difficulty only when a difficulty was chosen in this
            // flow; otherwise the popup gets null.
            Action back = difficulty.HasValue ? new Action(SelectDifficulty) : null;

            _characterSelection.Open(character =>
            {
                if (difficulty.HasValue)
                {
                    // Overwrites the captured parameter with the chosen enum's int value, so the
                    // loading lambda below uses the new difficulty.
                    newGameDifficulty = (int)difficulty.Value;
                    _gameProfile.CurrentDifficulty = difficulty.Value;
                }

                _gameProfile.CurrentCharacter = character;

                if (tryContinue)
                {
                    RunLoading(_gameGlobal.Continue);
                }
                else
                {
                    Debug.Log(newGameDifficulty);
                    RunLoading(() => _gameGlobal.LoadLevel(levelName, newGameDifficulty));
                }
            }, GameMode.Campaign, back);
        }

        if (tryContinue || save is null)
        {
            SelectCharacter();

            return;
        }

        _loadSaveDialog.Open(SelectDifficulty);
    }

    public void OnLoadPressed()
    {
        _savedGames.Open(saveId => RunLoading(() => _gameGlobal.LoadSave(saveId)));
    }

    public void OnLevelSelectPressed()
    {
        // The popup opens from the fade's first callback; the second callback is null.
        _fadePanelWholeGame.FadeInOut(
            () =>
            {
                _levelsPopup.Open();
            },
            null);
    }

    public void OnCreditsPressed()
    {
        _fadePanelWholeGame.FadeInOut(
            () =>
            {
                _creditsPopup.Open();

            },
            null);
    }
    
    public void OnStatisticsPressed()
    {
        _fadePanelWholeGame.FadeInOut(
            () =>
            {
                _statisticsPopup.Open();
            },
            null);
    }

    public void OnOpenLinkPressed()
    {
        // Opens a fixed external address through the platform's URL handler.
        Application.OpenURL(EXTERNAL_LINK_URL);
    }

    public void OnSurvivalModePressed()
    {
        // Survival stays locked until a level is finished; the dialog gets the locked token when
        // localization has it, otherwise a hardcoded sentence.
        if (!_gameProfile.AnyLevelFinished())
        {
            string localized;

            string title = LocalizationService.TryGetLocalized(SURVIVAL_LOCKED_TOKEN, out localized)
                ? SURVIVAL_LOCKED_TOKEN
                : "عليك إكمال مرحلة واحدة على الأقل (1) لفتح طور البقاء";

            _dialogPopup.Open(title).AddOk();

            return;
        }

        OpenSurvivalStart(_survivalModeStartPopup.GetTypeOnOpen());
    }

    /// <summary>
    /// Both branches fill a SurvivalModeLoadingInfo only after difficulty is chosen: type and map
    /// come from the popup's state at that moment, RandomMap selects the procedural level name, and
    /// the character is always Survival. The fromLoad branch opens the popup directly, then calls
    /// FadeOut(1).
    /// </summary>
    private void OpenSurvivalStart(SurvivalModeType type, bool fromLoad = false)
    {
        if (fromLoad)
        {
            var loadingInfoFromLoad = new SurvivalModeLoadingInfo();

            _survivalModeStartPopup.Open(
                type,
                () => _difficultyPopup.Open(selected =>
                {
                    loadingInfoFromLoad.Type = _survivalModeStartPopup.Type;
                    loadingInfoFromLoad.Level = _survivalModeStartPopup.RandomMap ? "survival_procedural" : "endless_survival_nexus";
                    loadingInfoFromLoad.Difficulty = selected;

                    loadingInfoFromLoad.Character = CharacterType.Survival;

                    _survivalModeStartPopup.OnDifficultySelected(() => RunLoading(() => _gameGlobal.RunSurvivalMode(loadingInfoFromLoad)));
                }, GameMode.Survival, DifficultyType.Normal));
            _fadePanelWholeGame.FadeOut(1);
            return;
        }
        
        var loadingInfo = new SurvivalModeLoadingInfo();
        _fadePanelWholeGame.FadeInOut(
            () =>
            {
                _survivalModeStartPopup.Open(
                    type,
                    () => _difficultyPopup.Open(difficulty =>
                    {
                        loadingInfo.Type = _survivalModeStartPopup.Type;
                        loadingInfo.Level = _survivalModeStartPopup.RandomMap ? "survival_procedural" : "endless_survival_nexus";
                        loadingInfo.Difficulty = difficulty;
                        
                        loadingInfo.Character = CharacterType.Survival;
                        
                        _survivalModeStartPopup.OnDifficultySelected(()  => RunLoading(() => _gameGlobal.RunSurvivalMode(loadingInfo)));
                    }, GameMode.Survival, DifficultyType.Normal));
            },
            null);
    }

    private void RunLoading(Action callback)
    {
        // Returns early while a load is running, so repeated clicks do not start a second load.
        if (_gameStateMachine.IsLoading)
        {
            return;
        }
        
        // Both drone events are stopped before the fade; the action then runs from the fade's
        // first callback with arguments 1 and 3.
        if (_mainMenuDroneInstanceEp0.isValid())
        {
            _mainMenuDroneInstanceEp0.stop(default);
        }
        
        if (_mainMenuDroneInstanceEp1.isValid())
        {
            _mainMenuDroneInstanceEp1.stop(default);
        }
        
        _fadePanelWholeGame.FadeInOut(callback.Invoke, null, 1f, 3f);
    }

    /// <summary>
    /// The flag is inverted against the event names: false plays the EP1 menu event and true plays
    /// EP0. Each branch stops the other event, restarts an existing valid instance, or on first use
    /// creates, registers and starts a new one.
    /// </summary>
    private void StartMainMenuMusic(bool ep1)
    {
        IGameMusic gameMusic = GameMusic.Instance;
        
        gameMusic.Stop();
        
        if (!ep1)
        {
            if (_mainMenuDroneInstanceEp0.isValid())
            {
                _mainMenuDroneInstanceEp0.stop(default);
            }
            
            if (_mainMenuDroneInstanceEp1.isValid())
            {
                _mainMenuDroneInstanceEp1.start();
                return;
            }
        
            IGameSounds gameSounds = GameSounds.Instance;
            
            _mainMenuDroneInstanceEp1 = gameSounds.CreateInstance(_soundsContainer.GetFmodEventByName(Music.EP1_EP1MenuMusic.ToString()));
            gameMusic.RegisterExternalMusic(_mainMenuDroneInstanceEp1);
        
            _mainMenuDroneInstanceEp1.start();
        }
        else
        {
            if (_mainMenuDroneInstanceEp1.isValid())
            {
                _mainMenuDroneInstanceEp1.stop(default);
            }
            
            if (_mainMenuDroneInstanceEp0.isValid())
            {
                _mainMenuDroneInstanceEp0.start();
                return;
            }
        
            IGameSounds gameSounds = GameSounds.Instance;
            
            _mainMenuDroneInstanceEp0 = gameSounds.CreateInstance(_soundsContainer.GetFmodEventByName(Music.EP0_EP0MainMenu.ToString()));
            gameMusic.RegisterExternalMusic(_mainMenuDroneInstanceEp0);
        
            _mainMenuDroneInstanceEp0.start();
        }
    }
    
    /// <summary>
    /// Static, so the remaining bag persists across menu instances; only UpdateFunnyTextCustom
    /// refills it.
    /// </summary>
    private static readonly List<string> _funnyTextBag = new List<string>();
}

/// <summary>
/// Pairs a localization key with a weight; RandomWeight exposes chance through IRandomizedByWeight.
/// </summary>
[Serializable]
public class FunnyText : IRandomizedByWeight
{
    public string text;
    public float chance = 1f;
    
    public float RandomWeight => chance;

    public FunnyText(string _text, float _chance)
    {
        text = _text;
        chance = _chance;
    }
}
