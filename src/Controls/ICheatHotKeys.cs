/*
 * Reports whether the slow motion or proto popup cheat keys were pressed.
 */
namespace Controls
{
    public interface ICheatHotKeys
    {
        bool PressedSlowMo { get; }
        bool PressedProtoPopup { get; }
    }
}
