/*
 * Logical input axes for scrolling, movement, camera and UI navigation, with None first.
 */
namespace Controls
{
    public enum GameAxis
    {
        None,
        ScrollWheel,
        MovementHorizontal,
        MovementVertical,
        CameraHorizontal,
        CameraVertical,
        NavigationHorizontal,
        NavigationVertical
    }
}
