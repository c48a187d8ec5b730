/*
 * Level target that reports whether it was interacted with.
 */
namespace Gameplay
{
    public interface ILevelTarget
    {
        bool WasInteracted { get; }
    }
}
