/*
 * Input categories; Default is the zero value, Gameplay the other.
 */
namespace Controls
{
    public enum GameInputCategory
    {
        Default,
        Gameplay
    }
}
