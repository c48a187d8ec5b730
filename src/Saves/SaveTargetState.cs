/*
 * States a saved target can be recorded in, with None as the default.
 */
namespace Saves
{
    public enum SaveTargetState
    {
        None,
        Active,
        Destroyed,
        Disabled,
    }
}
