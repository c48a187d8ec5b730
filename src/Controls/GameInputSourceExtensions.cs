/*
 * Maps a Rewired controller type to the game's input source. Keyboard and mouse share one source,
 * joysticks count as gamepad, and every other controller type gives None.
 */
using Rewired;

namespace Controls
{
    public static class GameInputSourceExtensions
    {
        public static GameInputSource ToInputSource(this ControllerType inputSource)
        {
            switch (inputSource)
            {
                case ControllerType.Keyboard:
                case ControllerType.Mouse:
                    return GameInputSource.KeyboardAndMouse;
                case ControllerType.Joystick:
                    return GameInputSource.Gamepad;
                default:
                    return GameInputSource.None;
            }
        }
    }
}
