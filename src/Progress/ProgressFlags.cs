/*
 * Provides two string flag sets built on FlagsContainer<string>. ProgressFlags adds nothing of its
 * own. GlobalProgressFlags encodes level starts, level passes per difficulty and two game-wide
 * markers as string keys, which it reads and writes through Has, Set and TryClear. Each
 * level-related method builds its key with ToStartedFlag or ToPassedFlag, so checks and setters
 * always agree on the key format.
 */
using System;
using AI.Agents;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace Progress
{
    [Serializable]
    public class ProgressFlags : FlagsContainer<string>, IProgressFlags
    {
    }

    [Serializable]
    public class GlobalProgressFlags : FlagsContainer<string>, IGlobalProgressFlags
    {
        public bool IsLevelStarted(string levelName)
        {
            return Has(ToStartedFlag(levelName));
        }

        public void OnLevelStarted(string levelName)
        {
            // Checks first so an existing flag is not set a second time.
            if (IsLevelStarted(levelName))
            {
                return;
            }

            Set(ToStartedFlag(levelName));
        }

        public bool IsLevelPassed(string levelName, int difficulty = 0)
        {
            // Keys differ per difficulty, so passing on difficulty 2 does not mark difficulty 0 as
            // passed.
            return Has(ToPassedFlag(levelName, difficulty));
        }

        public void OnLevelPassed(string levelName, int difficulty = 0)
        {
            if (IsLevelPassed(levelName, difficulty))
            {
                return;
            }

            Set(ToPassedFlag(levelName, difficulty));
        }

        public bool IsJustFinished()
        {
            return Has("just_finished");
        }

        public void SetJustFinished(bool isFinished)
        {
            if (isFinished)
            {
                Set("just_finished");
                return;
            }

            // TryClear is used because clearing an absent flag is an expected case here.
            TryClear("just_finished");
        }

        public bool IsNewGameStarted()
        {
            return Has("new_game_started");
        }

        public void SetNewGameStarted(bool isStarted)
        {
            if (isStarted)
            {
                Set("new_game_started");
                return;
            }

            TryClear("new_game_started");
        }

        private string ToStartedFlag(object obj)
        {
            // Example: "Forest" gives "started_Forest"; the object is formatted with its ToString.
            return $"started_{obj}";
        }

        private string ToPassedFlag(object obj, int difficulty)
        {
            // Difficulty 0 uses the plain key: ("Forest", 0) gives "passed_Forest", while
            // ("Forest", 2) gives "passed_Forest_difficulty2".
            if (difficulty == 0)
            {
                return $"passed_{obj}";
            }

            return $"passed_{obj}_difficulty{difficulty}";
        }
    }
}
