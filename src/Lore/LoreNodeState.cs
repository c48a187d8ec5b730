namespace Lore
{
    /// <summary>
    /// You can treat it as a flagsEnum. Every state flag is bigger than previous, so you can use '>=' and '>' for comparision
    /// </summary>
    public enum LoreNodeState
    {
        /// <summary>
        /// Starts at 1, so default(LoreNodeState) is 0 and matches no member.
        /// </summary>
        Hidden = 1,
        Locked = 2,
        NewlyUnlocked = 3,
        Unlocked = 4
    }
}
