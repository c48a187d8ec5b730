/*
 * Declares the level list: lookup by index and name, the level after a given one, availability,
 * preview and secret images, and per-level time and score caps.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Progress
{
    public interface ILevelsConfig
    {
        string FirstLevel { get; }
        string GetLevelName(int index);
        string GetNextLevel(string currentName);
        IEnumerable<string> Levels { get; }
        bool IsAvailable(string levelName);
        int GetLevelIndex(string levelName);
        Sprite GetLevelImage(string levelName);
        Sprite GetSecretImage(string levelName);
        float GetMaxTime(string levelName);
        int GetMaxScore(string levelName);
    }
}
