/*
 * Holds the level setup as a ScriptableObject asset: an ordered list of level names, plus
 * per-level entries with images, a time limit and a score target. Lookups by name scan the list
 * and take the first match. When no entry exists, the lookups return the same defaults as the
 * field initializers (300 seconds, 1000000 points) and null sprites. GetLevelName counts from 1,
 * while GetLevelIndex and GetNextLevel use 0-based list positions.
 */
using Characters;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress
{
    [Serializable]
    public class LevelStatsEntry
    {
        /// <summary>
        /// Key for every per-level lookup; with duplicate names only the first entry is ever used.
        /// </summary>
        public string levelName;

        public Sprite image;
        [Tooltip("секретный лорный спрайт уровня мелькает на экране смерти")]
        public Sprite secretImage;

        /// <summary>
        /// These defaults are repeated in GetMaxTime and GetMaxScore for levels without an entry.
        /// </summary>
        public float maxTime = 300;
        public int maxScore = 1000000;
    }

    [CreateAssetMenu(fileName = "LevelsOrderConfig", menuName = "DALDELOR/LevelsOrderConfig")]
    public class LevelsConfig : ScriptableObject, ILevelsConfig
    {
        [SerializeField] private string _firstLevel;
        [SerializeField] private List<string> _levels;
        /// <summary>
        /// FormerlySerializedAs keeps data that was serialized under the older field name.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_levelImages")] private List<LevelStatsEntry> _levelStats = new List<LevelStatsEntry>();

        public string FirstLevel => _firstLevel;

        public string GetLevelName(int index)
        {
            // Example: GetLevelName(1) returns _levels[0]; 0 or a value above Count returns an
            // empty string.
            index -= 1; // making index non-zero-based like during level naming
            if (index < 0 || index >= _levels.Count)
            {
                return string.Empty;
            }

            return _levels[index];
        }

        public string GetNextLevel(string currentName)
        {
            var currentIndex = GetLevelIndex(currentName);

            // An unknown name gives -1 and returns empty; otherwise the index is advanced before
            // the bounds check. For [A, B], "A" gives "B" and "B" gives empty.
            if (currentIndex < 0 
                || ++currentIndex >= _levels.Count)
            {
                return string.Empty;
            }

            return _levels[currentIndex];
        }

        public int GetLevelIndex(string levelName)
        {
            // 0-based, unlike GetLevelName; -1 when the name is not in the list.
            return _levels.IndexOf(levelName);
        }

        public IEnumerable<string> Levels => _levels;

        /// <summary>
        /// Only checks membership in the level list; nothing about unlocks is consulted.
        /// </summary>
        public bool IsAvailable(string levelName) => _levels.Contains(levelName);

        public Sprite GetLevelImage(string levelName)
        {
            return _levelStats.FirstOrDefault(e => e.levelName == levelName)?.image;
        }

        /// <summary>
        /// Возвращает секретный спрайт уровня; null, если не задан.
        /// </summary>
        public Sprite GetSecretImage(string levelName)
        {
            return _levelStats.FirstOrDefault(e => e.levelName == levelName)?.secretImage;
        }

        public float GetMaxTime(string levelName)
        {
            var entry = _levelStats.FirstOrDefault(e => e.levelName == levelName);
            return entry == null ? 300f : entry.maxTime;
        }

        public int GetMaxScore(string levelName)
        {
            var entry = _levelStats.FirstOrDefault(e => e.levelName == levelName);
            return entry == null ? 1000000 : entry.maxScore;
        }

        private IEnumerable<string> GetSceneNames()
        {
            yield break;
        }

    }
}
