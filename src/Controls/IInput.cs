/*
 * Central input contract built on Rewired controllers and UniRx properties: it toggles camera,
 * gameplay and WASD input, queries keys by GameKey or string name, reads axes and movement or
 * camera vectors, and supplies key glyphs for display. It extends ICheatHotKeys, so cheat key
 * state comes through the same object.
 */
using Rewired;
using UniRx;
using UnityEngine;

namespace Controls
{
    public interface IInput : ICheatHotKeys
    {
        IReadOnlyReactiveProperty<bool> CameraEnabledRx { get; }
        IReadOnlyReactiveProperty<bool> ControlsEnabledRx { get; }
        IReadOnlyReactiveProperty<GameInputSource> InputSource { get; }
        bool CameraEnabled { get; set; }
        bool GameplayEnabled { get; set; }
        bool WASDEnabled { get; set; }
        bool IsGamepad { get; }
        bool IsAnyKey { get; }
        Controller LastActiveController { get; }

        void SetCategoryState(bool enable, params GameInputCategory[] categories);
        bool GetKeyDown(GameKey key);
        bool GetKeyDown(string key);
        bool GetKeyDownIgnoringCategory(GameKey key);
        bool GetKey(GameKey key);
        float GetKeyPressedTime(GameKey key);
        bool GetKeySinglePressHold(GameKey key);
        bool GetKeyUp(GameKey key);
        bool IsKeyFromMouseWheel(GameKey key);
        float GetAxis(GameAxis axis);
        Vector2 GetMovementInput();
        float GetMovementInputTime();
        Vector2 GetCameraInput();
        Vector2 GetCameraInputRaw();
        /// <summary>
        /// The return type is nullable, so callers must handle a null result.
        /// </summary>
        Vector2? GetNavigationInput();
        void DisableInput();
        (string mapString, Sprite glyph) GetKeyGlyph(GameKey key);
        /// <summary>
        /// frames defaults to 1, suppressing a single frame.
        /// </summary>
        void SuppressOneFrame(int frames = 1);
        Controller GetLastActiveControllerBySource(GameInputSource source);
    }
}
