/*
 * Stat progress states, from Locked to Available to Ready, with None default.
 */
namespace Characters.Stats
{
    public enum StatState
    {
        None,
        Locked,
        Available,
        Ready
    }
}
