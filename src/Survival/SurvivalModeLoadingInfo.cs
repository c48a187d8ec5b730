/*
 * Carries the choices a survival run starts from: level, character, difficulty, mode type and map
 * seed.
 */
using Characters;
using Difficulties;

namespace Survival
{
    public class SurvivalModeLoadingInfo
    {
        public string Level;
        public CharacterType Character;
        public DifficultyType Difficulty;
        public SurvivalModeType Type;
        public int MapSeed;
    }
}
