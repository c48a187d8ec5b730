/*
 * Extends a string-keyed flags container with level started and passed markers, passing tracked
 * per difficulty with 0 as default, plus just-finished and new-game-started switches.
 */
using AI.Agents;

namespace Progress
{
    public interface IGlobalProgressFlags : IFlagsContainer<string>
    {
        bool IsLevelStarted(string levelName);
        void OnLevelStarted(string levelName);
        bool IsLevelPassed(string levelName, int difficulty = 0);
        void OnLevelPassed(string levelName, int difficulty = 0);
        bool IsJustFinished();
        void SetJustFinished(bool isFinished);
        bool IsNewGameStarted();
        void SetNewGameStarted(bool isStarted);
    }
}
