/*
 * Tracks per-level statistics. GlobalLevelStats accumulates run values (time, kills, score) and
 * lasting collectibles: secret and lore tags, characters that finished the level, and the perfect
 * and hardcore flags. LevelStats adds the level's targets and time spent below hardcore, and
 * LevelRank turns a LevelStats into up to three stars. OverwriteBetterStats merges another record
 * while keeping the best values, and Reset clears run values but keeps collectibles and flags.
 * Copies are made with JsonUtility round trips.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Localization;
using Sirenix.Serialization;
using UnityEngine;
using Progress;
using Characters;
using System.Linq;

namespace Progress
{
    /// <summary>
    /// Computed once in the constructor; Stars counts the time, secrets and score checks, so it
    /// ranges from 0 to 3.
    /// </summary>
    public class LevelRank
    {
        public bool TimeGood;
        public bool SecretsGood;
        public bool KillsGood;
        public int Stars;
        public bool ScoreGood;

        public LevelRank(LevelStats levelStats)
        {
            var stars = 0;
            // At or under the limit counts, e.g. 250 s against 300 s; a time of 0 also passes.
            TimeGood = levelStats.Time <= levelStats.TimeMax;
            if (TimeGood)
            {
                stars++;
            }
            // With SecretsMax of 0 this is always true.
            SecretsGood = levelStats.SecretsCollected >= levelStats.SecretsMax;
            if (SecretsGood)
            {
                stars++;
            }
            ScoreGood = levelStats.Score >= levelStats.ScoreMax;
            if (ScoreGood)
            {
                stars++;
            }
            // Example: time good, secrets short, score good gives 2 stars.
            Stars = stars;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            return builder.ToString();
        }
    }

    [Serializable]
    public class GlobalLevelStats
    {
        [SerializeField] private string _levelName;
        /// <summary>
        /// Kept free of duplicates by OnSecretCollected, so SecretsCollected counts distinct tags.
        /// </summary>
        [SerializeField] private List<string> _secretsCollected = new List<string>();
        [SerializeField] private float _time;
        [SerializeField] private int _killsCount;
        [SerializeField] private int _stars;
        [SerializeField] private int _score;
        [SerializeField] private List<CharacterType> _finishedWithTheseCharacters = new List<CharacterType>();
        [SerializeField] private bool _perfect;
        [SerializeField] private List<string> _loreCollected = new List<string>();
        [SerializeField] private bool _isFinishedOnHardcore = false;
        public string LevelName => _levelName;
        public float Time => _time;
        public int SecretsCollected => _secretsCollected.Count;
        public int KillsCounted => _killsCount;
        public int Stars => _stars;
        public int Score => _score;
        
        public IReadOnlyList<CharacterType> FinishedWithTheseCharacters => _finishedWithTheseCharacters;

        #region visual
        public string LocalizedLevelName => LocalizationService.Localized(LevelName);
        /// <summary>
        /// Loads the sprite from Resources on every access.
        /// </summary>
        public Sprite Preview => GetLevelPreview(LevelName);

        #endregion

        #region lore
        public IReadOnlyList<string> LoreCollected => _loreCollected;
        #endregion

        public GlobalLevelStats(string levelName)
        {
            _levelName = levelName;
        }

        /// <summary>
        /// Clears only the run counters; collected tags, finished characters and flags remain.
        /// </summary>
        public void ResetOnLevelStart()
        {
            _time = 0;
            _killsCount = 0;
            _score = 0;
        }

        public void IncreaseTime(float deltaTime)
        {
            _time += deltaTime;
        }

        /// <summary>
        /// Non-positive input is ignored, and a stored 0 means no time yet. With 120 stored, 100 is
        /// taken and returns true; 130 or 120 returns false.
        /// </summary>
        public bool SetTimeIfBetter(float seconds)
        {
            if (seconds <= 0)
            {
                return false;
            }

            if (_time > 0 && _time <= seconds)
            {
                return false;
            }

            _time = seconds;
            return true;
        }

        /// <summary>
        /// Repeated tags are ignored, so the list acts as a set.
        /// </summary>
        public void OnSecretCollected(string secretTag)
        {
            if (IsCollected(secretTag))
            {
                return;
            }

            _secretsCollected.Add(secretTag);
        }

        public bool IsCollected(string secretTag)
        {
            return _secretsCollected.Contains(secretTag);
        }

        public void OnLoreCollected(string loreTag)
        {
            if (IsLoreCollected(loreTag))
            {
                return;
            }

            _loreCollected.Add(loreTag);
        }

        public bool IsLoreCollected(string loreTag)
        {
            return _loreCollected.Contains(loreTag);
        }

        public void CountKill()
        {
            _killsCount++;
        }

        public void CountScore(int score)
        {
            _score += score;
        }
        public void AddFinishedCharacter(CharacterType characterType)
        {
            // Keeps each character type once, so the list acts as a set.
            if (!_finishedWithTheseCharacters.Contains(characterType))
            {
                _finishedWithTheseCharacters.Add(characterType);
            }
        }
        public List<CharacterType> GetFinishedCharacters()
        {
            // Returns a new list, so callers cannot change the stored one.
            return new List<CharacterType>(_finishedWithTheseCharacters);
        }

        public void SetStars(int amount)
        {
            _stars = amount;
        }

        public void SetPerfect(bool isPerfect)
        {
            _perfect = isPerfect;
        }
        public void SetHardcore()
        {
            _isFinishedOnHardcore = true;
        }

        public bool IsPerfect()
        {
            return _perfect;
        }

        public bool MeetsPerfectRequirements(
            int scoreMax, 
            float timeMax, 
            int secretsMax)
        {
            // Requires a recorded time; a stored 0 fails even when score and secrets meet their
            // targets.
            return _score >= scoreMax
                && _time > 0
                && _time <= timeMax
                && SecretsCollected >= secretsMax;
        }

        public bool IsFinishedOnHardcore()
        {
            return _isFinishedOnHardcore;
        }

        public void OverwriteBetterStats(GlobalLevelStats stats)
        {
            // Collectibles and flags are merged first; the numbers below keep the better of the
            // two values.
            MergeCollectibles(stats);

            // A zero time from the other record is ignored. Otherwise the lowest positive time
            // wins: 0 stored and 95 incoming gives 95, while 80 stored stays 80.
            if (stats.Time > 0)
            {
                if (_time <= 0 || _time > stats.Time)
                {
                    _time = stats.Time;
                }
            }

            if (_killsCount < stats.KillsCounted)
            {
                
                _killsCount = stats.KillsCounted;
            }

            if (_stars < stats.Stars)
            {
                _stars = stats.Stars;
            }

            if (_score < stats.Score)
            {
                _score = stats.Score;
            }
        }

        public void MergeCollectibles(GlobalLevelStats stats)
        {
            // Goes through OnSecretCollected and OnLoreCollected so that tags already present are
            // skipped.
            stats._secretsCollected.ForEach(OnSecretCollected);
            stats._loreCollected.ForEach(OnLoreCollected);
            foreach (var characterType in stats._finishedWithTheseCharacters)
            {
                AddFinishedCharacter(characterType);
            }
            // These flags can only be turned on by a merge, never off.
            if (stats._isFinishedOnHardcore)
            {
                _isFinishedOnHardcore = true;
            }
            if (stats._perfect)
            {
                _perfect = true;
            }
        }

        public void Reset()
        {
            // Collectibles and flags are saved before the overwrite and restored after it.
            var collected = _secretsCollected.ToArray();
            var lore = _loreCollected.ToArray();
            var characters = _finishedWithTheseCharacters.ToArray();
            var perfect = _perfect;
            var hardcore = _isFinishedOnHardcore;
            var initial = new GlobalLevelStats(_levelName);
            var json = JsonUtility.ToJson(initial);
            // Overwrites from a fresh instance with the same name, which empties the lists and
            // zeroes time, kills, stars and score. JsonUtility leaves fields absent from the JSON
            // unchanged, so LevelStats fields such as the targets survive.
            JsonUtility.FromJsonOverwrite(json, this);
            _secretsCollected.AddRange(collected);
            _loreCollected.AddRange(lore);
            _finishedWithTheseCharacters.AddRange(characters);
            _perfect = perfect;
            _isFinishedOnHardcore = hardcore;
        }

        public void CopyFrom<T>(T source) where T : GlobalLevelStats
        {
            // JsonUtility ignores JSON fields this object lacks and leaves this object's fields
            // that the JSON lacks unchanged.
            var json = JsonUtility.ToJson(source);
            JsonUtility.FromJsonOverwrite(json, this);
        }

        public static Sprite GetLevelPreview(string levelName)
        {
            // Loads "Sprites/Levels/" plus the level name; Resources.Load returns null when no
            // such sprite exists.
            return Resources.Load<Sprite>("Sprites/Levels/" + levelName);
        }
    }

    [Serializable]
    public partial class LevelStats : GlobalLevelStats
    {
        /// <summary>
        /// Share of TimeMax that may be spent below hardcore while the level still counts as played
        /// on hardcore.
        /// </summary>
        private const float MaxTimeShareBelowHardcore = 0.1f;
        [SerializeField] private float _timeBelowHardcore;
        [SerializeField] private int _killsMax;
        [SerializeField] private int _secretsMax;
        [SerializeField] private float _timeMax;
        [SerializeField] private int _scoreMax;
        [SerializeField] private int _loreMax;
        [SerializeField] private List<string> _loreOnLevel = new List<string>();

        public int SecretsMax => _secretsMax;
        public int KillsMax => _killsMax;
        public float TimeMax => _timeMax;
        public int ScoreMax => _scoreMax;
        public int LoreMax => _loreMax;
        public IReadOnlyList<string> LoreOnLevel => _loreOnLevel;
        public int LoreCollectedOnLevel => CountLoreOnLevel(LoreCollected);

        public LevelStats(string levelName = "") : base(levelName)
        {
        }

        public void IncreaseTimeBelowHardcore(float deltaTime)
        {
            _timeBelowHardcore += deltaTime;
        }

        public bool IsPlayedMostlyOnHardcore()
        {
            // Example: TimeMax 300 allows 30 s below hardcore, so 30 passes and 30.5 fails;
            // TimeMax 0 passes only at zero.
            return _timeBelowHardcore <= TimeMax * MaxTimeShareBelowHardcore;
        }

        public LevelStats Copy()
        {
            // Deep copy through JSON; only serialized fields are carried over.
            return JsonUtility.FromJson<LevelStats>(JsonUtility.ToJson(this));
        }

        public void SetMaxValues(
            int secretsMax,
            int killsMax,
            float timeMax,
            int scoreMax,
            IEnumerable<string> loreOnLevel)
        {
            _secretsMax = secretsMax;
            _killsMax = killsMax;
            _timeMax = timeMax;
            _scoreMax = scoreMax;
            // Materializes the sequence so that later changes to the source cannot alter it;
            // _loreMax counts entries, including any duplicates.
            _loreOnLevel = loreOnLevel.ToList();
            _loreMax = _loreOnLevel.Count;
        }
    }
}
