/*
 * Input device sources: keyboard and mouse, or gamepad, with None default.
 */
namespace Controls
{
    public enum GameInputSource
    {
        None,
        KeyboardAndMouse,
        Gamepad
    }
}
