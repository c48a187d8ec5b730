/*
 * An empty subclass that inherits all AggroEnemy targeting and madness behaviour unchanged.
 */
namespace AI.Behaviours
{
    public class MeleeEnemy : AggroEnemy
    {
    }
}
