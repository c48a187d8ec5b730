/*
 * Builds and runs the options window. Each control is bound to a setting on the injected game
 * options: it is filled from that setting and writes back to it when the user changes it. The
 * first Open runs Init, which creates the tab controller, fills the dropdowns and adds listeners
 * section by section. Each InitX method ends by calling its RefreshX, which copies the current
 * option values into the controls without firing their listeners. Later opens rebuild only the
 * difficulty and leg-skin dropdowns, and a language change rebuilds the localized dropdown labels.
 * Public Reset methods restore one group of options and then refresh that group's controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Characters;
using Controls;
using Difficulties;
using Features;
using Localization;
using Localization.UI;
using Progress;
using Rewired;
using Sirenix.OdinInspector;
using Steamworks;
using StateMachine;
using StateMachine.States;
using Storage;
using UI;
using UI.Base;
using UI.Dialogs;
using UI.Tabs;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Extensions;
using TMPro;

namespace Options.UI
{
    /// <summary>
    /// Window singleton. Instance is set in Construct and cleared in Dispose, so other code can
    /// reach the live popup.
    /// </summary>
    public class OptionsPopup : BaseWindow<OptionsPopup>, IDisposable
    {
        /// <summary>
        /// Passed to the reset-progress dialog's hold action when ResetProgress opens it.
        /// </summary>
        private const float RESET_PROGRESS_HOLD_DURATION = 2f;
        
        [Inject] private IGameOptions _options;
        [Inject] private IStorageService _storage;
        [Inject] private IGameInputMapper _gameInputMapper;
        [Inject] private IInput _input;
        [Inject] private IDifficultiesService _difficultiesService;
        [Inject] private IGameGlobal _gameGlobal;
        [Inject] private DialogPopup _dialogPopup;
        [Inject] private FadePanelWholeGame _fadePanelWholeGame;
        [Inject] private ISteam _steam;
        /// <summary>
        /// Optional binding: it may be null, so the cloud toggle checks for null before reading or
        /// writing it.
        /// </summary>
        [InjectOptional] private ISteamCloud _steamCloudService;
        [Inject] private CharactersConfigs _charactersConfigs;
        [Inject] private IGameProfile _gameProfile;
        /// <summary>
        /// Optional binding: when it is null, InitLegSkins offers no custom leg skins.
        /// </summary>
        [InjectOptional]
        private ILegSkinsConfig _legSkinsConfig;
        [Inject]
        private IFeaturesAvailabilityService _featuresAvailabilityService;
        [Inject] private IGameStateMachine _gameStateMachine;
        
        public static OptionsPopup Instance { get; private set; }

        [Space]
        [SerializeField] private TMP_Dropdown _languagesDropdown;
        [SerializeField] private GameObject _openCustomLanguageButton;
        
        [SerializeField] private Slider _mouseSensitivity;
        [SerializeField] private TextMeshProUGUI _mouseSensitivityValue;
        [SerializeField] private Toggle _mouseInvert;
        [SerializeField] private Toggle _turnOffGamepadDetection;
        
        [SerializeField] private Slider _cameraSensitivity;
        [SerializeField] private TextMeshProUGUI _cameraSensitivityValue;
        [SerializeField] private Toggle _cameraInvert;

        [SerializeField] private Toggle _showDamage;
        [SerializeField] private Toggle _disableCrosshair;
        [SerializeField] private Toggle _disableSlowMoOnKills;
        [SerializeField] private Toggle _autoHideNavigationTarget;
        [SerializeField, FormerlySerializedAs("_advancedComboMeter")] private Toggle _showComboMeter;
        [SerializeField] private Toggle _subtitles;
        [SerializeField] private Toggle _showSpeed;
        [SerializeField] private Toggle _showSpeedLines;
        [SerializeField] private Toggle _holdForCrouch;
        [SerializeField] private Toggle _getUpAfterSlide;
        [SerializeField] private Toggle _showTutorials;
        [SerializeField] private Toggle _showCinematics;
        [SerializeField] private Toggle _ep0MainMenuMusic;
        [SerializeField] private Toggle _epicSpinSounds;
        [SerializeField] private Toggle _enableWeaponSelectionUI;
        [SerializeField] private Toggle _showFriendScoresList;
        [SerializeField] private GameObject _showFriendScoresListRow;
        [SerializeField] private Toggle _steamCloud;
        [SerializeField] private GameObject _steamCloudRow;
        [SerializeField] private Slider _fov;
        [SerializeField] private TextMeshProUGUI _fovValue;
        [SerializeField] private Slider _screenShake;
        [SerializeField] private TextMeshProUGUI _screenShakeValue;
        [SerializeField] private Toggle _autoAimToggle;
        [SerializeField] private Slider _autoAimStrength;
        [SerializeField] private TextMeshProUGUI _autoAimStrengthValue;

        [SerializeField] private TMP_Dropdown _windowMode;
        [SerializeField] private TMP_Dropdown _graphics;
        [SerializeField] private TMP_Dropdown _resolution;
        [SerializeField] private Slider _masterVolume;
        [SerializeField] private TextMeshProUGUI _masterVolumeValue;
        [SerializeField] private Slider _musicVolume;
        [SerializeField] private TextMeshProUGUI _musicVolumeValue;
        [SerializeField] private Slider _sfxVolume;
        [SerializeField] private TextMeshProUGUI _sfxVolumeValue;
        [SerializeField] private Slider _cinematicsVolume;
        [SerializeField] private TextMeshProUGUI _cinematicsVolumeValue;
        [SerializeField] private Slider _uiVolume;
        [SerializeField] private TextMeshProUGUI _uiVolumeValue;
        [SerializeField] private Slider _brightnessVolume;
        [SerializeField] private TMP_Text _brightnessVolumeValue;
        [SerializeField] private Slider _turboBrightnessVolume;

        [SerializeField] private TextMeshProUGUI _difficultiesText;
        [SerializeField] private TMP_Dropdown _difficultiesDropdown;
        
        [SerializeField] private TMP_Dropdown _legSkinDropdown;
        [SerializeField] private GameObject _legSkinRow;
        
        [SerializeField] private Slider _maxFps;
        [SerializeField] private TMP_Text _maxFpsValue;
        [SerializeField] private Toggle _enableVsync;

        [SerializeField] private Button _resetProgressButton;

        /// <summary>
        /// Created once in Init. CanBeClosedByPressedBack and OnUpdate read it, so neither can run
        /// before the first Open.
        /// </summary>
        private TabsController<OptionsTabType> _tabs;
        /// <summary>
        /// Dropdown order for languages: option i of the language dropdown maps to _languages[i],
        /// both when setting the language and in ShowCurrentLanguage.
        /// </summary>
        private List<Language> _languages;
        /// <summary>
        /// Built-in leg skins in dropdown order, placed after the default entry at option 0.
        /// </summary>
        private List<CharacterType> _legSkins;
        /// <summary>
        /// Custom leg skins, placed after all built-in skins in the leg-skin dropdown.
        /// </summary>
        private List<LegSkinConfig> _customLegSkins;
        /// <summary>
        /// Set at the end of Init, so the full setup and listener binding run only on the first
        /// Open.
        /// </summary>
        private bool _isInitialized;
        private int _previousLanguageIndex;

        /// <summary>
        /// Back closes the window unless a keyboard or gamepad controls tab is showing while the
        /// input mapper is rebinding or has just stopped. This keeps the key press that finishes a
        /// rebind from also closing the popup.
        /// </summary>
        public override bool CanBeClosedByPressedBack => 
            _tabs.CurrentTab.Value is not (OptionsTabType.ControlsKeyboard or OptionsTabType.ControlsGamepad) ||
            !_gameInputMapper.IsMappingOrJustStopped;

        public bool CanBeOpenedByPressedKey => true;

        protected override void Construct()
        {
            // Base construction runs first, then this popup registers itself as the static
            // instance.
            base.Construct();

            Instance = this;
            _previousLanguageIndex = _languagesDropdown.value;
        }

        public void Dispose()
        {
            // Clears the static instance only if it still points at this popup, so disposing an
            // older popup cannot wipe out a newer one.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Runs the actual Open inside the fade's callback, so the window appears while the
        /// whole-game fade panel covers the screen.
        /// </summary>
        public void Open() =>
            _fadePanelWholeGame.FadeInOut(() => Open(new object[0]), null, 0.2f, 0.5f);

        /// <summary>
        /// Forces an immediate layout pass on the given rect, for content whose size changed in the
        /// same frame.
        /// </summary>
        public void Rebuild(RectTransform parent) =>
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(parent);

        public override OptionsPopup Open(params object[] args)
        {
            // The first open does the full setup. Later opens rebuild only difficulties and leg
            // skins, because game mode, current difficulty, current character and unlocks can
            // change between opens.
            if (!_isInitialized)
            {
                Init();
            }
            else
            {
                InitDifficulties();
                InitLegSkins();
            }

            // Every open starts on the first tab that is available, and the language dropdown is
            // re-synced to the stored language.
            _tabs.SelectFirstAvailableTab();
            ShowCurrentLanguage();
            
            // True only while the state machine is in the main menu state. Outside it, graphics
            // quality, window mode and language are locked, and the reset-progress button is
            // hidden.
            var inGame = _gameStateMachine.CurrentState.Value is MainMenuState;
            _graphics.interactable = inGame;
            _windowMode.interactable = inGame;
            _languagesDropdown.interactable = inGame;
            // The reset button may be unassigned on some layouts, so it is toggled only when
            // present.
            if (_resetProgressButton != null)
            {
                _resetProgressButton.gameObject.SetActive(inGame);
            }
            
            return base.Open(args);
        }

        protected override void OnUpdate()
        {
            // While a controls tab is rebinding, tab switching is skipped, so the input being
            // captured does not also move between tabs.
            if (!CanBeClosedByPressedBack)
            {
                return;
            }
            
            // Lets the tab controller switch tabs from game input. A nonzero direction means a tab
            // change happened and plays the select sound.
            _tabs.UpdateGameInput(_input, out int direction);
            if (direction != 0)
            {
                Sfx.UI_Select.PlayOneShot();
            }
        }

        private void Init()
        {
            // Guards against running setup twice. A second run would add every listener again, and
            // each change would then be applied twice.
            if (_isInitialized)
            {
                return;
            }

            // The tab controller finds its tabs under this popup's transform, and all tab contents
            // start hidden until a tab is selected.
            _tabs = new TabsController<OptionsTabType>(transform);
            
            _tabs.HideAllContents();
            
            // Languages come first so that any forced fallback from the custom language is applied
            // before the other sections build their localized labels.
            InitLanguages();
            InitDifficulties();
            InitLegSkins();
            // The leg-skin row follows the feature's availability for as long as the subscription,
            // which is tied to this popup's lifetime, stays live.
            _featuresAvailabilityService.IsAvailableRx(FeatureType.LegSkins)
                .Subscribe(SetLegSkinRowVisible)
                .AddTo(this);
            InitGameplay();
            InitControls();
            // Skips the value held at subscription time, so this runs only on later language
            // changes. It rebuilds the localized option text without adding the graphics listeners
            // again.
            _options.Language
                .SkipLatestValueOnSubscribe()
                .Subscribe(_ =>
                {
                    InitGraphics(false);
                    InitDifficulties();
                    InitLegSkins();
                })
                .AddTo(this);
            // Graphics setup is the one run that adds the window-mode, quality and resolution
            // listeners; the rebuild on language change passes false.
            InitGraphics(true);
            InitAudio();
            
            _isInitialized = true;
        }

        private void InitGameplay()
        {
            // Each toggle writes straight to its option. RefreshGameplayOptions sets the starting
            // states afterwards without notifying.
            _showDamage.onValueChanged.AddListener(show => _options.SetShowDamage(show));
            _disableCrosshair.onValueChanged.AddListener(disable => _options.SetDisableCrosshair(disable));
            _disableSlowMoOnKills.onValueChanged.AddListener(disable => _options.SetDisableSlowMoOnKills(disable));
            _autoHideNavigationTarget.onValueChanged.AddListener(autoHide => _options.SetAutoHideNavigationTarget(autoHide));
            _showComboMeter.onValueChanged.AddListener(show => _options.SetShowComboMeter(show));
            _subtitles.onValueChanged.AddListener(show => _options.SetShowSubtitles(show));
            _showSpeed.onValueChanged.AddListener(show => _options.SetShowPlayerSpeed(show));
            _showSpeedLines.onValueChanged.AddListener(show => _options.SetShowSpeedlines(show));
            _holdForCrouch.onValueChanged.AddListener(hold => _options.SetHoldKeyToCrouch(hold));
            _getUpAfterSlide.onValueChanged.AddListener(enable => _options.SetGetUpAfterSlide(enable));
            _showTutorials.onValueChanged.AddListener(show => _options.SetShowTutorials(show));
            _showCinematics.onValueChanged.AddListener(show => _options.SetShowCinematics(show));
            _ep0MainMenuMusic.onValueChanged.AddListener(enable => _options.SetEp0MainMenuMusic(enable));
            _enableWeaponSelectionUI.onValueChanged.AddListener(enable => _options.SetEnableWeaponSelectionUI(enable));
            _showFriendScoresList.onValueChanged.AddListener(show => _options.SetShowFriendScoresList(show));
            // Checked once during Init: friend scores and cloud rows show only if a Steam service
            // is injected and connected at that moment.
            bool steamOptionsAvailable =
                _steam != null
                && _steam.IsConnected.Value;
            // Hides the whole row when a row container is assigned; otherwise only the toggle
            // itself is hidden.
            if (_showFriendScoresListRow != null)
            {
                _showFriendScoresListRow.SetActive(steamOptionsAvailable);
            }
            else
            {
                _showFriendScoresList.gameObject.SetActive(steamOptionsAvailable);
            }

            // Cloud state goes to the cloud service directly rather than to game options. Without
            // that service the toggle changes nothing.
            _steamCloud.onValueChanged.AddListener(enable =>
            {
                if (_steamCloudService != null)
                {
                    _steamCloudService.CloudEnabledForApp = enable;
                }
            });
            if (_steamCloudRow != null)
            {
                _steamCloudRow.SetActive(steamOptionsAvailable);
            }
            else
            {
                _steamCloud.gameObject.SetActive(steamOptionsAvailable);
            }
            
            // The mouse slider only updates its label here; InitControls adds the listener that
            // stores the value.
            _mouseSensitivityValue.text = _options.MouseSensitivity.ToString("0.00");
            _mouseSensitivity.onValueChanged.AddListener(v =>
            {
                _mouseSensitivityValue.text = v.ToString("0.00");
            });

            // The camera label shows a whole number (for example 137.6 shows as 138). The stored
            // sensitivity itself stays unrounded.
            _cameraSensitivityValue.text = _options.CameraSensitivity.ToString("N0");
            _cameraSensitivity.onValueChanged.AddListener(v =>
            {
                _cameraSensitivityValue.text = Mathf.RoundToInt(v).ToString();
            });

            // FOV is limited to 60–120 and stored as a rounded integer. For example, a slider
            // value of 89.6 stores 90 and shows "90".
            _fov.minValue = 60;
            _fov.maxValue = 120;
            _fov.value = _options.Fov.Value;
            _fovValue.text = _options.Fov.ToString();
            _fov.onValueChanged.AddListener(v =>
            {
                var val = Mathf.RoundToInt(v);
                _fovValue.text = val.ToString();
                _options.SetFOV(val);
            });
            // Screen shake is a 0–1 fraction, stored unrounded and shown with one decimal (for
            // example 0.35 shows as "0.4").
            _screenShake.minValue = 0f;
            _screenShake.maxValue = 1f;
            _screenShake.value = _options.ScreenShake.Value;
            _screenShakeValue.text = _options.ScreenShake.ToString();
            _screenShake.onValueChanged.AddListener(v =>
            {
                _screenShakeValue.text = v.ToString("0.0");
                _options.SetScreenShake(v);
            });
            _autoAimToggle.onValueChanged.AddListener(enable => _options.SetAutoAimToggle(enable));
            // Auto-aim strength is a 0–1 fraction shown with two decimals. The toggle and the
            // strength are stored separately.
            _autoAimStrength.minValue = 0f;
            _autoAimStrength.maxValue = 1f;
            _autoAimStrength.value = _options.AutoAimStrength.Value;
            _autoAimStrengthValue.text = _options.AutoAimStrength.Value.ToString("0.00");
            _autoAimStrength.onValueChanged.AddListener(v =>
            {
                _autoAimStrengthValue.text = v.ToString("0.00");
                _options.SetAutoAimStrength(v);
            });
            RefreshGameplayOptions();
        }

        private void RefreshGameplayOptions()
        {
            // Every setter here is the WithoutNotify form, so copying option values into the
            // controls does not trigger the listeners that would write the same values back.
            _showDamage.SetIsOnWithoutNotify(_options.ShowDamage);
            _disableCrosshair.SetIsOnWithoutNotify(_options.DisableCrosshair.Value);
            _disableSlowMoOnKills.SetIsOnWithoutNotify(_options.DisableSlowMoOnKills);
            _autoHideNavigationTarget.SetIsOnWithoutNotify(_options.AutoHideNavigationTarget);
            _showComboMeter.SetIsOnWithoutNotify(_options.ShowComboMeter.Value);
            _subtitles.SetIsOnWithoutNotify(_options.ShowSubtitles);
            _showSpeed.SetIsOnWithoutNotify(_options.ShowPlayerSpeed.Value);
            _showSpeedLines.SetIsOnWithoutNotify(_options.ShowSpeedlines);
            _holdForCrouch.SetIsOnWithoutNotify(_options.HoldKeyToCrouch);
            _getUpAfterSlide.SetIsOnWithoutNotify(_options.GetUpAfterSlide);
            _showTutorials.SetIsOnWithoutNotify(_options.ShowTutorials);
            _showCinematics.SetIsOnWithoutNotify(_options.ShowCinematics);
            _ep0MainMenuMusic.SetIsOnWithoutNotify(_options.Ep0MainMenuMusic.Value);
            _enableWeaponSelectionUI.SetIsOnWithoutNotify(_options.EnableWeaponSelectionUI.Value);
            _showFriendScoresList.SetIsOnWithoutNotify(_options.ShowFriendScoresList.Value);
            // Shows the cloud toggle as off when no cloud service is bound.
            _steamCloud.SetIsOnWithoutNotify(_steamCloudService != null && _steamCloudService.CloudEnabledForApp);
            _fov.SetValueWithoutNotify(_options.Fov.Value);
            _fovValue.text = Mathf.RoundToInt(_options.Fov.Value).ToString();
            _screenShake.SetValueWithoutNotify(_options.ScreenShake.Value);
            _screenShakeValue.text = _options.ScreenShake.Value.ToString("0.0");
            _autoAimToggle.SetIsOnWithoutNotify(_options.AutoAimToggle.Value);
            _autoAimStrength.SetValueWithoutNotify(_options.AutoAimStrength.Value);
            _autoAimStrengthValue.text = _options.AutoAimStrength.Value.ToString("0.00");

            // The leg-skin selection is part of the gameplay group, so resetting gameplay also
            // re-syncs that dropdown.
            RefreshLegSkinDropdown();
        }

        private async void InitLanguages()
        {
            // Custom languages are offered only off Steam Deck and only when the loader reports a
            // custom language is available.
            bool customAllowed = !IsConsoleLikePlatform() && CustomLanguageLoader.IsAvailable;
            // A stored custom language that can no longer be offered falls back to English, so the
            // dropdown always has an entry for the current language.
            if (!customAllowed && _options.Language.Value == Language.CustomLanguage)
            {
                _options.SetLanguage(Language.English);
            }

            // The None value is never listed, and the custom language is listed only when allowed.
            // The list order fixes the dropdown indices.
            _languages = EnumTools.GetValues<Language>()
                .Where(l => l != Language.None)
                .Where(l => l != Language.CustomLanguage || customAllowed)
                .ToList();

            _languagesDropdown.ClearOptions();
            // Each language is labeled with its own native name, looked up in that language, so
            // players can find their language whatever the current UI language is. The custom
            // entry uses the name the loader reports.
            _languagesDropdown.AddOptions(_languages
                .Select(l => l == Language.CustomLanguage 
                    ? CustomLanguageLoader.GetDisplayName() 
                    : "language_native".Localized(false, l)).ToList());
            _languagesDropdown.onValueChanged.AddListener(index =>
            {
                _options.SetLanguage(_languages[index]);
            });
            _languagesDropdown.RefreshShownValue();

            _languagesDropdown.GetComponentsInChildren<LanguageOption>(true);
            // Injects dependencies into the dropdown's objects, including the LanguageOption
            // components under it.
            _languagesDropdown.gameObject.Inject(DiContainer);

            if (_openCustomLanguageButton != null)
            {
                _openCustomLanguageButton.SetActive(!IsConsoleLikePlatform());
            }
        }

        private void InitDifficulties()
        {
            // The label heading depends on whether the current game mode is Survival or campaign.
            string key = _gameGlobal.Mode.Value == GameMode.Survival ? "difficulty_survival" : "difficulty_campaign";
            _difficultiesText.text = key.Localized();
            
            var difficulties = _difficultiesService.AvailableDifficulties.ToList();
            // Gives -1 if the current difficulty is not in the available list.
            int index = difficulties.FindIndex(d => d == _difficultiesService.CurrentDifficulty);
            
            _difficultiesDropdown.ClearOptions();
            _difficultiesDropdown.AddOptions(difficulties.Select(d => d.Localized()).ToList());
            // Old listeners are removed first, because this method runs again on every reopen and
            // language change. Each rebuild captures a new difficulties list, and stale listeners
            // would index old lists.
            _difficultiesDropdown.onValueChanged.RemoveAllListeners();
            _difficultiesDropdown.onValueChanged.AddListener(i =>
            {
                _difficultiesService.CurrentDifficulty = difficulties[i];
            });
            _difficultiesDropdown.SetValueWithoutNotify(index);
        }

        private void InitLegSkins()
        {
            // Some layouts have no leg-skin dropdown, and then every leg-skin method does nothing.
            if (_legSkinDropdown == null)
            {
                return;
            }

            // The character in use is left out of the options, since choosing it as a leg skin
            // would duplicate it. Survival mode uses the survival skin, other modes the current
            // character.
            CharacterType currentCharacter = _gameGlobal.Mode.Value == GameMode.Survival ? _gameProfile.SurvivalSkin : _gameProfile.CurrentCharacter;
            
            // Campaign and survival characters are merged and deduplicated. Only unlocked
            // characters that have a leg sprite are kept, and the Survival type itself is
            // excluded.
            _legSkins = _charactersConfigs.AvailableCampaignCharacters
                .Concat(_charactersConfigs.AvailableSurvivalCharacters)
                .Distinct()
                .Where(c => c != currentCharacter)
                .Where(c => c != CharacterType.Survival)
                .Where(c => _gameProfile.IsCharacterUnlocked(c))
                .Where(c => _charactersConfigs.GetConfig(c)?.LegSprite != null)
                .ToList();

            // Custom skins need a non-empty Id and a sprite. A missing config or skin list gives
            // an empty list instead of null.
            _customLegSkins = _legSkinsConfig?.Skins
                ?.Where(s => !string.IsNullOrEmpty(s.Id) && s.Sprite != null)
                .ToList() ?? new List<LegSkinConfig>();

            _legSkinDropdown.ClearOptions();
            // Uses the localized default label when the key exists, and otherwise this fixed
            // fallback text.
            string defaultLabel = "leg_skin_variant_default".TryGetLocalized(out var dl)
                ? dl
                : "مظهر الشخصية الافتراضي";
            // Option layout: 0 is the default, then one option per built-in skin, then one per
            // custom skin.
            List<string> skinOptions = new() { defaultLabel };
            skinOptions.AddRange(_legSkins.Select(c => c.Localized()));
            skinOptions.AddRange(_customLegSkins.Select(s => s.LocalizedName));
            _legSkinDropdown.AddOptions(skinOptions);
            _legSkinDropdown.onValueChanged.RemoveAllListeners();
            _legSkinDropdown.onValueChanged.AddListener(index =>
            {
                // Maps a dropdown index back to a skin. With 3 built-in and 2 custom skins, index
                // 4 is above 3, so it picks custom skin 4−1−3 = 0. Index 2 picks built-in skin 1,
                // and index 0 sets None.
                if (index > _legSkins.Count)
                {
                    _options.SetKickCustomLegSkin(_customLegSkins[index - 1 - _legSkins.Count].Id);
                }
                else
                {
                    _options.SetKickLegSkin(index <= 0 ? CharacterType.None : _legSkins[index - 1]);
                }
            });

            // Restores the saved choice, because the rebuilt option list may have shifted indices.
            RefreshLegSkinDropdown();
        }

        private void SetLegSkinRowVisible(bool visible)
        {
            // The whole row is hidden when one is assigned; otherwise only the dropdown is hidden.
            if (_legSkinRow != null)
            {
                _legSkinRow.SetActive(visible);
                return;
            }

            if (_legSkinDropdown != null)
            {
                _legSkinDropdown.gameObject.SetActive(visible);
            }
        }

        private void RefreshLegSkinDropdown()
        {
            // Does nothing before InitLegSkins has built the list, for example when
            // RefreshGameplayOptions runs during InitGameplay.
            if (_legSkinDropdown == null || _legSkins == null)
            {
                return;
            }

            string customSkinId = _options.KickCustomLegSkin.Value;
            // A saved custom-skin Id wins over the built-in skin. An empty Id, or one no longer in
            // the custom list, gives -1.
            int customIndex = string.IsNullOrEmpty(customSkinId)
                ? -1
                : (_customLegSkins?.FindIndex(s => s.Id == customSkinId) ?? -1);

            // Reverses the mapping used by the listener. With 3 built-in skins, custom skin 1
            // shows at index 5. A built-in skin that is not in the list gives IndexOf -1 + 1 = 0,
            // which selects the default entry.
            int index = customIndex >= 0
                ? 1 + _legSkins.Count + customIndex
                : _legSkins.IndexOf(_options.KickLegSkin.Value) + 1;
            _legSkinDropdown.SetValueWithoutNotify(index);
            _legSkinDropdown.RefreshShownValue();
        }

        private void InitControls()
        {
            // The lower bound is kept above zero, so the mouse sensitivity range is 0.001 to 2.
            _mouseSensitivity.minValue = 0.001f;
            _mouseSensitivity.maxValue = 2;
            _mouseSensitivity.onValueChanged.AddListener(v =>
            {
                _options.SetMouseSensitivity(v);
            });

            _mouseInvert.onValueChanged.AddListener(invert => _options.SetMouseInversion(invert));
            // The gamepad detection toggle is optional in the layout and is hidden on Steam Deck.
            if (_turnOffGamepadDetection != null)
            {
                _turnOffGamepadDetection.onValueChanged.AddListener(turnOff => _options.SetTurnOffGamepadDetection(turnOff));
                _turnOffGamepadDetection.gameObject.SetActive(!IsConsoleLikePlatform());
            }

            // Camera sensitivity ranges from 1 to 500 and is stored as the raw slider float.
            _cameraSensitivity.minValue = 1;
            _cameraSensitivity.maxValue = 500;
            _cameraSensitivity.onValueChanged.AddListener(v =>
            {
                _options.CameraSensitivity = v;
            });

            _cameraInvert.onValueChanged.AddListener(invert => _options.InvertCamera = invert);
            
            RefreshMouseControlsOptions();
            RefreshCameraControlsOptions();
        }

        private void RefreshMouseControlsOptions()
        {
            _mouseInvert.SetIsOnWithoutNotify(_options.InvertMouse);
            if (_turnOffGamepadDetection != null)
            {
                _turnOffGamepadDetection.SetIsOnWithoutNotify(_options.TurnOffGamepadDetection.Value);
            }
            _mouseSensitivity.SetValueWithoutNotify(_options.MouseSensitivity);
            _mouseSensitivityValue.text = _options.MouseSensitivity.ToString("0.00");
        }

        private void RefreshCameraControlsOptions()
        {
            _cameraInvert.SetIsOnWithoutNotify(_options.InvertCamera);
            _cameraSensitivity.SetValueWithoutNotify(_options.CameraSensitivity);
            _cameraSensitivityValue.text = Mathf.RoundToInt(_options.CameraSensitivity).ToString();
        }

        private void InitGraphics(bool subscribe)
        {
            // The option labels are rebuilt every call so they follow the current language. The
            // option order gives the index passed to SetFullscreenMode, with 0 as borderless and 1
            // as windowed.
            _windowMode.ClearOptions();
            _windowMode.AddOptions(new List<string>
            {
                "screen_option_borderless".Localized(),
                "screen_option_windowed".Localized(),
            });
            if (subscribe)
            {
                _windowMode.onValueChanged.AddListener(index =>
                {
                    _options.SetFullscreenMode(index);
                });
            }

            _graphics.ClearOptions();
            // One option per GraphicsQuality value in enum order, so the dropdown index is cast
            // straight back to the enum.
            _graphics.AddOptions(EnumTools.GetValues<GraphicsQuality>()
                .Select(q => $"quality_{q}".ToLower().Localized()).ToList());
            if (subscribe)
            {
                _graphics.onValueChanged.AddListener(index =>
                {
                    _options.SetGraphicsQuality((GraphicsQuality) index);
                });
            }
            
            _resolution.ClearOptions();
            // The resolution options come from the options list in its order, so the dropdown
            // index is passed through as the resolution index.
            _resolution.AddOptions(_options.Resolutions.Select(r => $"{r.width} X {r.height}").ToList());
            if (subscribe)
            {
                _resolution.onValueChanged.AddListener(index =>
                {
                    _options.SetResolution(index);
                });
            }

            // Brightness runs from 0 to 75 and turbo brightness from 0 to 20. Both are stored as
            // rounded integers.
            _brightnessVolume.minValue = 0;
            _brightnessVolume.maxValue = 75;

            _turboBrightnessVolume.minValue = 0;
            _turboBrightnessVolume.maxValue = 20;
            
            _brightnessVolume.onValueChanged.AddListener(v => _options.SetBrightnessVolume(Mathf.RoundToInt(v)));
            _turboBrightnessVolume.onValueChanged.AddListener(v => _options.SetTurboBrightnessVolume(Mathf.RoundToInt(v)));
            _maxFps.onValueChanged.AddListener(v => _options.SetMaxFps(Mathf.RoundToInt(v)));

            _brightnessVolume.onValueChanged.AddListener(v => _brightnessVolumeValue.text = v.ToString("0"));
            _maxFps.onValueChanged.AddListener(v => _maxFpsValue.text = v.ToString("0"));
            _enableVsync.onValueChanged.AddListener(enable => _options.SetVsync(enable));
            
            RefreshGraphicsOptions();
        }

        /// <summary>
        /// Syncs every graphics control from the stored options without firing listeners, so a
        /// refresh does not reapply the window mode or resolution.
        /// </summary>
        private void RefreshGraphicsOptions()
        {
            _windowMode.SetValueWithoutNotify(_options.FullScreenModeIndex);
            _graphics.SetValueWithoutNotify((int) _options.GraphicsQuality);
            _resolution.SetValueWithoutNotify(_options.ResolutionIndex);
            _brightnessVolume.SetValueWithoutNotify(_options.BrightnessVolume);
            _turboBrightnessVolume.SetValueWithoutNotify(_options.TurboBrightnessVolume);
            _maxFps.SetValueWithoutNotify(_options.MaxFps);
            _brightnessVolumeValue.text = _options.BrightnessVolume.ToString("0");
            _maxFpsValue.text = _options.MaxFps.ToString("0");
            _enableVsync.SetIsOnWithoutNotify(_options.Vsync);
        }

        private void InitAudio()
        {
            // Each volume slider has two listeners, one storing the rounded value and one updating
            // its label. The "0" format rounds the label the same way.
            _masterVolume.onValueChanged.AddListener(v => _options.SetMasterVolume(Mathf.RoundToInt(v)));
            _masterVolume.onValueChanged.AddListener(v => _masterVolumeValue.text = v.ToString("0"));
            _musicVolume.onValueChanged.AddListener(v => _options.SetMusicVolume(Mathf.RoundToInt(v)));
            _musicVolume.onValueChanged.AddListener(v => _musicVolumeValue.text = v.ToString("0"));
            _sfxVolume.onValueChanged.AddListener(v => _options.SetSfxVolume(Mathf.RoundToInt(v)));
            _sfxVolume.onValueChanged.AddListener(v => _sfxVolumeValue.text = v.ToString("0"));
            _cinematicsVolume.onValueChanged.AddListener(v => _options.SetCinematicVolume(Mathf.RoundToInt(v)));
            _cinematicsVolume.onValueChanged.AddListener(v => _cinematicsVolumeValue.text = v.ToString("0"));
            _uiVolume.onValueChanged.AddListener(v => _options.SetUiVolume(Mathf.RoundToInt(v)));
            _uiVolume.onValueChanged.AddListener(v => _uiVolumeValue.text = v.ToString("0"));
            _epicSpinSounds.onValueChanged.AddListener(epic => _options.SetEpicSpinSounds(epic));
            RefreshAudioOptions();
        }

        /// <summary>
        /// The refresh sets slider positions and labels separately, because setting without notify
        /// does not run the label listeners.
        /// </summary>
        private void RefreshAudioOptions()
        {
            _masterVolume.SetValueWithoutNotify(_options.MasterVolume);
            _masterVolumeValue.text = _options.MasterVolume.ToString("0");
            _musicVolume.SetValueWithoutNotify(_options.MusicVolume);
            _musicVolumeValue.text = _options.MusicVolume.ToString("0");
            _sfxVolume.SetValueWithoutNotify(_options.SfxVolume);
            _sfxVolumeValue.text = _options.SfxVolume.ToString("0");
            _cinematicsVolume.SetValueWithoutNotify(_options.CinematicVolume);
            _cinematicsVolumeValue.text = _options.CinematicVolume.ToString("0");
            _uiVolume.SetValueWithoutNotify(_options.UiVolume);
            _uiVolumeValue.text = _options.UiVolume.ToString("0");
            _epicSpinSounds.SetIsOnWithoutNotify(_options.EpicSpinSounds);
        }

        private void ShowCurrentLanguage()
        {
            // A language missing from the list gives -1.
            var index = _languages.FindIndex(l => l == _options.Language.Value);
            _languagesDropdown.SetValueWithoutNotify(index);
        }

        public void ResetGameplay()
        {
            // Each Reset method restores one group on the options object and then refreshes only
            // that group's controls, so the UI matches the restored values.
            _options.ResetGameplayOptions();
            RefreshGameplayOptions();
        }

        public void ResetAudio()
        {
            _options.ResetAudioOptions();
            RefreshAudioOptions();
        }

        public void ResetMouseControls()
        {
            _options.ResetMouseControlsOptions();
            RefreshMouseControlsOptions();
        }

        public void ResetCameraControls()
        {
            _options.ResetCameraControlsOptions();
            RefreshCameraControlsOptions();
        }

        public void ResetGraphics()
        {
            // Passes true when the quality dropdown is locked, that is, outside the main menu
            // state.
            _options.ResetGraphicsOptions(!_graphics.interactable);
            RefreshGraphicsOptions();
        }

        /// <summary>
        /// These buttons each open one storage folder through the storage service.
        /// </summary>
        public void OpenDecals() => _storage.OpenFolder(StorageService.FolderType.Decals);

        public void OpenLogs() => _storage.OpenFolder(StorageService.FolderType.Logs);

        public void OpenSaves() => _storage.OpenFolder(StorageService.FolderType.Saves);

        public void ResetProgress()
        {
            // Progress can be reset only from the main menu state, the same condition under which
            // Open shows the button.
            if (_gameStateMachine.CurrentState.Value is not MainMenuState)
            {
                return;
            }

            // The reset runs only through the dialog's hold action, which is given the hold
            // duration. It wipes the profile progress and returns to the main menu. The other
            // choice is the no button.
            _dialogPopup.Open("ask_reset_progress")
                .AddHold(() =>
                {
                    _gameProfile.ResetProgress();
                    _gameGlobal.GoToMainMenu();
                }, RESET_PROGRESS_HOLD_DURATION)
                .AddNo();
        }

        public void OpenCustomLanguageFolder()
        {
            // Folder access is blocked on Steam Deck, matching the hidden open-folder button.
            if (IsConsoleLikePlatform())
            {
                return;
            }

            string folderPath = CustomLanguageLoader.GetFolderPath();
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }
            
            // The folder is created on first use, so the open request always has a folder to show.
            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }

            Application.OpenURL($"file://{folderPath}");
        }

        private bool IsConsoleLikePlatform()
        {
            // True when a connected Steam service reports a Steam Deck, or when the SteamDeck
            // environment variable is exactly "1".
            return (_steam != null && _steam.IsConnected.Value && _steam.IsRunningOnSteamDeck) ||
                   Environment.GetEnvironmentVariable("SteamDeck") == "1";
        }
    }
}
