/*
 * Tabs of the options screen, with keyboard and gamepad controls kept separate.
 */
namespace Options.UI
{
    public enum OptionsTabType
    {
        General,
        Gameplay,
        Audio,
        Graphics,
        ControlsKeyboard,
        ControlsGamepad
    }
}
