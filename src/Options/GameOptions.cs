/*
 * Holds every player setting as serialized fields and writes the whole object back through Save
 * after each change. When constructed with its two dependencies, it loads the stored values from
 * PlayerPrefs. Setters clamp where a range exists, store the value, and push display and audio
 * settings to Unity's screen, quality and post-processing state or to the sound buses through
 * ApplyGraphicsOptions and ApplyAudioOptions. Many settings are ReactiveProperty fields, so other
 * code can subscribe to changes through read-only views. A second instance built with null
 * dependencies keeps only field defaults and serves as the source for the Reset methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters;
using Cysharp.Threading.Tasks;
using Localization;
using DALDELOR.Scripts.ToolsEngine;
using Storage;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Zenject;
using Resolution = UnityEngine.Resolution;

namespace Options
{
    [Serializable]
    public class GameOptions : IGameOptions, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Range used by SetMouseSensitivity; a request of 0 is stored as 0.001 and a request of 5
        /// as 2.
        /// </summary>
        public const float MOUSE_SENSITIVITY_MIN = 0.001f;
        public const float MOUSE_SENSITIVITY_MAX = 2f;

        public const float CAMERA_SENSITIVITY_MIN = 1f;
        public const float CAMERA_SENSITIVITY_MAX = 500;

        /// <summary>
        /// Bounds for SetFOV, so 130 becomes 120 and 40 becomes 60; FOV_DEFAULT also seeds _fov.
        /// </summary>
        public const int FOV_MIN = 60;
        public const int FOV_DEFAULT = 90;
        public const int FOV_MAX = 120;

        public const float SCREENSHAKE_MIN = 0;
        public const float SCREENSHAKE_DEFAULT = 1f;
        public const float SCREENSHAKE_MAX = 1;

        /// <summary>
        /// Bounds for SetBrightnessVolume; the stored value is later divided by 100, so the largest
        /// gain component written is 0.75.
        /// </summary>
        public const int BRIGHTNESS_MIN = 0;
        public const int BRIGHTNESS_MAX = 75;

        /// <summary>
        /// Bounds applied by clamping in SetTurboBrightnessVolume.
        /// </summary>
        public const int TURBO_BRIGHTNESS_MIN = 0;
        public const int TURBO_BRIGHTNESS_MAX = 20;

        public const float AUTOAIM_STRENGTH_MIN = 0f;
        public const float AUTOAIM_STRENGTH_DEFAULT = 0.3f;
        public const float AUTOAIM_STRENGTH_MAX = 1f;

        /// <summary>
        /// PlayerPrefs key under which the whole object is saved as one JSON value; the constructor
        /// tests for it before loading to detect a first run.
        /// </summary>
        private const string PREFS_KEY = "GAME_OPTIONS";

        /// <summary>
        /// The list order defines the indices used by SetFullscreenMode and FullScreenModeIndex: 0
        /// is FullScreenWindow and 1 is Windowed.
        /// </summary>
        public static readonly List<FullScreenMode> ScreenModes = new()
            { FullScreenMode.FullScreenWindow, FullScreenMode.Windowed };
        /// <summary>
        /// Field initializers double as defaults, because the instance behind DefaultOptions is
        /// never loaded from PlayerPrefs and so keeps exactly these values.
        /// </summary>
        [SerializeField] private ReactiveProperty<Language> _language = new(Localization.Language.English);
        [SerializeField] private bool _showDamage = true;
        [SerializeField] private float _mouseSensitivity = 0.2f;
        [SerializeField] private bool _invertMouse;
        [SerializeField] private ReactiveProperty<bool> _turnOffGamepadDetection = new(false);
        [SerializeField] private bool _invertCamera;
        [SerializeField] private float _cameraSensitivity = 150f;

        [SerializeField] private bool _showSubtitles = true;
        [SerializeField] private bool _holdKeyToCrouch;
        [SerializeField] private bool _getUpAfterSlide;
        [SerializeField] private bool _showTutorials = true;
        [SerializeField] private bool _showCinematics = true;
        [SerializeField] private bool _showSpeedlines = true;

        [SerializeField] private ReactiveProperty<bool> _ep0MainMenuMusic = new(false);

        [SerializeField] private ReactiveProperty<bool> _enableWeaponSelectionUI = new(true);
        [SerializeField] private ReactiveProperty<bool> _showFriendScoresList = new(true);
        [SerializeField] private ReactiveProperty<bool> _disableCrosshair = new();
        [SerializeField] private bool _disableSlowMoOnKills;
        [SerializeField] private bool _autoHideNavigationTarget = true;
        [SerializeField] private ReactiveProperty<bool> _showComboMeter = new(true);
        [SerializeField] private ReactiveProperty<bool> _showPlayerSpeed = new(false);
        [SerializeField] private ReactiveProperty<CharacterType> _kickLegSkin = new(CharacterType.None);
        [SerializeField] private ReactiveProperty<string> _kickCustomLegSkin = new(string.Empty);

        [SerializeField] private ReactiveProperty<bool> _thirdPersonView = new(false);
        [SerializeField] private bool _thirdPersonLeftShoulder;

        [SerializeField] private ReactiveProperty<int> _fov = new(FOV_DEFAULT);

        [SerializeField] private ReactiveProperty<float> _screenShake = new(SCREENSHAKE_DEFAULT);
        [SerializeField] private ReactiveProperty<bool> _autoAimToggle = new(false);
        [SerializeField] private ReactiveProperty<float> _autoAimStrength = new(AUTOAIM_STRENGTH_DEFAULT);

        [SerializeField] private FullScreenMode _fullScreenMode = FullScreenMode.FullScreenWindow;
        [SerializeField] private GraphicsQuality _graphicsQuality;
        /// <summary>
        /// -1 means no resolution has been chosen. ApplyGraphicsOptions replaces any out-of-range
        /// value with the index of the current screen size, or 0 if that size is not in the list.
        /// </summary>
        [SerializeField] private int _resolutionIndex = -1;
        [SerializeField] private int _masterVolume = 100;
        [SerializeField] private int _musicVolume = 100;
        [SerializeField] private int _sfxVolume = 100;
        [SerializeField] private int _cinematicVolume = 80;
        [SerializeField] private int _uiVolume = 100;
        [SerializeField] private bool _epicSpinSounds;
        /// <summary>
        /// Stored as a percentage in 0..75 and written, divided by 100, to the gain of the
        /// LiftGammaGain override.
        /// </summary>
        [SerializeField] private int _brightnessVolume;
        [SerializeField] private int _tuboBrightnessVolume;
        [SerializeField] private int _maxFps = 60;
        [SerializeField] private bool _vsync;
        /// <summary>
        /// Not serialized; it is set true only at the end of a full construction.
        /// </summary>
        private bool _isInitialized;
        private IGameSounds _gameSounds;

        private IJsonSerializer _jsonSerializer;
        /// <summary>
        /// Built by the first ApplyGraphicsOptions call and reused afterwards, so it reflects
        /// Screen.resolutions at that moment.
        /// </summary>
        private Resolution[] _resolutions;
        /// <summary>
        /// Works in two modes. With both dependencies, the instance becomes the static Instance,
        /// reads saved options, may turn on auto aim on a first run, and applies graphics and
        /// audio. With either dependency null, it returns at once and keeps the field defaults,
        /// which is how DefaultOptions is built.
        /// </summary>
        public GameOptions(IJsonSerializer jsonSerializer, IGameSounds gameSounds)
        {
            // Returning here leaves Instance, the serializer and DefaultOptions unset on this
            // instance, so Save and the Reset methods depend on a fully constructed instance.
            if (jsonSerializer == null || gameSounds == null)
            {
                return;
            }
            
            Instance = this;
            _jsonSerializer = jsonSerializer;
            _gameSounds = gameSounds;

            if (_isInitialized)
            {
                return;
            }
            
            // Built before loading, so it holds field-initializer values and not saved ones.
            DefaultOptions = new GameOptions(null, null);
            // Read before loading, so it records whether any options had been saved before this
            // run.
            var hadSavedOptions = PlayerPrefs.HasKey(PREFS_KEY);
            
            _jsonSerializer.TryLoadOverwriteFromPlayerPrefs(PREFS_KEY, this);
            
            // Runs only on a first run with no saved key, and only when IsConsoleLikePlatform is
            // true. Auto aim is switched on and saved at once, so the key exists on later runs and
            // this branch is skipped.
            if (!hadSavedOptions && IsConsoleLikePlatform())
            {
                _autoAimToggle.Value = true;
                Save();
            }
            
            // Applied after loading so that saved screen, quality, frame-rate and brightness
            // values take effect at startup; audio is applied asynchronously and may finish later.
            ApplyGraphicsOptions();
            ApplyAudioOptions();

            _isInitialized = true;
        }

        /// <summary>
        /// True only when the SteamDeck environment variable is exactly "1"; an unset variable
        /// returns null and gives false.
        /// </summary>
        private static bool IsConsoleLikePlatform()
        {
            return Environment.GetEnvironmentVariable("SteamDeck") == "1";
        }

        /// <summary>
        /// Assigned by each full construction, so it points at the most recently built instance
        /// that had both dependencies.
        /// </summary>
        public static IGameOptions Instance { get; private set; }
        /// <summary>
        /// Null on the default instance itself, because its constructor returns before assigning
        /// it.
        /// </summary>
        public IGameOptions DefaultOptions { get; }
        public IReadOnlyReactiveProperty<Language> Language => _language;
        public bool ShowDamage => _showDamage;
        public float MouseSensitivity => _mouseSensitivity;
        public bool InvertMouse => _invertMouse;
        public IReadOnlyReactiveProperty<bool> TurnOffGamepadDetection => _turnOffGamepadDetection;
        public bool ShowSubtitles => _showSubtitles;
        public bool HoldKeyToCrouch => _holdKeyToCrouch;
        public bool GetUpAfterSlide => _getUpAfterSlide;
        public bool ShowTutorials => _showTutorials;
        public bool ShowCinematics => _showCinematics;
        public bool ShowSpeedlines => _showSpeedlines;
        public IReadOnlyReactiveProperty<bool> Ep0MainMenuMusic => _ep0MainMenuMusic;
        public IReadOnlyReactiveProperty<bool> EnableWeaponSelectionUI => _enableWeaponSelectionUI;
        public IReadOnlyReactiveProperty<bool> ShowFriendScoresList => _showFriendScoresList;
        public FullScreenMode FullScreenMode => _fullScreenMode;
        public IReadOnlyReactiveProperty<int> Fov => _fov;
        public IReadOnlyReactiveProperty<float> ScreenShake => _screenShake;
        public IReadOnlyReactiveProperty<bool> AutoAimToggle => _autoAimToggle;
        public IReadOnlyReactiveProperty<float> AutoAimStrength => _autoAimStrength;
        public bool AutoHideNavigationTarget => _autoHideNavigationTarget;
        public IReadOnlyReactiveProperty<bool> ShowComboMeter => _showComboMeter;
        public IReadOnlyReactiveProperty<bool> ShowPlayerSpeed => _showPlayerSpeed;
        public IReadOnlyReactiveProperty<CharacterType> KickLegSkin => _kickLegSkin;
        public IReadOnlyReactiveProperty<string> KickCustomLegSkin => _kickCustomLegSkin;
        public IReadOnlyReactiveProperty<bool> ThirdPersonView => _thirdPersonView;
        public bool ThirdPersonLeftShoulder => _thirdPersonLeftShoulder;
        /// <summary>
        /// Position of the current mode in ScreenModes; a mode missing from that list gives -1.
        /// </summary>
        public int FullScreenModeIndex => ScreenModes.IndexOf(_fullScreenMode);
        public GraphicsQuality GraphicsQuality => _graphicsQuality;
        public Resolution[] Resolutions => _resolutions;
        public int ResolutionIndex => _resolutionIndex;
        public int MasterVolume => _masterVolume;
        public int MusicVolume => _musicVolume;
        public int SfxVolume => _sfxVolume;
        public int CinematicVolume => _cinematicVolume;
        public int UiVolume => _uiVolume;
        public bool EpicSpinSounds => _epicSpinSounds;
        public int BrightnessVolume => _brightnessVolume;
        public int TurboBrightnessVolume => _tuboBrightnessVolume;
        public int MaxFps => _maxFps;
        public bool Vsync => _vsync;

        /// <summary>
        /// Pushes the frame cap, vsync, quality level, resolution, window mode and brightness to
        /// Unity. It runs at startup and after every display setter. As a side effect it resolves
        /// _resolutionIndex, so the Save that follows stores the resolved index.
        /// </summary>
        private void ApplyGraphicsOptions()
        {
            Application.targetFrameRate = _maxFps;
            QualitySettings.vSyncCount = _vsync ? 1 : 0;

            // The enum's numeric value is used directly as the quality level index, so the enum
            // order must match the project's quality levels.
            QualitySettings.SetQualityLevel((int)_graphicsQuality);

            if (_resolutions == null)
            {
                // Keeps one entry per width and height, choosing the highest refresh rate for
                // each. For example, 1920x1080 at 60 Hz and at 144 Hz become a single 1920x1080
                // entry at 144 Hz, and sizes keep the order in which they first appear.
                _resolutions = Screen.resolutions
                    .GroupBy(r => (r.width, r.height))
                    .Select(g => g.OrderByDescending(r => r.refreshRateRatio.value).First())
                    .ToArray();
            }

            // Covers the -1 default and indices saved on a display that had more modes. For
            // example, a saved index of 12 against a list of 8 entries is replaced by the index of
            // the current window size.
            if (_resolutionIndex < 0 || _resolutionIndex >= _resolutions.Length)
            {
                _resolutionIndex = Array.FindIndex(_resolutions, r => r.width == Screen.width && r.height == Screen.height);
            
                if (_resolutionIndex < 0)
                {
                    _resolutionIndex = 0;
                }
            }
            
            var resolution = _resolutions[_resolutionIndex];

            // Any mode other than Windowed, including modes missing from ScreenModes, is applied
            // as FullScreenWindow.
            if (_fullScreenMode == FullScreenMode.Windowed)
            {
                Screen.SetResolution(resolution.width, resolution.height, false);
                Screen.fullScreenMode = FullScreenMode.Windowed;
            }
            else
            {
                Screen.SetResolution(resolution.width, resolution.height, true);
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            }

            // Apply Brightness
            if (Singleton<PPRHD_VolumeController>.Instance != null)
            {
                // Brightness reaches the screen only when this controller exists and has a volume
                // whose profile holds a LiftGammaGain override; otherwise the value is still
                // stored and saved.
                var volumeController = Singleton<PPRHD_VolumeController>.Instance;
                
                if (volumeController.GetVolume() && volumeController.GetVolume().profile != null)
                {
                    if (volumeController.GetVolume().profile.TryGet<LiftGammaGain>(out var liftGammaGain))
                    {
                        // Only the w component of gain is set; for example, a brightness of 50
                        // gives w = 0.5 and leaves x, y and z at 0.
                        liftGammaGain.gain.Override(new Vector4(0, 0, 0, _brightnessVolume / 100f));
                    }
                }
            }
        }
        
        /// <summary>
        /// Declared async void, so callers do not wait: setters save immediately, while the volumes
        /// may be set later, once the sound system reports it is initialized. Each call reads the
        /// fields when it resumes, so several calls queued before initialization all apply the
        /// latest values.
        /// </summary>
        private async void ApplyAudioOptions()
        {
            if (!_gameSounds.IsInitialized.Value)
            {
                await UniTask.WaitUntil(() => _gameSounds.IsInitialized.Value);
            }
            
            // Percentages become 0..1 gains, so 80 becomes 0.8; the volume setters do not clamp,
            // so values outside 0..100 pass through scaled the same way.
            _gameSounds.Master.setVolume(_masterVolume / 100f);
            _gameSounds.Music.setVolume(_musicVolume / 100f);
            _gameSounds.Sfx.setVolume(_sfxVolume / 100f);
            _gameSounds.UI.setVolume(_uiVolume / 100f);
        }

        /// <summary>
        /// Each setter below stores its value and then calls Save on the whole object, so every
        /// change is persisted at once.
        /// </summary>
        public void SetLanguage(Language language)
        {
            _language.Value = language;
            Save();
        }

        public void NextLanguage()
        {
            // None (-1) is left out of the cycle. The rest go in numeric order.
            var languages = Enum.GetValues(typeof(Language))
                .Cast<Language>()
                .Where(l => Convert.ToInt32(l) >= 0)
                .OrderBy(l => Convert.ToInt32(l))
                .ToArray();

            // If the current language is not in the cycle, IndexOf gives -1 and the next index is
            // 0, the first language. From the last language the modulo wraps around; with 5
            // languages, index 4 goes to 0.
            var currentIndex = Array.IndexOf(languages, _language.Value);
            var nextIndex = (currentIndex + 1) % languages.Length;

            SetLanguage(languages[nextIndex]);
        }
        
        public void SetShowDamage(bool show)
        {
            _showDamage = show;
            Save();
        }

        public void SetMouseSensitivity(float value)
        {
            _mouseSensitivity = Mathf.Clamp(value, MOUSE_SENSITIVITY_MIN, MOUSE_SENSITIVITY_MAX);
            Save();
        }

        public void SetMouseInversion(bool invert)
        {
            _invertMouse = invert;
            Save();
        }

        public void SetTurnOffGamepadDetection(bool turnOff)
        {
            _turnOffGamepadDetection.Value = turnOff;
            Save();
        }

        /// <summary>
        /// Assigning this property saves immediately, which ResetCameraControlsOptions relies on.
        /// </summary>
        public bool InvertCamera
        {
            get => _invertCamera;
            set
            {
                _invertCamera = value;
                Save();
            }
        }

        public float CameraSensitivity
        {
            get => _cameraSensitivity;
            set
            {
                _cameraSensitivity = value;
                Save();
            }
        }

        public void SetShowSubtitles(bool show)
        {
            _showSubtitles = show;
            Save();
        }
        
        public void SetHoldKeyToCrouch(bool hold)
        {
            _holdKeyToCrouch = hold;
            Save();
        }
        
        public void SetGetUpAfterSlide(bool enable)
        {
            _getUpAfterSlide = enable;
            Save();
        }

        public void SetShowTutorials(bool show)
        {
            _showTutorials = show;
            Save();
        }

        public void SetShowCinematics(bool show)
        {
            _showCinematics = show;
            Save();
        }

        public void SetShowSpeedlines(bool show)
        {
            _showSpeedlines = show;
            Save();
        }
        
        public void SetEp0MainMenuMusic(bool enable)
        {
            _ep0MainMenuMusic.Value = enable;
            Save();
        }

        public void SetEnableWeaponSelectionUI(bool enable)
        {
            _enableWeaponSelectionUI.Value = enable;
            Save();
        }
        
        public void SetShowFriendScoresList(bool show)
        {
            _showFriendScoresList.Value = show;
            Save();
        }
        
        public void SetDisableCrosshair(bool disable)
        {
            _disableCrosshair.Value = disable;
            Save();
        }
        
        public IReadOnlyReactiveProperty<bool> DisableCrosshair => _disableCrosshair;
        
        public bool DisableSlowMoOnKills => _disableSlowMoOnKills;
        
        public void SetDisableSlowMoOnKills(bool disable)
        {
            _disableSlowMoOnKills = disable;
            Save();
        }

        public void SetAutoHideNavigationTarget(bool autoHide)
        {
            _autoHideNavigationTarget = autoHide;
            Save();
        }

        public void SetShowComboMeter(bool show)
        {
            _showComboMeter.Value = show;
            Save();
        }
        
        public void SetShowPlayerSpeed(bool show)
        {
            _showPlayerSpeed.Value = show;
            Save();
        }

        /// <summary>
        /// Built-in and custom leg skins exclude each other, so choosing a built-in skin clears the
        /// custom id.
        /// </summary>
        public void SetKickLegSkin(CharacterType skin)
        {
            _kickLegSkin.Value = skin;
            _kickCustomLegSkin.Value = string.Empty;
            Save();
        }
        
        public void SetKickCustomLegSkin(string skinId)
        {
            // A null id is stored as empty, and the built-in skin is reset to None so that only
            // the custom skin applies.
            _kickCustomLegSkin.Value = skinId ?? string.Empty;
            _kickLegSkin.Value = CharacterType.None;
            Save();
        }

        public void SetThirdPersonView(bool enable)
        {
            _thirdPersonView.Value = enable;
            Save();
        }
        
        public void SetThirdPersonLeftShoulder(bool left)
        {
            _thirdPersonLeftShoulder = left;
            Save();
        }

        public void SetFOV(int value)
        {
            _fov.Value = Mathf.Clamp(value, FOV_MIN, FOV_MAX);
            Save();
        }
        
        public void SetScreenShake(float value)
        {
            // Kept within 0..1, so 1.5 becomes 1.
            _screenShake.Value = Mathf.Clamp(value, SCREENSHAKE_MIN, SCREENSHAKE_MAX);
            Save();
        }
        
        public void SetAutoAimToggle(bool enable)
        {
            _autoAimToggle.Value = enable;
            Save();
        }

        public void SetAutoAimStrength(float value)
        {
            // Kept within 0..1, so -0.2 becomes 0.
            _autoAimStrength.Value = Mathf.Clamp(value, AUTOAIM_STRENGTH_MIN, AUTOAIM_STRENGTH_MAX);
            Save();
        }
        
        /// <summary>
        /// modeIndex must be 0 or 1; any other value makes the list indexer throw before anything
        /// is stored. Changing the mode re-applies every graphics option, not only the window mode.
        /// </summary>
        public void SetFullscreenMode(int modeIndex)
        {
            _fullScreenMode = ScreenModes[modeIndex];
            ApplyGraphicsOptions();
            Save();
        }

        public void SetGraphicsQuality(GraphicsQuality quality)
        {
            _graphicsQuality = quality;
            ApplyGraphicsOptions();
            Save();
        }
        
        /// <summary>
        /// The index is stored unchecked. ApplyGraphicsOptions replaces an out-of-range value such
        /// as -1 with the current screen size before Save writes it.
        /// </summary>
        public void SetResolution(int resolutionIndex)
        {
            _resolutionIndex = resolutionIndex;
            ApplyGraphicsOptions();
            Save();
        }
        
        /// <summary>
        /// Volume setters call ApplyAudioOptions, which sets four buses from the current fields;
        /// the save does not wait for that to finish.
        /// </summary>
        public void SetMasterVolume(int value)
        {
            _masterVolume = value;
            ApplyAudioOptions();
            Save();
        }
        
        public void SetMusicVolume(int value)
        {
            _musicVolume = value;
            ApplyAudioOptions();
            Save();
        }
        
        public void SetSfxVolume(int value)
        {
            _sfxVolume = value;
            ApplyAudioOptions();
            Save();
        }

        public void SetCinematicVolume(int value)
        {
            _cinematicVolume = value;
            ApplyAudioOptions();
            Save();
        }

        public void SetUiVolume(int value)
        {
            _uiVolume = value;
            ApplyAudioOptions();
            Save();
        }

        public void SetEpicSpinSounds(bool epic)
        {
            _epicSpinSounds = epic;
            Save();
        }

        public void SetBrightnessVolume(int value)
        {
            _brightnessVolume = Mathf.Clamp(value, BRIGHTNESS_MIN, BRIGHTNESS_MAX);
            ApplyGraphicsOptions();
            Save();
        }
        
        public void SetTurboBrightnessVolume(int value)
        {
            // Clamped to 0..20 before the graphics options are re-applied.
            _tuboBrightnessVolume = Mathf.Clamp(value, TURBO_BRIGHTNESS_MIN, TURBO_BRIGHTNESS_MAX);
            ApplyGraphicsOptions();
            Save();
        }
        
        public void SetMaxFps(int fps)
        {
            _maxFps = fps;
            ApplyGraphicsOptions();
            Save();
        }
        
        public void SetVsync(bool vsync)
        {
            _vsync = vsync;
            ApplyGraphicsOptions();
            Save();
        }
        
        /// <summary>
        /// Copies each gameplay value from DefaultOptions through its setter, so each line saves on
        /// its own and notifies reactive subscribers. Resetting the leg skin through SetKickLegSkin
        /// also clears any custom skin id.
        /// </summary>
        public void ResetGameplayOptions()
        {
            SetShowDamage(DefaultOptions.ShowDamage);
            SetDisableCrosshair(DefaultOptions.DisableCrosshair.Value);
            SetDisableSlowMoOnKills(DefaultOptions.DisableSlowMoOnKills);
            SetAutoHideNavigationTarget(DefaultOptions.AutoHideNavigationTarget);
            SetShowComboMeter(DefaultOptions.ShowComboMeter.Value);
            SetShowPlayerSpeed(DefaultOptions.ShowPlayerSpeed.Value);
            SetKickLegSkin(DefaultOptions.KickLegSkin.Value);
            SetShowSubtitles(DefaultOptions.ShowSubtitles);
            SetHoldKeyToCrouch(DefaultOptions.HoldKeyToCrouch);
            SetGetUpAfterSlide(DefaultOptions.GetUpAfterSlide);
            SetShowTutorials(DefaultOptions.ShowTutorials);
            SetShowCinematics(DefaultOptions.ShowCinematics);
            SetShowSpeedlines(DefaultOptions.ShowSpeedlines);
            SetEp0MainMenuMusic(DefaultOptions.Ep0MainMenuMusic.Value);
            SetEnableWeaponSelectionUI(DefaultOptions.EnableWeaponSelectionUI.Value);
            SetShowFriendScoresList(DefaultOptions.ShowFriendScoresList.Value);
            SetFOV(DefaultOptions.Fov.Value);
            SetScreenShake(DefaultOptions.ScreenShake.Value);
            SetAutoAimToggle(DefaultOptions.AutoAimToggle.Value);
            SetAutoAimStrength(DefaultOptions.AutoAimStrength.Value);
        }

        /// <summary>
        /// Each setter re-applies audio and saves; the volumes reach the buses once the sound
        /// system is initialized.
        /// </summary>
        public void ResetAudioOptions()
        {
            SetMasterVolume(DefaultOptions.MasterVolume);
            SetMusicVolume(DefaultOptions.MusicVolume);
            SetSfxVolume(DefaultOptions.SfxVolume);
            SetCinematicVolume(DefaultOptions.CinematicVolume);
            SetUiVolume(DefaultOptions.UiVolume);
            SetEpicSpinSounds(DefaultOptions.EpicSpinSounds);
        }

        public void ResetMouseControlsOptions()
        {
            SetMouseSensitivity(DefaultOptions.MouseSensitivity);
            SetMouseInversion(DefaultOptions.InvertMouse);
            SetTurnOffGamepadDetection(DefaultOptions.TurnOffGamepadDetection.Value);
        }

        /// <summary>
        /// Goes through the properties so that each value is saved.
        /// </summary>
        public void ResetCameraControlsOptions()
        {
            CameraSensitivity = DefaultOptions.CameraSensitivity;
            InvertCamera = DefaultOptions.InvertCamera;
        }

        /// <summary>
        /// With keepMainMenuOnly true, window mode and quality level are left unchanged and only
        /// the remaining display options are reset. DefaultOptions has a resolution index of -1, so
        /// SetResolution picks the current screen size rather than a fixed resolution. Each setter
        /// re-applies all graphics options, so the screen state is set several times.
        /// </summary>
        public void ResetGraphicsOptions(bool keepMainMenuOnly = false)
        {
            if (!keepMainMenuOnly)
            {
                SetFullscreenMode(DefaultOptions.FullScreenModeIndex);
                SetGraphicsQuality(DefaultOptions.GraphicsQuality);
            }
            
            SetResolution(DefaultOptions.ResolutionIndex);
            SetBrightnessVolume(DefaultOptions.BrightnessVolume);
            SetTurboBrightnessVolume(DefaultOptions.TurboBrightnessVolume);
            SetMaxFps(DefaultOptions.MaxFps);
            SetVsync(DefaultOptions.Vsync);
        }

        /// <summary>
        /// Serializes the whole object under PREFS_KEY with no batching, so each setter call writes
        /// once.
        /// </summary>
        private void Save()
        {
            _jsonSerializer.SaveToPlayerPrefs(PREFS_KEY, this);
        }

        /// <summary>
        /// Both Unity serialization hooks are empty, so no fields are converted before or after
        /// serialization.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            
        }
    }
}
