/*
 * Character types with explicit integer values; declaration order does not follow value order,
 * since Hp1 is 3 and Survival is 4.
 */
namespace Characters
{
    public enum CharacterType
    {
        None = 0,
        Classic = 1,
        Survival = 4,
        Hp1 = 3,
        Jeb = 10,
        Golden = 20,
        Ghost = 30,
        Speedrunner = 40,
        Otherworlder = 50,
        Paperkid = 60,
        Default = 70
    }
}
