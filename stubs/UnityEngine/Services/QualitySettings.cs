// Stand-in for UnityEngine.QualitySettings (Unity engine): keeps the level and vSync count it is given.
namespace UnityEngine
{
    public static class QualitySettings
    {
        // The game's quality levels: its options offer three (GraphicsQuality Epic, Mid, Low).
        private const int LevelCount = 3;
        private static int _level;

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            if (index >= 0 && index < LevelCount)
            {
                _level = index;
            }
        }
    }
}
