/*
 * Holds the player's settings for language, gameplay, graphics, audio and controls. Options that
 * other code needs to watch are exposed as UniRx reactive properties, the rest as plain getters.
 * Through this interface every option except camera inversion and sensitivity is read-only and
 * changes through a matching Set method. Reset methods restore whole groups of options at once.
 */
using Characters;
using Localization;
using UniRx;
using UnityEngine;

namespace Options
{
    public interface IGameOptions
    {
        // language
        IReadOnlyReactiveProperty<Language> Language { get; }

        // gameplay
        bool ShowDamage { get; }
        /// <summary>
        /// MouseSensitivity is a plain float, so unlike Fov or ScreenShake it offers no change
        /// notification here.
        /// </summary>
        float MouseSensitivity { get; }
        bool InvertMouse { get; }
        IReadOnlyReactiveProperty<bool> TurnOffGamepadDetection { get; }
        bool ShowSubtitles { get; }
        bool HoldKeyToCrouch { get; }
        bool GetUpAfterSlide { get; }
        bool ShowTutorials { get; }
        bool ShowCinematics { get; }
        bool ShowSpeedlines { get; }
        /// <summary>
        /// Ep0MainMenuMusic, weapon selection UI and friend score list are reactive, so subscribers
        /// can respond when these toggles change.
        /// </summary>
        IReadOnlyReactiveProperty<bool> Ep0MainMenuMusic { get; }
        IReadOnlyReactiveProperty<bool> EnableWeaponSelectionUI { get; }
        IReadOnlyReactiveProperty<bool> ShowFriendScoresList { get; }
        IReadOnlyReactiveProperty<int> Fov { get; }
        IReadOnlyReactiveProperty<float> ScreenShake { get; }
        IReadOnlyReactiveProperty<bool> AutoAimToggle { get; }
        IReadOnlyReactiveProperty<float> AutoAimStrength { get; }
        IReadOnlyReactiveProperty<bool> DisableCrosshair { get; }
        bool DisableSlowMoOnKills { get; }
        bool AutoHideNavigationTarget { get; }
        IReadOnlyReactiveProperty<bool> ShowComboMeter { get; }
        IReadOnlyReactiveProperty<bool> ShowPlayerSpeed { get; }
        /// <summary>
        /// The kick leg skin is set either by character type or by a custom skin id string.
        /// </summary>
        IReadOnlyReactiveProperty<CharacterType> KickLegSkin { get; }
        IReadOnlyReactiveProperty<string> KickCustomLegSkin { get; }
        IReadOnlyReactiveProperty<bool> ThirdPersonView { get; }
        bool ThirdPersonLeftShoulder { get; }
        // graphics
        int FullScreenModeIndex { get; }
        GraphicsQuality GraphicsQuality { get; }
        /// <summary>
        /// Resolutions holds the available entries, and ResolutionIndex and SetResolution both work
        /// with an int index.
        /// </summary>
        Resolution[] Resolutions { get; }
        int ResolutionIndex { get; }
        /// <summary>
        /// Audio volumes and brightness are plain int getters with matching Set methods.
        /// </summary>
        int MasterVolume { get; }
        int MusicVolume { get; }
        int SfxVolume { get; }
        int CinematicVolume { get; }
        int UiVolume { get; }
        bool EpicSpinSounds { get; }
        int BrightnessVolume { get; }
        int TurboBrightnessVolume { get; }
        int MaxFps { get; }
        bool Vsync { get; }

        // controls
        bool InvertCamera { get; set; }
        float CameraSensitivity { get; set; }

        /*
         * LANGUAGE
         */
        void SetLanguage(Language language);
        /// <summary>
        /// Cycles to the next language instead of setting one directly.
        /// </summary>
        void NextLanguage();

        /*
         * GAMEPLAY
         */
        void SetShowDamage(bool show);
        void SetMouseSensitivity(float value);
        void SetMouseInversion(bool invert);
        void SetTurnOffGamepadDetection(bool turnOff);
        void SetShowSubtitles(bool show);
        void SetHoldKeyToCrouch(bool hold);
        void SetGetUpAfterSlide(bool enable);
        void SetShowTutorials(bool show);
        void SetShowCinematics(bool show);
        void SetShowSpeedlines(bool show);
        void SetEp0MainMenuMusic(bool enable);
        void SetEnableWeaponSelectionUI(bool enable);
        void SetShowFriendScoresList(bool show);
        void SetDisableCrosshair(bool disable);
        void SetDisableSlowMoOnKills(bool disable);
        void SetAutoHideNavigationTarget(bool autoHide);
        void SetShowComboMeter(bool show);
        void SetShowPlayerSpeed(bool show);
        void SetKickLegSkin(CharacterType skin);
        void SetKickCustomLegSkin(string skinId);
        void SetThirdPersonView(bool enable);
        void SetThirdPersonLeftShoulder(bool left);

        /// <summary>
        /// FOV is an int, while screen shake and auto aim strength are floats.
        /// </summary>
        void SetFOV(int value);
        void SetScreenShake(float value);
        void SetAutoAimToggle(bool enable);
        void SetAutoAimStrength(float value);

        /*
         * GRAPHICS
         */
        void SetFullscreenMode(int modeIndex);
        void SetGraphicsQuality(GraphicsQuality quality);
        void SetResolution(int resolutionIndex);
        void SetMasterVolume(int value);
        void SetMusicVolume(int value);
        void SetSfxVolume(int value);
        void SetCinematicVolume(int value);
        void SetUiVolume(int value);
        void SetEpicSpinSounds(bool epic);
        void SetBrightnessVolume(int value);
        void SetTurboBrightnessVolume(int value);
        void SetMaxFps(int fps);
        void SetVsync(bool vsync);

        /// <summary>
        /// Each reset restores one option group.
        /// </summary>
        void ResetGameplayOptions();
        void ResetAudioOptions();
        void ResetMouseControlsOptions();
        void ResetCameraControlsOptions();
        void ResetGraphicsOptions(bool keepMainMenuOnly = false);
    }
}
