/*
 * Per-level data: the next level's name, a final-level flag, difficulty, maximum kills and
 * secrets, lore entries and the level's trigger list.
 */
using System.Collections.Generic;

public interface ILevelInfo
{
    public string NextLevel { get; set; }

    public bool IsFinalLevel { get; }

    public int NewGameDifficulty { get; set; }

    public int KillsMax { get; }

    public IReadOnlyList<string> LoreOnLevel { get; }

    int SecretsMax { get; }

    public List<MELDEVO_Trigger> allLevelTriggers { get; }

    void AddTrigger(MELDEVO_Trigger trigger);

    void RegisterSecret();
}
